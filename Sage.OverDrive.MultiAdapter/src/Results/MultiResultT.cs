/*
 * Exposes the wrapped result through its own specific type, while the base class still counts the
 * adapters' reports.
 */
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.MultiAdapter.Results
{
    class MultiResultT<TResult> : MultiResult
        where TResult : IResult
    {
        public MultiResultT(MultiUploadContext context, TResult result)
            : base(context, result)
        {
            Result = result;
        }

        public TResult Result { get; }
    }
}
