/*
 * Merges the pending verbs from every connector's download context into one JSON array, built as
 * an in-memory string. The outer brackets are written here, and each connector's array is
 * unwrapped into it, so the result is one flat array rather than an array of arrays.
 */
namespace Sage.OverDrive.MultiAdapter
{
    using Newtonsoft.Json;
    using Sage.Data.Exchange;
    using Sage.Data.Exchange.Model;
    using System.IO;
    using System.Threading.Tasks;

    internal class MultiDownloadContext : MultiContext<IDataSyncDownloadContext>, IDataSyncDownloadContext
    {
        public MultiDownloadContext(MultiConnectivityAdapter adapter, DataContext context)
            : base(adapter, context)
        {
        }

        public async Task<string> DownloadVerbs()
        {
            // A null source is passed unchanged to every connector.
            return await DownloadVerbs(null);
        }

        public async Task<string> DownloadVerbs(string source)
        {
            using (var writer = new StringWriter())
            using (var jsonWriter = new JsonTextWriter(writer))
            {
                jsonWriter.WriteStartArray();

                await IterateVerbContexts(
                    async download =>
                    {
                        var downloadData = await download.DownloadVerbs(source);
                        // Null or empty results are skipped and add nothing, so connector results
                        // [1,2], empty and [3] give [1,2,3].
                        if (!string.IsNullOrEmpty(downloadData))
                        {
                            using (var sourceStream = new StringReader(downloadData))
                            using (var jsonReader = new JsonTextReader(sourceStream))
                            {
                                // Copy elements from the source array to the destination writer
                                JsonCopier.CopyArrayElements(jsonReader, jsonWriter);
                            }
                        }
                    }
                );

                // If no connector returns data, the output is [] rather than an empty string.
                jsonWriter.WriteEndArray();

                // combine the results into a json array
                return writer.ToString();
            }
        }

        protected override async Task<IDataSyncDownloadContext> GetInitializedContext(IConnectivityAdapter connectivityAdapter, IServiceProvider serviceProvider)
        {
            // Download contexts are used as created, without the optional async initialisation the
            // management context gets.
            return await connectivityAdapter.CreateDownload(Context);
        }
    }
}
