using System.Net;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Sage.Core.Utility
{
    /// <summary>
    /// The one HTTP client every service of this library sends through, and its failure exception.
    /// </summary>
    internal static class Http
    {
        internal static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// An exception for a failed call, carrying the status in Data["StatusCode"] and the service's error text.
        /// </summary>
        internal static HttpRequestException Failure(string method, string url, HttpStatusCode status, byte[] content)
        {
            string detail = null;
            try
            {
                var error = JObject.Parse(Encoding.UTF8.GetString(content))["error"];
                detail = error is JObject graphError ? $"{graphError["code"]}: {graphError["message"]}" : error?.ToString();
            }
            catch (JsonException)
            {
            }

            var exception = new HttpRequestException($"{method} {url} failed with {(int)status} ({status}){(detail == null ? string.Empty : ": " + detail)}");
            exception.Data["StatusCode"] = status;
            return exception;
        }
    }
}
