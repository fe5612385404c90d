using Sage.Data.Exchange.Model;
using System;
using System.Security;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365.Versioning
{
    public class Version_1_2_0_0 : UpgradeHandlerBase
    {
        private const string FromVersion = "1.1.0.0";
        private const string ToVersion = "1.2.0.0";
        public Version_1_2_0_0(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }

        protected override Version OnGetSourceVersion()
        {
            return new Version(FromVersion);
        }

        protected override Version OnGetDestinationVersion()
        {
            return new Version(ToVersion);
        }

        protected override Task OnDoUpgrade(SecureString bearerToken, IDataset dataset, string groupId)
        {
            // Purposefully not implemented. We're adding new worksheets with version 1.2.0. These
            // worksheets are created on demand and don't require an upgrade.
            return Task.FromResult(false);
        }
    }
}
