/*
 * Tracks one upload result that is spread across several contained adapters, counting each
 * adapter's completion or cancellation report. When the reports reach the expected adapter count,
 * or OnFinished forces the end early, the wrapped result is told it was cancelled if any adapter
 * cancelled, and complete otherwise. The tracker then removes itself from the context's
 * in-progress list, and a flag keeps that final step from running twice.
 */
using System.Linq;
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.MultiAdapter.Results
{
    class MultiResult
    {
        int _completedCount = 0;
        
        int _cancelledCount = 0;

        int _adapterCount;

        bool _isFinished = false;


        public MultiResult(MultiUploadContext context, IResult result)
        {
            Context = context;
            Result = result;

            // a verb result goes only to the contexts of the verb-enabled adapters
            _adapterCount = result is IVerbResult ? Context.Adapter.GetVerbEnabledAdapterIds().Count() : Context.Adapter.ContainedAdapters.Length;
        }

        public MultiUploadContext Context { get; }

        IResult Result { get; }

        public void OnUploadCancelled()
        {
            _cancelledCount++;
            CheckIfFinished();
        }

        public void OnUploadComplete()
        {
            _completedCount++;
            CheckIfFinished();
        }

        public void OnFinished()
        {
            if(_isFinished)
                return;

            DoFinish();
        }

        void CheckIfFinished()
        {
            if(_isFinished)
                return;

            // For example, with 3 adapters, 2 completions and 1 cancellation make 3, so DoFinish
            // runs and reports cancelled. Later reports are ignored once the flag is set.
            if(_cancelledCount + _completedCount >= _adapterCount)
                DoFinish();
        }

        void DoFinish()
        {
            if(_cancelledCount > 0)
                Result.OnUploadCancelled();
            else
                Result.OnUploadComplete();

            _isFinished = true;
            Context.RemoveInProgressResult(this);
        }
    }
}
