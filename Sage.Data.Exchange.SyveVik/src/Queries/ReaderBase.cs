using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Queries
{
    /// <summary>
    /// Base of the readers: the constructor loads the views of the company into <see cref="List"/>; the
    /// schema has one property per JSON property of the view, in declaration order, the first being the key.
    /// </summary>
    /// <typeparam name="T">The view of a row</typeparam>
    public abstract class ReaderBase<T> : IDataReader
    {
        private static readonly PropertyInfo[] Columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(JsonPropertyAttribute), true)).ToArray();

        protected ReaderBase(Company company, QueryDeltaState stateBefore, DataSyncAppService appService)
        {
            AppService = appService;
            MyCompany = company;
            List = new List<T>();
            Position = -1;
            GetAndLoadList(company, stateBefore);
        }

        protected DataSyncAppService AppService { get; }

        protected Company MyCompany { get; }

        protected List<T> List { get; set; }

        protected int Position { get; set; }

        public ObjectSchema Schema
        {
            get
            {
                PropertySchema[] properties = GetProperties();
                return new ObjectSchema { Name = GetSchemaName(), Key = properties.FirstOrDefault(), Properties = properties };
            }
        }

        public bool Read()
        {
            return ++Position < List.Count;
        }

        public virtual object[] GetValues()
        {
            return Columns.Select(c => c.GetValue(List[Position])).ToArray();
        }

        public void Dispose()
        {
        }

        protected virtual PropertySchema[] GetProperties()
        {
            return Columns.Select(c => new PropertySchema(c.GetCustomAttribute<JsonPropertyAttribute>(true).PropertyName, c.PropertyType)).ToArray();
        }

        protected abstract string GetSchemaName();

        protected abstract void GetAndLoadList(Company company, QueryDeltaState stateBefore);
    }

    /// <summary>
    /// Base of the readers of one kind of transaction, all rows of the "transaction" resource.
    /// </summary>
    public abstract class TransactionReaderBase : ReaderBase<TransactionView>
    {
        protected TransactionReaderBase(Company company, QueryDeltaState stateBefore)
            : base(company, stateBefore, null)
        {
        }

        protected override string GetSchemaName()
        {
            return "transaction";
        }

        /// <summary>
        /// Logs a transaction that could not be read.
        /// </summary>
        protected void WriteError(string entityTypeName, string keyGuid)
        {
            new ErrorLogHelper(MyCompany, EngineType.DataSync).WriteError("Unable to read " + entityTypeName + " " + keyGuid + ".");
        }
    }

    /// <summary>
    /// A reader over views built beforehand.
    /// </summary>
    internal class ViewReader<T> : ReaderBase<T>
    {
        private readonly string _schemaName;

        public ViewReader(string schemaName, IEnumerable<T> views)
            : base(null, null, null)
        {
            _schemaName = schemaName;
            List.AddRange(views);
        }

        protected override string GetSchemaName()
        {
            return _schemaName;
        }

        protected override void GetAndLoadList(Company company, QueryDeltaState stateBefore)
        {
        }
    }

    /// <summary>
    /// A reader over rows of values with the given property names, typed by the first row's values.
    /// </summary>
    internal class RowReader : ViewReader<object[]>
    {
        private readonly string[] _names;

        public RowReader(string schemaName, string[] names, IEnumerable<object[]> rows)
            : base(schemaName, rows)
        {
            _names = names;
        }

        public override object[] GetValues()
        {
            return List[Position];
        }

        protected override PropertySchema[] GetProperties()
        {
            return _names.Select((n, i) => new PropertySchema(n, List.FirstOrDefault()?[i]?.GetType() ?? typeof(object))).ToArray();
        }
    }
}
