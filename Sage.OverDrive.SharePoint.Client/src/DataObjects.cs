/*
 * Holds the caller-facing list, field and item models and converts them to and from SharePoint
 * client objects. A field's DataType and MaxLength decide its SharePoint type name. That name
 * shapes the field XML used to create columns and steers how Populate coerces each item value
 * before writing it onto a client item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Linq;
using System.Diagnostics;

namespace Sage.OverDrive.SharePoint.Client
{
	public class Field
	{
		#region Constructor .........

		public Field()
		{
		}

		#endregion

		internal Microsoft.SharePoint.Client.Field FieldObject { get; set; }

		public string Title { get; set; }
		/// <summary>
		/// What .NET type is this field's value.
		/// </summary>
		public Type DataType { get; set; }

		public override string ToString()
		{
			return this.Title;
		}
		#region Sharepoint Specific Properties .........

		public int MaxLength { get; set; }
		public bool IsIndexed { get; set; }
		public bool EnforceUniqueValues { get; set; }
		private string _spDataType;
		/// <summary>
		/// Computed from DataType and MaxLength on first read and then cached, so changing either
		/// one afterwards leaves the type name unchanged.
		/// </summary>
		internal string SharePointDataType
		{
			get
			{
				if (_spDataType == null)
				{
					_spDataType = this.GetSPXmlType();
				}
				return _spDataType;
			}
		}
		#endregion

	}

	public class List
	{
		#region Constructor .........

		public List()
		{
		}

		#endregion


		internal Microsoft.SharePoint.Client.List ListObject { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }

		/// <summary>
		/// Keyed by field title, so setting Fields with two fields of the same title keeps only the
		/// last one; GetFieldByTitle and Populate match value names through this key.
		/// </summary>
		private Dictionary<string, Field> _fields = new Dictionary<string, Field>();

		public string PrimaryKeyFieldName { get; set; }

		public IEnumerable<Field> Fields
		{
			get { return _fields.Values; }
			set
			{
				// clear what's there
				_fields.Clear();

				foreach (var f in value)
				{
					_fields[f.Title] = f;
				}
			}
		}

		public Field GetFieldByTitle(string title)
		{
			Field field;
			// Returns null for an unknown title rather than throwing.
			_fields.TryGetValue(title, out field);
			return field;
		}
		#region .........Methods
		public override string ToString()
		{
			return Title;
		}
		#endregion
	}

	public class ListItem
	{
		#region Constructor .........

		public ListItem()
		{
		}

		#endregion


		public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
	}

	internal static class ModelExtensions
	{

		/// <summary>
		/// Always uses the generic list template; the fields are not part of the creation info.
		/// </summary>
		public static Microsoft.SharePoint.Client.ListCreationInformation ToCreateInfo(this List list)
		{
			return new Microsoft.SharePoint.Client.ListCreationInformation
			{
				Title = list.Title,
				Description = list.Description,
				TemplateType = (int)Microsoft.SharePoint.Client.ListTemplateType.GenericList
			};
		}

		/// <summary>
		/// Only the client list, title and description are copied; Fields and PrimaryKeyFieldName
		/// stay empty.
		/// </summary>
		public static List ToModel(this Microsoft.SharePoint.Client.List spList)
		{
			return new List
			{
				ListObject = spList,
				Title = spList.Title,
				Description = spList.Description
			};
		}

		public static ListItem ToModel(this Microsoft.SharePoint.Client.ListItem spItem)
		{
			var item = new ListItem();
			foreach (var key in spItem.FieldValues.Keys)
			{
				item.Values.Add(key, spItem.FieldValues[key]);
			}
			return item;
		}

		/// <summary>
		/// Emits a single Field element with no XML declaration; a string field titled Notes with
		/// MaxLength 300 and IsIndexed set gives DisplayName Notes, Type Note and Indexed TRUE, and
		/// MaxLength and EnforceUniqueValues are not written.
		/// </summary>
		public static string ToFieldXml(this Field field)
		{
			using (StringWriter sw = new StringWriter())
			{
				using (XmlWriter xw = new XmlTextWriter(sw))
				{

					xw.WriteStartElement("Field");

					xw.WriteAttributeString("DisplayName", field.Title);
					xw.WriteAttributeString("Type", field.SharePointDataType);

					if (field.IsIndexed)
					{
						xw.WriteAttributeString("Indexed", "TRUE");
					}

					xw.WriteEndElement();

					// Flush pushes buffered output into the StringWriter before it is read.
					xw.Flush();

					return sw.ToString();
				}
			}
		}

		public static Field ToModel(this Microsoft.SharePoint.Client.Field spField)
		{
			return new Field
			{
				FieldObject = spField,
				Title = spField.Title,
			};
		}

		/// <summary>
		/// The result carries no field values; Populate is what writes values onto a client item.
		/// </summary>
		public static Microsoft.SharePoint.Client.ListItemCreationInformation ToCreateInfo(this ListItem item)
		{
			return new Microsoft.SharePoint.Client.ListItemCreationInformation();
		}

		/// <summary>
		/// Each key in Values must be the title of a field in the list, because a non-null value is
		/// converted through that field; null values are written as null for any key.
		/// </summary>
		public static void Populate(this ListItem item, List list, Microsoft.SharePoint.Client.ListItem spItem)
		{
			foreach (var kvp in item.Values)
			{
				var fieldName = kvp.Key;
				var field = list.GetFieldByTitle(fieldName);
				spItem[fieldName] = GetSPValue(field, kvp.Value);

			}
		}


		/// <summary>
		/// Int16 maps to Integer, Decimal to Number, a string with MaxLength 300 to Note and one
		/// with 255 or 0 to Text; a null DataType is treated as object and, like Guid, Boolean or
		/// Int64, falls through to Text.
		/// </summary>
		public static string GetSPXmlType(this Field field)
		{
			var type = field.DataType;
			if (type == null)
			{
				type = typeof(object);
			}

			switch (type?.FullName)
			{
				case "System.Int32":
				case "System.UInt32":
				case "System.Int16":
				case "System.UInt16":
				case "System.Byte":
				case "System.SByte":
					return SPDataTypes.Integer;
				case "System.Double":
				case "System.Single":
				case "System.Decimal":
					return SPDataTypes.Number;
				case "System.DateTime":
					return SPDataTypes.DateTime;
				case "System.String":
					if (field.MaxLength > SPDataTypes.TextMaxLength)
					{
						return SPDataTypes.Note;
					}
					else
					{
						return SPDataTypes.Text;
					}
				default: // Handles things like GUIDs
					return SPDataTypes.Text;
			}
		}

		/// <summary>
		/// Null stays null before any type check. Text values are cut to 255 characters, so a
		/// 300-character string keeps its first 255.
		/// </summary>
		private static object GetSPValue(Field field, object value)
		{
			if (value == null)
			{
				return null;
			}

			var fieldType = field.SharePointDataType;
			switch (fieldType)
			{
				case SPDataTypes.Text:
					if (value == null)
					{
						return string.Empty;
					}
					else
					{
						string s = value.ToString();
						int stringLength = Math.Min(SPDataTypes.TextMaxLength, s.Length);
						return s.Substring(0, stringLength); // this is a silly limit.
					}
				case SPDataTypes.DateTime:
					// DateTime values pass through, strings go through DateTime.Parse under the
					// current culture, which throws on unreadable text, and any other type becomes
					// null.
					if (value is DateTime)
					{
						return value;
					}
					else
					{
						if (value is string)
						{
							return DateTime.Parse((string)value);
						}
						else
						{
							return null;
						}
					}
				default:
					{  // Short circuits to return the same field if we can!!
						// This branch is reached only for Integer, Number and Note, so DataType is
						// never null here. A value already of that type returns as is; otherwise
						// Convert.ChangeType turns, say, the string "42" into Int32 42, and a
						// failed conversion is traced and written as null.
						if (field.DataType.IsAssignableFrom(value.GetType()))
						{
							return value;
						}

						try
						{
							return Convert.ChangeType(value, field.DataType);
						}
						catch
						{
							Trace.WriteLine($"Field {field.Title} could not convert value {value} to {field.DataType?.FullName}");
							return null;
						}
					}
			}
		}

	}
}
