using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// This class is meant to contain error log helper methods to write to the error log.
    /// Usage: ErrorLogHelper.WriteError("messageToWrite").
    /// This class is considered under systemwide, thus will not be supported by default.
    /// </summary>
    public class ErrorLogHelper
    {
        private string CompanyIdentifier;
        private string EngineTypeString = String.Empty;

        public ErrorLogHelper(string companyIdentifier, EngineType engineType)
        {
            CompanyIdentifier = companyIdentifier;
            EngineTypeString = Enum.GetName(typeof(EngineType), engineType);
        }

        public ErrorLogHelper(Company company, EngineType engineType)
        {
            CompanyIdentifier = CommonHelper.GetDataSourceIdentifier(company.CompanyIdentifier.Guid.ToString(), company.CompanyIdentifier.Path);
            EngineTypeString = Enum.GetName(typeof(EngineType), engineType);
        }

        public void WriteError(string message)
        {
            LogEntry entry = new LogEntry();
            entry.AppAdapter = "SyveVik";
            entry.Dataset = CompanyIdentifier;
            entry.EngineType = EngineTypeString;
            entry.Message = message;
            entry.Severity = LogSeverity.Error;

            DbLogWriter errorLogWriter = new DbLogWriter(null, SQLiteStorage.GetNewInstance());
            errorLogWriter.Write(entry);
        }
    }
}
