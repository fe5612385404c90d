/*
 * An exception type derived directly from Exception that adds no state of its own; every
 * constructor passes its arguments unchanged to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.SharePoint.Client;

namespace Sage.OverDrive.SharePoint.Client
{
    [Serializable]
    public class SharePointRetryException : Exception
    {
        public SharePointRetryException()
        {
        }

        public SharePointRetryException ( string message ) : base(message)
        {
        }

        public SharePointRetryException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Binary deserialization calls this constructor to rebuild the exception from its saved
        /// fields.
        /// </summary>
        protected SharePointRetryException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
