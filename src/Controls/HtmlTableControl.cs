/*
 * Renders a DataTable as an ASP.NET Table: a header row of column captions, then one row per data
 * row with one cell per column. The constructor only stores the table, and CreateChildControls
 * reads it later, so it must not be null by then, and its contents at that moment are what appear.
 * Cell values and captions are HTML-encoded before they are written.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI.WebControls;

using Syrilix.SharePoint.UI.Administration.Lists.DataConversion.FieldTypes;

namespace Syrilix.SharePoint.UI.Administration.Lists.Controls
{
    public class HtmlTableControl : System.Web.UI.Control
    {

        #region member variables
        private DataTable _sourceTable;
        #endregion

        #region constructors
        public HtmlTableControl(DataTable sourceTable)
        {
            _sourceTable = sourceTable;
        }
        #endregion
        
        #region protected methods
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this.Controls.Add(GetResultHtmlTable());
        }
        #endregion
        
        #region private methods
        private Table GetResultHtmlTable()
        {
            Table table = new Table();

            table.Rows.Add(GetTableHeaderRow());

            // Index 0 is the first data row, since the header row is not counted, so the first,
            // third, fifth and later odd-numbered data rows get the alternate class.
            for (int i = 0; i < _sourceTable.Rows.Count; i++)
            {
                TableRow row = GetTableRow(_sourceTable.Rows[i]);
                if (i % 2 == 0)
                {
                    row.CssClass = "alternate";
                }
                table.Rows.Add(row);
            }

            table.CellPadding = 0;
            table.CellSpacing = 0;
            return table;

        }

        private TableRow GetTableRow(DataRow sourceRow)
        {
            TableRow tRow = new TableRow();

            for (int i = 0; i < sourceRow.Table.Columns.Count; i++)
            {
                // sourceRow[i] is typed object, so this call binds to the object overload, which
                // encodes the value, even when the value is a string.
                tRow.Cells.Add(GetTableCell(sourceRow[i]));
            }

            return tRow;
        }

        private TableCell GetTableCell(object value)
        {
            TableCell tCell = new TableCell();
            tCell.Wrap = false;
            // null and DBNull.Value both leave the cell without content.
            if (value != null && value != DBNull.Value)
            {
                tCell.Controls.Add(new System.Web.UI.LiteralControl(HttpUtility.HtmlEncode(value.ToString())));
            }
            return tCell;
        }

        private TableCell GetTableCell(BDLCField bdlcField)
        {
            TableCell tCell = new TableCell();
            tCell.Controls.Add(new System.Web.UI.LiteralControl(bdlcField.ToString()));
            tCell.Wrap = false;
            return tCell;
        }

        private TableCell GetTableCell(string field)
        {
            TableCell tCell = new TableCell();
            tCell.Controls.Add(new System.Web.UI.LiteralControl(field));
            tCell.Wrap = false;
            return tCell;
        }

        private TableHeaderRow GetTableHeaderRow()
        {
            TableHeaderRow row = new TableHeaderRow();
            foreach (DataColumn column in _sourceTable.Columns)
            {
                row.Cells.Add(GetTableHeaderCell(column.Caption));
            }

            return row;
        }

        /// <summary>
        /// E.g. the caption Id&lt;br /&gt;Int32 is encoded to Id&amp;lt;br /&amp;gt;Int32, and the
        /// encoded break is turned back, giving Id&lt;br /&gt;Int32 with a real line break while
        /// any other &lt; or &amp; stays encoded.
        /// </summary>
        private TableHeaderCell GetTableHeaderCell(string Heading)
        {
            TableHeaderCell tHcell = new TableHeaderCell();

            // Captions come from the source query, so they are encoded like cell values; only the
            // line break (PATTERN_LINEFEED) between the two parts of a caption stays markup.
            tHcell.Controls.Add(new System.Web.UI.LiteralControl(HttpUtility.HtmlEncode(Heading).Replace(HttpUtility.HtmlEncode(Constants.PATTERN_LINEFEED), Constants.PATTERN_LINEFEED)));

            return tHcell;
        }


        #endregion
        
    }
}
