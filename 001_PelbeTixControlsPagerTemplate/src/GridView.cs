using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

using PelbeTix.Classes;
using PelbeTix.Controls.PagerTemplate;

namespace PelbeTix.Controls
{
    /// <summary>
    /// PelbeTix GridView: a GridView whose pager rows are laid out by the BRAVALIN pager template
    /// </summary>
    public class GridView : System.Web.UI.WebControls.GridView
    {
        /// <summary>
        /// Pager layouts
        /// </summary>
        public enum CustomPagerMode
        {
            PagePreviousNext,
            BRAVALINPager,
            TitleOnly
        }

        /// <summary>
        /// Public half of the key that signs licence keys
        /// </summary>
        private const string LicensePublicKey = "<RSAKeyValue><Modulus>uOa+peQWIPwKdH+NVhneN9EXwSf7qXVJzWxvr192Iqvm/453JqjEk8Lztd+eM9spYKKDi4ZszSLooQBrhkBhdjWP6wpoZ/QnPBNsKevoM2RWI43YSc7avERHb+2RwlBrrEBFTXpiTjl3Ev3kssukang2OtRbxDBqPjeetsuhJa6DYCmi+ZH30h01gQxSk94fSa3LaMWKbeKRlU/RauLeXwcAQfCSfnWneoYW5EBGErmi2/2vvXhr12yDbKyeVnt6wISEI5dZo+YuQiDH8be21seHeDxaTs26ktWCTls1L5N1nZ6Cjil25rFveFziZhC6QBiM0YH4S/MmgcDUZiu7Ww==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        /// <summary>
        /// Pager icon events, raised to the page that holds the grid
        /// </summary>
        public event ImageClickEventHandler CreateItem;
        public event ImageClickEventHandler EditItem;
        public event ImageClickEventHandler ViewItem;
        public event ImageClickEventHandler DeleteItem;

        /// <summary>
        /// Pager rows laid out when no row shows, which the base grid does not make
        /// </summary>
        private GridViewRow emptyTopPagerRow;
        private GridViewRow emptyBottomPagerRow;

        /// <summary>
        /// Standard Constructor: pagers at the top and the bottom; with no rows the header keeps the table
        /// </summary>
        public GridView()
            : base()
        {
            PagerSettings.Position = PagerPosition.TopAndBottom;
            ShowHeaderWhenEmpty = true;
        }

        #region Settings

        /// <summary>
        /// Layout of the pager rows
        /// </summary>
        public CustomPagerMode CustomPagerSettingsMode { get; set; } = CustomPagerMode.BRAVALINPager;

        /// <summary>
        /// Licence key: its expiry date (yyyy-MM-dd), a dot, and the base64 signature of that date
        /// </summary>
        public string LicenseKey { get; set; }

        /// <summary>
        /// Roles of the current user; they decide which navigation icons show
        /// </summary>
        public List<MyEnums.SecurityRoles> GridViewSecurity { get; } = new List<MyEnums.SecurityRoles>() { MyEnums.SecurityRoles.Admin };

        /// <summary>
        /// Title above the pager, and which icons and export buttons show
        /// </summary>
        public bool ShowTableTitle { get; set; }
        public string TableTitle { get; set; } = "";
        public bool ShowAddButton { get; set; } = true;
        public bool ShowEditButton { get; set; } = true;
        public bool ShowViewButton { get; set; } = true;
        public bool ShowDeleteButton { get; set; } = true;
        public bool ShowSearchButton { get; set; } = true;
        public bool ShowChartButton { get; set; } = true;
        public bool ShowExtractButton { get; set; } = true;
        public bool ShowExportHTML { get; set; } = true;
        public bool ShowExportWord { get; set; } = true;
        public bool ShowExportExcel { get; set; } = true;
        public bool ShowExportCSV { get; set; } = true;
        public bool ShowExportPDF { get; set; } = true;

        /// <summary>
        /// Open the filter or chart window in the next pager that is laid out
        /// </summary>
        public bool ShowFilterWindow { get; set; }
        public bool ShowChartWindow { get; set; }

