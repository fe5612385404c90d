/*
 * Implements a connectivity adapter that fans each operation out to a list of contained adapters
 * and keeps the results in a fixed order. On async initialisation a subclass supplies adapter ids,
 * and the core engine resolves each id in turn, so index i in ContainedAdapterIds matches index i
 * in ContainedAdapters. Each factory method builds a multi context and calls Initialise, which
 * creates one per-adapter context in that same order. Only the email notification context goes to
 * the first adapter alone. OnInitialiseAsync must run before anything reads ContainedAdapters.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.MultiAdapter
{
  public abstract class MultiConnectivityAdapter : ConnectivityAdapter
  {
    /// <summary>
    /// The ids must be assigned first because GetInitializedAdapters reads them; until this
    /// finishes, ContainedAdapters is null and every factory, iteration and dispose call depends on
    /// it.
    /// </summary>
    protected override async Task OnInitialiseAsync()
    {
      ContainedAdapterIds = OnGetContainedAdapterIds();
      ContainedAdapters = await GetInitializedAdapters();
    }

    protected override void OnInitialise()
    {
    }

    protected override void OnUninitialise()
    {
    }

    /// <summary>
    /// Adapters are disposed one at a time in order. An adapter that supports both interfaces is
    /// only disposed asynchronously.
    /// </summary>
    protected override async Task OnDisposeAsync()
    {
      await IterateAdapters(
        async (adapter) =>
        {
          if (adapter is IDisposableAsync disposable)
          {
            await disposable.DisposeAsync();
          }
          else if (adapter is IDisposable syncDisposable)
          {
            syncDisposable.Dispose();
          }
        });
    }

    protected override async Task<IDataSyncDownloadContext> OnCreateDownload(DataContext context)
    {
      var result = new MultiDownloadContext(this, context);
      await result.Initialise(this);
      return result;
    }

    protected override async Task<IDataSyncUploadContext> OnCreateUpload(DataContext context)
    {
      var result = new MultiUploadContext(this, context);
      await result.Initialise(this);
      return result;
    }

    protected override async Task<IFileOperationContext> OnCreateFileOperation(IDataset dataset, string basePath)
    {
      // No DataContext is passed in here, so one is built around this adapter and the dataset
      // before each contained adapter creates its own file context.
      var context = new DataContext(this, this, dataset, null);
      var result = new MultiFileOperationContext(this, context, basePath);
      await result.Initialise(this);
      return result;
    }

    protected override async Task<IConnectivityManagementContext> OnCreateConnectivityManagement(DataContext context)
    {
      var result = new MultiConnectivityManagementContext(this, context);
      await result.Initialise(this);
      return result;
    }

    /// <summary>
    /// Uses First(), so this throws InvalidOperationException when there are no contained adapters.
    /// </summary>
    protected override async Task<IEmailNotificationContext> OnCreateEmailNotificationContext(IDataset dataset)
    {
      return await DefaultAdapter.CreateEmailNotificationContext(dataset);
    }

    protected override async Task OnReset(DataContext context, ResetType resetType)
    {
      await IterateAdapters(async (adapter) => await adapter.Reset(context, resetType));
    }

    /// <summary>
    /// Runs strictly in sequence, awaiting each adapter before starting the next. An exception from
    /// one adapter stops the loop, and the adapters after it are not visited.
    /// </summary>
    protected async Task IterateAdapters(Func<IConnectivityAdapter, Task> onItem)
    {
      for (int i = 0; i < ContainedAdapters.Length; ++i)
      {
        var adapter = ContainedAdapters[i];

        await onItem(adapter);
      }
    }

    /// <summary>
    /// By default every index is verb-enabled, so three ids yield 0, 1, 2. Overrides may narrow the
    /// set, but each index is used directly into AdapterContexts, so it must be below the adapter
    /// count.
    /// </summary>
    protected internal virtual IEnumerable<int> GetVerbEnabledAdapterIds()
    {
      return Enumerable.Range(0, ContainedAdapterIds.Length);
    }

    /// <summary>
    /// This adapter's own services are checked first, then each contained adapter in order. The
    /// first non-null service wins; if none is found the default value is returned.
    /// </summary>
    protected override TService OnGetService<TService>()
    {
      var result = base.OnGetService<TService>();
      if (result != null)
      {
        return result;
      }

      foreach (var adapter in ContainedAdapters)
      {
        result = ((IServiceProvider)adapter).GetService<TService>();
        if (result != null)
        {
          return result;
        }
      }

      return default(TService);
    }

    /// <summary>
    /// The lookup is synchronous and is wrapped in a completed task. It throws when the engine
    /// service is missing, before any adapter is loaded.
    /// </summary>
    private Task<IConnectivityAdapter[]> GetInitializedAdapters()
    {
      var engine = _serviceProvider.GetService<DataExchangeCoreEngine>();
      if (engine == null)
      {
        throw new Exception("Couldn't get core engine to load adapters");
      }
      var count = this.ContainedAdapterIds.Length;

      var result = new IConnectivityAdapter[count];
      for (int i = 0; i < count; ++i)
      {
        var loaded = engine.GetInitializedConnectivityAdapter(ContainedAdapterIds[i]);

        result[i] = loaded;
      }

      return Task.FromResult(result);
    }

    protected internal string[] ContainedAdapterIds { get; private set; }
    protected internal IConnectivityAdapter[] ContainedAdapters { get; private set; }
    /// <summary>
    /// Throws when the array is empty, and is null-dereferenced before initialisation.
    /// </summary>
    protected internal IConnectivityAdapter DefaultAdapter => ContainedAdapters.First();

    protected abstract string[] OnGetContainedAdapterIds();
  }

  /// <summary>
  /// Holds one child context per contained adapter, index-aligned with Adapter.ContainedAdapters,
  /// and offers sequential iteration over all of them or over the verb-enabled ones only.
  /// </summary>
  public abstract class MultiContext<ContextType> : ISupportsAsyncInitialisation, IDisposableAsync
  {
    public MultiContext(MultiConnectivityAdapter adapter, DataContext context)
    {
      Adapter = adapter;
      Context = context;
    }

    /// <summary>
    /// Needs Initialise to have run, because AdapterContexts is read directly. Null entries match
    /// neither pattern and are skipped.
    /// </summary>
    public async Task DisposeAsync()
    {
      for (int i = 0; i < this.Count; ++i)
      {
        var adapterContext = AdapterContexts[i];

        if (adapterContext is IDisposableAsync disposable)
        {
          await disposable.DisposeAsync();
        }
        else if (adapterContext is IDisposable syncDisposable)
        {
          syncDisposable.Dispose();
        }
      }
    }

    /// <summary>
    /// Child contexts are created one at a time in adapter order. The array is only assigned after
    /// all of them succeed, so a failure partway leaves AdapterContexts unchanged.
    /// </summary>
    public async Task Initialise(IServiceProvider serviceProvider)
    {
      Services = serviceProvider;
      var contextBuilder = new ContextType[Count];
      for (int i = 0; i < Count; ++i)
      {
        var adapter = Adapter.ContainedAdapters[i];

        var context = await GetInitializedContext(adapter, serviceProvider);

        contextBuilder[i] = context;
      }

      AdapterContexts = contextBuilder;
    }

    protected abstract Task<ContextType> GetInitializedContext(IConnectivityAdapter connectivityAdapter, IServiceProvider serviceProvider);

    protected async Task IterateContexts(Func<ContextType, Task> onItem)
    {
      foreach (var context in this.AdapterContexts)
      {
        if (context != null)
        {
          await onItem(context);
        }
      }
    }

    protected async Task IterateVerbContexts(Func<ContextType, Task> onItem)
    {
      // The Select is lazy. Each verb-enabled index picks the child context for the adapter at
      // that position.
      var contextsToIterate = Adapter.GetVerbEnabledAdapterIds().Select((index) => AdapterContexts[index]);
      foreach (var context in contextsToIterate)
      {
        if (context != null)
        {
          await onItem(context);
        }
      }
    }

    protected int Count => Adapter.ContainedAdapters.Length;
    public MultiConnectivityAdapter Adapter { get; set; }
    public DataContext Context { get; private set; }
    protected ContextType[] AdapterContexts { get; set; }
    protected IServiceProvider Services { get; private set; }
  }

  class MultiFileOperationContext : MultiContext<IFileOperationContext>, IFileOperationContext
  {
    public MultiFileOperationContext(MultiConnectivityAdapter adapter, DataContext context, string basePath)
      : base(adapter, context)
    {
      BasePath = basePath;
    }

    public string BasePath { get; }
    /// <summary>
    /// The first non-null answer wins. For example, if the first context returns null and the
    /// second returns a list, that list is returned and later contexts are visited but not called.
    /// </summary>
    public async Task<IList<IFileElement>> GetChildren(string storeFilePath)
    {
      IList<IFileElement> result = null;

      await IterateContexts(async (context) =>
      {
        if (result == null)
        {
          result = await context.GetChildren(storeFilePath);
        }
      });

      return result;
    }

    public async Task<byte[]> GetFile(string storeFilePath, string storeFileName)
    {
      byte[] result = null;

      await IterateContexts(async (context) =>
      {
        if (result == null)
        {
          result = await context.GetFile(storeFilePath, storeFileName);
        }
      });

      return result;
    }

    /// <summary>
    /// The file is sent to every non-null child context in turn, not just the first.
    /// </summary>
    public async Task UploadFile(string localFilePath, string storeFilePath)
    {
      await this.IterateContexts(async (context) => await context.UploadFile(localFilePath, storeFilePath));
    }

    protected override async Task<IFileOperationContext> GetInitializedContext(IConnectivityAdapter connectivityAdapter, IServiceProvider serviceProvider)
    {
      return await connectivityAdapter.CreateFileOperation(Context.Dataset, BasePath);
    }
  }
}
