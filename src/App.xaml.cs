using System;
using System.Windows;

namespace AddModifyO365
{
    /// <summary>
    /// Interaction logic for App.xaml. The suite's console starts the program as
    /// AddModifyO365.exe &lt;parent window handle&gt; [Edit &lt;tenant name&gt; [&lt;page 0-3&gt;]].
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Opens the wizard (add) or, when the second argument is "Edit", the edit layout. In edit
        /// mode MainWindow reads the tenant name and page from the command line itself.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool bEditMode = e.Args.Length > 1 && e.Args[1].Equals("Edit", StringComparison.OrdinalIgnoreCase);
            MainWindow mainWindow = new MainWindow(bEditMode);

            // The parent handle is the window OnClosed brings forward and posts message 1524 to.
            long nParentHandle = 0;
            if (e.Args.Length > 0 && long.TryParse(e.Args[0], out nParentHandle))
            {
                mainWindow.m_intPtrParent = new IntPtr(nParentHandle);
            }
            mainWindow.Show();
        }
    }
}
