namespace Sage.Data.Exchange.Engine
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    public static class Contexts
    {
        /// <summary>
        /// Disposes a context: DisposeAsync if it has it, else Dispose
        /// </summary>
        public static async Task Dispose(object context)
        {
            if (context is IDisposableAsync disposable)
            {
                await disposable.DisposeAsync();
            }
            else if (context is IDisposable syncDisposable)
            {
                syncDisposable.Dispose();
            }
        }
    }

    /// <summary>
    /// What the engines share: the datasets and adapters an operation runs for, and the contexts' services
    /// </summary>
    public abstract class EngineBase : IEngine
    {
        protected EngineBase(DataExchangeCoreEngine coreEngine)
        {
            CoreEngine = coreEngine;
        }

        protected DataExchangeCoreEngine CoreEngine { get; }

        protected IObjectStore ObjectStore => CoreEngine.GetService<IObjectStore>();

        /// <summary>
        /// Runs the action for the dataset, or for each dataset of the app service when it is null,
        /// with the adapter, or else the one the app service names for the dataset
        /// </summary>
        protected async Task ForEachDataset(AppService appService, IDataset dataset, IConnectivityAdapter adapter, Func<IDataset, IConnectivityAdapter, Task> action)
        {
            foreach (IDataset ds in dataset != null ? new[] { dataset } : appService.GetDatasets())
            {
                await action(ds, adapter ?? CoreEngine.GetInitializedConnectivityAdapter(appService.GetConnectivityAdapter(ds)));
            }
        }

        /// <summary>
        /// The services of a context: the adapter's (which fall back to the engine's), or the engine's
        /// </summary>
        protected IServiceProvider GetServices(IConnectivityAdapter adapter)
        {
            return adapter as IServiceProvider ?? CoreEngine;
        }

        protected static T Require<T>(T context, string what) where T : class
        {
            return context ?? throw new NotSupportedException(string.Format("The connectivity adapter does not support {0}.", what));
        }

        protected static IDataset RequireDataset(IDataset dataset)
        {
            return dataset ?? throw new ArgumentException("A dataset is required (/dataset:<id>).");
        }

        protected void WriteLog(AppService appService, IDataset dataset, IConnectivityAdapter adapter, string engineType, string operation, string message, LogSeverity severity, string applicationCode = null)
        {
            CoreEngine.GetService<ILogWriter>()?.Write(new LogEntry
            {
                AppAdapter = appService?.AppAdapter?.Id,
                ConnectivityAdapter = adapter?.Id,
                Dataset = dataset?.Identifier,
                EngineType = engineType,
                Operation = operation,
                Message = message,
                Severity = severity,
                ApplicationCode = applicationCode
            });
        }
    }

    /// <summary>
    /// Downloads artefacts from the connectivity adapter's file store
    /// </summary>
    public class FileResourceService : IFileResourceServiceWithDownload
    {
        public const string ArtefactsPath = "sageArtefacts";
        private readonly IConnectivityAdapter _adapter;

        public FileResourceService(IConnectivityAdapter adapter)
        {
            _adapter = adapter;
        }

        public async Task DownloadArtefactAsync(IDataset dataset, ArtefactResourceSpecification specification, string targetPath)
        {
            IFileOperationContext files = await _adapter.CreateFileOperation(dataset, null)
                ?? throw new NotSupportedException("The connectivity adapter does not support file operations.");
            try
            {
                string name = specification.GenerateFileName();
                byte[] content = await files.GetFile(ArtefactsPath, name) ?? throw new FileNotFoundException("The artefact was not found.", name);
                File.WriteAllBytes(targetPath, content);
            }
            finally
            {
                await Contexts.Dispose(files);
            }
        }
    }
}
