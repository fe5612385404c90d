using Sage.Data.Exchange.Model;
using System;
using System.Security;
using System.Threading.Tasks;
using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

namespace Sage.OverDrive.Office365.Versioning
{
    public class Version_1_1_0_0 : UpgradeHandlerBase
    {
        private const string FromVersion = "1.0.0.0";
        private const string ToVersion = "1.1.0.0";
        public Version_1_1_0_0(IServiceProvider serviceProvider)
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
            // Purposefully not implemented. We refactored when we should finish initialization, 
            // so no action is required on upgrade. Instead we just need to write the data version
            // to 1.1.0.0.
            return Task.FromResult(false);
        }
    }
}
