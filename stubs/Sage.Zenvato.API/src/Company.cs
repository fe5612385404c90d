// Stands in for the accounting program's SDK: an open company. Each entity type is kept in the
// company folder as <TypeName>.json, a JSON array of entities; every query reads the file afresh.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Sage.Zenvato.API.Collections.Generic;
using Sage.Zenvato.API.Entities;
using Sage.Zenvato.API.Entities.Collections;
using Sage.Zenvato.API.Exceptions;
using Sage.Zenvato.API.Factories;

namespace Sage.Zenvato.API
{
    public class Company
    {
        internal static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new EntityReferenceConverter() },
            NullValueHandling = NullValueHandling.Ignore,
        });

        private static Company current;

        internal Company(CompanyIdentifier companyIdentifier, CompanyDefaults defaults)
        {
            CompanyIdentifier = companyIdentifier;
            Defaults = defaults;
            Factories = new CompanyFactories(this);
            current = this;
        }

        /// <summary>The company most recently opened and not closed; the static aging members read it.</summary>
        internal static Company Current
        {
            get { return current ?? throw new InvalidOperationException("No company is open."); }
        }

        public CompanyIdentifier CompanyIdentifier { get; }

        public CompanyFactories Factories { get; }

        public CompanyDefaults Defaults { get; }

        public void Close()
        {
            if (current == this)
            {
                current = null;
            }
        }

        internal List<Entity> Query(Type type, LoadModifiers loadModifiers)
        {
            IEnumerable<Entity> items = Read(type).Select(o => Materialize(type, o)).ToList();
            if (loadModifiers?.Filters != null)
            {
                items = items.Where(loadModifiers.Filters.Matches);
            }
            foreach (var sort in loadModifiers?.Sorts ?? new List<SortExpression>())
            {
                Func<Entity, object> key = e => FilterExpression.ValueOf(e, sort.Path);
                items = items is IOrderedEnumerable<Entity> sorted
                    ? sorted.ThenBy(key, ValueComparer.Instance)
                    : items.OrderBy(key, ValueComparer.Instance);
            }
            return items.ToList();
        }

        internal Entity Find(Type type, Guid key)
        {
            var found = Read(type).FirstOrDefault(o => KeyOf(o) == key);
            return found == null ? null : Materialize(type, found);
        }

        internal void Save(Entity entity)
        {
            var type = entity.GetType();
            var items = Read(type);
            var id = type.GetProperty("ID")?.GetValue(entity) as string;
            if (id != null && items.Any(o => (string)o["ID"] == id && KeyOf(o) != entity.KeyGuid))
            {
                throw new DuplicateKeyValueException(type.Name + " ID '" + id + "' already exists.");
            }
            if (entity.KeyGuid == Guid.Empty)
            {
                entity.KeyGuid = Guid.NewGuid();
            }
            entity.LastSavedAt = DateTime.Now;
            entity.OnSaving();
            var saved = JObject.FromObject(entity, Json);
            var index = items.FindIndex(o => KeyOf(o) == entity.KeyGuid);
            if (index < 0)
            {
                items.Add(saved);
            }
            else
            {
                items[index] = saved;
            }
            Write(type, items);
        }

        internal void Delete(Entity entity)
        {
            var items = Read(entity.GetType());
            items.RemoveAll(o => KeyOf(o) == entity.KeyGuid);
            Write(entity.GetType(), items);
        }

        /// <summary>Transactions of the given types dated on or before asOf that are still open.</summary>
        internal IEnumerable<Transaction> OpenItems(Type[] types, DateTime asOf)
        {
            return types.SelectMany(t => Query(t, null)).Cast<Transaction>()
                .Where(t => t.Date.Date <= asOf.Date && t.OpenAmount != 0);
        }

        /// <summary>Open items per customer or vendor, summed into the age brackets.</summary>
        internal Dictionary<EntityReference<T>, List<AgingData>> Age<T>(DateTime date, AgeDefinitionCollection ages, Type[] types)
        {
            var result = new Dictionary<EntityReference<T>, List<AgingData>>();
            foreach (var item in OpenItems(types, date))
            {
                var key = (EntityReference<T>)item.PartnerReference;
                if (!result.TryGetValue(key, out var row))
                {
                    result[key] = row = ages.Select(a => new AgingData()).ToList();
                }
                row[ages.BracketOf(item.AgeOnDate(date))].Value += item.OpenAmount;
            }
            return result;
        }

        private Entity Materialize(Type type, JObject item)
        {
            var entity = (Entity)item.ToObject(type, Json);
            entity.Attach(this);
            return entity;
        }

        private static Guid KeyOf(JObject item)
        {
            return Guid.TryParse((string)item["Key"], out var key) ? key : Guid.Empty;
        }

        private string FileOf(Type type)
        {
            return Path.Combine(CompanyIdentifier.Path, type.Name + ".json");
        }

        private List<JObject> Read(Type type)
        {
            var file = FileOf(type);
            if (!File.Exists(file))
            {
                return new List<JObject>();
            }
            using (var reader = new JsonTextReader(new StringReader(File.ReadAllText(file))) { DateParseHandling = DateParseHandling.None })
            {
                return JArray.Load(reader).Cast<JObject>().ToList();
            }
        }

        private void Write(Type type, List<JObject> items)
        {
            File.WriteAllText(FileOf(type), new JArray(items).ToString());
        }
    }

    public class CompanyDefaults
    {
        public GeneralLedgerDefaults GeneralLedger { get; set; } = new GeneralLedgerDefaults();

        public AgingDefaults Receivables { get; set; } = new AgingDefaults();

        public AgingDefaults Payables { get; set; } = new AgingDefaults();
    }

    public class GeneralLedgerDefaults
    {
        /// <summary>Periods in order; an empty slot (From = MinValue) ends a fiscal year.</summary>
        public List<AccountingPeriod> AccountingPeriods { get; set; } = new List<AccountingPeriod>();
    }

    public class AccountingPeriod
    {
        public DateTime From { get; set; }

        public DateTime To { get; set; }
    }

    public class AgingDefaults
    {
        public AgeDefinitionCollection Ages { get; set; } = new AgeDefinitionCollection();
    }

    public class AgingData
    {
        public decimal Value { get; internal set; }

        internal static List<AgingData> Totals<T>(Dictionary<EntityReference<T>, List<AgingData>> aged, int brackets)
        {
            return Enumerable.Range(0, brackets).Select(i => new AgingData { Value = aged.Values.Sum(row => row[i].Value) }).ToList();
        }
    }
}
