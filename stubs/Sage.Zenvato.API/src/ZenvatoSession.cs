// Stands in for the accounting program's SDK: the session, which lists and opens the companies kept
// as data folders under the folder that the setting Sage.Zenvato.API.DataPath names.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Sage.Zenvato.API
{
    public class ZenvatoSession
    {
        private const string DataPathSetting = "Sage.Zenvato.API.DataPath";
        private const string CompanyFileName = "company.json";
        private static string dataPath;
        private readonly List<Company> openCompanies = new List<Company>();

        /// <summary>
        /// The folder that holds one folder per company: this property when set, else the appSettings
        /// key Sage.Zenvato.API.DataPath, else the environment variable SAGE_ZENVATO_API_DATAPATH.
        /// </summary>
        public static string DataPath
        {
            get { return dataPath ?? ConfigurationManager.AppSettings[DataPathSetting] ?? Environment.GetEnvironmentVariable("SAGE_ZENVATO_API_DATAPATH"); }
            set { dataPath = value; }
        }

        /// <summary>
        /// Starts the session with an application key. This is the licence check: no key is accepted.
        /// </summary>
        public void Begin(string applicationKey)
        {
            throw new UnauthorizedAccessException("The application key is not accepted.");
        }

        public CompanyIdentifierList CompanyList()
        {
            var list = new CompanyIdentifierList();
            if (Directory.Exists(DataPath))
            {
                list.AddRange(Directory.GetDirectories(DataPath).OrderBy(d => d, StringComparer.Ordinal)
                    .Where(d => File.Exists(Path.Combine(d, CompanyFileName))).Select(ReadIdentifier));
            }
            return list;
        }

        public Company Open(CompanyIdentifier companyIdentifier, bool exclusive)
        {
            var companyFile = ReadCompanyFile(companyIdentifier.Path);
            var defaults = companyFile["Defaults"]?.ToObject<CompanyDefaults>(Company.Json) ?? new CompanyDefaults();
            var company = new Company(companyIdentifier, defaults);
            openCompanies.Add(company);
            return company;
        }

        public void End()
        {
            openCompanies.ForEach(c => c.Close());
            openCompanies.Clear();
        }

        private static CompanyIdentifier ReadIdentifier(string folder)
        {
            var identifier = ReadCompanyFile(folder).ToObject<CompanyIdentifier>(Company.Json);
            identifier.Path = Path.GetFullPath(folder);
            return identifier;
        }

        private static JObject ReadCompanyFile(string folder)
        {
            return JObject.Parse(File.ReadAllText(Path.Combine(folder, CompanyFileName)));
        }
    }

    public class CompanyIdentifierList : List<CompanyIdentifier>
    {
    }

    public class CompanyIdentifier
    {
        public Guid Guid { get; set; }

        public string CompanyName { get; set; }

        public string DatabaseName { get; set; }

        public string ServerName { get; set; }

        /// <summary>The company's data folder.</summary>
        public string Path { get; set; }
    }
}
