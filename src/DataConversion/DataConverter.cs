/*
 * Converts an ADO.NET DataTable into a new table whose cells hold BDLCField wrappers, one per
 * source value, using a fixed culture for parsing. Each public Convert builds an empty result
 * table with the column layout first, then fills it row by row, then disposes the source table and
 * only then sets the primary key. The overload with field schemata takes column types and
 * calculated-field handling from those schemata instead of the source column types. It also drops
 * columns that have no schema or no .NET type.
 */
using System;
using System.Data;
using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;
using Syrilix.SharePoint.UI.Administration.Lists.WebServices;
using Syrilix.SharePoint.UI.Administration.Lists.Logging;
using System.Collections.Generic;
using System.IO;
using Microsoft.BusinessData.MetadataModel;
using System.Runtime.CompilerServices;
using Microsoft.BusinessData.Runtime;
using System.Globalization;

namespace Syrilix.SharePoint.UI.Administration.Lists.DataConversion
{
	public class DataConverter
	{
		/// <summary>
		/// Culture used by every BDLCField.Create call, so numbers and dates in source text are
		/// parsed the same way for all rows.
		/// </summary>
		CultureInfo _cultureInfo;

		public DataConverter(CultureInfo cultureInfo)
		{
			_cultureInfo = cultureInfo;
		}

		/// <summary>
		/// Structure, fill, dispose, key: the source table is unusable after this call, so callers
		/// must not read it afterwards.
		/// </summary>
		public DataTable Convert(DataTable sourceTable, string[] primaryKeys)
		{
			DataColumn[] primaryKeyColumns;
			DataTable resultTable =
				CreateDataTableStructure(sourceTable, primaryKeys, out primaryKeyColumns);

			FillTable(resultTable, sourceTable);
			sourceTable.Dispose();
			// Setting the key after the rows are added means uniqueness is checked once over the
			// finished table; a null primaryKeys array leaves the key array null.
			resultTable.PrimaryKey = primaryKeyColumns;

			return resultTable;
		}
		/// <summary>
		/// Same sequence as the other overload, but column types come from fieldSchemata, which
		/// must not be null because it is read for every column.
		/// </summary>
		public DataTable Convert(DataTable sourceTable, string[] primaryKeys, Dictionary<string, FieldSchema> fieldSchemata)
		{
			DataColumn[] primaryKeyColumns;
			DataTable resultTable =
				CreateDataTableStructure(sourceTable, primaryKeys, out primaryKeyColumns, fieldSchemata);

			FillTable(resultTable, sourceTable, fieldSchemata);
			sourceTable.Dispose();
			resultTable.PrimaryKey = primaryKeyColumns;

			return resultTable;
		}

		private void FillTable(DataTable resultTable, DataTable sourceTable)
		{
			DataRow resultRow;

			foreach (DataRow sourceRow in sourceTable.Rows)
			{
				resultRow = resultTable.NewRow();
				FillResultRow(resultRow, sourceRow);
				resultTable.Rows.Add(resultRow);
			}
		}
		private void FillTable(DataTable resultTable, DataTable sourceTable, Dictionary<string, FieldSchema> fieldSchemata)
		{
			DataRow resultRow;

			foreach (DataRow sourceRow in sourceTable.Rows)
			{
				resultRow = resultTable.NewRow();
				FillResultRow(resultRow, sourceRow, fieldSchemata);
				resultTable.Rows.Add(resultRow);
			}
		}

		private void FillResultRow(DataRow resultRow, DataRow sourceRow)
		{
			DataTable sourceTable = sourceRow.Table;
			int columnCount = sourceTable.Columns.Count;
			Type columnType;
			BDLCField convertedField;

			// Reads by position: the matching structure method adds every source column in source
			// order, so index i names the same column in both tables.
			for (int i = 0; i < columnCount; i++)
			{
				columnType = sourceTable.Columns[i].DataType;
				convertedField = BDLCField.Create(columnType, sourceRow[i], _cultureInfo);
				resultRow[i] = convertedField;
			}
		}
		private void FillResultRow(DataRow resultRow, DataRow sourceRow, Dictionary<string, FieldSchema> fieldSchemata)
		{
			DataTable sourceTable = sourceRow.Table;
			FieldSchema fieldSchema;
			Type columnType;
			Object rawValue;
			bool isCalculated;
			string rawValueAsString;
			BDLCField convertedField;

			foreach (DataColumn column in sourceTable.Columns)
			{
				// Each column is wrapped separately, so a failing conversion is logged and that
				// cell keeps its default while the rest of the row is still filled.
				try
				{
					fieldSchema = fieldSchemata.ContainsKey(column.ColumnName) ? fieldSchemata[column.ColumnName] : null;
					// Without a schema entry the source column's own DataType decides the wrapper;
					// with one, the schema's NetType wins.
					columnType = (fieldSchema == null) ? column.DataType : fieldSchema.NetType;
					rawValue = sourceRow[column.ColumnName];
					isCalculated = (fieldSchema != null) ? fieldSchema.IsCalculated : false;

					if (isCalculated)
					{
						if ((rawValue != null) && (rawValue != DBNull.Value))
						{
							rawValueAsString = rawValue.ToString();
							// Keeps the text after the first ";#", e.g. "float;#12.5" becomes
							// "12.5"; text without ";#" gives IndexOf -1, so only its first
							// character is dropped.
							rawValueAsString = rawValueAsString.Substring(rawValueAsString.IndexOf(";#") + 2);
							rawValue = rawValueAsString;
						}
					}

					convertedField = BDLCField.Create(columnType, rawValue, _cultureInfo);
					resultRow[column.ColumnName] = convertedField;
				}
				catch (Exception exception)
				{
					Logger.LogError(exception);
				}
			}
		}

