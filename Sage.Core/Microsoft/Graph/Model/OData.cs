namespace Sage.Core.Microsoft.Graph.Model
{
    public enum _HttpMethod
    {
        GET,
        POST,
        PUT,
        PATCH,
        DELETE
    }

    public static class OData
    {
        /// <summary>
        /// Escapes a value for use inside a quoted OData string literal.
        /// </summary>
        public static string NormaliseParameter(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
