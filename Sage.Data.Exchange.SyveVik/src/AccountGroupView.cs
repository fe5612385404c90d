/*
 * Builds a JSON-ready snapshot of one account classification in a company file. The constructor
 * takes the ID and name from the enum member's Description attribute and the chart ID from the
 * company GUID. It then queries for active accounts in that classification and stores their GUIDs,
 * wrapped in AccountGroupItem objects, as a JSON string in Items. Items is therefore text nested
 * inside the outer object. All values are set once, at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Newtonsoft.Json;
using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using AccountClassification = Sage.Zenvato.API.AccountClassification;

namespace Sage.Data.Exchange.SyveVik
{
    public class AccountGroupView
    {
        [JsonProperty("id")]
        public string Id { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("chartOfAccountsId")]
        public string ChartOfAccountsId { get; private set; }

        [JsonProperty("parentAccountGroupId")]
        public string ParentAccountId { get; private set; }

        [JsonProperty("items")]
        public string Items { get; private set; }

        public AccountGroupView(Company company, AccountClassification accountClassification)
        {
            Initialize(company, accountClassification);
        }

        private void Initialize(Company company, AccountClassification accountClassification)
        {
            // First() throws when ToString() names no member, such as an undefined numeric value,
            // and [0] throws when the member lacks a DescriptionAttribute.
            DescriptionAttribute accountClassificationAttribute =
                (DescriptionAttribute)accountClassification.GetType().GetMember(accountClassification.ToString()).First().GetCustomAttributes(typeof(DescriptionAttribute), false)[0];

            Id = accountClassificationAttribute.Description;
            Name = accountClassificationAttribute.Description;
            ChartOfAccountsId = company.CompanyIdentifier.Guid.ToString();
            // The group is always top-level, so the parent is emitted as "" rather than an ID.
            ParentAccountId = string.Empty;
            Items = AccountsForGroup(company, accountClassification);
        }

        private string AccountsForGroup(Company company, AccountClassification accountClassification)
        {
            AccountList items = company.Factories.AccountFactory.List();

            // Comparing IsInactive to false keeps only active accounts; it is combined with the
            // classification filter below so both must hold.
            FilterExpression filterIsActive = FilterExpression.Equal(FilterExpression.Constant(false), FilterExpression.Property("Account.IsInactive"));
            FilterExpression filterClassification = FilterExpression.Equal(FilterExpression.Property("Account.Classification"), FilterExpression.Constant(accountClassification));

            LoadModifiers loadModifiers = LoadModifiers.Create();

            loadModifiers.Filters = FilterExpression.AndAlso(filterIsActive, filterClassification);

            items.Load(loadModifiers);

            List<AccountGroupItem> returnList = new List<AccountGroupItem>();

            foreach (Account account in items)
            {
                returnList.Add(new AccountGroupItem(account.Key.Guid.ToString()));
            }

            // With no matching accounts this yields "[]", never null.
            return JsonConvert.SerializeObject(returnList);
        }
    }
}
