/*
 * Holds the element, attribute and value names that CamlQueryBuilder writes into CAML view XML, so
 * each name is spelled in one place and shared by all its writer methods.
 */
namespace Sage.OverDrive.SharePoint.Client.Csom
{
	internal partial class CamlQueryBuilder
	{
		private static class XmlNames
		{
			public const string View = "View";
			public const string Scope = "Scope";
			public const string RecursiveAll = "RecursiveAll";
			public const string RowLimit = "RowLimit";
			public const string Query = "Query";
			public const string Where = "Where";
			public const string Gt = "Gt";
			public const string FieldRef = "FieldRef";
			public const string Name = "Name";
			public const string Value = "Value";
			public const string Integer = "Integer";
			/// <summary>
			/// Used as both the Gt comparison field and the OrderBy field, so rows are filtered and
			/// sorted on the same column.
			/// </summary>
			public const string Id = "ID";
			public const string Type = "Type";
			public const string OrderBy = "OrderBy";
		}
	}
}
