/*
 * Shapes a failed run's exception into the message, application code and full type name that
 * Program serializes as JSON to standard output.
 */
namespace Sage.Data.Exchange.Client
{
    using System;
    using Newtonsoft.Json;
    using Sage.Data.Exchange.Model;

    /// <summary>
    /// The error a failed run writes to standard output
    /// </summary>
    public class EngineError
    {
        public EngineError(Exception ex)
        {
            Message = ex.Message;
            // Null unless the exception is an ApplicationCodeException.
            ApplicationCode = (ex as ApplicationCodeException)?.ApplicationCode;
            ExceptionType = ex.GetType().FullName;
        }

        public string Message { get; }

        public string ApplicationCode { get; }

        public string ExceptionType { get; }
    }

    public static class JsonSerializerHelper
    {
        public static string Serialize(object value)
        {
            // Uses Json.NET's default settings, so null properties appear as null in the output.
            return JsonConvert.SerializeObject(value);
        }
    }
}
