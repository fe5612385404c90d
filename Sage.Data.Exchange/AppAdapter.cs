namespace Sage.Data.Exchange
{
    using System.Collections.Generic;
    using Sage.Data.Exchange.Model;
    using IServiceProvider = Sage.Data.Exchange.Model.IServiceProvider;

    /// <summary>
    /// Base of the app adapters. The engine finds each non-abstract subclass in the program's folder,
    /// creates it (parameterless), calls <see cref="Initialise"/> with its services and takes its app
    /// services from <see cref="GetAppServices"/>.
    /// </summary>
    public abstract class AppAdapter : IServiceProvider
    {
        /// <summary>
        /// The engine's services, set by <see cref="Initialise"/>
        /// </summary>
        protected IServiceProvider _serviceProvider;

        /// <summary>
        /// The id the command line names the app adapter by (switch /app)
        /// </summary>
        public string Id => OnGetId();

        public void Initialise(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The app services (<see cref="DataSyncAppService"/>, <see cref="BackupAppService"/>) of this adapter
        /// </summary>
        public IEnumerable<AppService> GetAppServices()
        {
            return OnGetAppServices();
        }

        public TService GetService<TService>() where TService : class
        {
            return _serviceProvider?.GetService<TService>();
        }

        protected abstract string OnGetId();

        protected abstract IEnumerable<AppService> OnGetAppServices();
    }
}
