/*
 * Builds one connectivity management context per connector through GetInitializedContext, and the
 * base class then walks those inner contexts. The linking and identifier calls here only hand each
 * inner context the same request.
 */
namespace Sage.OverDrive.MultiAdapter
{
    using Sage.Data.Exchange;
    using Sage.Data.Exchange.Model;
    using System.Threading.Tasks;

    internal class MultiConnectivityManagementContext : MultiContext<IConnectivityManagementContext>, IConnectivityManagementContext
    {
        public MultiConnectivityManagementContext(MultiConnectivityAdapter adapter, DataContext context)
            : base(adapter, context)
        {
        }

        public async Task LinkToThisMachine()
        {
            await IterateContexts(async context =>
            {
                await context.LinkToThisMachine();
            });
        }

        public async Task UpdateGlobalIdentifier(string newGlobalIdentifier)
        {
            await IterateContexts(async context =>
            {
                await context.UpdateGlobalIdentifier(newGlobalIdentifier);
            });
        }

        protected override async Task<IConnectivityManagementContext> GetInitializedContext(IConnectivityAdapter connectivityAdapter, IServiceProvider serviceProvider)
        {
            // Every connector gets the same data context held by the base class.
            var management = await connectivityAdapter.CreateConnectivityManagement(Context);

            // Initialisation is optional. A management object that does not support it is returned
            // as created, and the service provider goes unused.
            if (management is Data.Exchange.Model.ISupportsAsyncInitialisation initialisation)
                await initialisation.Initialise(serviceProvider);

            return management;
        }
    }
}
