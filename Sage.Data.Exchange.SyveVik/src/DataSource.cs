using System;
using Newtonsoft.Json;
using Sage.Zenvato.API;
using System.Text;
using System.Security.Cryptography;
using Sage.Data.Exchange.Model;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    public class DataSource
    {
        public DataSource()
        {

        }
        public DataSource(CompanyIdentifier companyIdentifier, string defaultConnectivityAdapterId)
        {
            Identifier = CommonHelper.GetDataSourceIdentifier(companyIdentifier.Guid.ToString(), companyIdentifier.Path);
            Name = companyIdentifier.CompanyName;
            Path = companyIdentifier.Path;
            DatabaseName = companyIdentifier.DatabaseName;
            DatabaseServer = companyIdentifier.ServerName;
            DataSyncConnectivityAdapter = defaultConnectivityAdapterId;
            BackupConnectivityAdapter = defaultConnectivityAdapterId;
            DataRefreshInterval = TimeSpan.FromMinutes(5);
        }

        [JsonProperty("identifier")]
        public string Identifier { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("dbName")]
        public string DatabaseName { get; set; }

        [JsonProperty("dbServer")]
        public string DatabaseServer { get; set; }

        [JsonProperty("useDataSync")]
        public bool UseDataSync { get; set; }

        [JsonProperty("dataSyncConnectivityAdapter")]
        public string DataSyncConnectivityAdapter { get; set; }

        [JsonProperty("useBackup")]
        public bool UseBackup { get; set; }

        [JsonProperty("backupConnectivityAdapter")]
        public string BackupConnectivityAdapter { get; set; }

        [JsonProperty("dataRefreshInterval")]
        public TimeSpan DataRefreshInterval { get; set; }

        [JsonProperty("dataRefreshStart")]
        public DateTime? DataRefreshStart { get; set; }

        [JsonProperty("ScheduledBackups")]
        public PlatformTaskSchedule[] ScheduledBackups { get; set; }

        #region security

        [JsonIgnore]
        public string UserName
        {
            get
            {
                return UserNameEncrypted == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(
                    UserNameEncrypted), null, DataProtectionScope.LocalMachine));
            }
            set
            {
                if (value == null)
                {
                    UserNameEncrypted = null;
                }
                else
                {
                    UserNameEncrypted = Convert.ToBase64String(ProtectedData.Protect(
                        Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine));
                }
            }
        }

        [JsonProperty("userName")]
        public string UserNameEncrypted { get; set; }

        [JsonIgnore]
        public string Password
        {
            get
            {
                return PasswordEncrypted == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(
                    PasswordEncrypted), null, DataProtectionScope.LocalMachine));
            }
            set
            {
                if (value == null)
                {
                    PasswordEncrypted = null;
                }
                else
                {
                    PasswordEncrypted = Convert.ToBase64String(ProtectedData.Protect(
                        Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine));
                }
            }
        }

        [JsonProperty("password")]
        public string PasswordEncrypted { get; set; }

        #endregion

        #region New for backup
        [JsonProperty("useCompanyNameInBackup")]
        public bool UseCompanyNameInBackup { get; set; }

        [JsonProperty("backupArchiveCompanies")]
        public bool BackupArchiveCompanies { get; set; }

        [JsonProperty("backupAttachments")]
        public bool BackupAttachments { get; set; }

        [JsonProperty("logoutPriorToBackup")]
        public bool LogoutPriorToBackup { get; set; }

        [JsonProperty("toNotificationAddress")]
        public List<string> ToNotificationAddresses { get; set; }

        [JsonProperty("ccNotificationAddress")]
        public List<string> CcNotificationAddresses { get; set; }

        [JsonProperty("isRoleEnabled")]
        public bool IsRoleEnabled { get; set; }
        #endregion

        #region Revenue and Expenses
        /// <summary>
        /// List of revenue year end accounts by Guid that have been identified in which the balances for the year needs to
        /// be place against the revenue account at year-end; used for both Payable and Receivable Invoices
        /// </summary>
        [JsonProperty("revenueAccounts")]
        public List<Guid> RevenueAccounts { get; set; }

        [JsonProperty("revenueBudget")]
        public List<Guid> RevenueBudgets { get; set; }

        /// <summary>
        /// List of expense year end accounts by Guid that have been identified in which the balances for the year needs to
        /// be place against the expense account at year-end; used for both Payable and Receivable Invoices
        /// </summary>
        [JsonProperty("expenseAccounts")]
        public List<Guid> ExpenseAccounts { get; set; }

        [JsonProperty("expenseBudget")]
        public List<Guid> ExpenseBudgets { get; set; }
        #endregion

        #region Auto Reset Fields
        /// <summary>
        /// Last recorded count of the number of Payable Transactions in the stream.
        /// </summary>
        [JsonProperty("lastPayableTransactionCount")]
        public int LastPayableTransactionCount { get; set; }

        /// <summary>
        /// Last recorded count of the number of Receivable Transactions in the stream.
        /// </summary>
        [JsonProperty("lastReceivableTransactionCount")]
        public int LastReceivableTransactionCount { get; set; }

        /// <summary>
        /// Last recorded count of the number of Payable Accounts in the stream.
        /// </summary>
        [JsonProperty("lastPayableAccountCount")]
        public int LastPayableAccountCount { get; set; }

        /// <summary>
        /// Last recorded count of the number of Receivable Accounts in the stream.
        /// </summary>
        [JsonProperty("lastReceivableAccountCount")]
        public int LastReceivableAccountCount { get; set; }

        /// <summary>
        /// Last recorded count of the number of Expense Transactions in the stream.
        /// </summary>
        [JsonProperty("lastExpenseCount")]
        public int LastExpenseCount { get; set; }

        /// <summary>
        /// Last recorded count of the number of Revenue Transactions in the stream.
        /// </summary>
        [JsonProperty("lastRevenueCount")]
        public int LastRevenueCount { get; set; }

        /// <summary>
        /// Date of last month-end or year-end reset that was performed.
        /// <para>Used for performing a RIF reset, as well as comparing against the log file dates.</para>
        /// </summary>
        [JsonProperty("lastFullResetDate")]
        public DateTime LastFullResetDate { get; set; }

        /// <summary>
        /// Determines whether a hard reset is being forced in place due to counts not matching those
        /// that are anticipated in the database since last synchronization run.
        /// </summary>
        [JsonProperty("requiresHardReset")]
        public bool RequiresHardReset { get; set; }
        #endregion

    }
}
