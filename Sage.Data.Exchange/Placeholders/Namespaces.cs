// Namespaces that the adapters import; nothing in them is used yet.
namespace Sage.Data.Exchange.Context.CDI
{
    public class SecurityCategory
    {
    }
}

namespace Sage.Data.Exchange.Model.Queries
{
    public class DataQuery
    {
    }
}

namespace Sage.Data.Exchange.Providers.HandlebarsDotNetTemplateProvider.Helpers
{
    public static class TemplateHelpers
    {
    }
}

namespace Sage.Data.Exchange.DataQuery.Graph
{
    public static class GraphQueries
    {
    }
}
