/*
 * Creates engines, app adapters, app services, connectivity adapters and JSON configuration
 * providers by reflection over the types found in the *.dll files of the application base folder.
 * That type list is built once and reused. Connectivity adapters and app services are initialised
 * on first request and then cached. The class is also the service provider handed to them: it
 * answers for itself and passes every other request to the provider it was built with. Dispose
 * tears down the cached adapters in reverse creation order and then uninitialises the app
 * services.
 */
namespace Sage.Data.Exchange
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Sage.Data.Exchange.Engine;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    /// <summary>
    /// The composition root: finds the engines, the app adapters and the connectivity adapters
    /// (in the *.dll files of the program's folder), initialises them and hands them their services
    /// </summary>
    public class DataExchangeCoreEngine : IDisposable, IServiceProvider
    {
        private readonly IServiceProvider _services;
        /// <summary>
        /// Keyed by the requested id without regard to case, so "Cloud" and "cloud" reach the same
        /// instance.
        /// </summary>
        private readonly Dictionary<string, IConnectivityAdapter> _adapters = new Dictionary<string, IConnectivityAdapter>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Keeps creation order so that Dispose can release the most recently created adapter
        /// first.
        /// </summary>
        private readonly List<IConnectivityAdapter> _adapterOrder = new List<IConnectivityAdapter>();
        private readonly List<AppService> _appServices = new List<AppService>();
        private List<AppAdapter> _appAdapters;
        private List<Type> _types;

        public DataExchangeCoreEngine(IServiceProvider services)
        {
            _services = services;
        }

        /// <summary>
        /// The assembly scan runs on the first access only.
        /// </summary>
        private List<Type> Types => _types ?? (_types = LoadTypes());

        /// <summary>
        /// The engine for the engine type, or null for an unknown type
        /// </summary>
        public IEngine GetInitialisedEngine(string engineType)
        {
            // Matches the argument to an enum name case-insensitively, e.g. "backup" becomes
            // "Backup"; an unmatched value yields null and falls to the default. A new engine is
            // built on every call.
            switch (Enum.GetNames(typeof(EngineType)).FirstOrDefault(n => string.Equals(n, engineType, StringComparison.OrdinalIgnoreCase)))
            {
                case nameof(EngineType.DataSync):
                    return new DataSyncEngine(this);
                case nameof(EngineType.Backup):
                    return new BackupEngine(this);
                default:
                    return null;
            }
        }

        public TService GetService<TService>() where TService : class
        {
            // A request for the core engine type returns this instance; every other request is
            // delegated, giving null when no provider was supplied.
            return typeof(TService) == typeof(DataExchangeCoreEngine) ? this as TService : _services?.GetService<TService>();
        }

        /// <summary>
        /// The connectivity adapter with the id, created and initialised on first use
        /// </summary>
        public IConnectivityAdapter GetInitializedConnectivityAdapter(string adapterId)
        {
            if (adapterId != null && _adapters.TryGetValue(adapterId, out IConnectivityAdapter adapter))
            {
                return adapter;
            }

            // On a cache miss, each marked, creatable adapter type is instantiated in turn until
            // one reports the requested id; instances that don't match are discarded.
            foreach (Type type in Types.Where(t => t.IsDefined(typeof(ConnectivityAdapterAttribute), false) && IsCreatable<IConnectivityAdapter>(t)))
            {
                adapter = (IConnectivityAdapter)Activator.CreateInstance(type);
                if (string.Equals(adapter.Id, adapterId, StringComparison.OrdinalIgnoreCase))
                {
                    (adapter as ConnectivityAdapter)?.Initialise(this).GetAwaiter().GetResult();
                    // Cached only after initialisation has completed, so later calls get an
                    // adapter that is already initialised.
                    _adapters[adapterId] = adapter;
                    _adapterOrder.Add(adapter);
                    return adapter;
                }
            }

            // Reached when no discovered adapter reports the id.
            throw new ArgumentException(string.Format("Connectivity adapter '{0}' was not found.", adapterId));
        }

        /// <summary>
        /// The first app service of the type whose app adapter or own id is the id (any when null), initialised; or null
        /// </summary>
        public AppService GetInitialisedAppService(Type serviceType, string id)
        {
            if (_appAdapters == null)
            {
                // All app adapters are created and initialised once, on the first request, and
                // kept for the engine's lifetime.
                _appAdapters = Types.Where(IsCreatable<AppAdapter>).Select(t => (AppAdapter)Activator.CreateInstance(t)).ToList();
                _appAdapters.ForEach(a => a.Initialise(this));
            }

            // Either level can match: with id "Accounts", a service qualifies if its adapter's id
            // or its own id is "Accounts", ignoring case. A null id takes the first service of the
            // type.
            AppService service = _appAdapters
                .SelectMany(a => a.GetAppServices().Where(s => serviceType.IsInstanceOfType(s) &&
                    (id == null || string.Equals(a.Id, id, StringComparison.OrdinalIgnoreCase) || string.Equals(s.Id, id, StringComparison.OrdinalIgnoreCase))))
                .FirstOrDefault();
            // A service already in the list is not initialised again; this list is also what
            // Dispose uninitialises.
            if (service != null && !_appServices.Contains(service))
            {
                service.Initialise();
                _appServices.Add(service);
            }

            return service;
        }

        /// <summary>
        /// The [JsonConfiguresAdapter] provider of the adapter, or null
        /// </summary>
        public IJsonAdapterConfigurationProvider GetJsonConfigurationProvider(IAdapter adapter)
        {
            // Takes the first creatable provider type whose attribute names a type the adapter is
            // an instance of, and creates a new provider on each call.
            Type type = Types.FirstOrDefault(t => IsCreatable<IJsonAdapterConfigurationProvider>(t) &&
                t.GetCustomAttributes<JsonConfiguresAdapterAttribute>().Any(a => a.AdapterType.IsInstanceOfType(adapter)));
            return type == null ? null : (IJsonAdapterConfigurationProvider)Activator.CreateInstance(type);
        }

        public void Dispose()
        {
            // Each adapter is uninitialised and then passed to Contexts.Dispose, which is waited
            // on synchronously.
            foreach (IConnectivityAdapter adapter in Enumerable.Reverse(_adapterOrder))
            {
                (adapter as ConnectivityAdapter)?.Uninitialise();
                Contexts.Dispose(adapter).GetAwaiter().GetResult();
            }

            _appServices.ForEach(s => s.Uninitialise());
            _adapters.Clear();
            _adapterOrder.Clear();
        }

        private static bool IsCreatable<T>(Type type)
        {
            // GetConstructor with an empty type list finds only a public parameterless
            // constructor, which Activator.CreateInstance relies on here.
            return typeof(T).IsAssignableFrom(type) && !type.IsAbstract && type.GetConstructor(Type.EmptyTypes) != null;
        }

        private static List<Type> LoadTypes()
        {
            var types = new List<Type>();
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                try
                {
                    AssemblyName name = AssemblyName.GetAssemblyName(file);
                    // An assembly already loaded under the same full name is reused instead of
                    // loading the file a second time.
                    Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.FullName == name.FullName) ?? Assembly.LoadFrom(file);
                    types.AddRange(assembly.GetTypes());
                }
                catch (ReflectionTypeLoadException ex)
                {
                    // When only some types fail to load, the ones that did load are kept; the
                    // failed entries are null and are dropped.
                    types.AddRange(ex.Types.Where(t => t != null));
                }
                catch (Exception)
                {
                    // not a managed assembly, or one that cannot load here
                }
            }

            return types;
        }
    }
}
