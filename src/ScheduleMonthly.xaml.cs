/*
 * A modal-style dialog for picking one or more days of the month (1 to 31) and a start time in
 * hours and minutes for a monthly schedule. It can open blank at 00:00, or be pre-filled from a
 * list of day strings and an "HH:MM" time. The OK handler turns the 31 check boxes and the two
 * combo box texts back into a new ArchiveScheduleFrequency. It stores that in ArchiveFrequency and
 * sets ValueAvailable to true before closing. The caller reads both properties after the window
 * closes. Every other way of closing leaves ValueAvailable false and ArchiveFrequency unset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace AddModifyO365
{
    /// <summary>
    /// Interaction logic for ScheduleMonthly.xaml
    /// </summary>
    public partial class ScheduleMonthly : Window
    {
        /// <summary>
        /// Creates a blank dialog with no days checked. The other constructor chains to this one,
        /// so this code always runs first.
        /// </summary>
        public ScheduleMonthly()
        {
            InitializeComponent();
            // Starts false so that closing by X, Cancel or any other route reports that no
            // schedule was chosen. A new schedule starts at 00:00.
            ValueAvailable = false;
            // The combo box texts use the same two-digit form that btnOk_Click later joins with a
            // colon.
            CmBoxStartTime.Text = "00";
            cmBoxTimeMinute.Text = "00";
        }

        /// <summary>
        /// Re-opens the dialog with an existing schedule, in the same shape that btnOk_Click
        /// produces: day numbers as strings and a time string like "07:45".
        /// </summary>
        public ScheduleMonthly(List<string> selectedDates,string selectedTime)
            : this()
        {
            // All three conditions must hold for anything to be pre-filled. A non-empty date list
            // with an empty time leaves every box unchecked and the time at 00:00, just as a null
            // list does.
            if(selectedDates!=null && selectedDates.Count>0 && !string.IsNullOrEmpty(selectedTime))
            {
                // The time is split at the colon, so "07:45" gives "07" and "45". A string with no
                // colon, such as "0745", gives "0745" for both the hours and the minutes. With
                // several colons, only the first and last pieces are used.
                string hours = selectedTime.Split(':').First();
                string minutes = selectedTime.Split(':').Last();

                CmBoxStartTime.Text = hours;
                cmBoxTimeMinute.Text = minutes;

                // The order of the input doesn't matter. A day listed twice just sets its box to
                // true again.
                foreach (string day in selectedDates)
                {
                    // Matching is on exact strings, so "05", " 5" or "32" falls to the default
                    // case and is ignored without any message.
                    switch(day)
                    {
                        case "1":
                            chk1.IsChecked = true;
                            break;
                        case "2":
                            chk2.IsChecked = true;
                            break;
                        case "3":
                            chk3.IsChecked = true;
                            break;
                        case "4":
                            chk4.IsChecked = true;
                            break;
                        case "5":
                            chk5.IsChecked = true;
                            break;
                        case "6":
                            chk6.IsChecked = true;
                            break;
                        case "7":
                            chk7.IsChecked = true;
                            break;
                        case "8":
                            chk8.IsChecked = true;
                            break;
                        case "9":
                            chk9.IsChecked = true;
                            break;
                        case "10":
                            chk10.IsChecked = true;
                            break;
                        case "11":
                            chk11.IsChecked = true;
                            break;
                        case "12":
                            chk12.IsChecked = true;
                            break;
                        case "13":
                            chk13.IsChecked = true;
                            break;
                        case "14":
                            chk14.IsChecked = true;
                            break;
                        case "15":
                            chk15.IsChecked = true;
                            break;
                        case "16":
                            chk16.IsChecked = true;
                            break;
                        case "17":
                            chk17.IsChecked = true;
                            break;
                        case "18":
                            chk18.IsChecked = true;
                            break;
                        case "19":
                            chk19.IsChecked = true;
                            break;
                        case "20":
                            chk20.IsChecked = true;
                            break;
                        case "21":
                            chk21.IsChecked = true;
                            break;
                        case "22":
                            chk22.IsChecked = true;
                            break;
                        case "23":
                            chk23.IsChecked = true;
                            break;
                        case "24":
                            chk24.IsChecked = true;
                            break;
                        case "25":
                            chk25.IsChecked = true;
                            break;
                        case "26":
                            chk26.IsChecked = true;
                            break;
                        case "27":
                            chk27.IsChecked = true;
                            break;
                        case "28":
                            chk28.IsChecked = true;
                            break;
                        case "29":
                            chk29.IsChecked = true;
                            break;
                        case "30":
                            chk30.IsChecked = true;
                            break;
                        case "31":
                            chk31.IsChecked = true;
                            break;
                        // Days outside 1 to 31, or in another format, are skipped on purpose so
                        // that bad input can't stop the dialog from opening.
                        default:
                            break;
                    }
                }
            }
            else
            {
                // This resets the time that the chained constructor has already set, so the
                // fallback is 00:00 no matter what that constructor does.
                CmBoxStartTime.Text = "00";
                cmBoxTimeMinute.Text = "00";
            }
        }
        /// <summary>
        /// Method to drag window on MouseDown.
        /// </summary>
        /// <param name="sender">message sender</param>
        /// <param name="e">MouseButtonEventArgs</param>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only the left button starts a drag. WPF's DragMove needs the primary button to be
            // held down, and other buttons would not drag the window.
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
            // This closes without setting ValueAvailable, so the caller treats it the same as
            // Cancel.
            this.Close();
        }

        /// <summary>
        /// This is true only after btnOk_Click has finished with at least one day checked. The
        /// caller should check it before reading ArchiveFrequency.
        /// </summary>
        public bool ValueAvailable { get; set; }
        /// <summary>
        /// This stays null unless OK succeeds. Each successful OK replaces it with a new object, so
        /// any earlier instance is never changed.
        /// </summary>
        public ArchiveScheduleFrequency ArchiveFrequency { get; set; }

        /// <summary>
        /// method to handle event on btnOK click.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Checks that no day box reads false. If every one of the 31 compares equal to false,
            // the dialog refuses to build a schedule.
            if ((chk1.IsChecked == false) && (chk2.IsChecked == false) && (chk3.IsChecked == false) && (chk4.IsChecked == false) &&
                (chk5.IsChecked == false) && (chk6.IsChecked == false) && (chk7.IsChecked == false) && (chk8.IsChecked == false) &&
                (chk9.IsChecked == false) && (chk10.IsChecked == false) && (chk11.IsChecked == false) && (chk12.IsChecked == false) &&
                (chk13.IsChecked == false) && (chk14.IsChecked == false) && (chk15.IsChecked == false) && (chk16.IsChecked == false) &&
                (chk17.IsChecked == false) && (chk18.IsChecked == false) && (chk19.IsChecked == false) && (chk20.IsChecked == false) &&
                (chk21.IsChecked == false) && (chk22.IsChecked == false) && (chk23.IsChecked == false) && (chk24.IsChecked == false) &&
                (chk25.IsChecked == false) && (chk26.IsChecked == false) && (chk27.IsChecked == false) && (chk28.IsChecked == false) &&
                (chk29.IsChecked == false) && (chk30.IsChecked == false) && (chk31.IsChecked == false))
            {
                // The dialog stays open, and ValueAvailable and ArchiveFrequency are left
                // untouched, so the user can pick days and press OK again.
                MsgBox.Show(this, "Please select dates.");
            }
            else
            {
                //selected schedule type
                ArchiveFrequency = new ArchiveScheduleFrequency();
                // The schedule is always marked Monthly here, whatever the caller passed in.
                ArchiveFrequency.ScheduleType = ScheduleType.Monthly;
                // A fresh list is built each time, so days from an earlier OK never carry over.
                ArchiveFrequency.ScheduleDates = new List<string>();

                // Boxes are read in order from 1 to 31, so the list always comes out in ascending
                // day order, whatever order they were clicked. For example, clicking 15 and then 3
                // gives ["3", "15"]. Each day appears at most once.
                if (chk1.IsChecked == true)
                {
                    // Days are stored as plain numeric strings without leading zeros. The second
                    // constructor's switch expects exactly this form when the schedule is loaded
                    // again.
                    ArchiveFrequency.ScheduleDates.Add("1");
                }
                if (chk2.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("2");
                }
                if (chk3.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("3");
                }
                if (chk4.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("4");
                }
                if (chk5.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("5");
                }
                if (chk6.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("6");
                }
                if (chk7.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("7");
                }
                if (chk8.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("8");
                }
                if (chk9.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("9");
                }
                if (chk10.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("10");
                }
                if (chk11.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("11");
                }
                if (chk12.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("12");
                }
                if (chk13.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("13");
                }
                if (chk14.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("14");
                }
                if (chk15.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("15");
                }
                if (chk16.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("16");
                }
                if (chk17.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("17");
                }
                if (chk18.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("18");
                }
                if (chk19.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("19");
                }
                if (chk20.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("20");
                }
                if (chk21.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("21");
                }
                if (chk22.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("22");
                }
                if (chk23.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("23");
                }
                if (chk24.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("24");
                }
                if (chk25.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("25");
                }
                if (chk26.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("26");
                }
                if (chk27.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("27");
                }
                if (chk28.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("28");
                }
                if (chk29.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("29");
                }
                if (chk30.IsChecked == true)
                {
                    ArchiveFrequency.ScheduleDates.Add("30");
                }
                if (chk31.IsChecked == true)
                {
                    // Day 31 is accepted as it stands. Nothing here checks it against shorter
                    // months.
                    ArchiveFrequency.ScheduleDates.Add("31");
                }

                // Joins the two combo box texts with a colon. For example, "07" and "45" become
                // "07:45", the form the second constructor splits back apart. The texts are copied
                // as they are, with no check on range or format.
                ArchiveFrequency.StartTime = CmBoxStartTime.Text + ":" + cmBoxTimeMinute.Text;
                // This is set before Close so that the flag is already true when the caller's wait
                // on the window returns.
                ValueAvailable = true;
                this.Close();
            }
        }

        /// <summary>
        /// method to handle btnCancel_click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Same effect as the close button: the dialog closes with ValueAvailable still false.
            this.Close();
        }

        /// <summary>
        /// Checks every box from 1 to 31, including 29, 30 and 31, so OK will then store all 31
        /// days.
        /// </summary>
        private void btnAllCheck_Click(object sender, RoutedEventArgs e)
        {
            chk1.IsChecked = true;
            chk2.IsChecked = true;
            chk3.IsChecked = true;
            chk4.IsChecked = true;
            chk5.IsChecked = true;
            chk6.IsChecked = true;
            chk7.IsChecked = true;
            chk8.IsChecked = true;
            chk9.IsChecked = true;
            chk10.IsChecked = true;
            chk11.IsChecked = true;
            chk12.IsChecked = true;
            chk13.IsChecked = true;
            chk14.IsChecked = true;
            chk15.IsChecked = true;
            chk16.IsChecked = true;
            chk17.IsChecked = true;
            chk18.IsChecked = true;
            chk19.IsChecked = true;
            chk20.IsChecked = true;
            chk21.IsChecked = true;
            chk22.IsChecked = true;
            chk23.IsChecked = true;
            chk24.IsChecked = true;
            chk25.IsChecked = true;
            chk26.IsChecked = true;
            chk27.IsChecked = true;
            chk28.IsChecked = true;
            chk29.IsChecked = true;
            chk30.IsChecked = true;
            chk31.IsChecked = true;
        }

        /// <summary>
        /// Clears all 31 boxes. Pressing OK straight after this shows the "Please select dates."
        /// prompt instead of closing.
        /// </summary>
        private void btnAllUncheck_Click(object sender, RoutedEventArgs e)
        {
            chk1.IsChecked = false;
            chk2.IsChecked = false;
            chk3.IsChecked = false;
            chk4.IsChecked = false;
            chk5.IsChecked = false;
            chk6.IsChecked = false;
            chk7.IsChecked = false;
            chk8.IsChecked = false;
            chk9.IsChecked = false;
            chk10.IsChecked = false;
            chk11.IsChecked = false;
            chk12.IsChecked = false;
            chk13.IsChecked = false;
            chk14.IsChecked = false;
            chk15.IsChecked = false;
            chk16.IsChecked = false;
            chk17.IsChecked = false;
            chk18.IsChecked = false;
            chk19.IsChecked = false;
            chk20.IsChecked = false;
            chk21.IsChecked = false;
            chk22.IsChecked = false;
            chk23.IsChecked = false;
            chk24.IsChecked = false;
            chk25.IsChecked = false;
            chk26.IsChecked = false;
            chk27.IsChecked = false;
            chk28.IsChecked = false;
            chk29.IsChecked = false;
            chk30.IsChecked = false;
            chk31.IsChecked = false;
        }
    }
}
