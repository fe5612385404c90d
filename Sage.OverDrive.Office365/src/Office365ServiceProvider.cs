/*
 * Holds the Graph-related services that the adapter registers itself, keyed by service type, and
 * falls back to an outer provider for any type not registered here. The constructor registers the
 * site, group, group-manager and OneDrive-factory services, and each Graph client gets its own
 * GraphRequest and retry strategy.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.Providers.HandlebarsDotNetTemplateProvider.Helpers;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365
{
    /// <summary>
    /// This is the service provider that the adapter uses internally.
    /// </summary>
    internal class Office365ServiceProvider : IServiceProvider, IServiceList
    {
        private const string BaseUriConfigKey = "BaseUri";

        /// <summary>
        /// Produces a JSON object with one BaseUri property taken from
        /// DynamicSchemas.CurrentBaseUri.
        /// </summary>
        private static string GetSchemaConfig()
        {
            var options = new JObject {[BaseUriConfigKey] = new JValue(DynamicSchemas.CurrentBaseUri)};
            return options.ToString();
        }

        public Office365ServiceProvider(IServiceProvider otherServices)
        {
            MyServices = new Dictionary<Type, object>();
            OtherServices = otherServices;

            // Register our own services
            this.RegisterService<ISiteClient, SiteClient>(new SiteClient(new GraphRequest(new GraphRetryStrategy()), null));
            this.RegisterService<IGraphGroupClient, GraphGroupClient>(
                new GraphGroupClient(new GraphRequest(new GraphRetryStrategy())));
            // GroupManager receives this provider while it is still being filled, because
            // IOneDriveClientFactory is registered only after it.
            this.RegisterService<IGroupManager, GroupManager>(new GroupManager(this,
                new GraphExcelClient(new GraphRequest(new GraphRetryStrategy()), false, "me")));
            this.RegisterService<IOneDriveClientFactory, OneDriveClientFactory>(
                new OneDriveClientFactory(null));
        }

        private Dictionary<Type, object> MyServices { get; }

        private IServiceProvider OtherServices { get; }

        /// <summary>
        /// Lookup is by exact type, so a service registered as ISiteClient is not found when asking
        /// for SiteClient, and that request falls through to OtherServices. The result is null when
        /// neither provider has the service or when OtherServices is null.
        /// </summary>
        public TService GetService<TService>() where TService : class
        {
            if (MyServices.TryGetValue(typeof(TService), out var service))
            {
                return (TService) service;
            }

            // Fall back on the other services if we can't find one of our own
            return OtherServices?.GetService<TService>();
        }

        public bool IsServiceRegistered<TService>() where TService : class
        {
            return MyServices.ContainsKey(typeof(TService));
        }

        /// <summary>
        /// A second registration for the same TService replaces the first. The instance is not
        /// checked against TService here, so a mismatch shows up as an InvalidCastException in
        /// GetService.
        /// </summary>
        public void RegisterService<TService, TServiceInstance>(TServiceInstance service) where TService : class where
            TServiceInstance : class
        {
            MyServices[typeof(TService)] = service;
        }
    }
}
