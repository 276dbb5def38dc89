using System.Windows;
using System.Windows.Input;

namespace AddModifyO365
{
    /// <summary>
    /// Interaction logic for HelpWindow.xaml: where the credential page's values come from.
    /// </summary>
    public partial class HelpWindow : Window
    {
        public HelpWindow()
        {
            InitializeComponent();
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
    }
}
