/*
 * Wraps a data or file query result for a MultiUploadContext, handing the owning context and the
 * inner result to the base. Each exposed member reads straight through to the wrapped Result, so
 * consumers see the inner values unchanged.
 */
using Sage.Data.Exchange.Model;

namespace Sage.OverDrive.MultiAdapter.Results
{
  class MultiDataQueryResult : MultiResultT<IDataQueryResult>, IDataQueryResult
  {
    public MultiDataQueryResult(MultiUploadContext context, IDataQueryResult result)
      : base(context, result)
    { }

    public ObjectSchema Schema => Result.Schema;

    public string NewJsonArray => Result.NewJsonArray;

    public string ExistingJsonArray => Result.ExistingJsonArray;
  }


  class MultiFileQueryResult : MultiResultT<IFileQueryResult>, IFileQueryResult
  {
    public MultiFileQueryResult(MultiUploadContext context, IFileQueryResult result)
      : base(context, result)
    { }

    public IFileUploadItem FileUploadItem => Result.FileUploadItem;
  }
}
