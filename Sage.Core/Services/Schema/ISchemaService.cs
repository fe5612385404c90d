using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Sage.Core.Services.Schema
{
    public interface ISchemaService
    {
        /// <summary>
        /// The properties of a schema set, keyed "{schema}.{property}".
        /// </summary>
        Task<IDictionary<string, JToken>> GetSchemaAsync(string schemaId);
    }
}
