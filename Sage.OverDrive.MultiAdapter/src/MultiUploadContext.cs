/*
 * Sends upload results and completion to the contained adapters' upload contexts. Incoming results
 * are first wrapped, and each wrapper is tracked as unfinished until RemoveInProgressResult drops
 * it. The wrapped list is then split: verb results go only to verb-enabled adapters, and
 * everything else goes to all adapters.
 */
using Sage.Data.Exchange;
using Sage.Data.Exchange.Model;
using Sage.OverDrive.MultiAdapter.Results;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sage.OverDrive.MultiAdapter
{

  public class MultiUploadContext : MultiContext<IDataSyncUploadContext>, IDataSyncUploadContext
  {

    public MultiUploadContext(MultiConnectivityAdapter adapter, DataContext context)
      : base(adapter, context)
    {
    }

    public async Task Complete()
    {
      await OnComplete();
    }

    public async Task UploadResults(IEnumerable<IResult> results)
    {
      await OnUploadResults(results);
    }

    protected virtual async Task OnUploadResults(IEnumerable<IResult> results)
    {
      // WrapResults returns a materialised list, so both queries below see the same wrapper
      // instances. Except can then remove the verb wrappers by reference equality; both queries
      // are re-evaluated for each adapter.
      var wrapped = this.WrapResults(results);
      var verbResults = wrapped.OfType<IVerbResult>();
      var otherResults = wrapped.Except(verbResults);

      // Verb results are sent to the verb-enabled adapters first, and all remaining results go to
      // every adapter only afterwards.
      await IterateVerbContexts(async (IDataSyncUploadContext upload) =>
      {
        await upload.UploadResults(verbResults);
      });

      await IterateContexts(async (IDataSyncUploadContext upload) =>
      {
        await upload.UploadResults(otherResults);
      });
    }

    protected virtual async Task OnComplete()
    {
      await IterateContexts(async (IDataSyncUploadContext upload) =>
      {
        await upload.Complete();
      });
    }

    /// <summary>
    /// Data, file and verb results each get a wrapper that is also recorded as unfinished, while
    /// any other result passes through as is. For example, [data, other] becomes
    /// [MultiDataQueryResult, other] with one tracked entry.
    /// </summary>
    protected IEnumerable<IResult> WrapResults(IEnumerable<IResult> results)
    {
      var result = new List<IResult>();

      foreach (var inputResult in results)
      {
        switch (inputResult)
        {
          case IDataQueryResult dataResult:
            var multiDataResult = new MultiDataQueryResult(this, dataResult);
            _unfinishedResults.Add(multiDataResult);
            result.Add(multiDataResult);
            break;

          case IFileQueryResult fileResult:
            var multiFileResult = new MultiFileQueryResult(this, fileResult);
            _unfinishedResults.Add(multiFileResult);
            result.Add(multiFileResult);
            break;

          case IVerbResult verbResult:
            var multiVerbResult = new MultiVerbResult(this, verbResult);
            _unfinishedResults.Add(multiVerbResult);
            result.Add(multiVerbResult);
            break;

          default:
            result.Add(inputResult);
            break;
        }
      }

      return result;
    }

    /// <summary>
    /// Uses List.Remove, so removing a result that is not tracked does nothing, and only the first
    /// matching entry is removed.
    /// </summary>
    internal void RemoveInProgressResult(MultiResult multiResult)
    {
      _unfinishedResults.Remove(multiResult);
    }

    protected override async Task<IDataSyncUploadContext> GetInitializedContext(IConnectivityAdapter connectivityAdapter, IServiceProvider serviceProvider)
    {
      return await connectivityAdapter.CreateUpload(Context);
    }

    private List<Results.MultiResult> _unfinishedResults = new List<MultiResult>();
  }

}
