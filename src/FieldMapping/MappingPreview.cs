/*
 * Builds and checks the table that shows how data source columns map onto SharePoint list fields.
 * One set of rows comes from the source's columns and another from the list's visible, editable
 * fields. MergeTablesForMappingView pairs them by stripped target internal name, copies the list
 * details onto the source rows and appends list fields that nothing mapped to.
 * GetMergedMappingTable fills the gaps with "?" for display, while the two ValidateMapping
 * overloads count mismatches and throw FieldMappingException with that count. Row access relies on
 * the five-column order set by CreateMappingTable.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Collections.Generic;
using System.Data;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Linq;
using Syrilix.SharePoint.UI.Administration.Lists.DataLayer;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.WebServices;
using Syrilix.SharePoint.UI.Administration.Lists.Exceptions;

namespace Syrilix.SharePoint.UI.Administration.Lists.FieldMapping
{
	/// <summary>
	/// A helper class providing functionality for the field mapping preview
	/// </summary>
	public class MappingPreview
    {
		#region Trim, Split and Merge
		/// <summary>
		/// Changes and returns firstTable. Matched rows of secondTable are taken out first, so
		/// Merge only appends the list fields that no source column maps to; both tables share the
		/// CreateMappingTable columns.
		/// </summary>
		internal static DataTable MergeTablesForMappingView(DataTable firstTable, DataTable secondTable)
		{
			var secondRowsToDelete = new List<DataRow>();

			foreach (DataRow firstRow in firstTable.Rows)
			{
				CompareRowsForMappingPreview(firstRow, secondTable, secondRowsToDelete);
			}

			foreach (var row in secondRowsToDelete)
			{
				try
				{
					secondTable.Rows.Remove(row);
				}
				catch (Exception) { }
			}

			firstTable.Merge(secondTable);

			return firstTable;
		}

		/// <summary>
		/// Copies columns 2 to 4 (target internal name, display name and type) from the first
		/// secondTable row with the same stripped internal name. With no match those columns are
		/// blanked, which later marks the row as unmapped.
		/// </summary>
		private static void CompareRowsForMappingPreview(DataRow firstRow, DataTable secondTable, ICollection<DataRow> secondRowsToDelete)
		{
			var containsRow = false;
			var targetName = Helpers.GetResource(Constants.RESOURCE_TARGET_INTERNALNAME);
			var firstInternalName = Helpers.StripFieldNameForCompare(firstRow[targetName]);

			foreach (DataRow secondRow in secondTable.Rows)
			{
				var secondInternalName = Helpers.StripFieldNameForCompare(secondRow[targetName]);
				if (firstInternalName == secondInternalName)
				{
					if (!secondRowsToDelete.Contains(secondRow))
					{
						secondRowsToDelete.Add(secondRow);
					}
					firstRow[2] = secondRow[2];
					firstRow[3] = secondRow[3];
					firstRow[4] = secondRow[4];
					containsRow = true;
					break;
				}
			}

			// Remove Attachments if it is not mapped
			foreach (DataRow secondRow in secondTable.Rows)
			{
				// The list's Attachments row is queued for removal whether or not a source column
				// matched it. Because this runs once for each first-table row, the Contains check
				// stops it from being queued twice.
				var internalName = secondRow[targetName].ToString().Trim().ToLower();
				if (internalName.Equals(Constants.FIELDNAME_ATTACHMENTS))
				{
					if (secondRowsToDelete.Contains(secondRow))
					{
						break;
					}
					secondRowsToDelete.Add(secondRow);
					break;
				}
			}

			if (!containsRow)
			{
				firstRow[2] = string.Empty;
				firstRow[3] = string.Empty;
				firstRow[4] = string.Empty;
			}
		}
		#endregion

		/// <summary>
		/// Sets failedMapping when any cell had to be filled with "?". listId must be a GUID
		/// string, or the Guid constructor throws FormatException. With a null dataAccess there are
		/// no source columns and no schemata, so each eligible list field appears with empty source
		/// cells and is reported as failed.
		/// </summary>
		public static DataTable GetMergedMappingTable(SPWeb web, ImpersonatedDataAccess dataAccess, string listId, string primaryKey, out bool failedMapping)
		{
			var validationTable = dataAccess == null ? new DataTable() : dataAccess.GetData(NumberOfData.Validation);
			var schemata = dataAccess == null ? null : dataAccess.GetFieldSchemata();

			var existingCustomMappingPreviewDataTable = CreateMappingTable();

			var tableWithFieldsFromList = existingCustomMappingPreviewDataTable.Clone();

			var list = web.Lists.GetList(new Guid(listId), false);

			// Use schemata only if it exist
			foreach (DataColumn dataColumn in validationTable.Columns)
			{
				AddRowToMappingTable(list, dataColumn, existingCustomMappingPreviewDataTable, schemata);
			}

			// ValidateMapping uses the same field filter; if the two differ, the preview and the
			// validation will disagree.
			foreach (SPField field in list.Fields)
			{
				if (field.Hidden || field.ReadOnlyField || field.Group == "_Hidden" || field.Type == SPFieldType.ContentTypeId || field.Type == SPFieldType.Attachments) 
				{
					continue;
				}

				AddRowToMappingTable(field, tableWithFieldsFromList);
			}

			// Merge new with existing Preview and Custom Mapping Tables
			var tableToReturn = MergeTablesForMappingView(existingCustomMappingPreviewDataTable, tableWithFieldsFromList);

			// Check if mapping is correct and set gui information
			failedMapping = ModifyTable(tableToReturn, primaryKey);
			return tableToReturn;
		}

		private static bool ModifyTable(DataTable mergedTable, string primaryKey)
		{
			var failedMapping = false;
			foreach (DataRow row in mergedTable.Rows)
			{
				var targetInternalName = row[2].ToString().Trim().ToLower();
				var dataSourceFieldName = row[0].ToString().Trim().ToLower();
				// When the Title row has no source column and a primary key is given, the key is
				// shown as its source with "-" as its type, so Title does not count as a failure.
				if (targetInternalName.Equals(Constants.FIELDNAME_TITLE) && dataSourceFieldName.Equals(string.Empty) && !string.IsNullOrEmpty(primaryKey))
				{
					row[0] = primaryKey;
					row[1] = "-";
				}
				// Any other empty cell becomes "?". For example, an unmatched "Body" row ("", "",
				// "Body", "Body", type) gets "?" in cells 0 and 1 and sets failedMapping.
				for (var i = 0; i < 5; i++)
				{
					if (string.IsNullOrEmpty(row[i].ToString()))
					{
						row[i] = "?";
						failedMapping = true;
					}
				}
			}
			return failedMapping;
		}

		/// <summary>
		/// The source cells stay empty. If no source column maps to this field, the row keeps them
		/// empty after the merge.
		/// </summary>
		private static void AddRowToMappingTable(SPField field, DataTable mappingTable)
		{
			var dataSourceFieldName = string.Empty;
			var dataSourceTypeName = string.Empty;
			var targetTypeName = field.TypeDisplayName;
			var targetInternalName = field.InternalName;
			var targetDisplayName = field.Title;

			var dataRow = mappingTable.NewRow();

			dataRow[Helpers.GetResource(Constants.RESOURCE_DATASOURCE_FIELDNAME)] = dataSourceFieldName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_DATASOURCE_TYPENAME)] = dataSourceTypeName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_TARGET_INTERNALNAME)] = targetInternalName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_TARGET_DISPLAYNAME)] = targetDisplayName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_TARGET_TYPENAME)] = targetTypeName;

			mappingTable.Rows.Add(dataRow);
		}

		// When adding from column
		private static void AddRowToMappingTable(SPList list, DataColumn column, DataTable mappingTable, IDictionary<string, FieldSchema> schemata)
		{
			// The target internal name is the mapping stored for this column or else its encoded
			// name, via PreviewMappingTable.GetMappedValue. The target type is the SharePoint type
			// that BDLCField pairs with the column's .NET type, and the display name is the column
			// name itself.
			var typeMapping = BDLCField.GetCorrespondingType(column.DataType);
			var dataSourceFieldName = column.ColumnName;
			var dataSourceTypeName = column.DataType.Name;

			// Retrieve the external type name from schemata if any, if not use column.DataType.Name
			if (schemata != null)
			{
				dataSourceTypeName = schemata[column.ColumnName] != null
									 ? schemata[column.ColumnName].FieldType.ToString()
									 : dataSourceTypeName;
			}

			var dataRow = mappingTable.NewRow();

			dataRow[Helpers.GetResource(Constants.RESOURCE_DATASOURCE_FIELDNAME)] = column.ColumnName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_DATASOURCE_TYPENAME)] = dataSourceTypeName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_TARGET_INTERNALNAME)] = PreviewMappingTable.GetMappedValue(list, dataSourceFieldName, true);
			dataRow[Helpers.GetResource(Constants.RESOURCE_TARGET_DISPLAYNAME)] = column.ColumnName;
			dataRow[Helpers.GetResource(Constants.RESOURCE_TARGET_TYPENAME)] = typeMapping.SPFieldType;

			mappingTable.Rows.Add(dataRow);
		}

		/// <summary>
		/// Column names come from resources and serve as keys when rows are filled. Captions add a
		/// data-source or list heading on a separate line. Other methods read cells by index 0 to
		/// 4, so this order must stay.
		/// </summary>
		private static DataTable CreateMappingTable()
		{
			var dataTable = new DataTable();
			dataTable.Columns.Add(Helpers.GetResource(Constants.RESOURCE_DATASOURCE_FIELDNAME));
			dataTable.Columns.Add(Helpers.GetResource(Constants.RESOURCE_DATASOURCE_TYPENAME));
			dataTable.Columns.Add(Helpers.GetResource(Constants.RESOURCE_TARGET_INTERNALNAME));
			dataTable.Columns.Add(Helpers.GetResource(Constants.RESOURCE_TARGET_DISPLAYNAME));
			dataTable.Columns.Add(Helpers.GetResource(Constants.RESOURCE_TARGET_TYPENAME));

			dataTable.Columns[0].Caption = Helpers.GetResource(Constants.RESOURCE_DATASOURCE) + Constants.PATTERN_LINEFEED + Helpers.GetResource(Constants.RESOURCE_DATASOURCE_FIELDNAME);
			dataTable.Columns[1].Caption = Helpers.GetResource(Constants.RESOURCE_DATASOURCE) + Constants.PATTERN_LINEFEED + Helpers.GetResource(Constants.RESOURCE_DATASOURCE_TYPENAME);
			dataTable.Columns[2].Caption = Helpers.GetResource(Constants.RESOURCE_SHAREPOINTLIST) + Constants.PATTERN_LINEFEED + Helpers.GetResource(Constants.RESOURCE_TARGET_INTERNALNAME);
			dataTable.Columns[3].Caption = Helpers.GetResource(Constants.RESOURCE_SHAREPOINTLIST) + Constants.PATTERN_LINEFEED + Helpers.GetResource(Constants.RESOURCE_TARGET_DISPLAYNAME);
			dataTable.Columns[4].Caption = Helpers.GetResource(Constants.RESOURCE_SHAREPOINTLIST) + Constants.PATTERN_LINEFEED + Helpers.GetResource(Constants.RESOURCE_TARGET_TYPENAME);

			return dataTable;
		}

		/// <summary>
		/// Counts list fields with no schema entry plus schema keys with no list field. For
		/// example, fields {Title, Body} and keys {Title, Price} give 1 + 1 = 2, so
		/// FieldMappingException("2") is thrown.
		/// </summary>
		internal static void ValidateMapping(SPWeb web, SPList list, IDictionary<string, FieldSchema> schemata, string primaryKey)
		{
			var listFields =
				list.Fields.Cast<SPField>()
					.Where(field => !field.Hidden)
					.Where(field => !field.ReadOnlyField)
					.Where(field => field.Group != "_Hidden")
					.Where(field => !(field.Type == SPFieldType.ContentTypeId)) // Ignoring "ContentTypeId" field types
					.Where(field => !(field.Type == SPFieldType.Attachments))   // Ignoring "Attachments" field types
					.Select(field => field.InternalName).ToList();

			var numberOfInvalidMappings = listFields.Count(listField => !schemata.ContainsKey(listField)) +
								 schemata.Keys.Count(key => !listFields.Contains(key));

			if (numberOfInvalidMappings != 0)
			{
				throw new FieldMappingException(numberOfInvalidMappings.ToString());
			}
		}

		/// <summary>
		/// Builds the same merged table as GetMergedMappingTable from a loaded DataTable, without
		/// schemata, and throws FieldMappingException carrying the number of rows that have a gap.
		/// </summary>
		internal static void ValidateMapping(SPWeb web, SPList list, DataTable dataTable, string primaryKey)
		{
			var mappingTable = CreateMappingTable();
			var existingMappingTableFromSharePoint = mappingTable.Clone();

			// Get mapping information from the data source columns
			foreach (DataColumn dataColumn in dataTable.Columns)
			{
				AddRowToMappingTable(list, dataColumn, mappingTable, null);
			}

			// Get existing mapping information from SharePoint
			foreach (SPField field in list.Fields)
			{
				if (field.Hidden || field.ReadOnlyField || field.Group == "_Hidden" || field.Type == SPFieldType.ContentTypeId || field.Type == SPFieldType.Attachments)
				{
					continue;
				}

				AddRowToMappingTable(field, existingMappingTableFromSharePoint);
			}

			var mergedTable = MergeTablesForMappingView(mappingTable, existingMappingTableFromSharePoint);

			var numberOfInvalidMappings = GetNumberOfInvalidMappings(mergedTable, primaryKey);
			if (numberOfInvalidMappings != 0)
			{
				throw new FieldMappingException(numberOfInvalidMappings.ToString());
			}
		}

		/// <summary>
		/// Counts rows with at least one empty cell; the break counts each row only once. Unlike
		/// ModifyTable, the Title row gets the primary key as its source whenever a key is given,
		/// even if a column already mapped to it, and the table is changed in place.
		/// </summary>
		private static int GetNumberOfInvalidMappings(DataTable mergedTable, string primaryKey)
		{
			var numberOfInvalidMappings = 0;
			foreach (DataRow row in mergedTable.Rows)
			{
				var targetInternalName = row[2].ToString().Trim().ToLower();
				if (targetInternalName.Equals(Constants.FIELDNAME_TITLE) && !string.IsNullOrEmpty(primaryKey))
				{
					row[0] = primaryKey;
					row[1] = "-";
				}
				for (var i = 0; i < 5; i++)
				{
					if (string.IsNullOrEmpty(row[i].ToString()))
					{
						numberOfInvalidMappings++;
						break;
					}
				}
			}
			return numberOfInvalidMappings;
		}
	}
}
