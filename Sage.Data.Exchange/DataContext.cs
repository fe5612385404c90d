namespace Sage.Data.Exchange
{
    using System;
    using System.Globalization;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    /// <summary>
    /// One exchange: its services, connectivity adapter, dataset, query, push mode and category
    /// </summary>
    public class DataContext
    {
        public DataContext(
            IServiceProvider serviceProvider,
            IConnectivityAdapter connectivityAdapter,
            IDataset dataset,
            IDataQuery query = null,
            DataSyncPushMode pushMode = DataSyncPushMode.Normal,
            SecurityCategory securityCategory = null)
        {
            ServiceProvider = serviceProvider;
            ConnectivityAdapter = connectivityAdapter;
            Dataset = dataset;
            Query = query;
            PushMode = pushMode;
            SecurityCategory = securityCategory;
        }

        public IServiceProvider ServiceProvider { get; }

        public IConnectivityAdapter ConnectivityAdapter { get; }

        public IDataset Dataset { get; }

        public IDataQuery Query { get; }

        public DataSyncPushMode PushMode { get; set; }

        public SecurityCategory SecurityCategory { get; }

        /// <summary>
        /// The connection to the adapter's service, set by the engine before it creates contexts
        /// </summary>
        public IConnectivityContext ConnectivityContext { get; set; }
    }

    /// <summary>
    /// The context of one applied verb
    /// </summary>
    public class VerbDataContext : DataContext
    {
        public VerbDataContext(
            IServiceProvider serviceProvider,
            IConnectivityAdapter connectivityAdapter,
            IDataset dataset,
            IDataQuery query = null,
            DataSyncPushMode pushMode = DataSyncPushMode.Normal,
            SecurityCategory securityCategory = null)
            : base(serviceProvider, connectivityAdapter, dataset, query, pushMode, securityCategory)
        {
        }

        /// <summary>
        /// The id of the object the verb created
        /// </summary>
        public Guid LastCreatedId { get; set; }
    }

    /// <summary>
    /// The high-water mark of a query from its previous completed upload
    /// </summary>
    public class QueryDeltaState
    {
        public string Value { get; set; }

        /// <summary>
        /// The type name of <see cref="Value"/>, e.g. "System.DateTime"; null for a string
        /// </summary>
        public string TypeValue { get; set; }

        public object GetValue()
        {
            Type type = TypeValue == null ? null : Type.GetType(TypeValue);
            if (Value == null || type == null || type == typeof(string))
            {
                return Value;
            }

            if (type == typeof(DateTime))
            {
                return DateTime.Parse(Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            }

            return Convert.ChangeType(Value, type, CultureInfo.InvariantCulture);
        }
    }
}
