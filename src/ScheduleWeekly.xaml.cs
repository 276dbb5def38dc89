using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace AddModifyO365
{
    /// <summary>
    /// Interaction logic for ScheduleWeekly.xaml
    /// </summary>
    public partial class ScheduleWeekly : Window
    {
        public ScheduleWeekly()
        {
            InitializeComponent();
            // Starts false so that closing by X, Cancel or any other route reports that no
            // schedule was chosen. A new schedule starts at 00:00.
            ValueAvailable = false;
            CmBoxStartTime.Text = "00";
            cmBoxTimeMinute.Text = "00";
        }

        /// <summary>
        /// Reopens the dialog with an earlier choice. Days and time are restored only together;
        /// otherwise nothing is ticked and the time stays 00:00.
        /// </summary>
        public ScheduleWeekly(List<string> selectedDays, string selectedTime)
            : this()
        {
            if (selectedDays != null && selectedDays.Count > 0 && !string.IsNullOrEmpty(selectedTime))
            {
                // "HH:MM" as built by btnOk_Click.
                CmBoxStartTime.Text = selectedTime.Split(':').First();
                cmBoxTimeMinute.Text = selectedTime.Split(':').Last();

                chkSun.IsChecked = selectedDays.Contains("Sun");
                chkMon.IsChecked = selectedDays.Contains("Mon");
                chkTue.IsChecked = selectedDays.Contains("Tue");
                chkWed.IsChecked = selectedDays.Contains("Wed");
                chkThu.IsChecked = selectedDays.Contains("Thu");
                chkFri.IsChecked = selectedDays.Contains("Fri");
                chkSat.IsChecked = selectedDays.Contains("Sat");
            }
        }

        /// <summary>
        /// Method to drag window on MouseDown.
        /// </summary>
        /// <param name="sender">message sender</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        /// <summary>
        /// method to close window on close button click event
        /// </summary>
        /// <param name="sender">message sender</param>
        /// <param name="e">RoutedEventArgs</param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        public bool ValueAvailable { get; set; }
        /// <summary>
        /// Set only by a confirmed OK. Its ScheduleType is Weekly, ScheduleDays holds "Sun" to
        /// "Sat" in week order, and StartTime is "HH:MM".
        /// </summary>
        public ArchiveScheduleFrequency ArchiveFrequency { get; set; }

        /// <summary>
        /// method to handle event on btnOK click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            List<string> selectedDays = new List<string>();
            if (chkSun.IsChecked == true) selectedDays.Add("Sun");
            if (chkMon.IsChecked == true) selectedDays.Add("Mon");
            if (chkTue.IsChecked == true) selectedDays.Add("Tue");
            if (chkWed.IsChecked == true) selectedDays.Add("Wed");
            if (chkThu.IsChecked == true) selectedDays.Add("Thu");
            if (chkFri.IsChecked == true) selectedDays.Add("Fri");
            if (chkSat.IsChecked == true) selectedDays.Add("Sat");

            // OK needs at least one ticked day; otherwise the dialog stays open.
            if (selectedDays.Count == 0)
            {
                MsgBox.Show(this, "Please select days.");
                return;
            }

            ArchiveFrequency = new ArchiveScheduleFrequency();
            ArchiveFrequency.ScheduleType = ScheduleType.Weekly;
            ArchiveFrequency.ScheduleDays = selectedDays;
            ArchiveFrequency.StartTime = CmBoxStartTime.Text + ":" + cmBoxTimeMinute.Text;
            ValueAvailable = true;
            this.Close();
        }

        /// <summary>
        /// method to handle btnCancel_click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
