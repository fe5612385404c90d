/*
 * Builds the verb types offered through IDataSyncVerbWriter: create, update and delete for
 * customers, suppliers and contacts, plus creating transactions. Every verb shares the one app
 * service; Initialise fills the list and GetVerbTypes returns it.
 */
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Engine;
using Sage.Data.Exchange.Model;
using Sage.Data.Exchange.SyveVik.Verbs;
using System.Collections.Generic;

namespace Sage.Data.Exchange.SyveVik
{
    public class DataSyncVerbWriter : IDataSyncVerbWriter
    {
        #region Properties

        private DataSyncAppService AppService { get; set; }
        private List<VerbType> VerbTypes { get; set; }

        #endregion

        #region Constructors

        public DataSyncVerbWriter(DataSyncAppService appService)
        {
            this.AppService = appService;
            // The list starts empty, so calling GetVerbTypes before Initialise yields no verbs.
            this.VerbTypes = new List<VerbType>();
        }

        #endregion

        #region Methods

        public void Initialise()
        {
            // Clearing first keeps a repeated Initialise from registering each of the ten verbs
            // twice.
            VerbTypes.Clear();
            LoadVerbTypes();
        }

        public IEnumerable<IVerbType> GetVerbTypes()
        {
            // Returns the list itself, not a copy.
            return VerbTypes;
        }

        #endregion

        #region VerbTypeConfig

        /// <summary>
        /// Load the available verb types.
        /// </summary>
        private void LoadVerbTypes()
        {
            VerbTypes.Add(new CreateCustomerVerb(AppService));
            VerbTypes.Add(new UpdateCustomerVerb(AppService));
            VerbTypes.Add(new DeleteCustomerVerb(AppService));
            VerbTypes.Add(new CreateSupplierVerb(AppService));
            VerbTypes.Add(new UpdateSupplierVerb(AppService));
            VerbTypes.Add(new DeleteSupplierVerb(AppService));
            VerbTypes.Add(new CreateContactVerb(AppService));
            VerbTypes.Add(new UpdateContactVerb(AppService));
            VerbTypes.Add(new DeleteContactVerb(AppService));
            VerbTypes.Add(new CreateTransactionVerb(AppService));

        }

        #endregion
    }
}
