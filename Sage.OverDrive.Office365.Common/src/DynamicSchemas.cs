/*
 * Maps the environment in the Graph configuration to the base URI of the schema host.
 */
namespace Sage.OverDrive.Office365
{
    using Core.Microsoft.Graph.Client;

    public static class DynamicSchemas
    {
        public static string CurrentBaseUri
        {
            get
            {
                switch (GraphConfig.CurrentEnvironment)
                {
                    case GraphConfig.OverDriveEnvironment.Dev:
                        return "https://schemas.dev.schemahost.example/";
                    case GraphConfig.OverDriveEnvironment.Test:
                        return "https://schemas.qa.schemahost.example/";
                    case GraphConfig.OverDriveEnvironment.Staging:
                        return "https://schemas.preprod.schemahost.example/";
                    // Any environment other than Dev, Test or Staging falls through to the
                    // production host, including any value added to the enum later.
                    default:
                        return "https://schemas.schemahost.example/";
                }
            }
        }
    }
}
