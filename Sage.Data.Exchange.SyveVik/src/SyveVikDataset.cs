using Sage.Data.Exchange.Common;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik
{
    /// <summary>
    /// Represents a SyveVik Dataset
    /// </summary>
    public class SyveVikDataset: Dataset
    {
        /// <summary>
        /// The constructor for the SyveVik Dataset
        /// </summary>
        /// <param name="datasource"></param>
        public SyveVikDataset(DataSource datasource) : 
                base(datasource.Identifier, datasource.Name, datasource.Path, null, null, true)
        {
            this.DatabaseName = datasource.DatabaseName;
            this.DatabaseServer = datasource.DatabaseServer;
        }

        /// <summary>
        /// Gets the Database Name
        /// </summary>
        public string DatabaseName { get; private set; }
        /// <summary>
        /// Gets the Database Server
        /// </summary>
        public string DatabaseServer { get; private set; }
    }
}
