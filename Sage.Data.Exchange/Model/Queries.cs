namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A query of an app service; the DataSync upload runs it and uploads its rows
    /// </summary>
    public interface IDataQuery
    {
        IDataSyncAppService Adapter { get; }

        /// <summary>
        /// The resource name of the query; the caches and delta states are kept by it
        /// </summary>
        string Name { get; }

        string Description { get; }

        bool Hidden { get; }

        string Formatter { get; }

        DataFormatting Formatting { get; }

        DataQueryCapabilities Capabilities { get; }

        bool IsSubQueryOnly { get; }

        IEnumerable<string> Tags { get; }

        /// <summary>
        /// Runs the query.
        /// </summary>
        /// <param name="context">The exchange the query runs for</param>
        /// <param name="stateBefore">The delta state of the previous completed upload of this query:
        /// never null; its <see cref="QueryDeltaState.Value"/> is null when there was none (or after a reset).
        /// A reader may set its <see cref="QueryDeltaState.TypeValue"/>.</param>
        /// <returns>A reader over the rows to upload</returns>
        IDataReader Run(DataContext context, QueryDeltaState stateBefore = null);
    }

    /// <summary>
    /// A forward-only reader over the rows of a query (not System.Data's).
    /// The engine reads it like this: take <see cref="Schema"/>, then call <see cref="Read"/> until it
    /// returns false, calling <see cref="GetValues"/> after each true; then it disposes the reader.
    /// </summary>
    public interface IDataReader : IDisposable
    {
        /// <summary>
        /// The rows' schema: <see cref="ObjectSchema.Name"/> is the resource name (e.g. "payableAccount"),
        /// <see cref="ObjectSchema.Key"/> the row key property (one of the properties, or null when rows
        /// have no key), and <see cref="ObjectSchema.Properties"/> one entry per value, in the order of
        /// <see cref="GetValues"/>. A property named "isDeleted" with a true value marks a row deleted at source.
        /// </summary>
        ObjectSchema Schema { get; }

        /// <summary>
        /// Moves to the next row. Returns false when there are no more rows. It must be called before the first row.
        /// </summary>
        bool Read();

        /// <summary>
        /// The values of the current row, one per <see cref="ObjectSchema.Properties"/> entry, in the same order.
        /// Values are JSON-serialisable (string, number, bool, DateTime, Guid, null, or a plain object).
        /// </summary>
        object[] GetValues();
    }

    public enum DataFormatting
    {
        None
    }

    public enum DataQueryCapabilities
    {
        None
    }

    public class DataQueries : List<IDataQuery>
    {
    }

    public interface IDataSyncAppService
    {
    }

    public interface IDataSyncExtractor
    {
        IEnumerable<IDataQuery> GetQueries();
    }

    public interface IDataSyncVerbWriter
    {
        IEnumerable<IVerbType> GetVerbTypes();
    }

    /// <summary>
    /// A kind of verb the app service applies
    /// </summary>
    public interface IVerbType
    {
        /// <summary>
        /// The verb name matched against the downloaded "verb" field (e.g. "postcustomer")
        /// </summary>
        string Verb { get; }

        string Description { get; }

        /// <summary>
        /// The inbox domain, or null for the default inbox
        /// </summary>
        string Domain { get; }

        string Scope { get; }

        /// <summary>
        /// Applies one verb. A created object's id goes into <see cref="VerbDataContext.LastCreatedId"/>;
        /// a failure throws.
        /// </summary>
        void Apply(VerbDataContext context, JObject payload);
    }

    public abstract class VerbType : IVerbType
    {
        public string Verb => OnGetVerb();

        public string Description => OnGetDescription();

        public string Domain => OnGetDomain();

        public string Scope => OnGetScope();

        public void Apply(VerbDataContext context, JObject payload)
        {
            OnApply(context, payload);
        }

        protected abstract string OnGetDescription();

        protected abstract string OnGetVerb();

        protected virtual string OnGetDomain()
        {
            return null;
        }

        protected virtual string OnGetScope()
        {
            return null;
        }

        /// <summary>
        /// When overridden, applies the verb with the given payload
        /// </summary>
        protected abstract void OnApply(VerbDataContext context, JObject payload);
    }

    [Flags]
    public enum AdapterCapabilities
    {
        None = 0,
        Upload = 1,
        Download = 2,
        Bidirectional = Upload | Download
    }
}
