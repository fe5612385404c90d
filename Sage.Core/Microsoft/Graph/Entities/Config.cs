using System;
using System.Collections.Generic;

namespace Sage.Core.Microsoft.Graph.Entities
{
    /// <summary>
    /// Stored Office 365 sign-in configuration: the default token cache and one per dataset.
    /// </summary>
    public class Config
    {
        public string TenantName { get; set; }

        public DateTime? LastModified { get; set; }

        public string TokenCache { get; set; }

        public Dictionary<string, string> DatasetTokenCache { get; set; }
    }
}
