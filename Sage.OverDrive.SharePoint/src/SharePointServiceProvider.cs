/*
 * Builds the service set used by one SharePoint operation. At construction it registers site,
 * group, SharePoint-client and OneDrive-client services, plus SQLite-backed object and id caches
 * when the fallback storage is SQLite, and a dynamic schema service aimed at the current base URI.
 * Lookups check its own dictionary first and otherwise defer to the wrapped provider, so its
 * registrations shadow any of the same type behind it. NoopCache gives that schema service a cache
 * that never stores anything and always misses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;
using Newtonsoft.Json.Linq;
using Sage.Core.Components;
using Sage.Core.Microsoft.Graph.Client;
using Sage.Core.Microsoft.Graph.Model;
using Sage.Core.Services.Schema.AzureBlobStorage;
using Sage.Core.Services.Schema.Overdrive;
using Sage.Core.Services.Schema;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange;
using Sage.OverDrive.Office365;
using Sage.Data.Exchange.Engine;
using Sage.OverDrive.SharePoint.Client;

namespace Sage.OverDrive.SharePoint
{
	internal class SharePointServiceProvider : IServiceProvider, IServiceList
	{
		#region Constructors
		/// <summary>
		/// Creates and returns a new <see cref="SharePointServiceProvider"/> instance
		/// </summary>
		public SharePointServiceProvider(IServiceProvider otherServices)
		{
			MyServices = new Dictionary<Type, object>();
			OtherServices = otherServices;

			// must create all services as can't register until we're initialised
			this.RegisterService<ISiteClient, SiteClient>(new SiteClient(new GraphRequest(new GraphRetryStrategy()), null));
			// Each client gets its own GraphRequest and retry strategy, so requests made through
			// different registered clients share no request object.
			this.RegisterService<ISharePointClientFactory, DefaultSharePointClientFactory>(new DefaultSharePointClientFactory());
			this.RegisterService<IGraphGroupClient, GraphGroupClient>(new GraphGroupClient(new GraphRequest(new GraphRetryStrategy())));
			// GroupManager receives this provider, so it can resolve the other services registered
			// here, including ones registered after it.
			this.RegisterService<IGroupManager, GroupManager>(new GroupManager(this, new GraphExcelClient(new GraphRequest(new GraphRetryStrategy()), false, "me")));
			this.RegisterService<IOneDriveClientFactory, OneDriveClientFactory>(new OneDriveClientFactory(null));

			// IDbStorage is not registered locally, so this lookup falls through to the wrapped
			// provider. When the storage is not SQLiteStorage, no caches are registered here and
			// IObjectCache and IIdCache requests also go to the wrapped provider.
			if (GetService<IDbStorage>() is SQLiteStorage sqLite)
			{   
				// The object cache and the id cache share the same cache name.
				this.RegisterService<IObjectCache, ObjectCache>(new ObjectCache(sqLite, PrivateObjectCacheName));
				this.RegisterService<IIdCache, IdCache>(new IdCache(sqLite, PrivateObjectCacheName));
			}

			// set Overdrive dynamic schema to this version
			var config = GetSchemaConfig();
			var schema = new OverdriveSchema(new AzureBlobStorageProvider(), new NoopCache());
			// Initialised with the JSON config before being registered, so anything that resolves
			// ISchemaService from this provider gets a configured instance.
			schema.Initialise(config);
			this.RegisterService<ISchemaService, OverdriveSchema>(schema);
		}

		private static string GetSchemaConfig()
		{
			var jsonConfig = new JObject();
			jsonConfig[BaseUriConfigKey] = new JValue(DynamicSchemas.CurrentBaseUri);
			// Produces a one-key JSON object whose BaseUri property holds
			// DynamicSchemas.CurrentBaseUri, rendered as indented text.
			return jsonConfig.ToString();
		}
		#endregion

		#region Private properties
		private Dictionary<Type, object> MyServices { get; }

		private IServiceProvider OtherServices { get; }
		#endregion

		#region Methods
		/// <summary>
		/// Gets the registered service implementing <see typeparamref="TService" />
		/// </summary>
		/// <typeparam name="TService">A class or interface that represents a service to be retrieved</typeparam>
		/// <returns>An implementation of <see typeparamref="TService" /> or <see langword="null" /> if <see typeparamref="TService" /> is not provided</returns>
		public TService GetService<TService>()
			where TService : class
		{
			// Looks up by the exact type key used at registration. For example, the site client
			// registered under ISiteClient is not found by GetService<SiteClient>().
			if (MyServices.TryGetValue(typeof(TService), out var service))
			{
				return (TService)service;
			}
			// Returns null when there is no wrapped provider or when the wrapped provider does not
			// supply the type.
			return OtherServices?.GetService<TService>();
		}

		/// <summary>
		/// Determines whether the given <see typeparamref="TService" /> is registered with this service provider
		/// </summary>
		/// <typeparam name="TService">A class or interface that represents a service to be checked</typeparam>
		/// <returns><see langword="true" /> if the service has been registered, otherwise <see langword="false" /></returns>
		public bool IsServiceRegistered<TService>()
			where TService : class
		{
			// Checks only this provider's own registrations. A service that GetService would
			// obtain from the wrapped provider still reports false here.
			return MyServices.ContainsKey(typeof(TService));
		}

		#endregion
		
		/// <inheritdoc />
		public void RegisterService<TService, TServiceInstance>(TServiceInstance service)
			where TService : class
			where TServiceInstance : class
		{
			// A second registration for the same TService replaces the first instead of throwing.
			// TServiceInstance is not constrained to implement TService, so a mismatched pair
			// surfaces only at the cast in GetService.
			MyServices[typeof(TService)] = service;
		}

		#region Constants
		private const string PrivateObjectCacheName = "SharePoint";

		private const string BaseUriConfigKey = "BaseUri";
		#endregion
	}

	// overdrive schemas are typically already cached as a blob.
	internal class NoopCache : ICache
	{
		public void Add<T>(string key, T value)
		{
		}

		public void AddOrUpdate<T>(string key, T value)
		{
		}

		public void Clear()
		{
		}

		/// <summary>
		/// Nothing is ever stored, so every key reports absent and every read below misses.
		/// </summary>
		public bool ContainsKey(string key)
		{
			return false;
		}

		public void Dispose()
		{
		}

		public T Get<T>(string key)
		{
			return default;
		}

		public IEnumerator GetEnumerator()
		{
			yield break;
		}

		public void Initialise(IConfigurationProvider configProvider)
		{
		}

		public bool Remove(string key)
		{
			// Reports a successful removal even though nothing was stored.
			return true;
		}

		public bool TryGet<T>(string key, out T value)
		{
			// Always a miss: the out value is the type's default and the result is false.
			value = default;
			return false;
		}
	}
}
