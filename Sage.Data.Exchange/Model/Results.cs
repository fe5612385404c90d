namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Collections.Generic;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// One item sent through an upload context; the context reports whether it was uploaded
    /// </summary>
    public interface IResult
    {
        void OnUploadComplete();

        void OnUploadCancelled();
    }

    public interface IDataQueryResult : IResult
    {
        ObjectSchema Schema { get; }

        /// <summary>
        /// JSON array of the rows not uploaded before; exactly "[]" when empty
        /// </summary>
        string NewJsonArray { get; }

        /// <summary>
        /// JSON array of the changed or deleted rows; exactly "[]" when empty
        /// </summary>
        string ExistingJsonArray { get; }
    }

    public interface IFileQueryResult : IResult
    {
        IFileUploadItem FileUploadItem { get; }
    }

    public interface IVerbResult : IResult
    {
        Guid VerbId { get; set; }

        ObjectSchema Schema { get; set; }

        string VerbJsonObject { get; set; }

        VerbState State { get; set; }

        IList<NotificationMessage> Messages { get; set; }

        string ClientId { get; set; }

        object CreatedObjectId { get; set; }
    }

    public interface IVerbResultWithContext
    {
        /// <summary>
        /// The inbox of the verb, "&lt;domain&gt;.&lt;scope&gt;", or null for the default one
        /// </summary>
        string Location { get; set; }

        VerbEnvelope VerbEnvelope { get; set; }

        string VerbSource { get; set; }
    }

    public class VerbEnvelope
    {
        public string UserId { get; set; }

        public JObject ExtensionProperties { get; set; }

        public string Hash { get; set; }

        public string Verb { get; set; }

        public DateTime Created { get; set; }
    }

    public enum VerbState
    {
        Succeeded,
        Failed
    }

    public class NotificationMessage
    {
        public string Message { get; set; }
    }
}
