/*
 * Keeps a map from one GUID to another in a text file named ParentEntityDictionary under the given
 * folder. Every AddMapping or PopEntry reloads the whole file into a fresh dictionary and rewrites
 * the file when something changes, so the file, not the field, holds the state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Sage.Data.Exchange.SyveVik
{
    public class GuidMappingsHelper
    {
        private Dictionary<Guid, Guid> ParentEntityGuidMappings;
        private readonly string DictionaryFileName = "ParentEntityDictionary";
        private string DictionaryFullPath = string.Empty;

        public GuidMappingsHelper(string path)
        {
            DictionaryFullPath = Path.Combine(path, DictionaryFileName);
        }


        public void AddMapping(Guid key, Guid value)
        {
            LoadDictionaryFromFile();
            // An existing key is overwritten, so each key maps to at most one value.
            ParentEntityGuidMappings[key] = value;
            SaveDictionaryToFile();
        }

        public Guid PopEntry(Guid key)
        {
            LoadDictionaryFromFile();
            // A missing key returns Guid.Empty and leaves the file as it was; a found key is
            // removed and the file is rewritten.
            if (ParentEntityGuidMappings.ContainsKey(key))
            {
                var returner = ParentEntityGuidMappings[key];
                ParentEntityGuidMappings.Remove(key);
                SaveDictionaryToFile();
                return returner;
            }
            else
                return Guid.Empty;
        }

        private void SaveDictionaryToFile()
        {
            // Passing false overwrites the file. Each entry becomes one "key,value" line, with
            // both GUIDs in their default hyphenated form.
            using (StreamWriter writer = new StreamWriter(DictionaryFullPath, false))
            {
                foreach (var item in ParentEntityGuidMappings)
                {
                    writer.WriteLine(item.Key + "," + item.Value);
                }
            }
        }

        private void LoadDictionaryFromFile()
        {
            ParentEntityGuidMappings = new Dictionary<Guid, Guid>();
            if (File.Exists(DictionaryFullPath))
            {
                using (StreamReader reader = new StreamReader(DictionaryFullPath))
                {
                    string line = string.Empty;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (!string.IsNullOrEmpty(line))
                        {
                            // Each non-empty line must hold two GUIDs separated by a comma, or the
                            // index or the Guid constructor throws; a repeated key keeps its last
                            // value.
                            var split = line.Split(',');
                            var key = new Guid(split[0]);
                            var value = new Guid(split[1]);
                            ParentEntityGuidMappings[key] = value;
                        }
                    }
                }
            }
        }
    }
}
