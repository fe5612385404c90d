/*
 * Lets a verb result that is spread across adapters act as a verb result itself, so callers read
 * and write its verb data while completion is still counted per adapter. Each verb property passes
 * straight through to the wrapped result. The context properties pass through only when the
 * wrapped result also implements IVerbResultWithContext.
 */
using System;
using System.Collections.Generic;
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.MultiAdapter.Results
{
    /// <summary>
    /// Because this is an IVerbResult, the base constructor counts only the verb-enabled adapters
    /// as expected reports.
    /// </summary>
    class MultiVerbResult : MultiResultT<IVerbResult>, IVerbResult, IVerbResultWithContext
    {
        public MultiVerbResult(MultiUploadContext context, IVerbResult result)
            : base(context, result)
        {

        }

        public Guid VerbId
        {
            get { return Result.VerbId; }
            set { Result.VerbId = value; }
        }

        public ObjectSchema Schema
        {
            get { return Result.Schema; }
            set { Result.Schema = value; }
        }

        public string VerbJsonObject
        {
            get { return Result.VerbJsonObject; }
            set { Result.VerbJsonObject = value; }
        }

        public VerbState State
        {
            get { return Result.State; }
            set { Result.State = value; }
        }

        /// <summary>
        /// The getter hands back the same list the wrapped result exposes, so additions made
        /// through it show up there too.
        /// </summary>
        public IList<NotificationMessage> Messages
        {
            get { return Result.Messages; }
            set { Result.Messages = value; }
        }

        public string ClientId
        {
            get { return Result.ClientId; }
            set { Result.ClientId = value; }
        }

        public object CreatedObjectId
        {
            get { return Result.CreatedObjectId; }
            set { Result.CreatedObjectId = value; }
        }

        public string Location
        {
            // When the wrapped result carries no context, the getter yields null and the setter
            // drops the value without error.
            get { return (Result as IVerbResultWithContext)?.Location; }
            set { if (Result is IVerbResultWithContext withContext) withContext.Location = value; }
        }

        public VerbEnvelope VerbEnvelope
        {
            get { return (Result as IVerbResultWithContext)?.VerbEnvelope; }
            set { if (Result is IVerbResultWithContext withContext) withContext.VerbEnvelope = value; }
        }

        public string VerbSource
        {
            get { return (Result as IVerbResultWithContext)?.VerbSource; }
            set { if (Result is IVerbResultWithContext withContext) withContext.VerbSource = value; }
        }
    }
}
