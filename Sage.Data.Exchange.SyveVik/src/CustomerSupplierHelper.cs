/*
 * Copies validated values from incoming create or update views onto customer and vendor objects.
 * It also loads customers or vendors from a company, optionally limited to records saved after a
 * delta state. The customer and vendor code paths match, differing only in their validation class
 * and property prefix. The load methods sort by last-saved time in ascending order. They hide
 * inactive records unless asked to include them. When the delta state has a value, they return
 * only records saved after it.
 */
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using Sage.Zenvato.API.Factories;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// This class is meant to contain Customer and Supplier related helper methods that could be used on 
    /// either export or import.
    /// This class is considered under systemwide, thus will not be supported by default.
    /// </summary>
    public static class CustomerSupplierHelper
    {
        #region Set Properties

        /// <summary>
        /// For a create, three fields are set from the view: Code becomes ID, Description becomes
        /// Name, and Email becomes WebSiteURL. Each value first passes through CustomerValidation
        /// under its property-name constant, and the result is cast to string.
        /// </summary>
        public static void SetProperties(Customer customer, CreateCustomerSupplierView verbView)
        {
            customer.ID = (string)CustomerValidation.GetValidatedPropertyValue(CustomerValidation.PROP_NAME_REFERENCE, verbView.Code);
            customer.Name = (string)CustomerValidation.GetValidatedPropertyValue(CustomerValidation.PROP_NAME_COMPANY_NAME, verbView.Description);
            customer.WebSiteURL = (string)CustomerValidation.GetValidatedPropertyValue(CustomerValidation.PROP_NAME_WEBSITE, verbView.Email);
        }

        /// <summary>
        /// An update sets only WebSiteURL from the view's Email, so ID and Name stay as they are.
        /// </summary>
        public static void SetProperties(Customer customer, UpdateCustomerSupplierView verbView)
        {
            customer.WebSiteURL = (string)CustomerValidation.GetValidatedPropertyValue(CustomerValidation.PROP_NAME_WEBSITE, verbView.Email);
        }

        /// <summary>
        /// This mirrors the customer create mapping but validates through SupplierValidation.
        /// </summary>
        public static void SetProperties(Vendor supplier, CreateCustomerSupplierView verbView)
        {
            supplier.ID = (string)SupplierValidation.GetValidatedPropertyValue(SupplierValidation.PROP_NAME_REFERENCE, verbView.Code);
            supplier.Name = (string)SupplierValidation.GetValidatedPropertyValue(SupplierValidation.PROP_NAME_COMPANY_NAME, verbView.Description);
            supplier.WebSiteURL = (string)SupplierValidation.GetValidatedPropertyValue(SupplierValidation.PROP_NAME_WEBSITE, verbView.Email);
        }

        /// <summary>
        /// As with customers, an update sets only WebSiteURL.
        /// </summary>
        public static void SetProperties(Vendor supplier, UpdateCustomerSupplierView verbView)
        {
            supplier.WebSiteURL = (string)SupplierValidation.GetValidatedPropertyValue(SupplierValidation.PROP_NAME_WEBSITE, verbView.Email);
        }
        #endregion

        #region Deltas

        /// <summary>
        /// Returns customers ordered from the oldest save to the newest. If stateBefore is null or
        /// its Value is empty, no change filter is applied and all customers pass, subject to the
        /// inactive filter.
        /// </summary>
        public static List<Customer> GetCustomers(Company company, QueryDeltaState stateBefore, bool showInactives = false)
        {
            CustomerList customerList = company.Factories.CustomerFactory.List();
            LoadModifiers modifiers = LoadModifiers.Create();
            // The ascending sort on LastSavedAt lets a caller use the last record in the list as
            // the newest save time.
            modifiers.Sorts.Add(SortExpression.OrderByAscending("Customer.LastSavedAt"));

            if (!showInactives)
            {
                // The filter requires IsInactive to equal false, so inactive customers are left
                // out unless showInactives is true.
                modifiers.Filters = FilterExpression.Equal(
                    FilterExpression.Constant(false),
                    FilterExpression.Property("Customer.IsInactive"));

            }

            // if there is a change tracking query we add the change tracking filter
            if (stateBefore != null && !string.IsNullOrEmpty(stateBefore.Value))
            {
                // This changes the caller's stateBefore object, marking it as a DateTime before
                // GetValue is called for the filter constant.
                stateBefore.TypeValue = "System.DateTime";

                if (!showInactives)
                {
                    // AndAlso keeps the inactive filter set above, because assigning the new
                    // filter directly would drop it.
                    modifiers.Filters = FilterExpression.AndAlso(modifiers.Filters, FilterExpression.GreaterThan(
                        FilterExpression.Property("Customer.LastSavedAt"),
                        FilterExpression.Constant(stateBefore.GetValue())));
                }
                else
                {
                    // When inactive records are included, no filter was set earlier, so the date
                    // filter alone is assigned.
                    modifiers.Filters = FilterExpression.GreaterThan(
                        FilterExpression.Property("Customer.LastSavedAt"),
                        FilterExpression.Constant(stateBefore.GetValue()));
                }
            }

            // Sorting and filtering are done through the load modifiers passed to Load. ToList
            // then copies the loaded items into a new list.
            customerList.Load(modifiers);
            return customerList.ToList();
        }

        /// <summary>
        /// This is the vendor version of GetCustomers and uses the same rules on the Vendor
        /// properties.
        /// </summary>
        public static List<Vendor> GetVendors(Company company, QueryDeltaState stateBefore, bool showInactives = false)
        {
            VendorList vendorList = company.Factories.VendorFactory.List();
            LoadModifiers modifiers = LoadModifiers.Create();
            modifiers.Sorts.Add(SortExpression.OrderByAscending("Vendor.LastSavedAt"));

            if (!showInactives)
            {
                modifiers.Filters = FilterExpression.Equal(
                    FilterExpression.Constant(false),
                    FilterExpression.Property("Vendor.IsInactive"));

            }

            // if there is a change tracking query we add the change tracking filter
            if (stateBefore != null && !string.IsNullOrEmpty(stateBefore.Value))
            {
                // As in GetCustomers, this marks the caller's state object as a DateTime before
                // its value is read.
                stateBefore.TypeValue = "System.DateTime";

                if (!showInactives)
                {
                    // The date filter is combined with the inactive filter so that both conditions
                    // apply.
                    modifiers.Filters = FilterExpression.AndAlso(modifiers.Filters, FilterExpression.GreaterThan(
                        FilterExpression.Property("Vendor.LastSavedAt"),
                        FilterExpression.Constant(stateBefore.GetValue())));
                }
                else
                {
                    // With inactives included, the date filter is the only one.
                    modifiers.Filters = FilterExpression.GreaterThan(
                        FilterExpression.Property("Vendor.LastSavedAt"),
                        FilterExpression.Constant(stateBefore.GetValue()));
                }
            }

            // Loads vendors through the same modifier-driven sort and filter, then copies them
            // into a list.
            vendorList.Load(modifiers);
            return vendorList.ToList();
        }
        #endregion
    }
}
