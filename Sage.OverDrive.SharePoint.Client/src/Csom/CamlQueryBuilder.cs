/*
 * Builds an indented CAML View XML string that selects list items whose integer ID is greater than
 * a given row ID, across all folders, sorted by ID and capped at a row limit. GetRowsAfterView
 * opens the View element and then calls private writers in turn: Query (holding Where/Gt and
 * OrderBy), then RowLimit. All of them share one XmlWriter, and each closes exactly the elements
 * it opens.
 */
using System.IO;
using System.Text;
using System.Xml;

namespace Sage.OverDrive.SharePoint.Client.Csom
{
	internal partial class CamlQueryBuilder
	{
		public string GetRowsAfterView(int rowId, int rowLimit)
		{
			#region Method Body
			XmlWriterSettings settings = new XmlWriterSettings();

			settings.Indent = true;

			StringBuilder sb = new StringBuilder();

			// Disposing the writer flushes its output into sb, so sb is read only after the using
			// block ends.
			using (XmlWriter xw = XmlWriter.Create(sb, settings))
			{
				xw.WriteStartElement(XmlNames.View);
				xw.WriteAttributeString(XmlNames.Scope, XmlNames.RecursiveAll);

				// Query is written before RowLimit, giving View its children in that order.
				this.WriteRowsAfterQuery(xw, rowId);

				this.WriteRowLimit(xw, rowLimit);

				xw.WriteEndElement();
			}

			return sb.ToString();
			#endregion Method Body
		}

		private void WriteRowLimit(XmlWriter xw, int rowLimit)
		{
			#region Method Body

			#region RowLimit
			xw.WriteStartElement(XmlNames.RowLimit);
			// WriteValue formats the int without culture effects, so 100 becomes
			// <RowLimit>100</RowLimit>; zero or negative limits are written unchanged.
			xw.WriteValue(rowLimit);
			xw.WriteEndElement();
			#endregion RowLimit

			#endregion Method Body
		}

		private void WriteRowsAfterQuery(XmlWriter xw, int rowId)
		{
			#region Method Body

			#region Query

			xw.WriteStartElement(XmlNames.Query);

			this.WriteRowsAfterWhereClause(xw, rowId);

			// Ordering by the same ID that the filter uses lets the last ID of one result serve as
			// rowId for the next call.
			this.WriteOrderByClause(xw, XmlNames.Id);

			xw.WriteEndElement();

			#endregion Query

			#endregion Method Body
		}

		private void WriteOrderByClause(XmlWriter xw, string fieldName)
		{
			#region Method Body

			#region OrderBy
			xw.WriteStartElement(XmlNames.OrderBy);

			xw.WriteStartElement(XmlNames.FieldRef);
			xw.WriteAttributeString(XmlNames.Name, fieldName);
			xw.WriteEndElement();

			xw.WriteEndElement();
			#endregion OrderBy

			#endregion Method Body
		}

		private void WriteRowsAfterWhereClause(XmlWriter xw, int rowId)
		{
			#region Method Body

			#region Where
			xw.WriteStartElement(XmlNames.Where);

			// For example, rowId 0 yields ID > 0, which matches every item with a positive ID.
			this.WriteGreaterThanClause(xw, XmlNames.Id, rowId);

			xw.WriteEndElement();
			#endregion Where

			#endregion Method Body
		}

		private void WriteGreaterThanClause(XmlWriter xw, string fieldName, int value)
		{
			#region Method Body
			#region Gt
			xw.WriteStartElement(XmlNames.Gt);

			#region FieldRef
			xw.WriteStartElement(XmlNames.FieldRef);
			xw.WriteAttributeString(XmlNames.Name, fieldName);
			xw.WriteEndElement();
			#endregion FieldRef

			#region Value
			xw.WriteStartElement(XmlNames.Value);
			// Type Integer makes the comparison numeric rather than textual.
			xw.WriteAttributeString(XmlNames.Type, XmlNames.Integer);
			xw.WriteValue(value);
			xw.WriteEndElement();
			#endregion Value

			xw.WriteEndElement();
			#endregion Gt

			#endregion Method Body
		}
	}
}
