/*
 * Keeps one resource's records in an Excel workbook. Read turns the resource's sheet into JSON
 * records keyed by header text; Write merges the existing then the new records from a query result
 * into those rows by key, and writes a fresh workbook with only that one sheet, its columns in the
 * schema's property order. Sheets other than the resource's in the input workbook are not carried
 * into the output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sage.Data.Exchange.Model;

namespace Sage.Data.Exchange.GraphExcelAPI.Common
{
    /// <summary>
    /// A resource's workbook: one sheet named after the resource, a header row of its property names and a row per record
    /// </summary>
    public static class WorkbookWriter
    {
        /// <summary>
        /// Applies the result's new, changed and deleted records to the workbook (null for none) and returns the new workbook
        /// </summary>
        public static byte[] Write(byte[] workbook, IDataQueryResult result)
        {
            var schema = result.Schema;
            // A null workbook, or one without the resource's sheet, starts from no rows.
            var rows = workbook == null ? new List<JObject>() : Read(workbook, schema.Name);
            // Existing records are applied before new ones, so a new record replaces an existing
            // one with the same key.
            foreach (JObject record in JArray.Parse(result.ExistingJsonArray).Concat(JArray.Parse(result.NewJsonArray)))
            {
                // Rows are matched by key string; with a keyless schema the whole compact JSON
                // must match, so a changed record is added as a new row rather than replacing the
                // old one.
                var index = rows.FindIndex(row => GetKey(schema, row) == GetKey(schema, record));
                if (IsDeleted(record))
                {
                    // A deleted record with no matching row changes nothing.
                    if (index >= 0)
                    {
                        rows.RemoveAt(index);
                    }
                }
                else if (index >= 0)
                {
                    // The row is replaced whole; properties missing from the new record are not
                    // kept from the old one.
                    rows[index] = record;
                }
                else
                {
                    rows.Add(record);
                }
            }

            using (var book = new XLWorkbook())
            {
                var sheet = book.Worksheets.Add(schema.Name);
                // Only schema properties become columns: the header goes in row 1, records from
                // row 2, and a record lacking a property leaves its cell empty.
                for (int column = 0; column < schema.Properties.Length; column++)
                {
                    var name = schema.Properties[column].Name;
                    sheet.Cell(1, column + 1).SetValue(name);
                    for (int row = 0; row < rows.Count; row++)
                    {
                        var value = rows[row][name];
                        // Plain values keep their type; objects and arrays are stored as compact
                        // JSON text.
                        sheet.Cell(row + 2, column + 1).SetValue(value is JValue plain ? plain.Value : value?.ToString(Formatting.None));
                    }
                }

                using (var stream = new MemoryStream())
                {
                    book.SaveAs(stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// The records of the resource's sheet, by header name
        /// </summary>
        public static List<JObject> Read(byte[] workbook, string sheetName)
        {
            using (var book = new XLWorkbook(new MemoryStream(workbook)))
            {
                if (!book.TryGetWorksheet(sheetName, out var sheet))
                {
                    return new List<JObject>();
                }

                // Columns are taken from the header row's used cells; each record gets one
                // property per header.
                var header = sheet.Row(1).CellsUsed().ToList();
                // The first used row is taken as the header and skipped.
                return sheet.RowsUsed().Skip(1)
                    .Select(row => new JObject(header.Select(headerCell => new JProperty(headerCell.GetString(), JToken.FromObject(row.Cell(headerCell.Address.ColumnNumber).Value)))))
                    .ToList();
            }
        }

        private static string GetKey(ObjectSchema schema, JObject record)
        {
            // Records without the key property all give null and so match one another.
            return schema.Key == null ? record.ToString(Formatting.None) : record[schema.Key.Name]?.ToString();
        }

        private static bool IsDeleted(JObject record)
        {
            var flag = record[OverDriveSchema.sysisdeleted]?.ToString();
            // Both "1" and a JSON true (which prints as "True") mark a record as deleted; anything
            // else, including a missing flag, does not.
            return flag == "1" || string.Equals(flag, bool.TrueString, StringComparison.OrdinalIgnoreCase);
        }
    }
}
