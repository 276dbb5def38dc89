using System;
using System.Collections.Generic;

namespace AddModifyO365
{
    /// <summary>
    /// Components audited for a tenant. Distinct bits, so SaveConfiguration can OR them together.
    /// </summary>
    [Flags]
    public enum ComponentType
    {
        None = 0,
        AzureAD = 1,
        OneDrive = 2,
        Skype = 4,
        Teams = 8
    }

    public enum ScheduleType
    {
        Weekly,
        Monthly
    }

    /// <summary>
    /// One tenant's settings as the registry holds them. Every nested object exists from
    /// construction and strings start empty, because RegistryKey.SetValue refuses null.
    /// </summary>
    public class Office365DomainConfiguration
    {
        public GlobalAdminInformation GlobalAdminInformation { get; } = new GlobalAdminInformation();

        public ComponentType ComponentType { get; set; }

        public SQLServerInformation AuditSQLServerInformation { get; } = new SQLServerInformation();

        public ArchiveDatabaseSetting ArchiveDatabaseSetting { get; } = new ArchiveDatabaseSetting();
    }

    /// <summary>
    /// DomainName holds the tenant name and GlobalAdminName the client ID of the Azure AD app.
    /// GlobalAdminPassword is that app's secret key.
    /// </summary>
    public class GlobalAdminInformation
    {
        public string DomainName { get; set; } = string.Empty;

        public string GlobalAdminName { get; set; } = string.Empty;

        public string GlobalAdminPassword { get; set; } = string.Empty;
    }

    public class SQLServerInformation
    {
        public string SQLServerName { get; set; } = string.Empty;

        public bool UseWindowsAuthentication { get; set; }

        public string SQLUserName { get; set; } = string.Empty;

        public string SQLPassword { get; set; } = string.Empty;

        public string DatabaseName { get; set; } = string.Empty;
    }

    public class ArchiveDatabaseSetting
    {
        public bool ArchiveDatabase { get; set; }

        public SQLServerInformation ArchiveSQLServerInformation { get; } = new SQLServerInformation();

        public ArchiveScheduleFrequency ArchiveFrequency { get; set; } = new ArchiveScheduleFrequency();

        public bool DeleteRecordsAfterArchiving { get; set; }
    }

    /// <summary>
    /// A weekly schedule fills ScheduleDays ("Sun" to "Sat"), a monthly one ScheduleDates ("1" to
    /// "31"). StartTime is "HH:MM"; ArchiveDaysOrMonths is "Days" or "Months".
    /// </summary>
    public class ArchiveScheduleFrequency
    {
        public ScheduleType ScheduleType { get; set; }

        public List<string> ScheduleDates { get; set; } = new List<string>();

        public List<string> ScheduleDays { get; set; } = new List<string>();

        public string StartTime { get; set; } = string.Empty;

        public int ArchiveOlderThan { get; set; }

        public string ArchiveDaysOrMonths { get; set; } = string.Empty;
    }
}
