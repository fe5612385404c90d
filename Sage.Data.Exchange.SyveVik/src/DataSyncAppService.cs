/*
 * Data sync service for the accounting program: it owns one API session, begun in OnInitialise and
 * ended in OnUninitialise, and hands the framework its extractor and verb writer. Datasets,
 * refresh tasks and the connectivity adapter for each dataset all come from the app adapter's
 * config, with one dataset for each data source that has data sync on. At start-up it also drains
 * the queued verbs of each selected company, opening the company, applying the verbs one by one
 * and logging any that fail. Session calls are run on a task and waited for, so the calling thread
 * blocks until they end.
 */
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik.Verbs;
using Sage.Zenvato.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Sage.Data.Exchange.SyveVik
{
    public class DataSyncAppService : Sage.Data.Exchange.DataSyncAppService
    {
        #region Fields

        private DataSyncExtractor _extractor;
        private DataSyncVerbWriter _verbWriter;

        /// <summary>
        /// Assigned in OnInitialise; null before it runs.
        /// </summary>
        private IObjectStore _objectStore;

        private ZenvatoSession _session;

        #endregion

        #region Constructors

        /// <summary>
        /// Extractor and verb writer are given this service, which carries the session and config
        /// access.
        /// </summary>
        public DataSyncAppService(AppAdapter appAdapter)
            : base(appAdapter)
        {
            this._extractor = new DataSyncExtractor(this); // Extract data from Sage 50 US
            this._verbWriter = new DataSyncVerbWriter(this); // Apply changes to Sage 50 US with verbs

            //
            // Create a Sage 50US API Session
            //
            _session = new ZenvatoSession();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Sage 50 Session
        /// </summary>
        public ZenvatoSession Session { get { return _session; } }

        public bool HoldingLock { get; set; }
        #endregion

        #region Methods

        protected override string OnGetId()
        {
            return "Sage.Data.Exchange.SyveVik.DataSyncAppService";
        }

        protected override string OnGetName()
        {
            return "Sage 50 US";
        }

        protected override string OnGetDescription()
        {
            return "Sage Data Exchange Adapter for Sage 50 US";
        }

        protected override IDataSyncExtractor OnGetExtractor()
        {
            return _extractor;
        }

        protected override IDataSyncVerbWriter OnGetVerbWriter()
        {
            return _verbWriter;
        }


        protected override AdapterCapabilities OnGetCapabilities()
        {
            // Bidirectional: data is extracted and changes are written back through verbs.
            return AdapterCapabilities.Bidirectional;
        }

        /// <summary>
        /// Config changed.  Update the refresh tasks.
        /// </summary>
        public void OnConfigChanged(Config config)
        {
            foreach (var dataset in GetDatasets())
            {
                // Datasets come from the same config, matched to their data source by an exact,
                // case-sensitive identifier.
                var datasource = config.DataSources.FirstOrDefault(x => x.Identifier == dataset.Identifier);
                // Each dataset's refresh task is registered again with its data source's interval
                // and start.
                UpdateDataRefreshTask(dataset, datasource.DataRefreshInterval, datasource.DataRefreshStart);
            }
        }

        protected override IEnumerable<IDataset> OnGetDatasets()
        {
            var datasets = new List<IDataset>();
            var config = GetConfig();
            if (config != null)
            {
                foreach (DataSource datasource in config.DataSources)
                {
                    // GetConfig adds a source for each listed company, but only those with
                    // UseDataSync become datasets.
                    if (datasource.UseDataSync)
                    {
                        datasets.Add(new SyveVikDataset(datasource));
                    }
                }
            }
            return datasets;
        }

        protected override void OnInitialise()
        {
            base.OnInitialise();

            // Begin must finish before the extractor and verb writer are initialised; a failure
            // surfaces from Wait wrapped in an AggregateException.
            Task.Run(() => _session.Begin("YOUR_SAGE50_APPLICATION_KEY")
            ).Wait();

            _objectStore = GetService<IObjectStore>();
            _extractor.Initialise();
            _verbWriter.Initialise();
            // The backlog runs last, once the session and both helpers are ready.
            CheckApplyVerbsBacklog();
        }

        private void CheckApplyVerbsBacklog()
        {
            CompanyIdentifierList companyList = null;
            var config = GetConfig();
            // We don't want this to run if we don't have a config
            if (config == null)
            {
                // With no object store there is no config, so no backlog is looked up.
                return;
            }
            // Identifiers are upper-cased here and below, so the match ignores case: a company
            // identifier abc matches a data source stored as ABC.
            var selectedCompanies = config.DataSources.Where(x => x.UseDataSync).Select(x => x.Identifier.ToUpper()).ToList();
            Task.Run(() => companyList = _session.CompanyList()).Wait();

            foreach (var companyIdentifier in companyList)
            {
                var identifierStr = CommonHelper.GetDataSourceIdentifier(companyIdentifier.Guid.ToString(), companyIdentifier.Path);
                if (selectedCompanies.Contains(identifierStr.ToUpper()))
                {
                    // Each company's queue is found by its identifier and path.
                    var verbRepo = new VerbRepository(identifierStr, companyIdentifier.Path);
                    if (verbRepo.Count > 0)
                    {
                        // A company that cannot be opened comes back null after being logged, and
                        // its queue stays as it is.
                        var company = OpenCompanyHelper(companyIdentifier);

                        if (company != null)
                        {
                            do
                            {
                                try
                                {
                                    // Each PopVerb call takes one queued verb; its third item is
                                    // invoked dynamically with the first item, the open company
                                    // and the second item.
                                    var queuedVerb = verbRepo.PopVerb(this);
                                    dynamic verbType = queuedVerb.Item3;
                                    verbType.ApplyVerb(queuedVerb.Item1, company, queuedVerb.Item2);
                                }

                                catch (Exception ex)
                                {

                                    // A failing verb is logged against the company and the loop
                                    // carries on with the next.
                                    new ErrorLogHelper(company, EngineType.DataSync).WriteError(ex.ToString());
                                }
                            } while (verbRepo.Count > 0);
                            // The company is closed only after its queue reports empty.
                            company.Close();
                        }
                    }
                }
            }
        }

        private Company OpenCompanyHelper(CompanyIdentifier myIdentifier)
        {
            Task<Company> result = null;
            try
            { 

                // Any failure, including one wrapped by Wait, is logged with the company name and
                // turns into a null result.
                result = Task.Run(() => _session.Open(myIdentifier, true));
                result.Wait();
            }
            catch(Exception ex)
            {
                var message = "Could not open " + myIdentifier.CompanyName + ": " + ex.ToString();
                new ErrorLogHelper(myIdentifier.CompanyName, EngineType.DataSync).WriteError(message);
                return null;
            }
            // The task has already finished, so reading Result does not block again.
            return result.Result;
        }

        protected override void OnUninitialise()
        {
            Task.Run(() =>
                {
                    // The session ends before the base uninitialise runs, the reverse of start-up
                    // order.
                    _session.End();
                }
            ).Wait();

            base.OnUninitialise();
        }

        public Config GetConfig()
        {
            // The app adapter returns null when no object store is available.
            return ((AppAdapter)base.AppAdapter).GetConfig();
        }

        public void SaveConfig(Config config, bool skipTaskManagerUpdate = false)
        {
            ((AppAdapter)base.AppAdapter).SaveConfig(config, skipTaskManagerUpdate);
        }

        protected override IEnumerable<Model.IPersistentScheduledTask> OnGetPersistentScheduledTasks()
        {
            var tasks = new List<Model.IPersistentScheduledTask>();
            // The base tasks come first, then one refresh task per dataset.
            tasks.AddRange(base.OnGetPersistentScheduledTasks());

            var config = GetConfig();
            foreach (var dataset in GetDatasets())
            {
                var datasource = config.DataSources.FirstOrDefault(x => x.Identifier == dataset.Identifier);
                tasks.Add(GetDataRefreshTask(dataset, datasource.DataRefreshInterval, datasource.DataRefreshStart));
            }
            return tasks;
        }

        protected override string OnGetConnectivityAdapter(IDataset dataset)
        {
            // First throws when no data source has the dataset's identifier; the match is exact
            // and case-sensitive.
            var datasource = GetConfig().DataSources.First(ds => ds.Identifier == dataset.Identifier);
            return datasource.DataSyncConnectivityAdapter;
        }

        #endregion

    }
}
