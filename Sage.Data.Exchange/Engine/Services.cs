/*
 * Resolves services by the type they were registered under. Each ServiceList holds its own map and
 * defers to an optional next provider when a type is absent. DataExchangeRealServiceProvider fills
 * one with the SQLite-backed services and gives it no next provider.
 */
namespace Sage.Data.Exchange.Engine
{
    using System;
    using System.Collections.Generic;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    /// <summary>
    /// Services registered by exact type, falling back to the next provider
    /// </summary>
    public class ServiceList : IServiceProvider, IServiceList
    {
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
        private readonly IServiceProvider _next;

        public ServiceList(IServiceProvider next)
        {
            _next = next;
        }

        public TService GetService<TService>() where TService : class
        {
            // The lookup uses typeof(TService) exactly, so a service registered as ILogWriter is
            // not found by asking for a base or derived type. With no entry and no next provider
            // the result is null.
            return _services.TryGetValue(typeof(TService), out object service) ? (TService)service : _next?.GetService<TService>();
        }

        public bool IsServiceRegistered<TService>() where TService : class
        {
            // Checks this list only, never the next provider.
            return _services.ContainsKey(typeof(TService));
        }

        public void RegisterService<TService, TServiceInstance>(TServiceInstance service)
            where TService : class
            where TServiceInstance : class
        {
            // The key is TService, not the instance's type, and a second registration of the same
            // TService replaces the first.
            _services[typeof(TService)] = service;
        }
    }

    /// <summary>
    /// The services over the engine's storage: the database, object store, caches, and a log writer that traces entries to the installed listeners
    /// </summary>
    public class DataExchangeRealServiceProvider : ServiceList
    {
        public const string EngineCacheName = "Engine";

        public DataExchangeRealServiceProvider(SQLiteStorage storage)
            : base(null)
        {
            RegisterService<IDbStorage, SQLiteStorage>(storage);
            RegisterService<IObjectStore, SQLiteObjectStore>(new SQLiteObjectStore(storage));
            RegisterService<ILogWriter, TraceLogWriter>(new TraceLogWriter());
            RegisterService<IObjectCache, ObjectCache>(new ObjectCache(storage, EngineCacheName));
            RegisterService<IIdCache, IdCache>(new IdCache(storage, EngineCacheName));
        }
    }
}