        /// <summary>
        /// Tool tips of the pager's buttons
        /// </summary>
        public string ToolTipAddButton { get; set; } = "Add a new item";
        public string ToolTipEditButton { get; set; } = "Edit the selected item";
        public string ToolTipViewButton { get; set; } = "View the selected item";
        public string ToolTipDeleteButton { get; set; } = "Delete the selected items";
        public string ToolTipSearchButton { get; set; } = "Search";
        public string ToolTipChartButton { get; set; } = "Chart";
        public string ToolTipRefreshButton { get; set; } = "Refresh";
        public string ToolTipExtractButton { get; set; } = "Export the selected items";
        public string ToolTipExportHTML { get; set; } = "Export as HTML";
        public string ToolTipExportWord { get; set; } = "Export as Word";
        public string ToolTipExportExcel { get; set; } = "Export as Excel";
        public string ToolTipExportCSV { get; set; } = "Export as CSV";
        public string ToolTipExportPDF { get; set; } = "Export as PDF";
        public string ToolTipCloseExportWindow { get; set; } = "Close";
        public string ToolTipCloseFilterWindow { get; set; } = "Close";
        public string ToolTipCloseChartWindow { get; set; } = "Close";
        public string ToolTipFirstPageButton { get; set; } = "First page";
        public string ToolTipPrevPageButton { get; set; } = "Previous page";
        public string ToolTipNextPageButton { get; set; } = "Next page";
        public string ToolTipLastPageButton { get; set; } = "Last page";
        public string ToolTipFilterWindowSaveFilterOptionText { get; set; } = "Save filter";
        public string ToolTipFilterWindowDeleteFilterText { get; set; } = "Remove filter";
        public string ToolTipFilterWindowShowChartOptionText { get; set; } = "Show chart";

        /// <summary>
        /// Texts of the filter and chart windows
        /// </summary>
        public string FilterWindowHeaderText { get; set; } = "Search";
        public string FilterWindowAddFilterText { get; set; } = "Add filter:";
        public string FilterWindowAddFilterDropDownFieldSelectText { get; set; } = "Select a field";
        public string FilterWindowCurrentFiltersHeaderText { get; set; } = "Current filters";

        public string ChartWindowHeaderText { get; set; } = "Chart";
        public string ChartWindowChartLabelText { get; set; } = "Labels";
        public string ChartWindowChartGroupByLabelText { get; set; } = "Group by";
        public string ChartWindowChartOperationText { get; set; } = "Operation";
        public string ChartWindowChartFieldValueLabelText { get; set; } = "Values";
        public string ChartWindowChartTypeText { get; set; } = "Chart type";
        public string ChartWindowAddChartLabelsDropDownFieldSelectText { get; set; } = "Select";

        #endregion

        #region State

        /// <summary>
        /// The bound table, kept in view state
        /// </summary>
        public CustomGridViewProperties CustomProperties
        {
            get
            {
                if (ViewState["CustomProperties"] == null)
                {
                    ViewState["CustomProperties"] = new CustomGridViewProperties();
                }
                return (CustomGridViewProperties)ViewState["CustomProperties"];
            }
        }

        /// <summary>
        /// The filters of the filter window, kept in view state
        /// </summary>
        public List<Filter> Filters
        {
            get
            {
                if (ViewState["Filters"] == null)
                {
                    ViewState["Filters"] = new List<Filter>();
                }
                return (List<Filter>)ViewState["Filters"];
            }
        }

        /// <summary>
        /// Indices of the selected rows in the filtered table, kept in view state
        /// </summary>
        private List<int> SelectedRows
        {
            get
            {
                if (ViewState["SelectedRows"] == null)
                {
                    ViewState["SelectedRows"] = new List<int>();
                }
                return (List<int>)ViewState["SelectedRows"];
            }
        }

        /// <summary>
        /// A bound DataTable is kept as CustomProperties.GridViewTable for re-binding on postbacks
        /// </summary>
        public override object DataSource
        {
            get { return base.DataSource; }
            set
            {
                if (value is DataTable)
                {
                    CustomProperties.GridViewTable = (DataTable)value;
                }
                base.DataSource = value;
            }
        }

