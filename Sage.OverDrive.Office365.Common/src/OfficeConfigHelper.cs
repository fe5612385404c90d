/*
 * Persists Graph connection settings in the object store under a fixed domain and key, and obtains
 * bearer tokens from the cached token state held there. Token caches are stored machine-encrypted
 * and decrypted on load, so callers work with decrypted caches while SaveConfig encrypts a copy.
 * GetToken prefers a per-dataset cache, falls back to the shared one, and writes a refreshed cache
 * back only when the stored config is old enough. Without an object store the config lives in
 * memory only.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Security;
using System.Threading.Tasks;

using Sage.Core.Microsoft.Graph.Entities;
using Sage.Core.Microsoft.Graph.Client;

using Newtonsoft.Json;
using Sage.Core.Common.Client.Security.OAuth;
using Sage.Core.Common.Security;
using Sage.Data.Exchange.Model;
using System;

namespace Sage.OverDrive.Office365
{
    public static class OfficeConfigHelper
    {
        internal const string Domain = "GraphExcelAPIConnectivityAdapter";
        internal const string KeyConfig = "Config";

        public static Sage.Core.Microsoft.Graph.Entities.Config LoadConfig(Sage.Data.Exchange.Model.IObjectStore store)
        {
            Sage.Core.Microsoft.Graph.Entities.Config config = null;

            // A null store yields an unsaved default config whose token caches start empty.
            if (store != null)
            {
                // load from the object store
                if (!store.TryGetValue(Domain, KeyConfig, out config))
                {
                    //not found, create a new one
                    config = CreateDefaultConfig();
                    // A missing entry is replaced by a default that is stored immediately.
                    SaveConfig(store, config);
                }

                // A cache that cannot be decrypted is kept exactly as read, as Unprotect returns
                // its input on failure.
                if (!string.IsNullOrEmpty(config.TokenCache))
                {
                    config.TokenCache = Unprotect(config.TokenCache);
                }
                if (config.DatasetTokenCache != null)
                {
                    config.DatasetTokenCache = DecryptDictionaryValues(config.DatasetTokenCache);
                }
            }
            else
            {
                // persistence not available, store in memory only
                config = CreateDefaultConfig();
            }

            return config;
        }

        public static void SaveConfig(Sage.Data.Exchange.Model.IObjectStore store, Sage.Core.Microsoft.Graph.Entities.Config config)
        {
            // update the last modified time
            config.LastModified = DateTime.UtcNow;
            // LastModified is set on the caller's object, then a JSON clone is encrypted so the
            // caller's copy keeps its decrypted caches.
            var persistedConfig = CloneConfig(config);
            if (!string.IsNullOrEmpty(persistedConfig.TokenCache))
            {
                persistedConfig.TokenCache = Protect(persistedConfig.TokenCache);
            }
            if (persistedConfig.DatasetTokenCache != null)
            {
                persistedConfig.DatasetTokenCache = EncryptDictionaryValues(persistedConfig.DatasetTokenCache);
            }
            // Overwrites the single config entry shared by all datasets.
            store.SetValue(Domain, KeyConfig, persistedConfig);
        }




        public static async Task<SecureString> GetToken(Sage.Data.Exchange.Model.IObjectStore store, IDataset dataset)
        {
            // Uses the Graph API URI as the resource.
            return await GetToken(store, dataset, GraphConfig.GraphApiUri);
        }

        public static async Task<SecureString> GetToken(Sage.Data.Exchange.Model.IObjectStore store, IDataset dataset, string resourceUrl)
        {
            var helper = new AuthenticationHelper(resourceUrl,
                GraphConfig.AzureAdUri,
                GraphConfig.ClientId,
                new Uri(GraphConfig.ClientIdRedirectUri));

            try
            {
                var config = LoadConfig(store);
                // A dataset with its own cache entry uses only that cache; otherwise the shared
                // TokenCache is used.
                if (dataset != null && config.DatasetTokenCache != null && config.DatasetTokenCache.TryGetValue(dataset.Identifier, out var tokenCache))
                {
                    helper.TokenCache = tokenCache;
                    // Token cache read errors are ignored through the behaviour flag; the dataset
                    // identifier is passed along with it.
                    var bearerToken = await helper.GetTokenAsync(AuthenticationBehaviour.IgnoreTokenCacheErrors, dataset.Identifier);
                    // Staleness is judged on the cache as it was before this call and on the
                    // config's LastModified, not on whether the helper changed the cache.
                    if (IsTokenCacheStale(tokenCache, config.LastModified))
                    {
                        // token cache was updated, store it
                        config.DatasetTokenCache[dataset.Identifier] = helper.TokenCache;
                        SaveConfig(store, config);

                    }
                    return bearerToken;
                }
                helper.TokenCache = config.TokenCache;
                var token = await helper.GetTokenAsync(AuthenticationBehaviour.IgnoreTokenCacheErrors);
                if (IsTokenCacheStale(config.TokenCache, config.LastModified))
                {
                    // token cache was updated, store it
                    config.TokenCache = helper.TokenCache;
                    SaveConfig(store, config);
                }
                return token;
            }
            catch (System.Exception exc)
            {
                // Any failure, including loading or saving the config, becomes
                // InvalidCredentialsException wrapping the cause.
                throw new InvalidCredentialsException(exc);
            }
        }

        static bool IsTokenCacheStale(string tokenCache, DateTime? dateTime)
        {
            // An empty cache is never stale, so a cache filled from empty is not written back by
            // GetToken.
            if (string.IsNullOrEmpty(tokenCache)) return false;

            var configString = ConfigurationManager.AppSettings["TokenCacheExpirationinMinutes"];
            int tokenCacheExpirationInMinutes = 10;
            if (!string.IsNullOrEmpty(configString))
            {
                // TokenCacheExpirationinMinutes in app settings overrides the default of 10; a
                // non-numeric value makes Convert.ToInt32 throw FormatException.
                tokenCacheExpirationInMinutes = Convert.ToInt32(configString);
            }
            // With the default of 10, a config saved 12 minutes ago is stale and one saved 5
            // minutes ago is not.
            return (DateTime.UtcNow.Subtract(dateTime.Value).TotalMinutes >= tokenCacheExpirationInMinutes);
        }

        private static Dictionary<string, string> EncryptDictionaryValues(Dictionary<string, string> datasetTokenCache)
        {
            // Keys stay readable; only the cache values are encrypted.
            return datasetTokenCache.ToDictionary(pair => pair.Key, pair => Protect(pair.Value));
        }

        private static Dictionary<string, string> DecryptDictionaryValues(Dictionary<string, string> datasetTokenCache)
        {
            return datasetTokenCache.ToDictionary(pair => pair.Key, pair => Unprotect(pair.Value));
        }

        private static string Protect(string plain)
        {
            return ProtectionHelper.MachineProtectString(plain);
        }

        private static string Unprotect(string cypher)
        {
            try
            {
                return ProtectionHelper.MachineUprotectString(cypher);
            }
            catch (Exception exc)
            {
                Trace.TraceInformation(string.Format(Resources.CouldntDecryptTokenCache, exc.Message));         
                // A value that fails to decrypt, such as one that is not Base64 or was protected
                // on another machine, is traced and returned unchanged.
                return cypher;
            }
        }


        private static Sage.Core.Microsoft.Graph.Entities.Config CreateDefaultConfig()
        {
            // The default uses the "common" tenant and local time for LastModified; SaveConfig
            // replaces that with UTC when storing.
            return new Sage.Core.Microsoft.Graph.Entities.Config
            {
                TenantName = "common",
                LastModified = DateTime.Now
            };
        }
        static Sage.Core.Microsoft.Graph.Entities.Config CloneConfig(Sage.Core.Microsoft.Graph.Entities.Config source)
        {
            // Deep copy by JSON round trip; only members that Json.NET serialises are carried
            // over.
            return JsonConvert.DeserializeObject<Sage.Core.Microsoft.Graph.Entities.Config>(JsonConvert.SerializeObject(source));
        }
    }
}
