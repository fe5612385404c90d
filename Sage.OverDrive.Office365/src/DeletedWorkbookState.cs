using System.Collections.Generic;
using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.Office365
{
    /// <summary>
    /// Store the state for which workbooks have been deleted already
    /// We want this to persist between servicing intervals so that I/O is reduced
    /// Do not ever want to return items that have been already deleted
    /// </summary>
    internal class DeletedWorkbookState
    {
        public List<string> DeletedWorkbooks { get; } = new List<string>();

        public static DeletedWorkbookState Get(IObjectStore store, DataContext context)
        {
            if (store.TryGetValue(GetDomain(context), GetKey(context), out DeletedWorkbookState state))
            {
                return state;
            }

            return new DeletedWorkbookState();
        }

        public void Save(IObjectStore store, DataContext context)
        {
            store.SetValue(GetDomain(context), GetKey(context), this);
        }

        private static string GetKey(DataContext context)
        {
            return $"{context.ConnectivityAdapter.Id}#{context.Dataset.Identifier}#deletedWorkbooks";
        }

        private static string GetDomain(DataContext context)
        {
            return context.Dataset.Identifier;
        }
    }
}
