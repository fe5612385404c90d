/*
 * Composes list names of the form "sage.overdrive.{resourceKind}.{category name}" and classifies
 * and names the lists that hold verb requests and responses.
 */
using Sage.Data.Exchange.Model;
using System.Linq;

namespace Sage.OverDrive.Office365
{
    public static class ListSchema
    {
        public const string ListNamePrefix = "sage.overdrive";

        public static bool IsVerbList(string schemaName)
        {
            // A case-sensitive substring test, so "verbRequest", "verbResponse" and "_verbs" all
            // count as verb lists.
            return schemaName.Contains("verb");
        }

        public static string GetLocation(string schemaName)
        {
            // For "_verbsX" the location is "X"; the bare "_verbs" and any name not starting with
            // it give null.
            if (!schemaName.StartsWith(OverDriveSchema.verbs) || schemaName == OverDriveSchema.verbs)
            {
                return null;
            }
            return schemaName.Substring(OverDriveSchema.verbs.Length);
        }

        /// <summary>
        /// Without a location this names the shared list "_verbs-verbRequest" or
        /// "_verbs-verbResponse". With a location, a request gets "_verbs" plus the location, while
        /// a response recurses with a null location and so always lands on the shared response
        /// list.
        /// </summary>
        public static string GetVerbListName(string location, bool isRequest)
        {
            if (string.IsNullOrEmpty(location))
            {
                var suffix = isRequest ? OverDriveSchema.verbRequestSuffix : OverDriveSchema.verbResponseSuffix;
                return GetListName($"{OverDriveSchema.verbs}{suffix}", SecurityCategory.Default);
            }
            else
                if (isRequest) return GetListName($"{OverDriveSchema.verbs}{location}", SecurityCategory.Default);
            return GetVerbListName(null, false);
        }

        public static string GetListName(string resourceKind, SecurityCategory securityCategory)
        {
            return $"{ListNamePrefix}.{resourceKind}.{securityCategory.Name}";
        }

        public static string GetListName(ObjectSchema schema)
        {
            var securityCategory = schema.SecurityCategory ?? SecurityCategory.Default; //Assume all schemas have security categories, but if not...
            return GetListName(schema.Name, securityCategory);
        }

        public static string GetListDescription(ObjectSchema schema)
        {
            // Descriptions are always empty, whatever the schema.
            return string.Empty;
        }
    }
}
