/*
 * Hooks this app's Backup type into the base processor, creating a new Backup for each dataset
 * passed to CreateBackup.
 */
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.SyveVik
{
    internal class BackupProcessor : Sage.Data.Exchange.Model.BackupProcessor
    {
        public BackupProcessor(BackupAppService appService) : base(appService)
        {

        }

        public override IBackup CreateBackup(IDataset dataset)
        {
            return new Backup(dataset);
        }
    }
}
