namespace Sage.Data.Exchange.Model
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Supplies services by exact type; returns null for a type it does not know
    /// </summary>
    public interface IServiceProvider
    {
        TService GetService<TService>() where TService : class;
    }

    /// <summary>
    /// A service provider that services can be registered with
    /// </summary>
    public interface IServiceList
    {
        bool IsServiceRegistered<TService>() where TService : class;

        void RegisterService<TService, TServiceInstance>(TServiceInstance service)
            where TService : class
            where TServiceInstance : class;
    }

    /// <summary>
    /// A persistent store of JSON values by domain and key. Setting a null value deletes the entry.
    /// </summary>
    public interface IObjectStore
    {
        bool TryGetValue<T>(string domain, string key, out T value);

        void SetValue<T>(string domain, string key, T value);
    }

    public interface IDataset
    {
        string Identifier { get; }

        string Name { get; }
    }

    public interface IDataset2 : IDataset
    {
        string InstallLocation { get; }

        string GlobalIdentifier { get; }
    }

    public interface IRoleEnabledDataset
    {
        bool IsRoleEnabled { get; }
    }

    public interface IAdapter
    {
    }

    /// <summary>
    /// A connectivity adapter. A null context means the adapter does not support that operation.
    /// </summary>
    public interface IConnectivityAdapter : IAdapter
    {
        string Id { get; }

        Task<IDataSyncDownloadContext> CreateDownload(DataContext context);

        Task<IDataSyncUploadContext> CreateUpload(DataContext context);

        Task<IFileOperationContext> CreateFileOperation(IDataset dataset, string basePath);

        Task<IConnectivityManagementContext> CreateConnectivityManagement(DataContext context);

        Task<IEmailNotificationContext> CreateEmailNotificationContext(IDataset dataset);

        Task Reset(DataContext context, ResetType resetType);
    }

    public interface IConnectivityContext : IDisposable
    {
        Task Complete();

        void SetPushMode(IConnectivityAdapter connectivityAdapter, IDataset dataset, DataSyncPushMode pushMode);
    }

    public interface IConnectivityContextProvider
    {
        Task<IConnectivityContext> GetConnectivityContext(DataContext context, bool isResetting = false);
    }

    public interface IApprovalsStatusServiceProvider
    {
        IApprovalsStatusService GetApprovalsStatusService(IConnectivityContext context, IDataset dataset);
    }

    public interface IApprovalsStatusService : IDisposableAsync
    {
        Task<bool> AreApprovalsEnabled();
    }

    public interface IDataSyncDownloadContext
    {
        /// <summary>
        /// Returns a JSON array of the pending verbs of the default inbox
        /// </summary>
        Task<string> DownloadVerbs();

        /// <summary>
        /// Returns a JSON array of the pending verbs of the inbox "&lt;domain&gt;.&lt;scope&gt;"
        /// </summary>
        Task<string> DownloadVerbs(string source);
    }

    public interface IDataSyncUploadContext
    {
        Task UploadResults(IEnumerable<IResult> results);

        Task Complete();
    }

    public interface IFileOperationContext
    {
        Task<IList<IFileElement>> GetChildren(string storeFilePath);

        Task<byte[]> GetFile(string storeFilePath, string storeFileName);

        Task UploadFile(string localFilePath, string storeFilePath);
    }

    public interface IFileElement
    {
    }

    public interface IFileUploadItem
    {
    }

    public interface IEmailNotificationContext
    {
        /// <summary>
        /// Sends a notification e-mail to the given recipients
        /// </summary>
        Task SendNotification(IEnumerable<string> to, IEnumerable<string> cc, string subject, string body);
    }

    public interface IConnectivityManagementContext
    {
        Task LinkToThisMachine();

        Task UpdateGlobalIdentifier(string newGlobalIdentifier);
    }

    public interface ISupportsAsyncInitialisation
    {
        Task Initialise(IServiceProvider serviceProvider);
    }

    public interface IDisposableAsync
    {
        Task DisposeAsync();
    }

    public enum ResetType
    {
        Dataset
    }

    public enum DataSyncPushMode
    {
        Normal,
        Push,
        Discover,
        Receive,
        Capture,
        InitialisingPush
    }
}