        /// <summary>
        /// Is the licence key signed by PelbeTix and not yet expired
        /// </summary>
        public bool LicenseKeyIsValid
        {
            get
            {
                string[] keyParts = (LicenseKey ?? "").Split('.');
                DateTime expiry;
                if (keyParts.Length != 2 || !DateTime.TryParseExact(keyParts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                {
                    return false;
                }
                try
                {
                    using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                    {
                        rsa.FromXmlString(LicensePublicKey);
                        return rsa.VerifyData(Encoding.UTF8.GetBytes(keyParts[0]), "SHA256", Convert.FromBase64String(keyParts[1])) && expiry >= DateTime.Today;
                    }
                }
                catch (FormatException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Selected rows, as indices in the filtered table
        /// </summary>
        /// <returns>indices of the selected rows</returns>
        public int[] GetSelectedIndices()
        {
            return SelectedRows.ToArray();
        }

        /// <summary>
        /// Web resource URL of an image embedded in this library
        /// </summary>
        /// <param name="resourceName">PelbeTix.Images.… name of the image</param>
        /// <returns>URL of the image</returns>
        public string GetResourceImage(string resourceName)
        {
            return Page.ClientScript.GetWebResourceUrl(typeof(GridView), resourceName);
        }

        #endregion

        #region Binding and Filtering

        /// <summary>
        /// Re-bind the grid from its table, through its filters; the selection is cleared, as the filters
        /// or the table may have changed which row an index names
        /// </summary>
        public void RefreshGridView()
        {
            SelectedRows.Clear();
            BindFilteredTable();
        }

        /// <summary>
        /// Bind the grid to its table, through its filters
        /// </summary>
        private void BindFilteredTable()
        {
            base.DataSource = FilterDataTableAsStrings(CustomProperties.GridViewTable);
            DataBind();
        }

        /// <summary>
        /// Copy of a table with every column as string, holding the rows that pass the filters
        /// </summary>
        /// <param name="dataTable">table to filter</param>
        /// <returns>filtered copy</returns>
        public DataTable FilterDataTableAsStrings(DataTable dataTable)
        {
            List<Filter> filters = Filters;
            DataTable filteredTable = new DataTable(dataTable.TableName);
            foreach (DataColumn column in dataTable.Columns)
            {
                filteredTable.Columns.Add(column.ColumnName, typeof(string));
            }
            foreach (DataRow row in dataTable.Rows)
            {
                DataRow newRow = filteredTable.NewRow();
                newRow.ItemArray = row.ItemArray.Select(value => (object)Convert.ToString(value, CultureInfo.InvariantCulture)).ToArray();
                bool passes = true;
                for (int i = 0; i < filters.Count; i++)
                {
                    bool filterPasses = FilterPasses(filters[i], (string)newRow[filters[i].ColumnName]);
                    // each filter's operator joins it to the next filter, left to right
                    passes = i == 0 ? filterPasses : filters[i - 1].FilterOperator == Filter.Operator.And ? passes && filterPasses : passes || filterPasses;
                }
                if (passes)
                {
                    filteredTable.Rows.Add(newRow);
                }
            }
            return filteredTable;
        }

        /// <summary>
        /// Compare a column's text with a filter's value; the ordering evaluators compare numbers as numbers
        /// </summary>
        /// <param name="filter">filter to apply</param>
        /// <param name="text">column text</param>
        /// <returns>does the text pass</returns>
        private static bool FilterPasses(Filter filter, string text)
        {
            double number, filterNumber;
            int order = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && double.TryParse(filter.FilterValue, NumberStyles.Float, CultureInfo.InvariantCulture, out filterNumber)
                ? number.CompareTo(filterNumber)
                : string.Compare(text, filter.FilterValue, StringComparison.OrdinalIgnoreCase);
            switch (filter.FilterEvaluator)
            {
                case Filter.Evaluator.Equal_To:
                    return string.Equals(text, filter.FilterValue, StringComparison.OrdinalIgnoreCase);
                case Filter.Evaluator.Not_Equal_To:
                    return !string.Equals(text, filter.FilterValue, StringComparison.OrdinalIgnoreCase);
                case Filter.Evaluator.Contains:
                    return text.IndexOf(filter.FilterValue, StringComparison.OrdinalIgnoreCase) >= 0;
                case Filter.Evaluator.Starts_With:
                    return text.StartsWith(filter.FilterValue, StringComparison.OrdinalIgnoreCase);
                case Filter.Evaluator.Ends_With:
                    return text.EndsWith(filter.FilterValue, StringComparison.OrdinalIgnoreCase);
                case Filter.Evaluator.Greater_Than:
                    return order > 0;
                default:
                    return order < 0;
            }
        }

        #endregion

        #region Pager and Rows

        /// <summary>
        /// Lay out a pager row with a BRAVALIN pager template of its own
        /// </summary>
        /// <param name="row">pager row</param>
        /// <param name="columnSpan">columns the pager spans</param>
        /// <param name="pagedDataSource">paged rows</param>
        protected override void InitializePager(GridViewRow row, int columnSpan, PagedDataSource pagedDataSource)
        {
            BRAVALINPagerTemplate pagerTemplate = new BRAVALINPagerTemplate(pagedDataSource, this);
            pagerTemplate.SetCurrentPageEvent += new BRAVALINPagerTemplate.NavHandlerInt(pagerTemplate_SetCurrentPageEvent);
            pagerTemplate.SetPageSizeEvent += new BRAVALINPagerTemplate.NavHandlerInt(pagerTemplate_SetPageSizeEvent);
            pagerTemplate.CreateItem += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_CreateItem);
            pagerTemplate.EditItem += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_EditItem);
            pagerTemplate.ViewItem += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_ViewItem);
            pagerTemplate.DeleteItem += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_DeleteItem);
            pagerTemplate.RefreshItems += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_RefreshItems);
            pagerTemplate.ExportHTML += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_ExportHTML);
            pagerTemplate.ExportWord += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_ExportWord);
            pagerTemplate.ExportExcel += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_ExportExcel);
            pagerTemplate.ExportCSV += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_ExportCSV);
            pagerTemplate.ExportPDF += new BRAVALINPagerTemplate.ImageButtonHandler(pagerTemplate_ExportPDF);
            PagerTemplate = pagerTemplate;
            base.InitializePager(row, columnSpan, pagedDataSource);
        }

        /// <summary>
        /// Index in the filtered table of the first row on this page
        /// </summary>
        private int FirstRowIndex
        {
            get { return AllowPaging ? PageIndex * PageSize : 0; }
        }

        /// <summary>
        /// Selected rows are created in the selected state
        /// </summary>
        protected override GridViewRow CreateRow(int rowIndex, int dataSourceIndex, DataControlRowType rowType, DataControlRowState rowState)
        {
            if (rowType == DataControlRowType.DataRow && SelectedRows.Contains(FirstRowIndex + rowIndex))
            {
                rowState |= DataControlRowState.Selected;
            }
            return base.CreateRow(rowIndex, dataSourceIndex, rowType, rowState);
        }

        /// <summary>
        /// A row's select button toggles that row in and out of the selection
        /// </summary>
        /// <param name="e">Select Event Arguments</param>
        protected override void OnSelectedIndexChanging(GridViewSelectEventArgs e)
        {
            base.OnSelectedIndexChanging(e);
            if (!e.Cancel)
            {
                if (!SelectedRows.Remove(FirstRowIndex + e.NewSelectedIndex))
                {
                    SelectedRows.Add(FirstRowIndex + e.NewSelectedIndex);
                }
                // the selection is kept in SelectedRows, not in SelectedIndex
                e.Cancel = true;
                BindFilteredTable();
            }
        }

        /// <summary>
        /// Pager rows, also those laid out when no row shows
        /// </summary>
        public override GridViewRow TopPagerRow
        {
            get { return emptyTopPagerRow ?? base.TopPagerRow; }
        }

        public override GridViewRow BottomPagerRow
        {
            get { return emptyBottomPagerRow ?? base.BottomPagerRow; }
        }

        /// <summary>
        /// Create the rows; the pagers show also when there is one page, and around the header when
        /// no row of the bound table passes the filters, so that the filters can be removed
        /// </summary>
        /// <param name="dataSource">rows to show</param>
        /// <param name="dataBinding">binding, rather than recreating from view state</param>
        /// <returns>count of rows</returns>
        protected override int CreateChildControls(IEnumerable dataSource, bool dataBinding)
        {
            emptyTopPagerRow = emptyBottomPagerRow = null;
            int rowCount = base.CreateChildControls(dataSource, dataBinding);
            if (CustomProperties.GridViewTable != null && dataSource != null && !dataSource.Cast<object>().Any())
            {
                PagedDataSource pagedDataSource = new PagedDataSource() { DataSource = dataSource, AllowPaging = AllowPaging, PageSize = PageSize };
                emptyTopPagerRow = CreateEmptyPagerRow(pagedDataSource, 0);
                emptyBottomPagerRow = CreateEmptyPagerRow(pagedDataSource, ((Table)Controls[0]).Rows.Count);
            }
            foreach (GridViewRow pagerRow in new GridViewRow[] { TopPagerRow, BottomPagerRow }.Where(row => row != null))
            {
                pagerRow.Visible = true;
            }
            return rowCount;
        }

        /// <summary>
        /// Lay out a pager row in the grid's table, as the base grid does around its data rows
        /// </summary>
        /// <param name="pagedDataSource">paged rows, none</param>
        /// <param name="index">position in the table</param>
        /// <returns>pager row</returns>
        private GridViewRow CreateEmptyPagerRow(PagedDataSource pagedDataSource, int index)
        {
            GridViewRow pagerRow = CreateRow(-1, -1, DataControlRowType.Pager, DataControlRowState.Normal);
            InitializePager(pagerRow, CreateColumns(pagedDataSource, false).Count, pagedDataSource);
            OnRowCreated(new GridViewRowEventArgs(pagerRow));
            ((Table)Controls[0]).Rows.AddAt(index, pagerRow);
            return pagerRow;
        }

        /// <summary>
        /// Registers the chart window's scripts
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (ShowChartButton)
            {
                Page.ClientScript.RegisterClientScriptResource(typeof(GridView), "PelbeTix.Scripts.Chart.min.js");
                Page.ClientScript.RegisterClientScriptResource(typeof(GridView), "PelbeTix.Scripts.PelbeTixChart.js");
            }
        }

        #endregion

        #region Pager Event Handlers

        /// <summary>
        /// Show a page
        /// </summary>
        /// <param name="newVal">zero-based page index</param>
        private void pagerTemplate_SetCurrentPageEvent(int newVal)
        {
            PageIndex = newVal;
            BindFilteredTable();
        }

        /// <summary>
        /// Change the rows per page, from the first page
        /// </summary>
        /// <param name="newVal">rows per page</param>
        private void pagerTemplate_SetPageSizeEvent(int newVal)
        {
            PageSize = newVal;
            PageIndex = 0;
            BindFilteredTable();
        }

        private void pagerTemplate_CreateItem(object sender, ImageClickEventArgs e)
        {
            if (CreateItem != null)
            {
                CreateItem(sender, e);
            }
        }

        private void pagerTemplate_EditItem(object sender, ImageClickEventArgs e)
        {
            if (EditItem != null)
            {
                EditItem(sender, e);
            }
        }

        private void pagerTemplate_ViewItem(object sender, ImageClickEventArgs e)
        {
            if (ViewItem != null)
            {
                ViewItem(sender, e);
            }
        }

        private void pagerTemplate_DeleteItem(object sender, ImageClickEventArgs e)
        {
            if (DeleteItem != null)
            {
                DeleteItem(sender, e);
            }
        }

        private void pagerTemplate_RefreshItems(object sender, ImageClickEventArgs e)
        {
            RefreshGridView();
        }

        private void pagerTemplate_ExportHTML(object sender, ImageClickEventArgs e)
        {
            ExportSelectedRows(MyEnums.ExportType.HTML);
        }

        private void pagerTemplate_ExportWord(object sender, ImageClickEventArgs e)
        {
            ExportSelectedRows(MyEnums.ExportType.Word);
        }

        private void pagerTemplate_ExportExcel(object sender, ImageClickEventArgs e)
        {
            ExportSelectedRows(MyEnums.ExportType.Excel);
        }

        private void pagerTemplate_ExportCSV(object sender, ImageClickEventArgs e)
        {
            ExportSelectedRows(MyEnums.ExportType.CSV);
        }

        private void pagerTemplate_ExportPDF(object sender, ImageClickEventArgs e)
        {
            ExportSelectedRows(MyEnums.ExportType.PDF);
        }

        #endregion

        #region Export

        /// <summary>
        /// Send the selected rows as a file download
        /// </summary>
        /// <param name="exportType">file format</param>
        private void ExportSelectedRows(MyEnums.ExportType exportType)
        {
            DataTable table = FilterDataTableAsStrings(CustomProperties.GridViewTable);
            List<DataRow> rows = GetSelectedIndices().Where(index => index < table.Rows.Count).Select(index => table.Rows[index]).ToList();
            // columns as the grid heads them: header text and data field
            List<KeyValuePair<string, string>> columns = Columns.OfType<System.Web.UI.WebControls.BoundField>().Select(field => new KeyValuePair<string, string>(field.HeaderText, field.DataField)).ToList();
            if (AutoGenerateColumns)
            {
                columns.AddRange(table.Columns.Cast<DataColumn>().Select(column => new KeyValuePair<string, string>(column.ColumnName, column.ColumnName)));
            }

            byte[] content;
            string contentType;
            string fileName;
            switch (exportType)
            {
                case MyEnums.ExportType.CSV:
                    StringBuilder sbCSV = new StringBuilder();
                    sbCSV.AppendLine(string.Join(",", columns.Select(column => CSVValue(column.Key))));
                    foreach (DataRow row in rows)
                    {
                        sbCSV.AppendLine(string.Join(",", columns.Select(column => CSVValue((string)row[column.Value]))));
                    }
                    content = Encoding.UTF8.GetBytes(sbCSV.ToString());
                    contentType = "text/csv";
                    fileName = "Export.csv";
                    break;
                case MyEnums.ExportType.PDF:
                    content = CreatePDF(columns, rows);
                    contentType = "application/pdf";
                    fileName = "Export.pdf";
                    break;
                default:
                    StringBuilder sbHTML = new StringBuilder();
                    sbHTML.Append("<html><head><meta charset=\"utf-8\" /></head><body><table border=\"1\"><tr>");
                    foreach (KeyValuePair<string, string> column in columns)
                    {
                        sbHTML.Append("<th>" + HttpUtility.HtmlEncode(column.Key) + "</th>");
                    }
                    sbHTML.Append("</tr>");
                    foreach (DataRow row in rows)
                    {
                        sbHTML.Append("<tr>");
                        foreach (KeyValuePair<string, string> column in columns)
                        {
                            sbHTML.Append("<td>" + HttpUtility.HtmlEncode((string)row[column.Value]) + "</td>");
                        }
                        sbHTML.Append("</tr>");
                    }
                    sbHTML.Append("</table></body></html>");
                    content = Encoding.UTF8.GetBytes(sbHTML.ToString());
                    contentType = exportType == MyEnums.ExportType.Word ? "application/msword" : exportType == MyEnums.ExportType.Excel ? "application/vnd.ms-excel" : "text/html";
                    fileName = exportType == MyEnums.ExportType.Word ? "Export.doc" : exportType == MyEnums.ExportType.Excel ? "Export.xls" : "Export.html";
                    break;
            }

            Page.Response.ContentType = contentType;
            Page.Response.AddHeader("content-disposition", "attachment;filename=" + fileName);
            Page.Response.BinaryWrite(content);
            Page.Response.Flush();
            Page.Response.End();
        }

        /// <summary>
        /// A CSV field, quoted where it holds a comma or a quote
        /// </summary>
        /// <param name="value">field text</param>
        /// <returns>CSV field</returns>
        private static string CSVValue(string value)
        {
            return value.Contains(",") || value.Contains("\"") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>
        /// A PDF document with the rows as a table of text
        /// </summary>
        /// <param name="columns">header text and data field of each column</param>
        /// <param name="rows">rows to write</param>
        /// <returns>the PDF file</returns>
        private static byte[] CreatePDF(List<KeyValuePair<string, string>> columns, List<DataRow> rows)
        {
            const double margin = 40;
            const double lineHeight = 16;
            PdfDocument document = new PdfDocument();
            XFont font = new XFont("DejaVu Sans", 9);
            PdfPage page = null;
            XGraphics graphics = null;
            double y = 0;
            List<string[]> lines = new List<string[]>() { columns.Select(column => column.Key).ToArray() };
            lines.AddRange(rows.Select(row => columns.Select(column => (string)row[column.Value]).ToArray()));
            foreach (string[] line in lines)
            {
                if (page == null || y + lineHeight > page.Height - margin)
                {
                    page = document.AddPage();
                    graphics = XGraphics.FromPdfPage(page);
                    y = margin;
                }
                double columnWidth = (page.Width - 2 * margin) / Math.Max(1, line.Length);
                for (int i = 0; i < line.Length; i++)
                {
                    graphics.DrawString(line[i], font, XBrushes.Black, new XRect(margin + i * columnWidth, y, columnWidth, lineHeight), XStringFormats.TopLeft);
                }
                y += lineHeight;
            }
            using (MemoryStream stream = new MemoryStream())
            {
                document.Save(stream);
                return stream.ToArray();
            }
        }

        #endregion
    }
}
