using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Microsoft.Data.Sql;

namespace AddModifyO365
{
    /// <summary>
    /// What EnumerateSqlInstance reports as it closes: ServerSelected is true, with ServerName,
    /// only after OK on a chosen server.
    /// </summary>
    public class ServerSelectedArgs
    {
        public bool ServerSelected { get; set; }

        public string ServerName { get; set; }
    }

    /// <summary>
    /// Interaction logic for EnumerateSqlInstance.xaml
    /// </summary>
    public partial class EnumerateSqlInstance : Window
    {
        public delegate void ServerSelectedDelegate(ServerSelectedArgs e);

        /// <summary>
        /// Raised once, as the dialog closes by OK, Cancel or X.
        /// </summary>
        public event ServerSelectedDelegate ServerSelectedAndClosed;

        private ServerSelectedArgs m_serverSelectedArgs = new ServerSelectedArgs();

        public EnumerateSqlInstance()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The network search takes seconds, so it runs off the UI thread once the window shows.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() => SearchSqlInstances());
        }

        /// <summary>
        /// Lists the instances as "SERVER\INSTANCE", or "SERVER" for a default instance. A failure
        /// shows its message and leaves the list empty.
        /// </summary>
        private void SearchSqlInstances()
        {
            List<string> sqlServerNames = new List<string>();
            string strErrMsg = string.Empty;
            try
            {
                using (DataTable dtSqlServers = SqlDataSourceEnumerator.Instance.GetDataSources())
                {
                    foreach (DataRow dr in dtSqlServers.Rows)
                    {
                        string strInstanceName = dr["InstanceName"].ToString();
                        sqlServerNames.Add(string.IsNullOrEmpty(strInstanceName) ? dr["ServerName"].ToString() : dr["ServerName"] + "\\" + strInstanceName);
                    }
                }
            }
            catch (Exception ex)
            {
                strErrMsg = ex.Message;
            }

            this.Dispatcher.Invoke(delegate()
            {
                lblSearching.Visibility = Visibility.Hidden;
                lstSqlServers.ItemsSource = sqlServerNames;
                if (!string.IsNullOrEmpty(strErrMsg))
                {
                    MsgBox.Show(this, strErrMsg);
                }
            });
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

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (lstSqlServers.SelectedItem == null)
            {
                MsgBox.Show(this, "Please select a SQL server.");
                return;
            }
            m_serverSelectedArgs.ServerSelected = true;
            m_serverSelectedArgs.ServerName = lstSqlServers.SelectedItem.ToString();
            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (ServerSelectedAndClosed != null)
            {
                ServerSelectedAndClosed(m_serverSelectedArgs);
            }
        }
    }
}
