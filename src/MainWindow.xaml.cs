/*
 * Runs a four-page WPF wizard that adds or edits one Office 365 tenant entry: page 0 takes the
 * tenant name, client ID and secret key, page 1 the components, page 2 the audit SQL Server
 * database, and page 3 the optional archiving. In add mode, Next validates each page and Finish
 * calls SaveConfiguration. In edit mode, the constructor loads the stored entry from HKLM into
 * both the controls and m_oldConfiguration, and the OK button revalidates every page before
 * saving. SaveConfiguration writes registry keys, a marker folder with a .dat file and a component
 * notice file, and SaveConsoleAuditLog writes an activity record that compares old values with new
 * ones. Credential checks go through CWebHook or remote PowerShell; worker threads report back
 * through the Dispatcher, and m_nPageIndex is the state shared by SetPageVisibility, the
 * validators and every navigation handler.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System.Threading;
using System.Net;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using WebHook2019;
using System.Security;
using System.Security.AccessControl;
using System.Globalization;
using System.Windows.Interop;
using System.Reflection;
using Microsoft.Win32;
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Security.Principal;



namespace AddModifyO365
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Converts a file's length to megabytes by dividing by 1024 twice, so 15,728,640 bytes
        /// gives 15.0 and 5,242,880 bytes gives 5.0. WriteErrorLog uses the result to decide when
        /// to rotate its log.
        /// </summary>
        public double GetFileSizeInMB(string str_FilePath)
        {
            // Starts at 0 so that any failure below, such as an invalid path or a missing file
            // when Length is read, is reported as 0 MB, which is below every size limit.
            double dbFileSizeInMB = 0;
            try
            {
                FileInfo fileInfo = new FileInfo(str_FilePath);
                // Dividing by the float literal 1024f makes the arithmetic floating point, so
                // files under a megabyte keep their fraction (524,288 bytes gives 0.5) instead of
                // truncating to 0 as integer division would.
                dbFileSizeInMB = (fileInfo.Length / 1024f) / 1024f;
            }
            catch (Exception)
            {
            }

            return dbFileSizeInMB;
        }


        #region - Error Log -
        /// <summary>
        /// Full path of the entry assembly's file, file name included; AlterUrlToFileName cuts off
        /// that last segment to get the folder that holds the error log.
        /// </summary>
        public static string ExecutionPath
        {
            get
            {
                return System.Reflection.Assembly.GetEntryAssembly().Location;
            }
        }
        #endregion

        #region - Alter URL To File Name -
        /// <summary>
        /// To End with File Name
        /// </summary>
        public static string AlterUrlToFileName(string urlString)
        {
            // Returns the text before the last backslash, which is the containing folder:
            // "C:\Tools\app.exe" becomes "C:\Tools". A string with no backslash comes back
            // unchanged, and the ToLower call does not affect the result because a backslash has
            // no case.
            string url = urlString;

            if (urlString.ToLower().Contains("\\"))
            {
                int lastIndex = urlString.LastIndexOf("\\");
                url = urlString.Substring(0, lastIndex);
            }


            return url;
        }


        #endregion
        /// <summary>
        /// Appends one line to Office365Validlog.txt in the executable's folder. The catch discards
        /// every I/O error, so a logging failure never propagates into the credential check that
        /// calls this from a worker thread.
        /// </summary>
        public void WriteErrorLog(string errLog)
        {
            try
            {
                string _Filepath = "";
                // ExecutionPath includes the executable's own name, so it has to be cut back to
                // its folder before the log file name is appended.
                _Filepath = MainWindow.AlterUrlToFileName(MainWindow.ExecutionPath);
                if (!string.IsNullOrEmpty(_Filepath))
                {
                    _Filepath = _Filepath + "\\" + "Office365Validlog.txt";
                }
                // Size rotation: once the file grows past 10 MB it is deleted and started again,
                // so the log holds at most one generation and all older entries are lost at that
                // point.
                if (File.Exists(_Filepath) && GetFileSizeInMB(_Filepath) > 10) // NOTE : larger that 10mb.
                {

                    File.Delete(_Filepath);
                }

                if (!File.Exists(_Filepath))
                {
                    // Dispose immediately releases the handle that File.Create returns; without
                    // it, the StreamWriter opened on the same file just below would fail because
                    // the file is still held open.
                    File.Create(_Filepath).Dispose();
                }

                // The true argument opens in append mode. DateTime.Now is turned into text with
                // the current culture, so the timestamp layout depends on the machine's regional
                // settings.
                StreamWriter sw = new StreamWriter(_Filepath, true);
                sw.WriteLine(DateTime.Now + "   " + errLog);

                sw.Close();
            }
            catch (Exception)
            {

            }
        }



        #region Member Constants

        /// <summary>
        /// Display names of the four subscription plans. GetSubscryptionTypeURL compares the combo
        /// box's SelectedValue text with these exactly, so they must equal those values character
        /// for character, case included.
        /// </summary>
        private const string SUBSCRYPTION_PLAN_TYPE_ENTERPRISE = "Enterprise plan";
        private const string SUBSCRYPTION_PLAN_TYPE_GCC_GOVERNMENT = "GCC government plan";
        private const string SUBSCRYPTION_PLAN_TYPE_GCC_HIGH_GOVERNMENT = "GCC High government plan";
        private const string SUBSCRYPTION_PLAN_TYPE_DOD_GOVERNMENT = "DoD government plan";

        /// <summary>
        /// Management endpoint for each plan, paired with the display name of the same suffix
        /// above; only GetSubscryptionTypeURL reads them.
        /// </summary>
        private const string SUBSCRYPTION_PLAN_TYPE_URL_ENTERPRISE = "https://manage.office.com";
        private const string SUBSCRYPTION_PLAN_TYPE_URL_GCC_GOVERNMENT = "https://manage-gcc.office.com";
        private const string SUBSCRYPTION_PLAN_TYPE_URL_GCC_HIGH_GOVERNMENT = "https://manage.office365.us";
        private const string SUBSCRYPTION_PLAN_TYPE_URL_DOD_GOVERNMENT = "https://manage.protection.apps.mil";


        #endregion

        private void GetOldConfiguration()
        {            
            // Edit mode receives the tenant name as the fourth command-line argument. Index 0 is
            // the program itself, so a launch with fewer than four entries throws here before
            // anything is loaded.
            string[] cmdLineArgs = Environment.GetCommandLineArgs();
            string domainName = cmdLineArgs[3];

            int pageIndex = 0;
            // The last argument selects the page to open. TryParse sets pageIndex to 0 on failure,
            // so a non-numeric value opens page 0; with exactly four arguments the tenant name
            // itself is parsed and also gives 0.
            int.TryParse(cmdLineArgs.Last(), out pageIndex);
            m_nPageIndex = pageIndex;

            // Loading comes before SetPageVisibility so that, when page 3 is opened directly, the
            // archive controls' enabled states follow the archive checkbox as loaded rather than
            // its initial state.
            ReadConfigurationFromRegistry(domainName);
            SetPageVisibility();
        }

        /// <summary>
        /// Audit database name as loaded in edit mode. BgCheckCreds_RunWorkerCompleted skips the
        /// "database already exists" prompt while the chosen name still matches this one, ignoring
        /// case.
        /// </summary>
        private string m_strOlderDbName = "";

        private void ReadConfigurationFromRegistry(string domainName)
        {

            // Fills the controls and m_oldConfiguration from the tenant's registry entry;
            // SaveConsoleAuditLog later compares against this baseline. It expects the list key to
            // exist, because OpenSubKey returns null for a missing key and the loop would then
            // have nothing to enumerate.
            using (RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DefaultRegistryLocation))
            {
                // Subkey names are compared ignoring case, and the match is then opened using the
                // argument's own spelling; registry key names are case-insensitive, so either
                // spelling opens the same key.
                foreach (string strSubKeyName in regKey.GetSubKeyNames())
                {
                    if (strSubKeyName.Equals(domainName, StringComparison.OrdinalIgnoreCase))
                    {
                        using (RegistryKey domainInfoRegKey = regKey.OpenSubKey(domainName))
                        {
                            using (RegistryKey GlobalAdminInfo = domainInfoRegKey.OpenSubKey("GlobalAdmininfo"))
                            {
                                string encodedGlobalAdminPassword = "";
                                string strClientID = "";
                                // The storage convention is that DomainName holds the tenant name
                                // and GlobalAdminName holds the client ID. SaveConfiguration
                                // fills the fields the same way round, so the old-value and
                                // new-value comparisons line up.
                                m_oldConfiguration.GlobalAdminInformation.DomainName = domainName;
                                
                                // Each optional value falls back to an empty string, so the old
                                // configuration always holds non-null strings for the comparisons
                                // made when saving.
                                if (GlobalAdminInfo.GetValue("m_strClientID") != null)
                                {
                                    strClientID = GlobalAdminInfo.GetValue("m_strClientID").ToString();
                                    m_oldConfiguration.GlobalAdminInformation.GlobalAdminName = strClientID;
                                }
                                else
                                {
                                    m_oldConfiguration.GlobalAdminInformation.GlobalAdminName = "";
                                }
                                if (GlobalAdminInfo.GetValue("m_strSecretValue") != null)
                                {
                                    encodedGlobalAdminPassword = GlobalAdminInfo.GetValue("m_strSecretValue").ToString();
                                    // SaveConfiguration writes this value through
                                    // Common.EncryptString, and it is read back here through
                                    // Common.DecryptString before being shown in the password box.
                                    m_oldConfiguration.GlobalAdminInformation.GlobalAdminPassword = Common.DecryptString(encodedGlobalAdminPassword);
                                }
                                else
                                {
                                    m_oldConfiguration.GlobalAdminInformation.GlobalAdminPassword = "";
                                }

                                // The subscription plan goes only to the combo box; it is not kept
                                // in m_oldConfiguration, so a change of plan never appears in the
                                // activity record.
                                if (GlobalAdminInfo.GetValue("SubscriptionType") != null)
                                {//since we are already saving subscription type,so it will not be null there 
                                    string strSubscriptionType = GlobalAdminInfo.GetValue("SubscriptionType").ToString();
                                    cmbBoxSubscriptionType.SelectedValue = strSubscriptionType;
                                }


                                tbUserName.Text = m_oldConfiguration.GlobalAdminInformation.DomainName;
                                // The edit session opens with the decrypted secret already in the
                                // password box, so OK and the credential test can run without
                                // retyping it.
                                tbPassword.Password = m_oldConfiguration.GlobalAdminInformation.GlobalAdminPassword;
                                tbDomain.Text = m_oldConfiguration.GlobalAdminInformation.GlobalAdminName;

                                GlobalAdminInfo.Close();
                                GlobalAdminInfo.Dispose();
                            }

                            // The Component value is the comma list that SaveConfiguration writes,
                            // such as "AzureAd,Teams". Each recognised name ORs its flag into the
                            // old configuration and checks its toggle, so "AzureAd,Teams" yields
                            // AzureAD | Teams with two toggles on.
                            string strCommaSeperatedComponents = domainInfoRegKey.GetValue("Component").ToString();
                            foreach (string component in System.Text.RegularExpressions.Regex.Split(strCommaSeperatedComponents, ","))
                            {
                                if (component.Equals("AzureAd", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_oldConfiguration.ComponentType |= ComponentType.AzureAD;
                                    tglBtnAzureAd.IsChecked = true;
                                }
                                else if (component.Equals("OneDrive", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_oldConfiguration.ComponentType |= ComponentType.OneDrive;
                                    tglBtnOneDrive.IsChecked = true;
                                }
                                else if (component.Equals("Teams", StringComparison.OrdinalIgnoreCase))
                                {
                                    m_oldConfiguration.ComponentType |= ComponentType.Teams;
                                    tglBtnTeams.IsChecked = true;
                                }                                
                                else
                                {
                                    // Any entry other than the three names tested above lands
                                    // here, so "Skype" and any unrecognised name both select the
                                    // Skype flag and toggle.
                                    m_oldConfiguration.ComponentType |= ComponentType.Skype;
                                    tglBtnSkypeForBsnss.IsChecked = true;
                                }
                            }

                            // Audit database settings. strSQLAuthn holds bool text written by
                            // SaveConfiguration ("True" or "False"), which is why it is compared
                            // with "true" ignoring case.
                            using (RegistryKey AuditDatabaseInfoRegKey = domainInfoRegKey.OpenSubKey("Auditdatabaseinfo"))
                            {
                                string serverName = AuditDatabaseInfoRegKey.GetValue("strServerName").ToString();
                                tbSqlServerName.Text = serverName;
                                m_oldConfiguration.AuditSQLServerInformation.SQLServerName = serverName;
                                bool bSqlAuthentication = AuditDatabaseInfoRegKey.GetValue("strSQLAuthn").ToString().Equals("true", StringComparison.OrdinalIgnoreCase);
                                rdBtnSqlAuth.IsChecked = bSqlAuthentication;
                                rdBtnWinAuth.IsChecked = !bSqlAuthentication;
                                // UseWindowsAuthentication is the inverse of the stored flag:
                                // "True" in strSQLAuthn means SQL authentication, so Windows
                                // authentication is its negation.
                                m_oldConfiguration.AuditSQLServerInformation.UseWindowsAuthentication = !bSqlAuthentication;

                                string strDatabaseName = AuditDatabaseInfoRegKey.GetValue("strDBName").ToString();
                                cmBoxDatabases.Text = strDatabaseName;
                                // Kept separately from m_oldConfiguration so the edit-mode OK path
                                // can tell whether the user picked a different audit database.
                                m_strOlderDbName = strDatabaseName;
                                m_oldConfiguration.AuditSQLServerInformation.DatabaseName = strDatabaseName;

                                // Login and password are read only under SQL authentication; under
                                // Windows authentication the old configuration keeps whatever its
                                // constructor set for those two fields.
                                if (bSqlAuthentication)
                                {
                                    string strUserName = AuditDatabaseInfoRegKey.GetValue("strLogin").ToString();
                                    string strPassword = Common.DecryptString(AuditDatabaseInfoRegKey.GetValue("strPassword").ToString());

                                    m_oldConfiguration.AuditSQLServerInformation.SQLUserName = strUserName;
                                    tbSqlUserName.Text = strUserName;
                                    m_oldConfiguration.AuditSQLServerInformation.SQLPassword = strPassword;
                                    tbSqlPassword.Password = strPassword;
                                }
                            }

                            // Archive settings. m_bArchiveAuditData is "1" when archiving is on;
                            // every other archive value is read only in that case, because
                            // SaveConfiguration blanks them when archiving is off.
                            using (RegistryKey ArchiveAuditDatabaseInfoRegKey = domainInfoRegKey.OpenSubKey("ArchiveDatabaseInfo"))
                            {
                                int nOlderThan = 0;
                                
                                if (ArchiveAuditDatabaseInfoRegKey.GetValue("m_bArchiveAuditData").ToString() == "1")
                                {
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveDatabase = true;
                                    chkBoxArchiveData.IsChecked = true;
                                }
                                else
                                {
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveDatabase = false;
                                    chkBoxArchiveData.IsChecked = false;
                                }

                                if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveDatabase == true)
                                {
                                    // Text that does not parse, such as the empty string, leaves
                                    // nOlderThan at 0, and that 0 is then shown in the box.
                                    int.TryParse(ArchiveAuditDatabaseInfoRegKey.GetValue("m_strOlder").ToString(), out nOlderThan);
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan = nOlderThan;
                                    tbArchiveDaysOrMonths.Text = nOlderThan.ToString();

                                    // m_bSQLAuthn uses the same inverted bool text as strSQLAuthn:
                                    // "True" means SQL authentication, so login and decrypted
                                    // password are loaded only then.
                                    if (ArchiveAuditDatabaseInfoRegKey.GetValue("m_bSQLAuthn").ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
                                    {
                                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication = false;
                                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strLogin").ToString();
                                        tbArchiveSqlUserName.Text = m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName;
                                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLPassword = Common.DecryptString(ArchiveAuditDatabaseInfoRegKey.GetValue("m_strPassword").ToString());
                                        tbSqlArchivePassword.Password = m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLPassword;
                                    }
                                    else
                                    {
                                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication = true;
                                    }
                                    // Exactly one of the two radio buttons is checked, mirroring
                                    // the loaded mode.
                                    rdBtnArchiveWinAuth.IsChecked = m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication;
                                    rdBtnArchiveSqlAuth.IsChecked = !m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication;

                                    // The readable schedule text is also copied to
                                    // m_strOldScheduleFrequencyText, because SaveConsoleAuditLog
                                    // detects a schedule change by comparing this text, not the
                                    // date or day lists.
                                    string strScheduleFrequencyText = ArchiveAuditDatabaseInfoRegKey.GetValue("m_StaticText").ToString();
                                    lblScheduleFrequency.Text = strScheduleFrequencyText;
                                    m_strOldScheduleFrequencyText = strScheduleFrequencyText;

                                    string strDatabaseName = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strDBName").ToString();
                                    cmBoxArchiveDatabase.Text = strDatabaseName;
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName = strDatabaseName;

                                    string strServerName = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strServerName").ToString();
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName = strServerName;
                                    tbArchiveSqlServerName.Text = strServerName;
                                    // Stored as "1" or "0"; any other value, including the empty
                                    // string, loads as false.
                                    if (ArchiveAuditDatabaseInfoRegKey.GetValue("m_bDelRecDB").ToString().Equals("1", StringComparison.OrdinalIgnoreCase))
                                    {
                                        m_oldConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving = true;
                                    }
                                    else
                                    {
                                        m_oldConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving = false;
                                    }

                                    // The m_ schedule values are plain comma lists without the
                                    // tags SaveConfiguration adds to its detailed copies, so
                                    // "1,15" splits into ["1","15"]. An empty value leaves the
                                    // list as the configuration object created it.
                                    string strScheduleMonthlyDates = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strScheduleMonthly").ToString();
                                    if (!string.IsNullOrEmpty(strScheduleMonthlyDates))
                                    {
                                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDates = strScheduleMonthlyDates.Split(',').ToList<string>();
                                    }

                                    string strScheduleWeekDays = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strScheduleWeekly").ToString();
                                    if (!string.IsNullOrEmpty(strScheduleWeekDays))
                                    {
                                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDays = strScheduleWeekDays.Split(',').ToList<string>();
                                    }

                                    // The unit text shown in CmBoxArchiveFrequency, paired with
                                    // the number from m_strOlder; SaveConsoleAuditLog prints the
                                    // two together.
                                    string strArchiveDaysOrMonths = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strolderCombo").ToString();
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths = strArchiveDaysOrMonths;
                                    CmBoxArchiveFrequency.Text = strArchiveDaysOrMonths;

                                    // The start time seeds the schedule dialogs and is saved back
                                    // unchanged when no new schedule is confirmed in this session.
                                    string strScheduleTime = ArchiveAuditDatabaseInfoRegKey.GetValue("m_strScheduleTime").ToString();
                                    m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime = strScheduleTime;

                                    chkBoxArchiveDataDeleteRecords.IsChecked = m_oldConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving;
                                }
                            }
                            // Only one subkey can match, so the scan stops after loading it; when
                            // none matches, nothing is loaded and the controls keep their initial
                            // values.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set by BgCheckCreds_DoWork and read by BgCheckCreds_RunWorkerCompleted, which goes on to
        /// validate pages 1 to 3 only while it is true.
        /// </summary>
        private bool m_bValidCredentials
        {
            get;
            set;
        }

        /// <summary>
        /// Schedule label text as loaded in edit mode; the constructor sets it to empty before
        /// loading.
        /// </summary>
        private string m_strOldScheduleFrequencyText { get; set; }

        /// <summary>
        /// On 64-bit Windows the path names the Wow6432Node branch, where the 32-bit registry view
        /// is stored; on 32-bit Windows the plain path is used. Reading and saving both go through
        /// this property, so they always address the same key.
        /// </summary>
        private string DefaultRegistryLocation
        {
            get
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    return "SOFTWARE\\Wow6432Node\\SysazoAuditor Suite\\SysazoAuditor Suite\\O365DomainsList";
                }
                return "SOFTWARE\\SysazoAuditor Suite\\SysazoAuditor Suite\\O365DomainsList";
            }
        }

        /// <summary>
        /// True when the window edits an existing tenant. It decides the layout, whether the tenant
        /// box can be edited, how page 0 takes focus and which kind of record SaveConsoleAuditLog
        /// writes.
        /// </summary>
        private bool m_bEditMode { get; set; }

        /// <summary>
        /// Current wizard page, 0 to 3: credentials, components, audit database and archive
        /// settings. SetPageVisibility shows the matching page, and both ValidateInputs overloads
        /// switch on it or on a page number.
        /// </summary>
        private int m_nPageIndex { get; set; }

        /// <summary>
        /// Baseline loaded from the registry; only the edit-mode branch of the constructor creates
        /// it, before GetOldConfiguration fills it.
        /// </summary>
        private Office365DomainConfiguration m_oldConfiguration { get; set; }



        /// <summary>
        /// Builds the window for adding (EditMode false) or editing (true). Edit mode shows the
        /// left navigation, the OK bar and the credential test button in place of the bottom
        /// Back/Next bar, widens the window to 900, loads the stored tenant and opens on the page
        /// passed on the command line.
        /// </summary>
        public MainWindow(bool EditMode)
        {
            InitializeComponent();

            m_nPageIndex = 0;
            SetPageVisibility();
            m_bEditMode = EditMode;
            btnTestCrdentials.Visibility = m_bEditMode ? Visibility.Visible : Visibility.Hidden;
            gridBottomNavigation.Visibility = m_bEditMode ? Visibility.Hidden : Visibility.Visible;
            gridEditModeBottomNavigation.Visibility = m_bEditMode ? Visibility.Visible : Visibility.Hidden;
            gridLeftNavigation.Visibility = m_bEditMode ? Visibility.Visible : Visibility.Hidden;
            rectSplitBar.Visibility = m_bEditMode ? Visibility.Visible : Visibility.Hidden;
            sepEditMode.Visibility = m_bEditMode ? Visibility.Visible : Visibility.Hidden;
            sepEditMode_Copy.Visibility = m_bEditMode ? Visibility.Visible : Visibility.Hidden;

            // Only SaveConfiguration, in add mode, sets this to true; OnClosed reads it to tell
            // the parent window whether to restart.
            m_bRestartRequired = false;

            if (m_bEditMode)
            {
                this.Width = 900;
                // The old configuration has to exist before GetOldConfiguration runs, because
                // reading the registry writes straight into it.
                m_oldConfiguration = new Office365DomainConfiguration();
                m_strOldScheduleFrequencyText = string.Empty;
                GetOldConfiguration();
                // Checks the left navigation button for the loaded page; an index outside 0 to 3
                // checks none of them.
                switch (m_nPageIndex)
                {
                    case 0:
                        tvCredentials.IsChecked = true;
                        break;
                    case 1:
                        tvComponents.IsChecked = true;
                        break;
                    case 2:
                        tvDbSettings.IsChecked = true;
                        break;
                    case 3:
                        tvArchiveSettings.IsChecked = true;
                        break;
                }
            }
            else
            {

                this.Width = 700;
            }

            // The tenant name selects the registry key the entry is saved under, so edit mode
            // locks the box and a save always rewrites the same key.
            this.tbUserName.IsEnabled = !m_bEditMode;
            if (!m_bEditMode)
            {
                tbUserName.Focus();
                tbDomain.IsEnabled = true;
                btnHelpShow.Margin = new Thickness(625, 194, 57, 374);
            }
            // Edit mode hides the example label and moves the subscription, client ID and secret
            // rows and the test button up to fixed positions, filling the space that label leaves.
            if (m_bEditMode)
            {
                label_Ex.Visibility = Visibility.Hidden;
                label_SubscriptionType.Margin = new Thickness(25, 120, 0,0);
                label_CopyClientID.Margin = new Thickness(25, 154, 0, 0);
                btnHelpShow.Margin = new Thickness(625, 159, 57, 406);
                brdrCmBoxSubscryptionType.Margin    = new Thickness(148, 120, 93, 439);
                tbDomain.Margin = new Thickness(148, 154, 0, 0);
                label_Copy2.Margin = new Thickness(25, 188, 0, 0);
                tbPassword.Margin = new Thickness(148, 188, 0, 0);
                btnTestCrdentials.Margin = new Thickness(488, 222, 93, 0);
            }
        }


        /// <summary>
        /// Schedule confirmed in the monthly or weekly dialog during this session, or null until
        /// one is confirmed. Both dialogs write it, so the last one confirmed wins, and
        /// SaveConfiguration uses it in place of the loaded schedule.
        /// </summary>
        private ArchiveScheduleFrequency m_ArchiveScheduleFrequency { get; set; }

        private bool m_bOneDriveChecked = false;

        public bool IsOneDriveChecked
        {
            get
            {
                return m_bOneDriveChecked;
            }
            set
            {
                m_bOneDriveChecked = value;
            }
        }

        /// <summary>
        /// Win32 SetWindowPos; OnClosed calls it with HWND_TOP to bring the parent window to the
        /// top of the Z order.
        /// </summary>
        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// Win32 insert-after handles for SetWindowPos: -1 makes a window topmost, while 0 places
        /// it at the top of the normal Z order, which is the one OnClosed uses.
        /// </summary>
        private static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);
        private static readonly IntPtr HWND_TOP = new IntPtr(0);
        /// <summary>
        /// SetWindowPos flags: SWP_NOSIZE and SWP_NOMOVE make it ignore the size and position
        /// arguments, which is why OnClosed passes zeros, and SWP_SHOWWINDOW also shows the window.
        /// </summary>
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOMOVE = 0x0002;
        private const uint SWP_SHOWWINDOW = 0x0040;

        [DllImport("USER32.DLL", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern void SwitchToThisWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool turnOn);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Field initializers run when the instance is created, before the constructor body, so
        /// this captures whichever window was in the foreground at that moment.
        /// </summary>
        IntPtr activeWindowHandle = GetForegroundWindow();
        [DllImport("User32.dll")]
        private static extern int PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Handle of the window that launched this one, set from outside the class; OnClosed uses
        /// it to reactivate that window and post the result message.
        /// </summary>
        public IntPtr m_intPtrParent { get; internal set; }

        #region - UI Event Handlers -

        /// <summary>
        /// Handle close button click.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">Event arguments.</param>
        private void button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            BackClicked();
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            NextClicked();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            CancelClicked();
        }



        /// <summary>
        /// Command-binding counterparts of the three button handlers, so keyboard commands and
        /// buttons share BackClicked, NextClicked and CancelClicked and behave the same way.
        /// </summary>
        public void BackClick(object sender, ExecutedRoutedEventArgs e)
        {
            BackClicked();
        }

        public void NextClick(object sender, ExecutedRoutedEventArgs e)
        {
            NextClicked();
        }

        public void CancelClick(object sender, ExecutedRoutedEventArgs e)
        {
            CancelClicked();
        }
        #endregion

        #region - Global Admin Settings Property(s) and Method(s) -


        private void CheckGlobalAdminCredentials(bool keepSilent)
        {
            // NextClicked shows its own validation message only while this flag is false, so a
            // pending background check does not also produce an empty error box.
            m_bValidatingCredentials = true;
            // ShowProcessing gets its own thread, but its work goes through Dispatcher.Invoke, so
            // it only disables the window; the check itself runs on a second thread so the
            // blocking token and PowerShell calls stay off the UI thread.
            Thread showProcess = new Thread(ShowProcessing);
            showProcess.SetApartmentState(ApartmentState.STA);
            showProcess.Start();
            Thread threadScanAsync = new Thread(CheckGlobalAdminCredentialsAsync);
            threadScanAsync.SetApartmentState(ApartmentState.STA);
            // Passes three strings: client ID and tenant joined as "clientid@tenant" (for example
            // "abc@contoso"), the secret, and keepSilent as "True" or "False". The worker splits
            // the first one back apart at '@'.
            threadScanAsync.Start(new string[] { this.tbDomain.Text + "@" + this.tbUserName.Text, this.tbPassword.Password, keepSilent.ToString() });
        }

        /// <summary>
        /// Runs on a worker thread, so every control access goes through Dispatcher.Invoke. Each
        /// early exit first hides the processing label and re-enables the window, because
        /// ShowProcessing disabled it.
        /// </summary>
        private void CheckGlobalAdminCredentialsAsync(Object credentials)
        {

            Boolean bCredentialsValid = false;
            string[] strCredentials = credentials as string[];

            try
            {

                // The secret is checked for spaces before anything else, so this message takes
                // priority over the client ID checks below.
                if (strCredentials[1].Contains(" "))
                {

                    // The return inside the delegate only ends the delegate; the return after
                    // Invoke is what actually stops the worker thread.
                    this.Dispatcher.Invoke(delegate()
                    {

                        this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                        this.IsEnabled = true;
                        MsgBox.Show(this, "Secret Key cannot contain any spaces. Please provide valid Secret Key and try again.");
                        this.tbPassword.Focus();
                        return;
                    });
                    
                    return;
                }


                // Only add mode rejects a tenant whose marker folder and .dat file already exist;
                // the tenant is taken as the part after the last '@'.
                if (m_bEditMode == false)
                {
                    string checkdomain = strCredentials[0].Split('@').Last();
                    if (CheckIfDomainExists(checkdomain))
                    {

                        this.Dispatcher.Invoke(delegate()
                        {
                            this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                            this.IsEnabled = true;
                            MsgBox.Show(this, "Component with name already exists.");
                            return;
                        });

                        return;
                    }
                }





                string strSecretKey = strCredentials[1]; //get the secret key
                // Split('@') on "abc@contoso" gives ["abc","contoso"]: Last is the tenant and
                // First the client ID. With several '@' signs, only the outermost pieces are kept.
                string strTenantName = strCredentials[0].Split('@').Last(); //get the tenant id from the username
                string strClientID = strCredentials[0].Split('@').First(); //get the client id from the username


                // The client ID is checked after splitting, so spaces typed into the client-ID box
                // are caught here even though the combined string is never shown.
                if (strClientID.Contains(" "))
                {

                    this.Dispatcher.Invoke(delegate()
                    {

                        this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                        this.IsEnabled = true;
                        MsgBox.Show(this, "Client ID cannot contain any spaces. Please provide valid Client ID and try again.");
                        this.tbDomain.Focus();
                        return;
                    });

                    return;
                }

                // An empty client-ID box produces "@contoso", whose First piece is the empty
                // string tested here.
                if (strClientID == "")
                {

                    this.Dispatcher.Invoke(delegate()
                    {

                        this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                        this.IsEnabled = true;
                        MsgBox.Show(this, "Client ID is empty. Please provide valid Client ID and try again.");
                        this.tbDomain.Focus();
                        return;
                    });

                    return;
                }

                if (strSecretKey == "")
                {

                    this.Dispatcher.Invoke(delegate()
                    {

                        this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                        this.IsEnabled = true;
                        MsgBox.Show(this, "Secret Key is empty. Please provide valid Secret Key and try again.");
                        this.tbPassword.Focus();
                        return;
                    });

                    return;
                }



                // Adds TLS 1.2 to the process-wide set of allowed protocols; the |= keeps whatever
                // protocols were already enabled.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                // Client-credential flow from the ADAL library: the authority is the tenant's
                // sign-in endpoint, and the token is requested for the Exchange Online resource
                // with the client ID and secret.
                var authContext = new AuthenticationContext("https://login.windows.net/" + strTenantName);

                ClientCredential clientCreds = new ClientCredential(strClientID, strSecretKey);
                var tokenTask = authContext.AcquireTokenAsync("https://outlook.office365.com", clientCreds);

                // AcquireTokenAsync hands back a task, so authentication errors show up only when
                // Result is read below; this null check covers a missing task only.
                if (tokenTask == null)
                {
                    this.Dispatcher.Invoke(delegate()
                    {
                        this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                        this.IsEnabled = true;
                        MsgBox.Show(this, "Access token error.");
                        return;
                    });

                    return;
                }

                // Result blocks this worker thread until the token arrives; a rejected client ID
                // or secret throws an AggregateException here, and the catch logs its inner
                // exceptions.
                string accessToken = tokenTask.Result.AccessToken;

                // With BasicAuthToOAuthConversion the remote endpoint takes the bearer token as
                // the password of a Basic credential, so the token gets the "Bearer " prefix and
                // is copied into the SecureString that PSCredential requires.
                accessToken = "Bearer " + accessToken;

                SecureString secureAccessToken = new SecureString();
                foreach (var ch in accessToken)
                {
                    secureAccessToken.AppendChar(ch);
                }

                string cmdletServiceUrl = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";
                PSCredential psCreds = new PSCredential(strCredentials[0],
                secureAccessToken);

                // Connects to the remote Exchange PowerShell endpoint over WS-Management using
                // Basic authentication that carries the token; the connection may follow up to 40
                // server redirections.
                WSManConnectionInfo connectInfo = new WSManConnectionInfo(
                                       new Uri(cmdletServiceUrl + "&BasicAuthToOAuthConversion=true"),
                                       "http://schemas.microsoft.com/powershell/Microsoft.Exchange", psCreds);
                connectInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connectInfo.MaximumConnectionRedirectionCount = 40;

                using (var psRunspace = RunspaceFactory.CreateRunspace(connectInfo))
                {
                    psRunspace.Open();
                    using (var psPipeline = psRunspace.CreatePipeline())
                    {
                        // The probe is a minimal Search-UnifiedAuditLog query: if the runspace
                        // opens and the cmdlet runs without throwing, the credentials count as
                        // valid, whatever the query returns.
                        psPipeline.Commands.Add("Search-UnifiedAuditLog");


                        psPipeline.Commands[0].Parameters.Add("ResultSize", 1);
                        // Start and end are the same instant two hours back, and ResultSize is 1,
                        // so the query asks for as little as possible; only whether the call
                        // succeeds matters.
                        psPipeline.Commands[0].Parameters.Add("StartDate", DateTime.Now.ToUniversalTime().AddHours(-2).ToString("MM/dd/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture));
                        psPipeline.Commands[0].Parameters.Add("EndDate", DateTime.Now.ToUniversalTime().AddHours(-2).ToString("MM/dd/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture));
                        psPipeline.Commands[0].Parameters.Add("RecordType", "OneDrive");
                        psPipeline.Invoke();



                        // Reached only when Open and Invoke both completed without throwing.
                        bCredentialsValid = true;

                    }
                }
            }
            catch (Exception ex)
            {

                // Every failure lands here, including network, token and PowerShell errors, and
                // leaves bCredentialsValid false; up to two levels of inner exceptions are logged,
                // plus the first inner exception's stack trace.
                this.WriteErrorLog("In Catch statement :" + ex.Message);
                if (ex.InnerException != null)
                {
                    this.WriteErrorLog("Inner Exception : " + ex.InnerException.Message);
                    if (ex.InnerException.InnerException != null)
                    {
                        this.WriteErrorLog("Inner Exception message : " + ex.InnerException.InnerException.Message);
                    }
                    this.WriteErrorLog("Stack Trace : " + ex.InnerException.StackTrace);
                }
            }


            if (bCredentialsValid == true)
            {


                this.Dispatcher.Invoke(delegate()
                {

                    this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                    this.IsEnabled = true;

                    // keepSilent "False" reports success in a message box; "True" treats success
                    // as completing page 0 and moves on. The comparison ignores case because
                    // bool.ToString yields "False".
                    if (strCredentials[2].Equals("false", StringComparison.OrdinalIgnoreCase))
                    {
                        MsgBox.Show(this, "Valid Credentials.");
                    }
                    else
                    {
                        m_nPageIndex++;
                        SetPageVisibility();
                    }
                    return;
                });
                // The in-progress flag is cleared here, on the success path, after the UI has been
                // updated.
                m_bValidatingCredentials = false;
            }
            else
            {
                // Any failure, including one logged by the catch above, ends with the same general
                // message and a re-enabled window.
                this.Dispatcher.Invoke(delegate()
                {
                    this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                    this.IsEnabled = true;
                    MsgBox.Show(this, "Could not verify credentials. Make sure you are connected to the internet and the credentials provided are valid for a global administrator account.");
                    return;
                });
            }
            return;
        }


        /// <summary>
        /// In-progress flag for a credential check; NextClicked shows its message box only while
        /// this is false.
        /// </summary>
        public bool m_bValidatingCredentials { get; set; }

        //check if domain name has been already added

        private bool CheckIfDomainExists(string domainName)
        {
            // Returns true only when both the "<name>(Office 365)" folder and a .dat file of the
            // same name inside it exist under Common.ExecutionPath; for "contoso" that is
            // contoso(Office 365)\contoso(Office 365).dat, which SaveConfiguration creates. A
            // folder without the .dat file counts as not existing.
            bool result = true;
            var PathToCheck = Common.ExecutionPath;


            // TrimEnd('\\') drops a trailing backslash so joining the path pieces never produces a
            // doubled separator.
            if (System.IO.Directory.Exists(PathToCheck.TrimEnd('\\') + "\\" + domainName + "(Office 365)"))
            {
                if (!System.IO.File.Exists(PathToCheck.TrimEnd('\\') + "\\" + domainName + "(Office 365)" + "\\" + domainName + "(Office 365)" + ".dat"))
                { result = false; }
            }

            else
            { result = false; }

            return result;
        }


        /// <summary>
        /// ShowProgressControl and HideProgressControl change only the label, while ShowProcessing
        /// and HideProcessing also disable and re-enable the whole window. All four go through
        /// Dispatcher.Invoke, which from a worker thread waits for the UI thread to run the action
        /// and on the UI thread runs it directly.
        /// </summary>
        private void ShowProgressControl()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.lblProcessing.Visibility = System.Windows.Visibility.Visible;
            });

        }

        private void HideProgressControl()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
            });

        }


        private void ShowProcessing()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.lblProcessing.Visibility = System.Windows.Visibility.Visible;
                // Disabling the window blocks all input until some path sets IsEnabled back to
                // true.
                this.IsEnabled = false;
            });

        }

        private void HideProcessing()
        {
            this.Dispatcher.Invoke(() =>
            {
                this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                this.IsEnabled = true;
            });

        }


        #endregion

        /// <summary>
        /// The index stops at 0, since the BrowseBack binding reaches here on page 0 too.
        /// </summary>
        private void BackClicked()
        {
            if (m_nPageIndex > 0)
                m_nPageIndex--;
            SetPageVisibility();
        }

        /// <summary>
        /// Validates the current page before moving; pages 0 to 2 advance by one and page 3 saves
        /// and closes. On page 0 validation includes the credential check and feed subscription
        /// calls, which run on the UI thread, so the window stops responding until they return.
        /// </summary>
        private void NextClicked()
        {
            string strErrMsg = string.Empty;
            if (ValidateInputs(true, out strErrMsg))
            {
                // On the audit database page, an existing database needs confirmation; if the
                // existence check cannot connect, it returns false and the wizard moves on without
                // asking.
                if (2 == m_nPageIndex)
                {
                    bool bIsDbExist = false;
                    string strMsg = "";
                    if (IsAuditDbAlreadyExist(cmBoxDatabases.Text, ref bIsDbExist, ref strMsg))
                    {
                        if (bIsDbExist)
                        {
                            if (MsgBox.Show(this, "", "Database already exists.\r\nDo you want to continue?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                            {
                                return;
                            }
                        }
                    }
                }

                // Pages 0 to 2 advance, and the return keeps the save below from running on those
                // pages.
                if (m_nPageIndex < 3)
                {
                    m_nPageIndex++; SetPageVisibility();
                    return;
                }
                else
                {
                    // SaveConfiguration runs before Close so that OnClosed sees the restart flag
                    // it sets.
                    SaveConfiguration();
                    this.Close();
                }
            }
            else
            {
                // While a background credential check is running, the message box is left to that
                // check.
                if (m_bValidatingCredentials == false)
                {
                    MsgBox.Show(this, strErrMsg);
                }
            }
        }

        private void SaveConfiguration()
        {
            // Gathers the UI state into a fresh configuration, writes it to the registry under the
            // tenant's key, creates the marker files and then writes the activity record. Registry
            // and file errors are not caught here, so they reach the caller.
            Office365DomainConfiguration recentConfiguration = new Office365DomainConfiguration();
            //global admin info
            // DomainName = tenant name and GlobalAdminName = client ID, which matches
            // ReadConfigurationFromRegistry.
            recentConfiguration.GlobalAdminInformation.DomainName = this.tbUserName.Text.Trim();
            // Trimming here means the registry key and file names never carry stray spaces, even
            // though page 0 accepted them around the text.
            recentConfiguration.GlobalAdminInformation.GlobalAdminName = this.tbDomain.Text.Trim();
            recentConfiguration.GlobalAdminInformation.GlobalAdminPassword = this.tbPassword.Password;


            // component info
            if (tglBtnAzureAd.IsChecked == true)
            {
                // AzureAD is assigned with = and the others are ORed in, so this check has to stay
                // first: moved later, it would erase flags already set.
                recentConfiguration.ComponentType = ComponentType.AzureAD;
            }
            if (tglBtnOneDrive.IsChecked == true)
            {
                recentConfiguration.ComponentType |= ComponentType.OneDrive;
            }
            if (tglBtnSkypeForBsnss.IsChecked == true)
            {
                recentConfiguration.ComponentType |= ComponentType.Skype;
            }
            if (tglBtnTeams.IsChecked == true)
            {
                recentConfiguration.ComponentType |= ComponentType.Teams;
            }

            // audit database info
            recentConfiguration.AuditSQLServerInformation.SQLServerName = this.tbSqlServerName.Text;
            // Login and password are copied only under SQL authentication; under Windows
            // authentication they stay at the object's defaults.
            recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication = this.rdBtnWinAuth.IsChecked.Value;
            if (rdBtnWinAuth.IsChecked == false)
            {
                recentConfiguration.AuditSQLServerInformation.SQLUserName = this.tbSqlUserName.Text;
                recentConfiguration.AuditSQLServerInformation.SQLPassword = this.tbSqlPassword.Password;
            }
            recentConfiguration.AuditSQLServerInformation.DatabaseName = this.cmBoxDatabases.Text;

            // archive database info
            if (chkBoxArchiveData.IsChecked == true)
            {
                recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase = true;
                // Archive fields are gathered only when archiving is checked; otherwise
                // recentConfiguration keeps its defaults and the archive values are blanked below.
                recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName = this.tbArchiveSqlServerName.Text.Trim();
                recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication = this.rdBtnArchiveWinAuth.IsChecked.Value;
                if (rdBtnArchiveWinAuth.IsChecked == false)
                {
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName = this.tbArchiveSqlUserName.Text.Trim();
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLPassword = this.tbSqlArchivePassword.Password;
                }
                recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName = this.cmBoxArchiveDatabase.Text;

                if (m_ArchiveScheduleFrequency == null)
                {
                    // Used when no schedule dialog was confirmed this session. recentConfiguration
                    // keeps its own object holding the loaded schedule, so the two assignments
                    // below leave m_oldConfiguration's values for SaveConsoleAuditLog to compare.
                    ArchiveScheduleFrequency oldFrequency = m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency;
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleType = oldFrequency.ScheduleType;
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDates = oldFrequency.ScheduleDates;
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDays = oldFrequency.ScheduleDays;
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime = oldFrequency.StartTime;
                }
                else
                {
                    // The confirmed dialog's frequency object replaces the one inside
                    // recentConfiguration, so ArchiveOlderThan and the unit set just below are
                    // written onto m_ArchiveScheduleFrequency itself.
                    recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency = m_ArchiveScheduleFrequency;
                }
                recentConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving = chkBoxArchiveDataDeleteRecords.IsChecked.Value;

                int nDaysOrMonths = 0;
                // Empty or non-numeric text becomes 0; the input and paste handlers restrict this
                // box to digits.
                int.TryParse(this.tbArchiveDaysOrMonths.Text, out nDaysOrMonths);

                recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan = nDaysOrMonths;
                recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths = this.CmBoxArchiveFrequency.Text;
            }

            // Opened with write access. A missing list key is created under its parent, whose path
            // is the text before the last backslash, so only the final "O365DomainsList" level is
            // created.
            RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DefaultRegistryLocation, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            if (regKey == null) // if default registry location is not available, then create it.
            {
                using (RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(DefaultRegistryLocation.Substring(0, DefaultRegistryLocation.LastIndexOf('\\')), RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl))
                {
                    regKey = rk.CreateSubKey("O365DomainsList");
                }
            }

            // Looks for the tenant key ignoring case, so a save reuses the existing key instead of
            // creating a second one with different casing.
            bool bDomainEntryExist = false;
            foreach (string strSubKeyName in regKey.GetSubKeyNames())
            {
                if (strSubKeyName.Equals(recentConfiguration.GlobalAdminInformation.DomainName, StringComparison.OrdinalIgnoreCase))
                {
                    bDomainEntryExist = true; break;
                }
            }
            RegistryKey domainNameKey = null;
            if (bDomainEntryExist)
            {
                domainNameKey = regKey.OpenSubKey(recentConfiguration.GlobalAdminInformation.DomainName, RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            }
            else
            {
                // A new tenant gets its key here; the three subkeys below are then created from
                // scratch.
                domainNameKey = regKey.CreateSubKey(recentConfiguration.GlobalAdminInformation.DomainName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }

            RegistryKey regKeyGlobalAdminInfo = null;
            // GetSubKeyNames().Contains is LINQ's case-sensitive match, but CreateSubKey also
            // opens a key that already exists, so a differently cased existing subkey is still
            // reused rather than duplicated.
            if (!domainNameKey.GetSubKeyNames().Contains("GlobalAdmininfo"))
            {
                regKeyGlobalAdminInfo = domainNameKey.CreateSubKey("GlobalAdmininfo", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                regKeyGlobalAdminInfo = domainNameKey.OpenSubKey("GlobalAdmininfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            }
            // Client ID and encrypted secret under the value names that
            // ReadConfigurationFromRegistry reads back.
            regKeyGlobalAdminInfo.SetValue("m_strClientID", recentConfiguration.GlobalAdminInformation.GlobalAdminName);
            regKeyGlobalAdminInfo.SetValue("m_strSecretValue", Common.EncryptString(recentConfiguration.GlobalAdminInformation.GlobalAdminPassword));

            // SelectedValue.ToString() throws when no plan is selected, and nothing on this path
            // catches it.
            string strSubscriptionType = cmbBoxSubscriptionType.SelectedValue.ToString();
            regKeyGlobalAdminInfo.SetValue("SubscriptionType", strSubscriptionType);
            regKeyGlobalAdminInfo.Close();
            regKeyGlobalAdminInfo.Dispose();
            regKeyGlobalAdminInfo = null;

            // Builds the Component list in the spelling ReadConfigurationFromRegistry parses:
            // AzureAD plus Skype gives "AzureAd,Skype," and TrimEnd removes the trailing comma.
            // Teams, added last, has no comma of its own.
            string strComponents = string.Empty;
            if (recentConfiguration.ComponentType.HasFlag(ComponentType.AzureAD))
            {
                strComponents = "AzureAd,";
            }
            if (recentConfiguration.ComponentType.HasFlag(ComponentType.OneDrive))
            {
                strComponents += "OneDrive,";
            }
            if (recentConfiguration.ComponentType.HasFlag(ComponentType.Skype))
            {
                strComponents += "Skype,";
            }
            if (recentConfiguration.ComponentType.HasFlag(ComponentType.Teams))
            {
                strComponents += "Teams";
            }
            strComponents = strComponents.TrimEnd(',');
            domainNameKey.SetValue("Component", strComponents);

            RegistryKey auditDatabaseInfoRegKey = null;
            // Same open-or-create pattern as GlobalAdmininfo, so edits overwrite values in place.
            if (!domainNameKey.GetSubKeyNames().Contains("Auditdatabaseinfo"))
            {
                auditDatabaseInfoRegKey = domainNameKey.CreateSubKey("Auditdatabaseinfo", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                auditDatabaseInfoRegKey = domainNameKey.OpenSubKey("Auditdatabaseinfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            }
            auditDatabaseInfoRegKey.SetValue("strServerName", recentConfiguration.AuditSQLServerInformation.SQLServerName);
            auditDatabaseInfoRegKey.SetValue("strDBName", recentConfiguration.AuditSQLServerInformation.DatabaseName);
            // Stored as bool text: SQL authentication writes "True" and Windows authentication
            // "False".
            auditDatabaseInfoRegKey.SetValue("strSQLAuthn", (!recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication).ToString());
            // Under Windows authentication the earlier login and password values are left in the
            // key untouched.
            if (!recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication)
            {
                auditDatabaseInfoRegKey.SetValue("strLogin", recentConfiguration.AuditSQLServerInformation.SQLUserName);
                auditDatabaseInfoRegKey.SetValue("strPassword", Common.EncryptString(recentConfiguration.AuditSQLServerInformation.SQLPassword));
            }
            auditDatabaseInfoRegKey.Close();
            auditDatabaseInfoRegKey.Dispose();
            auditDatabaseInfoRegKey = null;

            RegistryKey ArchiveDatabaseInfoRegKey = null;
            if (!domainNameKey.GetSubKeyNames().Contains("ArchiveDatabaseInfo"))
            {
                ArchiveDatabaseInfoRegKey = domainNameKey.CreateSubKey("ArchiveDatabaseInfo", RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            else
            {
                ArchiveDatabaseInfoRegKey = domainNameKey.OpenSubKey("ArchiveDatabaseInfo", RegistryKeyPermissionCheck.ReadWriteSubTree, RegistryRights.FullControl);
            }
            // Archive on: every setting is written, with "1"/"0" flags in the form
            // ReadConfigurationFromRegistry tests for.
            if (recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase == true)
            {
                ArchiveDatabaseInfoRegKey.SetValue("m_bArchiveAuditData", "1");
                ArchiveDatabaseInfoRegKey.SetValue("m_bDelRecDB", recentConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving ? "1" : "0");

                // m_bSQLAuthn uses the same inverted bool text as strSQLAuthn.
                ArchiveDatabaseInfoRegKey.SetValue("m_bSQLAuthn", (!recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication).ToString());
                // The label text is stored exactly as shown, so the next edit session can compare
                // it through m_strOldScheduleFrequencyText.
                ArchiveDatabaseInfoRegKey.SetValue("m_StaticText", lblScheduleFrequency.Text);
                ArchiveDatabaseInfoRegKey.SetValue("m_strDBName", recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName);
                if (!recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication)
                {
                    ArchiveDatabaseInfoRegKey.SetValue("m_strLogin", recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName);
                    ArchiveDatabaseInfoRegKey.SetValue("m_strPassword", Common.EncryptString(recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLPassword));
                }
                // The number and its unit are stored separately and shown side by side when
                // reloaded.
                ArchiveDatabaseInfoRegKey.SetValue("m_strOlder", recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan.ToString());
                ArchiveDatabaseInfoRegKey.SetValue("m_strolderCombo", recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths);

                // Each schedule gets two values: the m_ value is the plain comma list that
                // ReadConfigurationFromRegistry splits back, and the unprefixed value adds tags,
                // ordinal suffixes and the start time.
                string strBaseMonthlyText = string.Empty, strDetailedMonthlyText = string.Empty;
                foreach (string strDate in recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDates)
                {
                    strBaseMonthlyText += strDate + ",";
                    //Maintaining two string variables strBaseMonthlyText and strDetailedMonthlyText
                    //because we have to save the unaltered string,if we try to stored the string with modificaions while
                    //reading it the modifications will be added to the string whenus save it next time,this will create a
                    //lot of duplication of data,we need to have a unmodified data field,while saving too.
                    if (string.IsNullOrEmpty(strDetailedMonthlyText))
                    {
                        strDetailedMonthlyText = "<MONTH_DATES>";
                    }
                    // The ordinal suffix follows the last digit, with 11, 12 and 13 taking "th": 1
                    // gives 1st, 2 gives 2nd, 3 gives 3rd, 21 gives 21st, 22 gives 22nd, 11 gives
                    // 11th, 13 gives 13th and 15 gives 15th.
                    if (strDate.EndsWith("1") && strDate != "11")
                    {
                        strDetailedMonthlyText += strDate + "st, ";

                    }
                    else if (strDate.EndsWith("2") && strDate != "12")
                    {
                        strDetailedMonthlyText += strDate + "nd, ";
                    }
                    else if (strDate.EndsWith("3") && strDate != "13")
                    {
                        strDetailedMonthlyText += strDate + "rd, ";
                    }
                    else
                    {
                        strDetailedMonthlyText += strDate + "th, ";
                    }
                }
                // For dates ["1","15"] and a start time of "10", the detailed value becomes
                // "<MONTH_DATES>1st, 15th, <START_TIME>10" and the base value "1,15". An empty
                // list writes empty strings for both.
                if (!string.IsNullOrEmpty(strDetailedMonthlyText))
                {
                    strDetailedMonthlyText += "<START_TIME>" + recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime;
                }
                strBaseMonthlyText = strBaseMonthlyText.TrimEnd(',');
                ArchiveDatabaseInfoRegKey.SetValue("m_strScheduleMonthly", strBaseMonthlyText);
                ArchiveDatabaseInfoRegKey.SetValue("strScheduleMonthly", strDetailedMonthlyText);
                string strTime = recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime;
                ArchiveDatabaseInfoRegKey.SetValue("m_strScheduleTime", strTime);

                // The weekly list follows the same scheme without suffixes: days ["A","B"] give a
                // base of "A,B" and a detailed value of "<WEAK_DAYS>A,B,<START_TIME>" plus the
                // start time. Both the monthly and weekly values are written, whichever schedule
                // is in use.
                string strBaseDaywiseText = string.Empty, strDetailedDayWiseText = string.Empty;
                foreach (string strDate in recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDays)
                {
                    strBaseDaywiseText += strDate + ",";
                    //The detailed text is generated in the similar manner as we generated for monthly.
                    if (string.IsNullOrEmpty(strDetailedDayWiseText))
                    {
                        strDetailedDayWiseText = "<WEAK_DAYS>";
                    }
                    strDetailedDayWiseText += strDate + ",";
                }
                if (!string.IsNullOrEmpty(strDetailedDayWiseText))
                {
                    strDetailedDayWiseText += "<START_TIME>" + recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime;
                }
                strBaseDaywiseText = strBaseDaywiseText.TrimEnd(',');
                ArchiveDatabaseInfoRegKey.SetValue("m_strScheduleWeekly", strBaseDaywiseText);
                ArchiveDatabaseInfoRegKey.SetValue("strScheduleWeekly", strDetailedDayWiseText);

                // The archive server name goes last, completing the set of values read back in
                // edit mode.
                ArchiveDatabaseInfoRegKey.SetValue("m_strServerName", recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName);

            }
            else
            {
                // Archive off: the flag becomes "0" and the m_ values are blanked; the detailed
                // strScheduleMonthly and strScheduleWeekly values are not touched on this path.
                ArchiveDatabaseInfoRegKey.SetValue("m_bArchiveAuditData", "0");
                ArchiveDatabaseInfoRegKey.SetValue("m_bDelRecDB", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_bSQLAuthn", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_StaticText", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strDBName", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strLogin", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strOlder", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strolderCombo", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strPassword", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strScheduleMonthly", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strScheduleWeekly", "");
                ArchiveDatabaseInfoRegKey.SetValue("m_strServerName", "");
            }
            ArchiveDatabaseInfoRegKey.Close();
            domainNameKey.Close();
            regKey.Close();

            // Creates the "<tenant>(Office 365)" folder and its empty .dat file, the pair
            // CheckIfDomainExists tests for, creating only whichever part is missing.
            if (!System.IO.Directory.Exists(Common.ExecutionPath.TrimEnd('\\') + @"\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)"))
            {
                System.IO.Directory.CreateDirectory(Common.ExecutionPath.TrimEnd('\\') + @"\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)");
                System.IO.File.Create(Common.ExecutionPath.TrimEnd('\\') + @"\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + "\\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + ".dat").Dispose();
            }
            else if (!System.IO.File.Exists(Common.ExecutionPath.TrimEnd('\\') + @"\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + "\\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + ".dat"))
            {
                System.IO.File.Create(Common.ExecutionPath.TrimEnd('\\') + @"\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + "\\" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + ".dat").Dispose();
            }

            // Ensures LBAgent\AddedComps exists under the execution path before the notice file is
            // written.
            if (!System.IO.Directory.Exists(Common.ExecutionPath.TrimEnd('\\') + @"\" + "LBAgent"))
            {
                System.IO.Directory.CreateDirectory(Common.ExecutionPath.TrimEnd('\\') + @"\" + "LBAgent");

            }
            if (!System.IO.Directory.Exists(Common.ExecutionPath.TrimEnd('\\') + @"\" + "LBAgent" + @"\" + "AddedComps"))
            {
                System.IO.Directory.CreateDirectory(Common.ExecutionPath.TrimEnd('\\') + @"\" + "LBAgent" + @"\" + "AddedComps");

            }

            // Each save adds a new GUID-named notice naming the component and its type "O365",
            // written as UTF-16 by Encoding.Unicode; earlier notices are never overwritten.
            string guidValue = System.Guid.NewGuid().ToString();
            string strTextToWrite = "<COMP_NAME>" + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + "</COMP_NAME>\r\n";
            strTextToWrite = strTextToWrite + "<COMP_TYPE>O365</COMP_TYPE>";
            System.IO.File.WriteAllText(Common.ExecutionPath.TrimEnd('\\') + @"\" + "LBAgent" + @"\" + "AddedComps" + "\\" + guidValue + ".txt", strTextToWrite, Encoding.Unicode);
            // The activity record is written last, after the registry and files, so it describes
            // what was actually stored.
            this.SaveConsoleAuditLog(recentConfiguration);
            // Only a newly added tenant asks the parent to restart; OnClosed delivers the request.
            if (!m_bEditMode)
            {
                m_bRestartRequired = true;
            }
        }

        /// <summary>
        /// Read by OnClosed to choose the value posted to the parent window.
        /// </summary>
        private bool m_bRestartRequired { get; set; }

        /// <summary>
        /// Writes one activity record to ActLogs as tagged text with COMPONENT, OPERATION, WHEN and
        /// WHAT parts. Edit mode lists only what differs from m_oldConfiguration, in numbered
        /// sections; add mode lists every setting with "N/A" as the old value.
        /// </summary>
        private void SaveConsoleAuditLog(Office365DomainConfiguration recentConfiguration)
        {
            DateTime now = DateTime.Now;
            string basicText = "<COMPONENT>";
            basicText = basicText + recentConfiguration.GlobalAdminInformation.DomainName + "(Office 365)" + "</COMPONENT>" + Environment.NewLine;

            if (m_bEditMode)
            {
                basicText = basicText + "<OPERATION>Properties Modified</OPERATION>" + Environment.NewLine;
                // Parts are not zero-padded and the hour uses the 24-hour clock, so 9 hours, 5
                // minutes and 3 seconds prints as "9:5:3".
                basicText = basicText + "<WHEN>" + now.Year.ToString() + "/" + now.Month.ToString() + "/" + now.Day.ToString() + " " + now.Hour.ToString() + ":" + now.Minute.ToString() + ":" + now.Second.ToString() + "</WHEN>" + Environment.NewLine;
                basicText = basicText + "<WHAT>Office 365 properties modified with following details : " + Environment.NewLine;


                string strGlobalAdminInfo = string.Empty;
                string strComponentInfo = string.Empty;
                string strDBSettings = string.Empty;
                string strArchiveDBSettings = string.Empty;

                // The admin line prints "clientid@tenant"; the tenant cannot change in edit mode,
                // so only a change of client ID triggers it.
                if (m_oldConfiguration.GlobalAdminInformation.GlobalAdminName != recentConfiguration.GlobalAdminInformation.GlobalAdminName)
                {
                    strGlobalAdminInfo = strGlobalAdminInfo + "\t\t\tGlobal Administrator : " + Environment.NewLine;
                    strGlobalAdminInfo = strGlobalAdminInfo + "\t\t\t\tOld Value : " + m_oldConfiguration.GlobalAdminInformation.GlobalAdminName + "@" + m_oldConfiguration.GlobalAdminInformation.DomainName + Environment.NewLine;
                    strGlobalAdminInfo = strGlobalAdminInfo + "\t\t\t\tNew Value : " + recentConfiguration.GlobalAdminInformation.GlobalAdminName + "@" + recentConfiguration.GlobalAdminInformation.DomainName + Environment.NewLine + Environment.NewLine;
                }
                // Secrets are compared as plain text, but only the fact of a change is recorded,
                // never the values.
                if (m_oldConfiguration.GlobalAdminInformation.GlobalAdminPassword != recentConfiguration.GlobalAdminInformation.GlobalAdminPassword)
                {
                    strGlobalAdminInfo += string.Format("\t\t\tPassword of user '{0}@{1}' changed", recentConfiguration.GlobalAdminInformation.GlobalAdminName, recentConfiguration.GlobalAdminInformation.DomainName) + Environment.NewLine + Environment.NewLine;
                }


                // Whole flag sets are compared, then each side is spelled out. Names after AzureAD
                // carry a leading ", ", so without AzureAD the text starts with ", " and TrimStart
                // removes it: OneDrive alone gives ", OneDrive" and then "OneDrive".
                if (m_oldConfiguration.ComponentType != recentConfiguration.ComponentType)
                {
                    strComponentInfo = strComponentInfo + "\t\t\tComponent(s) Selected : " + Environment.NewLine;

                    string strOldComponentType = string.Empty;
                    if (m_oldConfiguration.ComponentType.HasFlag(ComponentType.AzureAD))
                    {
                        strOldComponentType = "AzureAD";
                    }
                    if (m_oldConfiguration.ComponentType.HasFlag(ComponentType.OneDrive))
                    {
                        strOldComponentType += ", OneDrive";
                    }
                    if (m_oldConfiguration.ComponentType.HasFlag(ComponentType.Skype))
                    {
                        strOldComponentType += ", Skype for Business";
                    }
                    if (m_oldConfiguration.ComponentType.HasFlag(ComponentType.Teams))
                    {
                        strOldComponentType += ", Microsoft Teams";
                    }

                    if (strOldComponentType.StartsWith(","))
                    {
                        strOldComponentType = strOldComponentType.TrimStart(", ".ToCharArray());
                    }

                    strComponentInfo = strComponentInfo + "\t\t\t\tOld Value : " + strOldComponentType + Environment.NewLine;

                    string strNewComponentType = string.Empty;

                    if (recentConfiguration.ComponentType.HasFlag(ComponentType.AzureAD))
                    {
                        strNewComponentType = "AzureAD";
                    }
                    if (recentConfiguration.ComponentType.HasFlag(ComponentType.OneDrive))
                    {
                        strNewComponentType += ", OneDrive";
                    }
                    if (recentConfiguration.ComponentType.HasFlag(ComponentType.Skype))
                    {
                        strNewComponentType += ", Skype for Business";
                    }
                    if (recentConfiguration.ComponentType.HasFlag(ComponentType.Teams))
                    {
                        strNewComponentType += ", Microsoft Teams";
                    }

                    if (strNewComponentType.StartsWith(","))
                    {
                        strNewComponentType = strNewComponentType.TrimStart(", ".ToCharArray());
                    }

                    strComponentInfo = strComponentInfo + "\t\t\t\tNew Value : " + strNewComponentType + Environment.NewLine + Environment.NewLine;

                }


                // Each audit database field that changed adds an old/new pair to the database
                // section; unchanged fields add nothing.
                if (m_oldConfiguration.AuditSQLServerInformation.SQLServerName != recentConfiguration.AuditSQLServerInformation.SQLServerName)
                {
                    strDBSettings = strDBSettings + "\t\t\tSQL Server : " + Environment.NewLine;
                    strDBSettings = strDBSettings + "\t\t\t\tOld Value : " + m_oldConfiguration.AuditSQLServerInformation.SQLServerName + Environment.NewLine;
                    strDBSettings = strDBSettings + "\t\t\t\tNew Value : " + recentConfiguration.AuditSQLServerInformation.SQLServerName + Environment.NewLine + Environment.NewLine;
                }

                // The mode is printed in words from the bool, "Windows Authentication" or "SQL
                // Authentication".
                if (m_oldConfiguration.AuditSQLServerInformation.UseWindowsAuthentication != recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication)
                {
                    strDBSettings = strDBSettings + "\t\t\tAuthentication Mode : " + Environment.NewLine;
                    strDBSettings = strDBSettings + "\t\t\t\tOld Value : " + (m_oldConfiguration.AuditSQLServerInformation.UseWindowsAuthentication ? "Windows Authentication" : "SQL Authentication") + Environment.NewLine;
                    strDBSettings = strDBSettings + "\t\t\t\tNew Value : " + (recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication ? "Windows Authentication" : "SQL Authentication") + Environment.NewLine + Environment.NewLine;
                }

                // User name and password differences are reported only when the new setting uses
                // SQL authentication.
                if (recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication == false)
                {
                    if (m_oldConfiguration.AuditSQLServerInformation.SQLUserName != recentConfiguration.AuditSQLServerInformation.SQLUserName)
                    {
                        strDBSettings = strDBSettings + "\t\t\tUser Name : " + Environment.NewLine;
                        strDBSettings = strDBSettings + "\t\t\t\tOld Value : " + m_oldConfiguration.AuditSQLServerInformation.SQLUserName + Environment.NewLine;
                        strDBSettings = strDBSettings + "\t\t\t\tNew Value : " + recentConfiguration.AuditSQLServerInformation.SQLUserName + Environment.NewLine + Environment.NewLine;
                    }
                    if (m_oldConfiguration.AuditSQLServerInformation.SQLPassword != recentConfiguration.AuditSQLServerInformation.SQLPassword)
                    {
                        strDBSettings += string.Format("\t\t\tPassword of user '{0}' changed", recentConfiguration.AuditSQLServerInformation.SQLUserName) + Environment.NewLine + Environment.NewLine;
                    }
                }

                if (m_oldConfiguration.AuditSQLServerInformation.DatabaseName != recentConfiguration.AuditSQLServerInformation.DatabaseName)
                {
                    strDBSettings = strDBSettings + "\t\t\tDatabase Name : " + Environment.NewLine;
                    // An empty old database name prints as "N/A".
                    strDBSettings = strDBSettings + "\t\t\t\tOld Value : " + (string.IsNullOrEmpty(m_oldConfiguration.AuditSQLServerInformation.DatabaseName) ? "N/A" : m_oldConfiguration.AuditSQLServerInformation.DatabaseName) + Environment.NewLine;
                    strDBSettings = strDBSettings + "\t\t\t\tNew Value : " + recentConfiguration.AuditSQLServerInformation.DatabaseName + Environment.NewLine + Environment.NewLine;
                }

                // The on/off change of archiving is reported on its own, before any of the
                // detailed archive comparisons.
                if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveDatabase != recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase)
                {
                    strArchiveDBSettings = strArchiveDBSettings + "\t\t\tArchive Database Mode :" + Environment.NewLine;
                    strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveDatabase ? "Enabled" : "Disabled") + Environment.NewLine;
                    strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase ? "Enabled" : "Disabled") + Environment.NewLine + Environment.NewLine;
                }

                // Archive details are compared only when archiving is on in the new configuration;
                // switching it off records just the mode change.
                if (recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase)
                {
                    if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName != recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tSQL Server : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (String.IsNullOrEmpty(m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName) ? "N/A" : m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName) + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (String.IsNullOrEmpty(recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName) ? "N/A" : recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName) + Environment.NewLine + Environment.NewLine;
                    }

                    if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication != recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tAuthentication Mode : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication ? "Windows Authentication" : "SQL Authentication") + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication ? "Windows Authentication" : "SQL Authentication") + Environment.NewLine + Environment.NewLine;
                    }
                    if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName != recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tUser Name : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (String.IsNullOrEmpty(m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName) ? "N/A" : m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName) + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (String.IsNullOrEmpty(recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName) ? "N/A" : recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName) + Environment.NewLine + Environment.NewLine;
                    }

                    if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLPassword != recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLPassword)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tSQL Password Changed" + Environment.NewLine + Environment.NewLine;
                    }

                    if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName != recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tDatabase Name : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (String.IsNullOrEmpty(m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName) ? "N/A" : m_oldConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName) + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (String.IsNullOrEmpty(recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName) ? "N/A" : recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName) + Environment.NewLine + Environment.NewLine;
                    }
                    // The schedule is compared through its label text, so confirming a schedule
                    // that produces identical text records nothing.
                    if (m_strOldScheduleFrequencyText != lblScheduleFrequency.Text)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tArchive Schedule : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (String.IsNullOrEmpty(m_strOldScheduleFrequencyText) ? "N/A" : m_strOldScheduleFrequencyText) + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (String.IsNullOrEmpty(lblScheduleFrequency.Text) ? "N/A" : lblScheduleFrequency.Text) + Environment.NewLine + Environment.NewLine;
                    }

                    // The number and its unit are reported together when either one changes, for
                    // example old 30 and new 60 with the same unit.
                    if (m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan != recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan ||
                        m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths != recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tArchive Records Older Than : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan.ToString() + " " + m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan.ToString() + " " + recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths + Environment.NewLine + Environment.NewLine;
                    }

                    if (m_oldConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving != recentConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving)
                    {
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\tDelete records from current database after archiving : " + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tOld Value : " + (m_oldConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving ? "Enabled" : "Disabled") + Environment.NewLine;
                        strArchiveDBSettings = strArchiveDBSettings + "\t\t\t\tNew Value : " + (recentConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving ? "Enabled" : "Disabled") + Environment.NewLine + Environment.NewLine;
                    }
                }

                // Sections are numbered in the order they appear, counting only non-empty ones:
                // with only database and archive changes, they print as 1) and 2). An edit that
                // changes nothing still writes a record with an empty WHAT section.
                int nCount = 1;
                if (!string.IsNullOrEmpty(strGlobalAdminInfo))
                {
                    basicText = basicText + "\t\t\t" + nCount + ") Global Administrator Information" + Environment.NewLine + Environment.NewLine;
                    basicText += strGlobalAdminInfo;
                    nCount++;
                }
                if (!string.IsNullOrEmpty(strComponentInfo))
                {
                    basicText = basicText + "\t\t\t" + nCount + ") Component Configuration" + Environment.NewLine;
                    basicText += strComponentInfo;
                    nCount++;
                }
                if (!string.IsNullOrEmpty(strDBSettings))
                {
                    basicText = basicText + "\t\t\t" + nCount + ") Database Settings" + Environment.NewLine;
                    basicText += strDBSettings;
                    nCount++;
                }
                if (!string.IsNullOrEmpty(strArchiveDBSettings))
                {
                    basicText = basicText + "\t\t\t" + nCount + ") Archive Database Settings" + Environment.NewLine;
                    basicText += strArchiveDBSettings;
                    nCount++;
                }

                basicText += "</WHAT>";

            }
            else
            {
                // Add mode always prints sections 1 to 4 with "N/A" old values; SQL user names
                // appear only under SQL authentication, and archive details only when archiving is
                // on.
                basicText = basicText + "<OPERATION>Added</OPERATION>" + Environment.NewLine;
                basicText = basicText + "<WHEN>" + now.Year.ToString() + "/" + now.Month.ToString() + "/" + now.Day.ToString() + " " + now.Hour.ToString() + ":" + now.Minute.ToString() + ":" + now.Second.ToString() + "</WHEN>" + Environment.NewLine;
                basicText = basicText + "<WHAT>Office 365 added with following details :" + Environment.NewLine;
                //Adding Global Admin Infro
                basicText = basicText + "\t\t\t1) Global Administrator Information" + Environment.NewLine + Environment.NewLine;

                basicText = basicText + "\t\t\tGlobal Administrator : " + Environment.NewLine;
                basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.GlobalAdminInformation.GlobalAdminName + "@" + recentConfiguration.GlobalAdminInformation.DomainName + Environment.NewLine;

                //Adding Component Configuration
                basicText = basicText + "\t\t\t2) Component Configuration" + Environment.NewLine;
                basicText = basicText + "\t\t\tComponent(s) Selected : " + Environment.NewLine;
                basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;

                string strNewComponentType = string.Empty;

                if (recentConfiguration.ComponentType.HasFlag(ComponentType.AzureAD))
                {
                    strNewComponentType = "AzureAD";
                }
                if (recentConfiguration.ComponentType.HasFlag(ComponentType.OneDrive))
                {
                    strNewComponentType += ", OneDrive";
                }
                if (recentConfiguration.ComponentType.HasFlag(ComponentType.Skype))
                {
                    strNewComponentType += ", Skype for Business";
                }
                if (recentConfiguration.ComponentType.HasFlag(ComponentType.Teams))
                {
                    strNewComponentType += ", Microsoft Teams";
                }

                if (strNewComponentType.StartsWith(","))
                {
                    strNewComponentType = strNewComponentType.TrimStart(", ".ToCharArray());
                }


                basicText = basicText + "\t\t\t\tNew Value : " + strNewComponentType + Environment.NewLine;

                //Adding Database Settings
                basicText = basicText + "\t\t\t3) Database Settings" + Environment.NewLine;
                basicText = basicText + "\t\t\tSQL Server :" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.AuditSQLServerInformation.SQLServerName + Environment.NewLine + Environment.NewLine;
                basicText = basicText + "\t\t\tAuthentication Mode :" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tNew Value : " + (recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication ? "Windows Authentication" : "SQL Authentication") + Environment.NewLine + Environment.NewLine;
                if (!recentConfiguration.AuditSQLServerInformation.UseWindowsAuthentication)
                {
                    basicText = basicText + "\t\t\tUser Name : " + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.AuditSQLServerInformation.SQLUserName + Environment.NewLine + Environment.NewLine;
                }
                basicText = basicText + "\t\t\tDatabase Name : " + Environment.NewLine;
                basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.AuditSQLServerInformation.DatabaseName + Environment.NewLine;

                //Adding Archive Settings
                basicText = basicText + "\t\t\t4) Archive Database Settings : " + Environment.NewLine;
                basicText = basicText + "\t\t\tArchive Audit Data : " + Environment.NewLine;
                basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                basicText = basicText + "\t\t\t\tNew Value : " + (recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase ? "Enabled" : "Disabled") + Environment.NewLine + Environment.NewLine;
                if (recentConfiguration.ArchiveDatabaseSetting.ArchiveDatabase)
                {
                    basicText = basicText + "\t\t\tSQL Server :" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLServerName + Environment.NewLine + Environment.NewLine;

                    basicText = basicText + "\t\t\tAuthentication Mode :" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + (recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication ? "Windows Authentication" : "SQL Authentication") + Environment.NewLine + Environment.NewLine;
                    if (!recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.UseWindowsAuthentication)
                    {
                        basicText = basicText + "\t\t\tUser Name : " + Environment.NewLine;
                        basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                        basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.SQLUserName + Environment.NewLine + Environment.NewLine;
                    }
                    basicText = basicText + "\t\t\tDatabase Name : " + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.ArchiveDatabaseSetting.ArchiveSQLServerInformation.DatabaseName + Environment.NewLine + Environment.NewLine;

                    basicText = basicText + "\t\t\tArchive Schedule : " + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + lblScheduleFrequency.Text + Environment.NewLine + Environment.NewLine;
                    basicText = basicText + "\t\t\tArchive Records Older Than : " + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveOlderThan.ToString() + " " + recentConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ArchiveDaysOrMonths + Environment.NewLine + Environment.NewLine;

                    basicText = basicText + "\t\t\tDelete records from current database after archiving : " + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tOld Value : N/A" + Environment.NewLine;
                    basicText = basicText + "\t\t\t\tNew Value : " + (recentConfiguration.ArchiveDatabaseSetting.DeleteRecordsAfterArchiving ? "Enabled" : "Disabled") + Environment.NewLine;
                }

                basicText += "</WHAT>";
            }




            // Each record gets its own GUID file name, so records never overwrite each other;
            // ActLogs is created on first use and the text is written as UTF-16.
            string filename = Common.ExecutionPath + "\\ActLogs" + "\\{" + System.Guid.NewGuid().ToString() + "}.log";
            if (!System.IO.Directory.Exists(Common.ExecutionPath + "\\ActLogs"))
            {
                System.IO.Directory.CreateDirectory(Common.ExecutionPath + "\\ActLogs");
            }

            System.IO.File.WriteAllText(filename, basicText, Encoding.Unicode);
        }

        /// <summary>
        /// Maps a plan display name to its management endpoint by exact, case-sensitive comparison;
        /// an unrecognised name falls back to the enterprise endpoint that strRetURL starts with.
        /// </summary>
        private string GetSubscryptionTypeURL(string cstrSubscryptionType)
        {
            string strRetURL = SUBSCRYPTION_PLAN_TYPE_URL_ENTERPRISE;

            if (cstrSubscryptionType.Equals(SUBSCRYPTION_PLAN_TYPE_ENTERPRISE))
            {
                strRetURL = SUBSCRYPTION_PLAN_TYPE_URL_ENTERPRISE;
            }
            else if (cstrSubscryptionType.Equals(SUBSCRYPTION_PLAN_TYPE_GCC_GOVERNMENT))
            {
                strRetURL = SUBSCRYPTION_PLAN_TYPE_URL_GCC_GOVERNMENT;
            }
            else if (cstrSubscryptionType.Equals(SUBSCRYPTION_PLAN_TYPE_GCC_HIGH_GOVERNMENT))
            {
                strRetURL = SUBSCRYPTION_PLAN_TYPE_URL_GCC_HIGH_GOVERNMENT;
            }
            else if (cstrSubscryptionType.Equals(SUBSCRYPTION_PLAN_TYPE_DOD_GOVERNMENT))
            {
                strRetURL = SUBSCRYPTION_PLAN_TYPE_URL_DOD_GOVERNMENT;
            }

            return strRetURL;
        }

        /// <summary>
        /// Checks tenant, client ID and secret against the management endpoint of the selected plan
        /// through CWebHook.CheckCredential, using the AzureActiveDirectory audit feed. Returns
        /// false with strErrMsg filled on a rejected check or on any exception, including one from
        /// an unset plan selection.
        /// </summary>
        private bool CheckCredentialThroughAccessToken(ref string strErrMsg)
        {
            bool bRetValue = true;
            strErrMsg = "";

            try
            {
                // Tenant comes from tbUserName and client ID from tbDomain, the same crosswise use
                // as everywhere else in this window.
                string strTenantName = this.tbUserName.Text.Trim();
                string strSecretKey = this.tbPassword.Password.Trim();
                string strClientID = this.tbDomain.Text.Trim();
                string strSubscryptionType = this.cmbBoxSubscriptionType.SelectedValue.ToString();
                string strSubscryptionTypeURL = GetSubscryptionTypeURL(strSubscryptionType);
                string strFeedContentType = "Audit.AzureActiveDirectory";

                CWebHook objCWebHook = new CWebHook();

                bRetValue = objCWebHook.CheckCredential(strTenantName, strClientID, strSecretKey, strFeedContentType, strSubscryptionTypeURL, ref strErrMsg);
                if (bRetValue)
                {
                    // The token cache is cleared after a successful check, so later calls start
                    // without the token acquired here.
                    objCWebHook.ClearAuthContextTokenCache();
                }
            }
            catch (Exception ex)
            {
                strErrMsg = ex.Message;
                bRetValue = false;
            }

            return bRetValue;
        }

        /// <summary>
        /// Starts each of the three feeds that is not yet enabled. Returns false when any start
        /// failed, with that failure's message in strErrMsg, and true when every feed is on.
        /// </summary>
        private bool EnableWebHookSubscription(ref string strErrMsg)
        {
            bool bRetValue = true;
            strErrMsg = "";

            try
            {
                string strTenantName = this.tbUserName.Text.Trim();
                string strSecretKey = this.tbPassword.Password.Trim();
                string strClientID = this.tbDomain.Text.Trim();
                string strSubscryptionType = this.cmbBoxSubscriptionType.SelectedValue.ToString();
                string strSubscryptionTypeURL = GetSubscryptionTypeURL(strSubscryptionType);

                string[] arrFeedContentTypes = new string[3] { "Audit.AzureActiveDirectory", "Audit.SharePoint", "Audit.General" };
                CWebHook objCWebHook = new CWebHook();

                foreach (string strFeedContentType in arrFeedContentTypes)
                {
                    // Each feed is checked first, so feeds already running are left alone and only
                    // missing ones are started; a failed start does not stop the loop over the
                    // remaining feeds.
                    if (!(objCWebHook.IsSubscriptionEnabled(strTenantName, strClientID, strSecretKey, strSubscryptionTypeURL, strFeedContentType)))
                    {
                        if (!objCWebHook.StartSubscription(strTenantName, strClientID, strSecretKey, strFeedContentType, strSubscryptionTypeURL, ref strErrMsg))
                            bRetValue = false;
                    }
                    // The cache is cleared after every feed, whether or not a start was needed.
                    objCWebHook.ClearAuthContextTokenCache();
                }
            }
            catch (Exception ex)
            {
                strErrMsg = ex.Message;
                bRetValue = false;
            }

            return bRetValue;
        }

        /// <summary>
        /// Validates the page in m_nPageIndex for the add wizard and returns false with a message
        /// at the first problem, focusing the control at fault. With goingNext false, pages 0 to 2
        /// skip their checks and return false, while page 3 checks regardless.
        /// </summary>
        private bool ValidateInputs(bool goingNext, out string errorOrMsg)
        {
            bool bRetValue = false;
            errorOrMsg = string.Empty;
            switch (m_nPageIndex)
            {
                case 0:
                    if (goingNext)
                    {
                        if (string.IsNullOrEmpty(tbUserName.Text.Trim()))
                        {
                            errorOrMsg = "Please provide valid Tenant Name";
                            tbUserName.Focus();
                            return false;
                        }

                        // The text is trimmed first, so only inner spaces are rejected; leading
                        // and trailing spaces pass here and SaveConfiguration's Trim drops them.
                        if (tbUserName.Text.Trim().Contains(" "))
                        {
                            errorOrMsg = "Tenant Name cannot contain any spaces. Please provide valid Tenant Name";
                            tbUserName.Focus();
                            return false;
                        }

                        if (string.IsNullOrEmpty(tbDomain.Text.Trim()))
                        {
                            errorOrMsg = "Please provide valid Client ID";
                            tbDomain.Focus();
                            return false;
                        }

                        if (tbDomain.Text.Trim().Contains(" "))
                        {
                            errorOrMsg = "Client ID cannot contain any spaces. Please provide valid Client ID";
                            tbDomain.Focus();
                            return false;
                        }

                        if (string.IsNullOrEmpty(tbPassword.Password.Trim()))
                        {
                            errorOrMsg = "Please provide valid Secret Key";
                            tbPassword.Focus();
                            return false;
                        }

                        if (tbPassword.Password.Trim().Contains(" "))
                        {
                            errorOrMsg = "Secret Key cannot contain any spaces. Please provide valid Secret Key";
                            tbPassword.Focus();
                            return false;
                        }

                        // The existence test uses the trimmed tenant name, the same text
                        // SaveConfiguration uses for folder and key names.
                        string strDomainName = tbUserName.Text.Trim();

                        // This handles ADD only. So, strDomainName will always be a new entry. 
                        // Even if user selects existing entry, strDomainName will be regarded as new entry.

                        if (CheckIfDomainExists(strDomainName))//check if domain name has been already added
                        {
                            errorOrMsg = "Component with the name '" + strDomainName + "(Office 365)' already exists. Please provide some other name";
                            return false;
                        }

                        // Clearing the flag lets NextClicked show the message if either call below
                        // fails. Subscriptions are started only after the credentials pass, so a
                        // rejected secret never reaches StartSubscription.
                        m_bValidatingCredentials = false;
                        bool bRetVal = CheckCredentialThroughAccessToken(ref errorOrMsg);
                        if (bRetVal)
                        {
                            bRetVal = EnableWebHookSubscription(ref errorOrMsg);
                        }
                        return bRetVal;

                    }
                    break;
                case 1:
                    if (goingNext)
                    {
                        // == false on a nullable toggle is false for the indeterminate (null)
                        // state, so a null toggle does not count as unchecked and satisfies the
                        // rule.
                        if (tglBtnOneDrive.IsChecked == false &&
                            tglBtnAzureAd.IsChecked == false &&
                            tglBtnSkypeForBsnss.IsChecked == false &&
                            tglBtnTeams.IsChecked == false)
                        {
                            errorOrMsg = "Please select at least one component";
                            break;
                        }

                        bRetValue = true;
                    }
                    break;
                case 2:
                    if (goingNext)
                    {
                        if (string.IsNullOrEmpty(tbSqlServerName.Text.Trim()))
                        {
                            errorOrMsg = "Please provide SQL server name";
                            tbSqlServerName.Focus();
                            return false;
                        }
                        // IsChecked.Value reads the nullable directly, so a null radio state would
                        // throw rather than count as unchecked.
                        if (rdBtnSqlAuth.IsChecked.Value)
                        {
                            if (string.IsNullOrEmpty(tbSqlUserName.Text))
                            {
                                errorOrMsg = "Please provide SQL user name";
                                tbSqlUserName.Focus();
                                return false;
                            }
                            if (string.IsNullOrEmpty(tbSqlPassword.Password.Trim()))
                            {
                                errorOrMsg = "Please provide SQL password";
                                tbSqlPassword.Focus();
                                return false;
                            }
                        }
                        if (string.IsNullOrEmpty(cmBoxDatabases.Text))
                        {
                            errorOrMsg = "Please select database name";
                            cmBoxDatabases.Focus();
                            return false;
                        }

                        // Filled fields are not enough: the page passes only if a connection to
                        // the server opens with the given authentication, and the error text then
                        // comes from TestSqlConnection.
                        return TestSqlConnection(true, ref errorOrMsg); // silent test connection attempt
                    }
                    break;
                case 3:
                    // Page 3 has no goingNext check: with archiving off it always passes, and with
                    // archiving on it always validates.
                    if (chkBoxArchiveData.IsChecked == true)
                    {
                        if (string.IsNullOrEmpty(tbArchiveSqlServerName.Text.Trim()))
                        {
                            errorOrMsg = "Please enter SQL server name.";
                            tbArchiveSqlServerName.Focus();
                            return false;
                        }
                        if (rdBtnArchiveSqlAuth.IsChecked == true)
                        {
                            if (string.IsNullOrEmpty(tbArchiveSqlUserName.Text.Trim()))
                            {
                                errorOrMsg = "Please enter user name.";
                                tbArchiveSqlUserName.Focus();
                                return false;
                            }
                            if (string.IsNullOrEmpty(tbSqlArchivePassword.Password.Trim()))
                            {
                                errorOrMsg = "Please enter password.";
                                tbSqlArchivePassword.Focus();
                                return false;
                            }
                        }

                        // The archive connection is tested before the database, schedule and age
                        // fields, so an unreachable server is reported ahead of any empty field.
                        if (TestArchiveSqlConnection(true, ref errorOrMsg)) // silent test connection attempt
                        {
                            if (string.IsNullOrEmpty(cmBoxArchiveDatabase.Text))
                            {
                                errorOrMsg = "Please select database name.";
                                cmBoxArchiveDatabase.Focus();
                                return false;
                            }
                            if (string.IsNullOrEmpty(lblScheduleFrequency.Text.Trim()))
                            {
                                errorOrMsg = "Please configure the data archiving schedule.";
                                return false;
                            }
                            if (string.IsNullOrEmpty(this.tbArchiveDaysOrMonths.Text.Trim()))
                            {
                                errorOrMsg = "Please enter value for Archive Older Than field.";
                                tbArchiveDaysOrMonths.Focus();
                                return false;
                            }
                        }
                        else
                        {
                            // On a failed connection, errorOrMsg already holds
                            // TestArchiveSqlConnection's description.
                            return false;
                        }

                        bRetValue = true;
                    }
                    else
                    {
                        bRetValue = true;
                    }
                    break;
            }
            return bRetValue;
        }

        /// <summary>
        /// Returns false only when the connection test fails, copying its message into strErrMsg;
        /// otherwise it lists sys.databases and sets bIsDbExist when a name matches exactly, case
        /// included.
        /// </summary>
        private bool IsAuditDbAlreadyExist(string strDBName, ref bool bIsDbExist, ref string strErrMsg)
        {
            bool bRetVal = true;
            bIsDbExist = false;
            string strErrorMsg = string.Empty;

            if (TestSqlConnection(true, ref strErrorMsg)) // silent test connection attempt
            {
                using (SqlConnection _msSqlConnection = new SqlConnection(BuildConnectionString(false)))
                {
                    using (SqlDataAdapter _cmd = new SqlDataAdapter("Select Name from sys.databases", _msSqlConnection))
                    {
                        _msSqlConnection.Open();
                        using (DataTable _dtable = new DataTable())
                        {
                            _cmd.Fill(_dtable);
                            foreach (DataRow dr in _dtable.Rows)
                            {
                                // Plain string equality, so "Audit" and "audit" count as different
                                // names here even where the server treats them alike.
                                if (strDBName == dr[0].ToString())
                                {
                                    bIsDbExist = true;
                                    break;
                                }
                            }
                            _dtable.Dispose();
                        }


                        _cmd.Dispose();

                    }

                    _msSqlConnection.Close();
                    _msSqlConnection.Dispose();
                }
            }
            else
            {
                bRetVal = false;
                strErrMsg = strErrorMsg;
            }

            return bRetVal;
        }

        /// <summary>
        /// Page-number overload used by the edit-mode completion handler for pages 1 to 3, with the
        /// same rules as the Next-button version but different wording on page 0. For page 0 it
        /// starts the background check and returns false immediately; the outcome arrives later
        /// through CheckGlobalAdminCredentialsAsync.
        /// </summary>
        private bool ValidateInputs(int nPageIndex, out string errorOrMsg)
        {
            bool bRetValue = false;
            errorOrMsg = string.Empty;

            switch (nPageIndex)
            {
                case 0:
                    if (string.IsNullOrEmpty(tbUserName.Text.Trim()))
                    {
                        errorOrMsg = "Please provide valid User Name"; tbUserName.Focus();
                        return false;
                    }
                    if (string.IsNullOrEmpty(tbDomain.Text.Trim()))
                    {
                        errorOrMsg = "Please provide valid domain name"; tbDomain.Focus();
                        return false;
                    }

                    if (string.IsNullOrEmpty(tbPassword.Password.Trim()))
                    {
                        errorOrMsg = "Please provide valid password"; tbPassword.Focus();
                        return false;
                    }

                    // The background thread reports through the Dispatcher, so this return value
                    // carries no result from the check.
                    CheckGlobalAdminCredentials(true);

                    return false;
                case 1:
                    if (tglBtnOneDrive.IsChecked == false &&
                            tglBtnAzureAd.IsChecked == false &&
                            tglBtnSkypeForBsnss.IsChecked == false &&
                            tglBtnTeams.IsChecked == false)
                    {
                        errorOrMsg = "Please select at least one component";
                        break;
                    }
                    bRetValue = true;
                    break;
                case 2:
                    if (string.IsNullOrEmpty(tbSqlServerName.Text.Trim()))
                    {
                        errorOrMsg = "Please provide SQL server name";
                        tbSqlServerName.Focus();
                        return false;
                    }
                    if (rdBtnSqlAuth.IsChecked.Value)
                    {
                        if (string.IsNullOrEmpty(tbSqlUserName.Text))
                        {
                            errorOrMsg = "Please provide SQL user name";
                            tbSqlUserName.Focus();
                            return false;
                        }
                        if (string.IsNullOrEmpty(tbSqlPassword.Password.Trim()))
                        {
                            errorOrMsg = "Please provide SQL password";
                            tbSqlPassword.Focus();
                            return false;
                        }
                    }
                    if (string.IsNullOrEmpty(cmBoxDatabases.Text))
                    {
                        errorOrMsg = "Please select database name";
                        cmBoxDatabases.Focus();
                        return false;
                    }

                    // Unlike the first overload, no goingNext flag guards this page, so every call
                    // tests the connection.
                    return TestSqlConnection(true, ref errorOrMsg); // silent test connection attempt
                case 3:
                    if (chkBoxArchiveData.IsChecked == true)
                    {
                        if (string.IsNullOrEmpty(tbArchiveSqlServerName.Text.Trim()))
                        {
                            errorOrMsg = "Please enter SQL server name.";
                            tbArchiveSqlServerName.Focus();
                            return false;
                        }
                        if (rdBtnArchiveSqlAuth.IsChecked == true)
                        {
                            if (string.IsNullOrEmpty(tbArchiveSqlUserName.Text.Trim()))
                            {
                                errorOrMsg = "Please enter user name.";
                                tbArchiveSqlUserName.Focus();
                                return false;
                            }
                            if (string.IsNullOrEmpty(tbSqlArchivePassword.Password.Trim()))
                            {
                                errorOrMsg = "Please enter password.";
                                tbSqlArchivePassword.Focus();
                                return false;
                            }
                        }

                        if (TestArchiveSqlConnection(true, ref errorOrMsg)) // silent test connection attempt
                        {
                            if (string.IsNullOrEmpty(cmBoxArchiveDatabase.Text))
                            {
                                errorOrMsg = "Please select database name.";
                                cmBoxArchiveDatabase.Focus();
                                return false;
                            }
                            if (string.IsNullOrEmpty(lblScheduleFrequency.Text.Trim()))
                            {
                                errorOrMsg = "Please configure the data archiving schedule.";
                                return false;
                            }
                            if (string.IsNullOrEmpty(this.tbArchiveDaysOrMonths.Text.Trim()))
                            {
                                errorOrMsg = "Please enter value for Archive Older Than field.";
                                tbArchiveDaysOrMonths.Focus();
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }

                        bRetValue = true;
                    }
                    else
                    {
                        bRetValue = true;
                    }
                    break;
            }
            return bRetValue;
        }





        /// <summary>
        /// Opens and closes one connection to the archive server from BuildConnectionString(true).
        /// Success returns true and, unless keepSilent, shows a message; any exception returns
        /// false with a description naming the server and, under SQL authentication, the user name,
        /// never the password.
        /// </summary>
        private bool TestArchiveSqlConnection(bool keepSilent, ref string errorString)
        {
            string connectionString = BuildConnectionString(true);
            try
            {
                bool success = false;
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    sqlConnection.Close();
                    success = true;
                }
                if (success)
                {
                    if (!keepSilent)
                    {
                        MsgBox.Show(this, "Test connection successful.");
                    }
                    return true;
                }
            }
            catch
            {
                // The catch rebuilds the text from the controls rather than from the exception, so
                // the underlying SQL error is not shown.
                if (rdBtnArchiveWinAuth.IsChecked.Value)
                {
                    errorString = "Failed to connect to SQL server : " + this.tbArchiveSqlServerName.Text.Trim();
                }
                else
                {
                    errorString = "Failed to connect to SQL server : " + this.tbArchiveSqlServerName.Text.Trim() + Environment.NewLine + "Login Details : " + Environment.NewLine +
                        "SQL Server : " + this.tbArchiveSqlServerName.Text.Trim() + Environment.NewLine +
                        "User Name : " + this.tbArchiveSqlUserName.Text.Trim();
                }
            }
            return false;
        }

        /// <summary>
        /// Shows only the page for m_nPageIndex and sets the controls that depend on it: Back is
        /// disabled on page 0, and on page 3 the archive controls follow the archive checkbox by
        /// the same rules chkBoxArchiveData_Checked applies. An index outside 0 to 3 changes no
        /// page.
        /// </summary>
        private void SetPageVisibility()
        {

            switch (m_nPageIndex)
            {
                case 0:
                    btnBack.IsEnabled = false;
                    brdrBack.BorderBrush = Brushes.DarkGray;
                    page0.Visibility = Visibility.Visible;
                    page1.Visibility = Visibility.Hidden;
                    page2.Visibility = Visibility.Hidden;
                    page3.Visibility = Visibility.Hidden;
                    // Focus goes to the tenant box in add mode and to the client-ID box in edit
                    // mode, where the tenant box is disabled.
                    if (!m_bEditMode)
                    {
                        tbUserName.Focus();
                    }
                    if (m_bEditMode)
                    {
                        tbDomain.Focus();
                    }

                    break;
                case 1:
                    btnBack.IsEnabled = true;
                    // Enabled borders use one opaque ARGB color and disabled ones DarkGray, here
                    // and in the archive blocks below.
                    brdrBack.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                    page0.Visibility = Visibility.Hidden;
                    page1.Visibility = Visibility.Visible;
                    page2.Visibility = Visibility.Hidden;
                    page3.Visibility = Visibility.Hidden;
                    break;
                case 2:
                    btnBack.IsEnabled = true;
                    brdrBack.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                    page0.Visibility = Visibility.Hidden;
                    page1.Visibility = Visibility.Hidden;
                    page2.Visibility = Visibility.Visible;
                    page3.Visibility = Visibility.Hidden;
                    tbSqlServerName.Focus();
                    // The login fields are re-synchronised with the SQL-authentication button each
                    // time this page is shown.
                    tbSqlUserName.IsEnabled = rdBtnSqlAuth.IsChecked.Value;
                    tbSqlPassword.IsEnabled = rdBtnSqlAuth.IsChecked.Value;
                    break;
                case 3:
                    page0.Visibility = Visibility.Hidden;
                    page1.Visibility = Visibility.Hidden;
                    page2.Visibility = Visibility.Hidden;
                    page3.Visibility = Visibility.Visible;

                    tbArchiveSqlServerName.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    btnArchiveBrowseSql.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    rdBtnArchiveSqlAuth.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    rdBtnArchiveWinAuth.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    // User name and password need both archiving and SQL authentication to be
                    // enabled.
                    tbArchiveSqlUserName.IsEnabled = chkBoxArchiveData.IsChecked.Value && rdBtnArchiveSqlAuth.IsChecked.Value;
                    tbSqlArchivePassword.IsEnabled = chkBoxArchiveData.IsChecked.Value && rdBtnArchiveSqlAuth.IsChecked.Value;
                    btnTestSqlArchiveConnection.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    cmBoxArchiveDatabase.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    btnArchiveSchdWeekly.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    btnArchiveSchdMonthly.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    this.tbArchiveDaysOrMonths.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    this.CmBoxArchiveFrequency.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    chkBoxArchiveDataDeleteRecords.IsEnabled = chkBoxArchiveData.IsChecked.Value;
                    if (chkBoxArchiveData.IsChecked.Value == false)
                    {
                        brdrbtnArchiveBrowseSql.BorderBrush = Brushes.DarkGray;
                        brdrbtnTestSqlArchiveConnection.BorderBrush = Brushes.DarkGray;
                        brdrCmBoxArchiveDatabase.BorderBrush = Brushes.DarkGray;
                        brdrCmBoxArchiveFrequency.BorderBrush = Brushes.DarkGray;
                        brdrbtnArchiveSchdWeekly.BorderBrush = Brushes.DarkGray;
                        brdrbtnArchiveSchdMonthly.BorderBrush = Brushes.DarkGray;
                    }
                    else
                    {
                        brdrbtnArchiveBrowseSql.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                        brdrbtnTestSqlArchiveConnection.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                        brdrCmBoxArchiveDatabase.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                        brdrCmBoxArchiveFrequency.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                        brdrbtnArchiveSchdWeekly.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                        brdrbtnArchiveSchdMonthly.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                    }
                    break;
            }

            // Page 3 is the last one, so the forward button reads Finish and NextClicked saves
            // instead of advancing.
            if (m_nPageIndex == 3)
            {
                btnNext.Content = "Finish";
            }
            else
            {
                btnNext.Content = "Next >";
            }
        }

        private void CancelClicked()
        {
            this.Close();
        }

        private void OnCloseExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Raises and activates the parent window, then posts it the result message with wParam 2
        /// after a new tenant was saved, or 1 otherwise. PostMessage queues the message without
        /// waiting, so closing goes on at once.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            SwitchToThisWindow(m_intPtrParent, true);
            // With SWP_NOSIZE and SWP_NOMOVE the zero position and size are ignored, so the parent
            // only moves to the top of the Z order and is shown.
            SetWindowPos(m_intPtrParent, HWND_TOP, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_SHOWWINDOW);
            if (m_bRestartRequired)
            {
                PostMessage(m_intPtrParent, 1524, new IntPtr(2), IntPtr.Zero);//1524 is a free message id.To pass the application restart state.
            }
            else
            {
                PostMessage(m_intPtrParent, 1524, new IntPtr(1), IntPtr.Zero);//1524 is a free message id.To pass the application restart state.
            }

            // base.OnClosed raises the Closed event, so any subscribers run after the parent has
            // been notified.
            base.OnClosed(e);
        }

        /// <summary>
        /// Opens the server picker modally; the callback below decides which server box receives
        /// the chosen name.
        /// </summary>
        private void btnBrowseSql_Click(object sender, RoutedEventArgs e)
        {
            EnumerateSqlInstance objEnumSqlInstance = new EnumerateSqlInstance();
            objEnumSqlInstance.Owner = this;
            objEnumSqlInstance.ServerSelectedAndClosed += new EnumerateSqlInstance.ServerSelectedDelegate(ObjEnumSqlInstance_ServerSelectedAndClosed);
            objEnumSqlInstance.ShowDialog();
        }

        private void ObjEnumSqlInstance_ServerSelectedAndClosed(ServerSelectedArgs e)
        {
            // On page 2 the name goes to the audit server box and on any other page to the archive
            // server box; nothing changes if the dialog closed without a selection.
            if (e.ServerSelected)
            {
                if (m_nPageIndex == 2)
                {
                    tbSqlServerName.Text = e.ServerName;
                }
                else
                {
                    tbArchiveSqlServerName.Text = e.ServerName;
                }
            }
        }

        /// <summary>
        /// The login fields follow the SQL-authentication button; any exception from reading the
        /// controls is ignored, leaving the fields as they were.
        /// </summary>
        private void rdBtnWinAuth_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                tbSqlUserName.IsEnabled = this.rdBtnSqlAuth.IsChecked.Value;
                tbSqlPassword.IsEnabled = this.rdBtnSqlAuth.IsChecked.Value;
            }
            catch { }
        }

        /// <summary>
        /// Enables or disables every archive control together with the checkbox and greys their
        /// borders when off. The page 3 block of SetPageVisibility applies the same rules, so the
        /// two must change together.
        /// </summary>
        private void chkBoxArchiveData_Checked(object sender, RoutedEventArgs e)
        {
            tbArchiveSqlServerName.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            btnArchiveBrowseSql.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            rdBtnArchiveSqlAuth.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            rdBtnArchiveWinAuth.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            tbArchiveSqlUserName.IsEnabled = chkBoxArchiveData.IsChecked.Value && rdBtnArchiveSqlAuth.IsChecked.Value;
            tbSqlArchivePassword.IsEnabled = chkBoxArchiveData.IsChecked.Value && rdBtnArchiveSqlAuth.IsChecked.Value;
            btnTestSqlArchiveConnection.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            cmBoxArchiveDatabase.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            btnArchiveSchdWeekly.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            btnArchiveSchdMonthly.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            this.tbArchiveDaysOrMonths.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            this.CmBoxArchiveFrequency.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            chkBoxArchiveDataDeleteRecords.IsEnabled = chkBoxArchiveData.IsChecked.Value;
            if (chkBoxArchiveData.IsChecked.Value == false)
            {
                brdrbtnArchiveBrowseSql.BorderBrush = Brushes.DarkGray;
                brdrbtnTestSqlArchiveConnection.BorderBrush = Brushes.DarkGray;
                brdrCmBoxArchiveDatabase.BorderBrush = Brushes.DarkGray;
                brdrCmBoxArchiveFrequency.BorderBrush = Brushes.DarkGray;
                brdrbtnArchiveSchdWeekly.BorderBrush = Brushes.DarkGray;
                brdrbtnArchiveSchdMonthly.BorderBrush = Brushes.DarkGray;
            }
            else
            {
                brdrbtnArchiveBrowseSql.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                brdrbtnTestSqlArchiveConnection.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                brdrCmBoxArchiveDatabase.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                brdrCmBoxArchiveFrequency.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                brdrbtnArchiveSchdWeekly.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
                brdrbtnArchiveSchdMonthly.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 46, 152, 212));
            }
        }

        /// <summary>
        /// Edit-mode test: checks the three credential fields, then validates the credentials and,
        /// if they pass, starts any missing audit feeds, so a test can also change the
        /// subscriptions. The outcome is shown either way.
        /// </summary>
        private void btnTestCrdentials_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateControlInputs())
            {
                return;
            }

            string strErrMsg = "";
            bool bRetVal;

            bRetVal = CheckCredentialThroughAccessToken(ref strErrMsg);
            if (bRetVal)
            {
                bRetVal = EnableWebHookSubscription(ref strErrMsg);
            }

            if (bRetVal)
            {
                strErrMsg = "Valid Credentials";
                MsgBox.Show(this, strErrMsg);
            }
            else
            {
                MsgBox.Show(this, strErrMsg);
            }
        }

        private void btnHelpShow_Click(object sender, RoutedEventArgs e)
        {
            HelpWindow objHelpWnd = new HelpWindow();
            objHelpWnd.Owner = this;
            objHelpWnd.ShowDialog();
        }

        /// <summary>
        /// DragMove requires the left button to be held down, which the ChangedButton check
        /// ensures; any left press on the window's surface starts a drag.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Checks the fields the connection needs, then runs a non-silent test that reports success
        /// itself, so only a failure message is shown here.
        /// </summary>
        private void btnTestSqlConnection_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbSqlServerName.Text))
            {
                MsgBox.Show(this, "Please provide SQL server name");
                return;
            }
            if (this.rdBtnSqlAuth.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(tbSqlUserName.Text))
                {
                    MsgBox.Show(this, "Please provide SQL server user name");
                    return;
                }
                if (string.IsNullOrEmpty(tbSqlPassword.Password))
                {
                    MsgBox.Show(this, "Please provide SQL server password");
                    return;
                }
            }
            string errorString = string.Empty;
            if (!TestSqlConnection(false, ref errorString))
            {
                MsgBox.Show(this, errorString);
            }
        }

        /// <summary>
        /// Same open-and-close probe as TestArchiveSqlConnection, but for the audit server through
        /// BuildConnectionString(false); its failure text names the server and, under SQL
        /// authentication, the user name.
        /// </summary>
        private bool TestSqlConnection(bool keepSilent, ref string errorString)
        {
            string connectionString = BuildConnectionString(false);
            try
            {
                bool success = false;
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();
                    sqlConnection.Close();
                    success = true;
                }
                if (success)
                {
                    if (!keepSilent)
                    {
                        MsgBox.Show(this, "Test connection successful.");
                    }
                    return true;
                }
            }
            catch
            {
                if (rdBtnWinAuth.IsChecked.Value)
                {
                    errorString = "Failed to connect to SQL server : " + this.tbSqlServerName.Text.Trim();
                }
                else
                {
                    errorString = "Failed to connect to SQL server : " + this.tbSqlServerName.Text.Trim() + Environment.NewLine + "Login Details : " + Environment.NewLine +
                        "SQL Server : " + this.tbSqlServerName.Text.Trim() + Environment.NewLine +
                        "User Name : " + this.tbSqlUserName.Text;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the connection string for the archive server (ArchiveSql true) or the audit
        /// server from the current controls. Under Windows authentication the builder's "Integrated
        /// Security=True" is rewritten, so "Data Source=srv;Integrated Security=True" becomes "Data
        /// Source=srv;Integrated Security=SSPI"; SqlClient reads both forms as Windows
        /// authentication.
        /// </summary>
        private string BuildConnectionString(bool ArchiveSql)
        {
            SqlConnectionStringBuilder connectionString = new SqlConnectionStringBuilder();
            string strConnString = string.Empty;

            if (ArchiveSql == true)
            {
                connectionString.DataSource = this.tbArchiveSqlServerName.Text.Trim();
                if (rdBtnArchiveWinAuth.IsChecked.Value)
                {
                    connectionString.IntegratedSecurity = true;
                    strConnString = connectionString.ConnectionString;
                    strConnString = strConnString.Replace("Integrated Security=True", "Integrated Security=SSPI");
                }
                else
                {
                    connectionString.UserID = tbArchiveSqlUserName.Text.Trim();
                    connectionString.Password = tbSqlArchivePassword.Password;
                    // Under SQL authentication the builder's output is returned unchanged, with
                    // user ID and password included.
                    strConnString = connectionString.ConnectionString;
                }
            }
            else
            {
                connectionString.DataSource = this.tbSqlServerName.Text.Trim();
                if (rdBtnWinAuth.IsChecked.Value)
                {
                    connectionString.IntegratedSecurity = true;
                    strConnString = connectionString.ConnectionString;
                    strConnString = strConnString.Replace("Integrated Security=True", "Integrated Security=SSPI");
                }
                else
                {
                    connectionString.UserID = tbSqlUserName.Text;
                    connectionString.Password = tbSqlPassword.Password;
                    strConnString = connectionString.ConnectionString;
                }
            }

            return strConnString;
        }

        /// <summary>
        /// Checks the archive connection fields, focusing the first empty one, then runs a
        /// non-silent test that reports success itself.
        /// </summary>
        private void btnTestSqlArchiveConnection_Click(object sender, RoutedEventArgs e)
        {
            string errorString = string.Empty;

            if (string.IsNullOrEmpty(tbArchiveSqlServerName.Text))
            {
                MsgBox.Show(this, "Please provide SQL server name");
                tbArchiveSqlServerName.Focus();
                return;
            }
            if (rdBtnArchiveSqlAuth.IsChecked == true)
            {
                if (string.IsNullOrEmpty(tbArchiveSqlUserName.Text))
                {
                    MsgBox.Show(this, "Please provide SQL server user name");
                    tbArchiveSqlUserName.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(tbSqlArchivePassword.Password))
                {
                    MsgBox.Show(this, "Please provide SQL server password");
                    tbSqlArchivePassword.Focus();
                    return;
                }
            }

            if (!TestArchiveSqlConnection(false, ref errorString))
            {
                MsgBox.Show(this, errorString);
            }
        }

        /// <summary>
        /// Populate Audit database names in combo box
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cmBoxDatabases_DropDownOpened(object sender, EventArgs e)
        {
            // Fills the audit database list from sys.databases each time it opens. Items.Clear
            // comes first so that repeated openings do not duplicate entries, and a failed silent
            // connection test shows its error instead.
            string errorString = string.Empty;

            if (TestSqlConnection(true, ref errorString))// silent test connection attempt
            {
                using (SqlConnection _msSqlConnection = new SqlConnection(BuildConnectionString(false)))
                {
                    using (SqlDataAdapter _cmd = new SqlDataAdapter("Select Name from sys.databases", _msSqlConnection))
                    {
                        _msSqlConnection.Open();
                        using (DataTable _dtable = new DataTable())
                        {
                            _cmd.Fill(_dtable);
                            cmBoxDatabases.Items.Clear();
                            foreach (DataRow dr in _dtable.Rows)
                            {
                                cmBoxDatabases.Items.Add(dr[0].ToString());
                            }
                            _dtable.Dispose();
                        }


                        _cmd.Dispose();
                    }

                    _msSqlConnection.Close();
                    _msSqlConnection.Dispose();
                }
            }
            else
            {
                MsgBox.Show(this, errorString);
            }
        }

        /// <summary>
        /// Typed text is accepted only if every character is a digit. Pasted text is handled by the
        /// paste handler below, because PreviewTextInput does not see pastes.
        /// </summary>
        private void tbArchiveDaysOrMonths_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !IsNumberAllowed(e.Text);
        }

        /// <summary>
        /// The regex finds any run of non-digits, and the result is its absence: "30" passes, "3a"
        /// and "-5" fail, and an empty string passes.
        /// </summary>
        private static bool IsNumberAllowed(string text)
        {
            Regex regex = new Regex("[^0-9]+");
            return !regex.IsMatch(text);
        }

        /// <summary>
        /// Pasted text must also be all digits, and non-text clipboard data is refused outright.
        /// </summary>
        private void tbArchiveDaysOrMonths_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));
                if (!IsNumberAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }

        /// <summary>
        /// Seeds the monthly dialog from the schedule confirmed earlier in this session, otherwise
        /// in edit mode from the loaded one, otherwise empty. On confirmation the result replaces
        /// m_ArchiveScheduleFrequency and the label is rebuilt.
        /// </summary>
        private void btnArchiveSchdMonthly_Click(object sender, RoutedEventArgs e)
        {
            ScheduleMonthly schdMonthlyWindow = null;
            if (this.m_bEditMode && m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency != null && m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDates != null)
            {
                if (m_ArchiveScheduleFrequency == null)
                {
                    schdMonthlyWindow = new ScheduleMonthly(m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDates, m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime);
                }
                else
                {
                    schdMonthlyWindow = new ScheduleMonthly(m_ArchiveScheduleFrequency.ScheduleDates, m_ArchiveScheduleFrequency.StartTime);
                }
            }
            else
            {
                schdMonthlyWindow = new ScheduleMonthly();
            }

            schdMonthlyWindow.Owner = this;
            schdMonthlyWindow.ShowDialog();

            if (schdMonthlyWindow.ValueAvailable)
            {
                m_ArchiveScheduleFrequency = schdMonthlyWindow.ArchiveFrequency;
                string strFrequencyText = "Archive data on ";
                // Uses the same ordinal rule as SaveConfiguration: dates ["1","22"] with a start
                // time of "10" give "Archive data on 1st, 22nd of every month at 10:00", because
                // Trim and TrimEnd remove the final ", ".
                foreach (string strDate in m_ArchiveScheduleFrequency.ScheduleDates)
                {
                    if (strDate.EndsWith("1") && strDate != "11")
                    {
                        strFrequencyText += strDate + "st, ";

                    }
                    else if (strDate.EndsWith("2") && strDate != "12")
                    {
                        strFrequencyText += strDate + "nd, ";
                    }
                    else if (strDate.EndsWith("3") && strDate != "13")
                    {
                        strFrequencyText += strDate + "rd, ";
                    }
                    else
                    {
                        strFrequencyText += strDate + "th, ";
                    }
                }
                strFrequencyText = strFrequencyText.Trim().TrimEnd(',');
                strFrequencyText = strFrequencyText + " of every month at " + m_ArchiveScheduleFrequency.StartTime + ":00";

                lblScheduleFrequency.Text = strFrequencyText;
            }
            schdMonthlyWindow = null;
        }

        /// <summary>
        /// Weekly counterpart with the same seeding order, producing "Archive data on every "
        /// followed by the days joined with ", ", then " at " with the start time and ":00". Both
        /// dialogs share m_ArchiveScheduleFrequency, so confirming one replaces a schedule set
        /// through the other.
        /// </summary>
        private void btnArchiveSchdWeekly_Click(object sender, RoutedEventArgs e)
        {
            ScheduleWeekly schdWeeklyWindow = new ScheduleWeekly();
            if (m_bEditMode && m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency != null && m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDays != null)
            {
                if (m_ArchiveScheduleFrequency == null)
                {
                    schdWeeklyWindow = new ScheduleWeekly(m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.ScheduleDays, m_oldConfiguration.ArchiveDatabaseSetting.ArchiveFrequency.StartTime);
                }
                else
                {
                    schdWeeklyWindow = new ScheduleWeekly(m_ArchiveScheduleFrequency.ScheduleDays, m_ArchiveScheduleFrequency.StartTime);
                }
            }
            else
            {
                schdWeeklyWindow = new ScheduleWeekly();
            }

            schdWeeklyWindow.Owner = this;
            schdWeeklyWindow.ShowDialog();
            // If the dialog closed without a confirmed value, the previous schedule and label stay
            // as they were.
            if (schdWeeklyWindow.ValueAvailable)
            {
                m_ArchiveScheduleFrequency = schdWeeklyWindow.ArchiveFrequency;
                string strFrequencyText = "Archive data on every ";
                foreach (string strDate in m_ArchiveScheduleFrequency.ScheduleDays)
                {
                    strFrequencyText = strFrequencyText + strDate + ", ";
                }
                strFrequencyText = strFrequencyText.Trim().TrimEnd(',');
                strFrequencyText = strFrequencyText + " at " + m_ArchiveScheduleFrequency.StartTime + ":00";

                lblScheduleFrequency.Text = strFrequencyText;
            }
            schdWeeklyWindow = null;
        }

        private void rdBtnArchiveSqlAuth_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                tbArchiveSqlUserName.IsEnabled = this.rdBtnArchiveSqlAuth.IsChecked.Value;
                tbSqlArchivePassword.IsEnabled = this.rdBtnArchiveSqlAuth.IsChecked.Value;
            }
            catch { }
        }

        /// <summary>
        /// Checks the archive connection fields, focusing the first empty one, then lists the
        /// archive server's databases the same way the audit list is filled.
        /// </summary>
        private void cmBoxArchiveDatabase_DropDownOpened(object sender, EventArgs e)
        {
            string errorString = string.Empty;

            if (string.IsNullOrEmpty(tbArchiveSqlServerName.Text))
            {
                MsgBox.Show(this, "Please provide SQL server name");
                tbArchiveSqlServerName.Focus();
                return;
            }
            if (rdBtnArchiveSqlAuth.IsChecked == true)
            {
                if (string.IsNullOrEmpty(tbArchiveSqlUserName.Text))
                {
                    MsgBox.Show(this, "Please provide SQL server user name");
                    tbArchiveSqlUserName.Focus();
                    return;
                }
                if (string.IsNullOrEmpty(tbSqlArchivePassword.Password))
                {
                    MsgBox.Show(this, "Please provide SQL server password");
                    tbSqlArchivePassword.Focus();
                    return;
                }
            }

            if (TestArchiveSqlConnection(true, ref errorString))// silent test connection attempt
            {
                using (SqlConnection _msSqlConnection = new SqlConnection(BuildConnectionString(true)))
                {
                    using (SqlDataAdapter _cmd = new SqlDataAdapter("Select name from Sys.databases", _msSqlConnection))
                    {
                        _msSqlConnection.Open();
                        using (DataTable _dtable = new DataTable())
                        {
                            _cmd.Fill(_dtable);
                            cmBoxArchiveDatabase.Items.Clear();
                            foreach (DataRow dr in _dtable.Rows)
                            {
                                cmBoxArchiveDatabase.Items.Add(dr[0].ToString());
                            }
                            _dtable.Dispose();
                        }

                        _cmd.Dispose();
                    }

                    _msSqlConnection.Close();
                    _msSqlConnection.Dispose();
                }
            }
            else
            {
                MsgBox.Show(this, errorString);
            }
        }

        /// <summary>
        /// Reads the page index from the sender's Tag, so a navigation radio button routed here
        /// shows the page its Tag names; a non-numeric Tag gives page 0.
        /// </summary>
        private void tvCredentials_Checked(object sender, RoutedEventArgs e)
        {
            int nSelectedIndex = 0;
            int.TryParse(((RadioButton)sender).Tag.ToString(), out nSelectedIndex);
            m_nPageIndex = nSelectedIndex;
            SetPageVisibility();
        }

        private BackgroundWorker bgCheckCreds { get; set; }

        /// <summary>
        /// Checks that tenant, client ID and secret are filled. At the first empty field it
        /// switches to page 0, checks its navigation button, focuses the field and shows a message.
        /// </summary>
        private bool ValidateControlInputs()
        {
            if (string.IsNullOrEmpty(tbUserName.Text.Trim()))
            {
                m_nPageIndex = 0;
                tvCredentials.IsChecked = true;
                SetPageVisibility();
                tbUserName.Focus();
                MsgBox.Show(this, "Please provide valid Tenant Name");
                return false;
            }
            if (string.IsNullOrEmpty(tbDomain.Text.Trim()))
            {
                m_nPageIndex = 0;
                tvCredentials.IsChecked = true;
                SetPageVisibility();
                tbDomain.Focus();
                MsgBox.Show(this, "Please provide valid client id");
                return false;
            }
            if (string.IsNullOrEmpty(tbPassword.Password.Trim()))
            {
                m_nPageIndex = 0;
                tvCredentials.IsChecked = true;
                SetPageVisibility();
                tbPassword.Focus();
                MsgBox.Show(this, "Please provide valid secret key");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Edit-mode OK: checks the credential fields, validates the credentials and starts any
        /// missing feeds, returning to page 0 with the error if that fails. On success it starts a
        /// BackgroundWorker whose completion handler validates pages 1 to 3 and saves.
        /// </summary>
        private void btnEditModeOK_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidateControlInputs())
            {
                return;
            }

            string strErrMsg = "";
            bool bRetVal;

            bRetVal = CheckCredentialThroughAccessToken(ref strErrMsg);

            if (bRetVal)
            {
                bRetVal = EnableWebHookSubscription(ref strErrMsg);
            }

            if (!bRetVal)
            {
                m_nPageIndex = 0;
                tvCredentials.IsChecked = true;
                SetPageVisibility();
                MsgBox.Show(this, strErrMsg);
                return;
            }

            this.m_bValidatingCredentials = true;
            // Called on the UI thread, so the window is disabled before the worker re-enables it.
            ShowProcessing();
            // A new worker is created on each OK press, and the property keeps only the latest
            // one.
            bgCheckCreds = new BackgroundWorker();
            bgCheckCreds.DoWork += new DoWorkEventHandler(BgCheckCreds_DoWork);
            bgCheckCreds.WorkerReportsProgress = true;
            bgCheckCreds.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BgCheckCreds_RunWorkerCompleted);
            bgCheckCreds.RunWorkerAsync(new string[] { this.tbDomain.Text + "@" + this.tbUserName.Text, this.tbPassword.Password });
        }

        /// <summary>
        /// Runs on the UI thread, because a BackgroundWorker started there raises
        /// RunWorkerCompleted on it. Checks pages 1 to 3 in order with the page-number overload and
        /// stops at the first failure, selecting that page's navigation button and showing the
        /// message. Only when all three pass does it save and close.
        /// </summary>
        private void BgCheckCreds_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (m_bValidCredentials)
            {
                string errorOrMsg = string.Empty;
                int nSettingCheckSuccessSteps = 0;
                for (int nCurStep = 1; nCurStep <= 3; nCurStep++)
                {
                    if (ValidateInputs(nCurStep, out errorOrMsg))
                    {
                        // On the database page the existence prompt appears only when the chosen
                        // name differs from the loaded one, ignoring case. Answering No returns to
                        // the page and leaves the loop before counting, so the count stays below 3
                        // and nothing is saved.
                        if (2 == nCurStep)
                        {
                            string strCurDbName = cmBoxDatabases.Text;
                            if (!m_strOlderDbName.Equals(strCurDbName, StringComparison.OrdinalIgnoreCase))
                            {
                                bool bIsDbExist = false;
                                string strMsg = "";
                                bool bCheckSucceeded = IsAuditDbAlreadyExist(cmBoxDatabases.Text, ref bIsDbExist, ref strMsg);
                                cmBoxDatabases.Text = strCurDbName;
                                if (bCheckSucceeded && bIsDbExist)
                                {
                                    if (MsgBox.Show(this, "", "Database already exists.\r\nDo you want to continue?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                                    {
                                        tvDbSettings.IsChecked = true;
                                        SetPageVisibility();
                                        break;
                                    }
                                }
                            }
                        }
                        nSettingCheckSuccessSteps++;
                    }
                    else
                    {
                        m_nPageIndex = nCurStep;

                        switch (m_nPageIndex)
                        {
                            case 1:
                                tvComponents.IsChecked = true;
                                break;
                            case 2:
                                tvDbSettings.IsChecked = true;
                                break;
                            case 3:
                                tvArchiveSettings.IsChecked = true;
                                break;
                        }

                        SetPageVisibility();
                        MsgBox.Show(this, errorOrMsg);
                        break;
                    }
                }

                // All three pages passed, so the count reached 3 and the configuration is saved;
                // the window then closes, and OnClosed notifies the parent.
                if (nSettingCheckSuccessSteps == 3)
                {
                    SaveConfiguration();
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Runs on a pool thread: it re-enables the window through the Dispatcher and then sets
        /// m_bValidCredentials to true, which the completion handler requires before it validates.
        /// </summary>
        private void BgCheckCreds_DoWork(object sender, DoWorkEventArgs e)
        {
            m_bValidCredentials = false;
            this.Dispatcher.Invoke(() =>
            {
                this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                this.IsEnabled = true;
            });
            m_bValidCredentials = true;
        }

        /// <summary>
        /// Synchronous form of the remote PowerShell probe in CheckGlobalAdminCredentialsAsync,
        /// with the same token request and Search-UnifiedAuditLog call. Returns true only if both
        /// complete; every exception is discarded and yields false.
        /// </summary>
        private bool CheckGlobalAdminCredentialsSync(string[] strCredentials)
        {
            Boolean bCredentialsValid = false;

            try
            {

                string cmdletServiceUrl = "https://ps.outlook.com/PowerShell-LiveID?PSVersion=2.0";

                string tenantname = strCredentials[0].Split('@').Last();
                var authContext = new AuthenticationContext("https://login.windows.net/" + tenantname);

                ClientCredential clientCreds = new ClientCredential(strCredentials[0].Split('@').First(), strCredentials[1]);
                var tokenTask = authContext.AcquireTokenAsync("https://outlook.office365.com", clientCreds);

                if (tokenTask == null)
                {
                    this.Dispatcher.Invoke(delegate()
                    {
                        this.lblProcessing.Visibility = System.Windows.Visibility.Hidden;
                        this.IsEnabled = true;
                        MsgBox.Show(this, "Access token error.");
                        return;
                    });

                    // After reporting the missing task on the UI thread, it returns the false
                    // result that bCredentialsValid still holds.
                    return bCredentialsValid;
                }

                string accessToken = tokenTask.Result.AccessToken;

                accessToken = "Bearer " + accessToken;

                SecureString secureAccessToken = new SecureString();
                foreach (var ch in accessToken)
                {
                    secureAccessToken.AppendChar(ch);
                }

                PSCredential psCreds = new PSCredential(strCredentials[0],
                secureAccessToken);

                WSManConnectionInfo connectInfo = new WSManConnectionInfo(
                                       new Uri(cmdletServiceUrl + "&BasicAuthToOAuthConversion=true"),
                                       "http://schemas.microsoft.com/powershell/Microsoft.Exchange", psCreds);
                connectInfo.AuthenticationMechanism = AuthenticationMechanism.Basic;
                connectInfo.MaximumConnectionRedirectionCount = 40;

                using (var psRunspace = RunspaceFactory.CreateRunspace(connectInfo))
                {
                    psRunspace.Open();
                    using (var psPipeline = psRunspace.CreatePipeline())
                    {
                        psPipeline.Commands.Add("Search-UnifiedAuditLog");


                        psPipeline.Commands[0].Parameters.Add("ResultSize", 1);
                        psPipeline.Commands[0].Parameters.Add("StartDate", DateTime.Now.ToUniversalTime().AddHours(-2).ToString("MM/dd/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture));
                        psPipeline.Commands[0].Parameters.Add("EndDate", DateTime.Now.ToUniversalTime().AddHours(-2).ToString("MM/dd/yyyy HH:mm:ss tt", CultureInfo.InvariantCulture));
                        psPipeline.Commands[0].Parameters.Add("RecordType", "OneDrive");
                        psPipeline.Invoke();


                        bCredentialsValid = true;

                    }
                }
            }
            catch (Exception)
            { }

            return bCredentialsValid;
        }
    }
}
