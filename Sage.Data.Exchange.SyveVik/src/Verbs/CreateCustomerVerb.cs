/*
 * Turns a posted customer payload into a new customer in the given company and records how the
 * payload's Id maps to the stored key. The view parsed from the JSON fills a fresh customer
 * through the shared helper, and the customer is then saved. On success the new key also becomes
 * the context's last created id. If saving raises a duplicate key error, the existing customer
 * with the same ID is loaded instead, and LastCreatedId is not set on that path. Both paths end by
 * adding the Guid mapping from the payload Id to the key of whichever customer was kept.
 */
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using Sage.Zenvato.API.Exceptions;
using System;
using System.Linq;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik.Verbs
{
    public class CreateCustomerVerb :  EntityVerb<Customer,CreateCustomerSupplierView>
    {
        public CreateCustomerVerb(IDataSyncAppService adapter) : base(adapter)
        {
        }

        protected override string VerbName
        {
            get { return "Create Customer";}
        }

        protected override string OnGetDescription()
        {
            return "Creates a new customer record";
        }

        protected override string OnGetVerb()
        {
            return ("postcustomer");
        }

        protected override void OnApplyVerb(VerbDataContext context, Company company, Newtonsoft.Json.Linq.JObject json)
        {
            CreateCustomerSupplierView customerView = null;
            Customer myCustomer = null;
            try
            {
                myCustomer = company.Factories.CustomerFactory.Create();
                customerView = GetVerbView(json);
                CustomerSupplierHelper.SetProperties(myCustomer, customerView);
                // This copies whatever Name holds after SetProperties has run, so it has to follow
                // that call.
                myCustomer.BillToContact.CompanyName = myCustomer.Name;
                myCustomer.Save();
                // Reached only when Save succeeds.
                context.LastCreatedId = myCustomer.Key.Guid;
            }
            catch (DuplicateKeyValueException)
            {
                //we found the customer already exists( defaulted) So we need to fetch it to create our Id map
                String customerId = myCustomer.ID;
                
                //Load the FilteredCustomerData
                LoadModifiers modifiers = LoadModifiers.Create();
                    //Search for our customer
                modifiers.Filters = FilterExpression.Equal(FilterExpression.Property("Customer.ID"),FilterExpression.Constant(customerId));

                // Load the customers list
                CustomerList customers = company.Factories.CustomerFactory.List();
                // The filter matches on the ID the unsaved customer already carries, so the record
                // that caused the clash is the one returned.
                customers.Load(modifiers);

                // FirstOrDefault yields null when the filter matches nothing.
                myCustomer = customers.FirstOrDefault();
            }
            // new Guid throws FormatException if the payload Id is not in a Guid format; the
            // mapping ties that Id to the stored customer's key.
            GuidMappings.AddMapping(new Guid(customerView.Id), myCustomer.Key.Guid);
        }
    }
}