		private static DataTable CreateDataTableStructure(DataTable sourceTable, string[] primaryKeys,
			out DataColumn[] primaryKeyColumns)
		{
			DataTable resultTable = new DataTable();
			DataColumn[] keyColumns = null;

			// One slot per requested key name, in the caller's order; a name that matches no
			// column leaves its slot null.
			if (primaryKeys != null) keyColumns = new DataColumn[primaryKeys.Length];

			BDLCTypeMapping mappedTypes;
			DataColumn resultColumn;

			foreach (DataColumn sourceColumn in sourceTable.Columns)
			{
				// The source .NET type picks both the wrapper class used as the column type and
				// the SharePoint field type name kept in the extended properties.
				mappedTypes = BDLCField.GetCorrespondingType(sourceColumn.DataType);
				resultColumn = resultTable.Columns.Add(sourceColumn.ColumnName, mappedTypes.BDLCType);
				resultColumn.ExtendedProperties[Constants.NAME_SPTYPE] = mappedTypes.SPFieldType;
				resultColumn.ExtendedProperties[Constants.NAME_SOURCETYPE] = sourceColumn.DataType.Name;
				resultColumn.ExtendedProperties[Constants.NAME_MAPPEDNAME] =
					Helpers.GetEncodedInternalNameByColumnName(sourceColumn.ColumnName, true);

				// Key names are matched case-insensitively through ToLower, e.g. "ID" matches a
				// column named "Id".
				if (keyColumns != null)
					for (int i = 0; i < primaryKeys.Length; i++)
						if (resultColumn.ColumnName.ToLower().Equals(primaryKeys[i].ToLower())) keyColumns[i] = resultColumn;
			}

			primaryKeyColumns = keyColumns;

			return resultTable;
		}
		private static DataTable CreateDataTableStructure(DataTable sourceTable, string[] primaryKeys,
		out DataColumn[] primaryKeyColumns, Dictionary<string, FieldSchema> fieldSchemata)
		{
			DataTable resultTable = new DataTable();
			DataColumn[] keyColumns = null;

			if (primaryKeys != null) keyColumns = new DataColumn[primaryKeys.Length];

			FieldSchema fieldSchema;
			BDLCTypeMapping mappedTypes;
			DataColumn resultColumn;
			foreach (DataColumn sourceColumn in sourceTable.Columns)
			{
				fieldSchema = fieldSchemata.ContainsKey(sourceColumn.ColumnName) ? fieldSchemata[sourceColumn.ColumnName] : null;

				// Columns with no schema entry, or whose schema has no NetType, get no result
				// column, so values for them cannot be stored in the fill step.
				if (fieldSchema == null) continue;
				if (fieldSchema.NetType == null) continue;

				mappedTypes = BDLCField.GetCorrespondingType(fieldSchema.NetType);
				resultColumn = resultTable.Columns.Add(sourceColumn.ColumnName, mappedTypes.BDLCType);
				resultColumn.ExtendedProperties[Constants.NAME_SPTYPE] = mappedTypes.SPFieldType;
				resultColumn.ExtendedProperties[Constants.NAME_SOURCETYPE] = sourceColumn.DataType.Name;
				resultColumn.ExtendedProperties[Constants.NAME_MAPPEDNAME] =
					Helpers.GetEncodedInternalNameByColumnName(sourceColumn.ColumnName, true, true);

				if (keyColumns != null) for (int i = 0; i < primaryKeys.Length; i++) if (resultColumn.ColumnName.ToLower().Equals(primaryKeys[i].ToLower())) keyColumns[i] = resultColumn;
			}

			primaryKeyColumns = keyColumns;

			return resultTable;
		}
	}
}
