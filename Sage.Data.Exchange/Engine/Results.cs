/*
 * Holds what one query run or one applied verb hands back for upload. Completed records the
 * upload's outcome: it is null until a callback runs, then true or false.
 */
namespace Sage.Data.Exchange.Engine
{
    using System;
    using System.Collections.Generic;
    using Sage.Data.Exchange.Engine.Workers.Deltas;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// The rows of one query run; completing its upload commits the snapshot and the delta state
    /// </summary>
    public class DataQueryResult : IDataQueryResult
    {
        private readonly ProcessDeltasWorker _worker;

        public DataQueryResult(ObjectSchema schema, ProcessDeltasResult deltas, ProcessDeltasWorker worker)
        {
            Schema = schema;
            // Both delta arrays are serialized once here, without indentation, so the stored
            // strings do not follow later changes to the arrays.
            NewJsonArray = deltas.NewArray.ToString(Newtonsoft.Json.Formatting.None);
            ExistingJsonArray = deltas.ExistingArray.ToString(Newtonsoft.Json.Formatting.None);
            _worker = worker;
        }

        public ObjectSchema Schema { get; }

        public string NewJsonArray { get; }

        public string ExistingJsonArray { get; }

        public bool? Completed { get; private set; }

        public void OnUploadComplete()
        {
            // State is saved before Completed is set, so if SaveState throws, Completed keeps its
            // previous value.
            _worker.SaveState();
            Completed = true;
        }

        public void OnUploadCancelled()
        {
            // A cancelled upload never calls SaveState, so the worker's state stays unsaved.
            Completed = false;
        }
    }

    /// <summary>
    /// The outcome of one applied verb
    /// </summary>
    public class VerbResult : IVerbResult, IVerbResultWithContext
    {
        public Guid VerbId { get; set; }

        public ObjectSchema Schema { get; set; }

        public string VerbJsonObject { get; set; }

        public VerbState State { get; set; }

        public IList<NotificationMessage> Messages { get; set; } = new List<NotificationMessage>();

        public string ClientId { get; set; }

        public object CreatedObjectId { get; set; }

        public string Location { get; set; }

        public VerbEnvelope VerbEnvelope { get; set; }

        public string VerbSource { get; set; }

        public bool? Completed { get; private set; }

        /// <summary>
        /// Unlike DataQueryResult, completion here saves nothing and only records the outcome.
        /// </summary>
        public void OnUploadComplete()
        {
            Completed = true;
        }

        public void OnUploadCancelled()
        {
            Completed = false;
        }
    }
}
