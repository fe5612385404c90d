/*
 * Queues the verbs of a company that could not be applied, in a JSON array file inside the company
 * folder, each entry holding the verb name and its payload. Every call reloads the file and writes
 * it back, so nothing is kept in memory between calls, and an empty queue means no file at all.
 * PushVerb appends at the end and PopVerb takes from the front. PopVerb then rebuilds the dataset
 * context and the verb type from the configuration and the registered verbs, so the caller can
 * replay the verb.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    /// <summary>
    /// The verbs of a company that could not be applied, first in first out, kept as a JSON file in the company folder.
    /// </summary>
    public class VerbRepository
    {
        private const string FileName = "VerbRepository.json";
        private readonly string _datasetIdentifier;
        private readonly string _path;

        public VerbRepository(string datasetIdentifier, string companyPath)
        {
            _datasetIdentifier = datasetIdentifier;
            _path = Path.Combine(companyPath, FileName);
        }

        public int Count
        {
            // Reads and parses the file on every call.
            get { return Load().Count; }
        }

        public void PushVerb(string verb, JObject payload)
        {
            JArray verbs = Load();
            verbs.Add(new JObject { ["verb"] = verb, ["payload"] = payload });
            Save(verbs);
        }

        /// <summary>
        /// Removes the first verb and returns its context, payload and verb type.
        /// </summary>
        public Tuple<VerbDataContext, JObject, IVerbType> PopVerb(DataSyncAppService appService)
        {
            JArray verbs = Load();
            // On an empty queue, the JArray indexer throws, so callers check Count first.
            var entry = (JObject)verbs[0];
            verbs.RemoveAt(0);
            // The removal is written back before the lookups below run.
            Save(verbs);

            // Matches the data source on its identifier, ignoring case; First throws when none
            // matches.
            DataSource dataSource = appService.GetConfig().DataSources.First(x => string.Compare(x.Identifier, _datasetIdentifier, true) == 0);
            IVerbType verbType = appService.GetVerbWriter().GetVerbTypes().First(x => x.Verb == (string)entry["verb"]);
            var context = new VerbDataContext(appService.AppAdapter, null, new SyveVikDataset(dataSource));
            return Tuple.Create(context, (JObject)entry["payload"], verbType);
        }

        private JArray Load()
        {
            // A missing file is read as an empty queue.
            return File.Exists(_path) ? JArray.Parse(File.ReadAllText(_path)) : new JArray();
        }

        private void Save(JArray verbs)
        {
            if (verbs.Count == 0)
            {
                // Deleting the file when the queue empties makes the next Load start from a new
                // array, and Count becomes 0.
                File.Delete(_path);
            }
            else
            {
                File.WriteAllText(_path, verbs.ToString());
            }
        }
    }
}
