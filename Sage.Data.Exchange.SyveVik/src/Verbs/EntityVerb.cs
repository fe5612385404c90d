using System;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Zenvato.API;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    /// <summary>
    /// Base of the verbs: applies a payload to the company of the verb's dataset, or queues it in the
    /// company's <see cref="VerbRepository"/> when the company cannot be opened.
    /// </summary>
    /// <typeparam name="TEntity">The accounting entity the verb changes</typeparam>
    /// <typeparam name="TView">The payload's view</typeparam>
    public abstract class EntityVerb<TEntity, TView> : VerbType
    {
        protected EntityVerb(IDataSyncAppService adapter)
        {
            AppService = (DataSyncAppService)adapter;
        }

        protected DataSyncAppService AppService { get; }

        protected abstract string VerbName { get; }

        /// <summary>
        /// The map from the ids of created customers and suppliers to their keys in the company
        /// </summary>
        protected GuidMappingsHelper GuidMappings { get; private set; }

        /// <summary>
        /// Applies the payload to the open company.
        /// </summary>
        public void ApplyVerb(VerbDataContext context, Company company, JObject json)
        {
            GuidMappings = new GuidMappingsHelper(company.CompanyIdentifier.Path);
            OnApplyVerb(context, company, json);
        }

        protected override void OnApply(VerbDataContext context, JObject payload)
        {
            Company company;
            try
            {
                company = CompanyHelper.OpenCompany(AppService, context.Dataset);
            }
            catch (Exception ex)
            {
                new VerbRepository(context.Dataset.Identifier, ((Dataset)context.Dataset).Description).PushVerb(Verb, payload);
                new ErrorLogHelper(context.Dataset.Identifier, EngineType.DataSync).WriteError(VerbName + " is queued: " + ex.Message);
                return;
            }

            try
            {
                ApplyVerb(context, company, payload);
            }
            finally
            {
                company.Close();
            }
        }

        protected abstract void OnApplyVerb(VerbDataContext context, Company company, JObject json);

        /// <summary>
        /// The payload as the view; nested objects and arrays become the dotted names the view uses ("social.website", "taxAmounts[0].taxId").
        /// </summary>
        protected TView GetVerbView(JObject json)
        {
            var flat = new JObject();
            Flatten(json, null, flat);
            return flat.ToObject<TView>();
        }

        private static void Flatten(JToken token, string name, JObject flat)
        {
            if (token is JObject jObject)
            {
                foreach (JProperty property in jObject.Properties())
                {
                    Flatten(property.Value, name == null ? property.Name : name + "." + property.Name, flat);
                }
            }
            else if (token is JArray jArray)
            {
                for (int i = 0; i < jArray.Count; i++)
                {
                    Flatten(jArray[i], name + "[" + i + "]", flat);
                }
            }
            else
            {
                flat[name] = token;
            }
        }
    }
}
