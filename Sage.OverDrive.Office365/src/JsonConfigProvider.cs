/*
 * Lets the adapter's configuration be read and written as JSON by serializing the Config from
 * ConnectivityAdapter.GetConfig and deserializing incoming text into a Config for SetConfig.
 */
using Newtonsoft.Json;
using Sage.Core.Microsoft.Graph.Entities;
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.Office365
{
    [JsonConfiguresAdapter(typeof(ConnectivityAdapter))]
    public class JsonConfigProvider : IJsonAdapterConfigurationProvider
    {
        public string GetConfig(IAdapter adapter)
        {
            return JsonConvert.SerializeObject(With(adapter).GetConfig());
        }

        public void SetConfig(IAdapter adapter, string configJson)
        {
            // Malformed JSON makes JsonConvert throw before SetConfig runs.
            With(adapter).SetConfig(JsonConvert.DeserializeObject<Config>(configJson));
        }

        private static ConnectivityAdapter With(IAdapter adapter)
        {
            // This will throw an InvalidCastException if the type is not correct
            return (ConnectivityAdapter) adapter;
        }
    }
}
