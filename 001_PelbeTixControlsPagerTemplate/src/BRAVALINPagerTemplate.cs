/*
 * Builds the pager row of a grid control as an ASP.NET ITemplate. Depending on the grid's license
 * flag and pager mode, it renders a license error, a simple page-size and previous/next pager, a
 * full toolbar pager, or only a title. The full toolbar combines role-gated action icons, a paging
 * strip with a page box and a page-size list, a row-range status line, and pop-up panels for
 * exporting, filtering and charting. Every image button is made by one of two factory methods that
 * subscribe it to a single dispatcher. The dispatcher switches on the button's name to move pages,
 * open or close panels, save or delete filters, or re-raise the click through this class's events
 * for the host to handle. The chart panel turns the grid's table into label and dataset arrays for
 * a client-side drawing script, and can stream the drawn chart back as a PNG download.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Drawing;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using System.Globalization;

using PelbeTix.Classes;
using PelbeTix.Controls.Fields;
using System.Web.UI.WebControls.WebParts;
using BoundField = System.Web.UI.WebControls.BoundField;

namespace PelbeTix.Controls.PagerTemplate
{
    /// <summary>
    /// BRAVALIN Pager Template
    /// </summary>
    class BRAVALINPagerTemplate : ITemplate
    {
        /// <summary>
        /// Class Fields
        /// </summary>
        private readonly PagedDataSource _pagedDataSource;
        /// <summary>
        /// The grid this pager belongs to. It supplies the license flag, pager mode, role list, the
        /// Show*, ToolTip* and text settings, the column list, the filter list and the data table.
        /// The filter handlers also change its PageIndex and filter list directly and then ask it
        /// to rebuild itself.
        /// </summary>
        private readonly GridView MyGridView;
        /// <summary>
        /// Assigned only when the export cell is built, which needs the Admin or Export role, at
        /// least one selected row and ShowExtractButton. The "Export" case and ibClose_Click flip
        /// its Visible flag. Like the other control fields here, it is overwritten each time the
        /// template is instantiated, so it always points at the most recently built controls.
        /// </summary>
        private Panel pnlExport;
        private TextBox tbCurrentPage;
        private DropDownList ddlItemsPerPage;
        private Label lblTotalPages;
        private Label lblCurrentStatusView;
        /// <summary>
        /// Assigned only when the search cell is built in CreateFilterControl. SaveFilter, the
        /// "Search" case and closeFilterButton_Click show or hide it.
        /// </summary>
        private Panel pnlFilterWindow;
        /// <summary>
        /// Assigned only when the chart cell is built in CreateChartControl. The "Chart" case and
        /// closeChartButton_Click show or hide it.
        /// </summary>
        private Panel pnlChartWindow;
        /// <summary>
        /// Red error strip inside the filter panel, hidden until SaveFilter finds a required input
        /// empty.
        /// </summary>
        private Panel pnlError;
        private Label lblError;
        private Panel pnlChartError;
        private Label lblChartError;
        private const string mpeFilterID = "mpeFilterWindow";
        private const string pnlFilterWindowID = "pnlFilterWindow";
        private const string pnlOuterPanelID = "pnlFilterOuterPanel";
        private DropDownList addItemList;
        private DropDownList addEvaluatorList;
        private TextBox filterText;
        private DropDownList addOperatorList;
        /// <summary>
        /// These three IDs and tbFilterID are the keys SaveFilter passes to FindControl. They must
        /// stay equal to the IDs assigned in CreateFilterControl, or the lookups return null.
        /// </summary>
        private const string ddlAddEvaluatorListID = "ddlAddEvaluatorList";
        private const string ddlFilterColumnListID = "ddlFilterColumnList";
        private const string ddlAddOperatorListID = "ddlAddOperatorList";
        /// <summary>
        /// The five chart selection lists are read directly by showChartButton_Click. Four of them
        /// start with a prompt item at index 0, so a selected index of 0 or less means nothing has
        /// been chosen.
        /// </summary>
        private DropDownList addChartLabelItemList;
        private DropDownList addChartGroupByList;
        private DropDownList addChartOperationItemList;
        private DropDownList addChartFieldValueList;
        private DropDownList addChartTypeList;
        /// <summary>
        /// Canvas the client script draws into. Its ID is built from the grid's ClientID and uses
        /// static client ID mode, so the same string passed to the script matches the rendered
        /// element id.
        /// </summary>
        private HtmlGenericControl chartCanvas;
        private const string ddlAddChartGroupByListID = "ddlAddChartGroupByList";
        private const string ddlChartLabelColumnListID = "ddlChartLabelColumnList";
        private const string ddlChartOperationListID = "ddlChartOperationList";
        private const string ddlChartFieldValueListID = "ddlChartFieldValueList";
        private const string ddlChartTypeListID = "ddlChartTypeList";
        private const string tbFilterID = "tbFilterID";
        /// <summary>
        /// Receives the drawn chart image on the client (via SetChartImage) before the save button
        /// posts back; saveChartButton_Click decodes its value as base64.
        /// </summary>
        private HiddenField myHFImageData;
        private Button btnSaveChartImage;

        /// <summary>
        /// Standard Constructor
        /// </summary>
        public BRAVALINPagerTemplate()
            : base() { }

        /// <summary>
        /// BRAVALINNavigationTemplate Event Handlers
        /// </summary>
        public delegate void BRAVALINImageButtonHandler(object sender, ImageClickEventArgs e, string buttonName);
        /// <summary>
        /// Raised for image-button names that have no case of their own in the dispatcher, passing
        /// that name along so the host can act on it.
        /// </summary>
        public event BRAVALINImageButtonHandler NavImgButtonEvent;
        public delegate void NavHandlerInt(int newVal);
        /// <summary>
        /// Receives a zero-based page index. SetPagingIndex converts its one-based argument before
        /// raising this event.
        /// </summary>
        public event NavHandlerInt SetCurrentPageEvent;
        /// <summary>
        /// Receives the requested rows per page from either page-size list. The "All" entry of the
        /// simple pager sends the total row count.
        /// </summary>
        public event NavHandlerInt SetPageSizeEvent;
        public delegate void NavHandlerString(string newVal);
        public delegate void NavHandlerExport(MyEnums.ExportType newVal);
        public delegate void ImageButtonHandler(object sender, ImageClickEventArgs e);
        /// <summary>
        /// Each of these action events is raised with the clicked button and its click arguments,
        /// and only when it has a subscriber. SearchItem and ChartItem are exceptions: without a
        /// subscriber, the dispatcher opens the built-in filter or chart panel instead.
        /// </summary>
        public event ImageButtonHandler CreateItem;
        public event ImageButtonHandler EditItem;
        public event ImageButtonHandler ViewItem;
        public event ImageButtonHandler ChartItem;
        public event ImageButtonHandler DeleteItem;
        public event ImageButtonHandler SearchItem;
        public event ImageButtonHandler RefreshItems;
        public event ImageButtonHandler ExportHTML;
        public event ImageButtonHandler ExportWord;
        public event ImageButtonHandler ExportExcel;
        public event ImageButtonHandler ExportCSV;
        public event ImageButtonHandler ExportPDF;

        /// <summary>
        /// Both references are kept for the template's lifetime. A grid that shows pagers at both
        /// top and bottom instantiates the same template object once for each, sharing this paged
        /// data source.
        /// </summary>
        public BRAVALINPagerTemplate(PagedDataSource pagedDataSource, GridView bravalinGrid)
            : base()
        {
            _pagedDataSource = pagedDataSource;
            MyGridView = bravalinGrid;
        }

        /// <summary>
        /// Mandatory Method
        /// </summary>
        /// <param name="container"></param>
        void ITemplate.InstantiateIn(Control container)
        {
            //test to see if the license key is valid
            if (MyGridView.LicenseKeyIsValid)
            {
                // Each mode builds a different layout. Any other mode value adds nothing, so the
                // pager row stays empty.
                switch (MyGridView.CustomPagerSettingsMode)
                {
                    case GridView.CustomPagerMode.PagePreviousNext:
                        // PagePrevious/Next mode builds the compact layout: a page-size list on
                        // the left, and record count, page box and two arrows on the right.
                        GenericTemplate(container);
                        break;
                    case GridView.CustomPagerMode.BRAVALINPager:
                        // Full toolbar mode builds the action icons, the paging strip and the
                        // status text, laid out in a three-cell table.
                        BRAVALINTemplate(container);
                        break;
                    case GridView.CustomPagerMode.TitleOnly:
                        // TitleOnly mode renders the title alone, styled by AddTableTitle with the
                        // class meant for grids without a header.
                        AddTableTitle(ref container);
                        break;
                    default:
                        break;
                }
            }
            else
            {//You must pay for this control.
                // With an invalid license, only the red message panel is rendered. No paging or
                // action controls are built, so none of the handlers below can fire.
                LicenseError(container, "License is Not Valid or Expired.");
            }
        }

        #region UI Control Creation Methods

        /// <summary>
        /// Generate a Panel with the License Error Message
        /// </summary>
        /// <param name="container">Control to populate data within</param>
        /// <param name="licenseErrorMSG">license Error message to pass along</param>
        private void LicenseError(Control container, string licenseErrorMSG)
        {
            // The panel reuses the "pnlNavigation" ID of the full toolbar. At most one of the two
            // is built per instantiation, so the IDs never collide.
            Panel pnlNavigation = new Panel();
            pnlNavigation.ID = "pnlNavigation";
            pnlNavigation.BackColor = Color.Red;
            pnlNavigation.ForeColor = Color.White;

            Label lblUserMessage = new Label();
            lblUserMessage.Text = licenseErrorMSG;

            pnlNavigation.Controls.Add(lblUserMessage);
            container.Controls.Add(pnlNavigation);
        }

        /// <summary>
        /// Add Title to Header
        /// </summary>
        /// <param name="navControl"></param>
        private void AddTableTitle(ref Control navControl)
        {
            // Adds nothing unless ShowTableTitle is set and the title has at least one non-blank
            // character. For example, a title of "   " trims to length 0 and is skipped.
            if (MyGridView.ShowTableTitle && MyGridView.TableTitle.Trim().Length > 0)
            {
                Panel pnlTableTitle = new Panel();
                pnlTableTitle.ID = "pnlTableTitle";
                // Title-only pagers use a separate CSS class from titles shown above the full or
                // compact pager, so they can be styled differently.
                if (MyGridView.CustomPagerSettingsMode == GridView.CustomPagerMode.TitleOnly)
                {
                    pnlTableTitle.CssClass = "PelbeTixTableTitleNoHeader";
                }
                else
                {
                    pnlTableTitle.CssClass = "PelbeTixTableTitle";
                }
                Label lblTableTitle = new Label();
                lblTableTitle.Text = MyGridView.TableTitle;
                pnlTableTitle.Controls.Add(lblTableTitle);
                navControl.Controls.Add(pnlTableTitle);
            }
        }

        /// <summary>
        /// Generate BRAVALIN Pager Template
        /// </summary>
        /// <param name="container"></param>
        private void BRAVALINTemplate(Control container)
        {
            Panel pnlNavigation = new Panel();
            pnlNavigation.ID = "pnlNavigation";
            pnlNavigation.CssClass = "PelbeTixNavigation";
            // The title is added to the container before the navigation panel, so it renders above
            // the toolbar.
            AddTableTitle(ref container);
            Table tblBRAVALINMainTable = new Table();
            tblBRAVALINMainTable.CssClass = "BRAVALINNavigationTable";
            TableRow tRow = new TableRow();
            TableCell tCell = new TableCell();
            // The row is split into three equal cells: action icons on the left, paging strip in
            // the middle, status text on the right.
            tCell.Style.Add("width", "33%");
            // BRAVALIN Navigation Table for CSS class "BRAVALINNavigationTable"
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.None) == false)
            {
                tCell.Controls.Add(CreateNavigationIconTable());
            }
            tRow.Controls.Add(tCell);

            //paging cell
            tCell = new TableCell();
            tCell.Style.Add("width", "33%");
            tCell.Style.Add("white-space", "nowrap");
            tCell.Controls.Add(CreateNavigationPagingTable());
            tRow.Controls.Add(tCell);

            //status cell
            tCell = new TableCell();
            tCell.Style.Add("width", "33%");
            tCell.Controls.Add(CreateNavigationPagingStatusPanel());
            tRow.Controls.Add(tCell);

            tblBRAVALINMainTable.Controls.Add(tRow);

            pnlNavigation.Controls.Add(tblBRAVALINMainTable);

            // Adds the hidden change-page button. It is the target of the page box's
            // DefaultButton, so pressing Enter in the box posts back through hdnChangePage_Click.
            pnlNavigation.Controls.Add(CreateHiddenChangePage());
            //render the navigation panel inside the container
            container.Controls.Add(pnlNavigation);
        }

        /// <summary>
        /// Generate Generic Pager Template
        /// </summary>
        /// <param name="container"></param>
        private void GenericTemplate(Control container)
        {
            AddTableTitle(ref container);

            // A non-breaking space that is added only after the page-count text, to separate it
            // from the arrow buttons.
            Literal lit = new Literal();
            lit.Text = "&nbsp;";
            HtmlGenericControl divLeft = new HtmlGenericControl("div");
            divLeft.Style.Add("float", "left");
            divLeft.Style.Add(HtmlTextWriterStyle.Width, "25%");

            //number of entries on a single page
            Label lblRowsPerPage = new Label();
            lblRowsPerPage.Text = "Show rows: ";
            divLeft.Controls.Add(lblRowsPerPage);

            DropDownList ddlPageSize = new DropDownList();
            ddlPageSize.AutoPostBack = true;
            ddlPageSize.ToolTip = "Select number of rows per page";
            // add items to page
            ListItem li;
            int pSize;
            // Offers sizes in steps of 5, up to the row count or 50, whichever is smaller. For
            // example, 23 rows give 5, 10, 15, 20, and 7 rows give only 5. With fewer than 5 rows,
            // only the "All" entry exists.
            int pSizeMax = _pagedDataSource.DataSourceCount < 50 ? _pagedDataSource.DataSourceCount : 50;
            for (pSize = 5; pSize <= pSizeMax; pSize = pSize + 5)
            {
                li = new ListItem(pSize.ToString());
                //select the item according to PageSize
                if (pSize == _pagedDataSource.PageSize)
                    li.Selected = true;
                ddlPageSize.Items.Add(li);
            }

            //add the all records option
            li = new ListItem("All", _pagedDataSource.DataSourceCount.ToString());
            ddlPageSize.Items.Add(li);

            // Selection is attempted again by value so a page size equal to the row count marks
            // the "All" entry when no step matched. FindByValue returns the first match, so a step
            // with the same value wins over "All".
            if (ddlPageSize.Items.FindByValue(MyGridView.PageSize.ToString()) != null)
                ddlPageSize.Items.FindByValue(_pagedDataSource.PageSize.ToString()).Selected = true;
            ddlPageSize.AutoPostBack = true;
            ddlPageSize.SelectedIndexChanged += new EventHandler(ddlPageSize_SelectedIndexChanged);
            divLeft.Controls.Add(ddlPageSize);
            container.Controls.Add(divLeft);

            Panel divRight = new Panel();
            divRight.Style.Add("float", "right");
            divRight.Style.Add(HtmlTextWriterStyle.Width, "75%");
            divRight.Style.Add(HtmlTextWriterStyle.TextAlign, "right");

            // add a small description about pagination
            Literal litRecordPageCount = new Literal();
            // The plural "s" is dropped only for exactly one row. For example, 1 gives "Found 1
            // record. Page ", while 0 or 23 give "records".
            litRecordPageCount.Text = String.Format(
                            "Found {0} record{1}. Page ",
                             _pagedDataSource.DataSourceCount,
                             _pagedDataSource.DataSourceCount == 1 ? String.Empty : "s");
            divRight.Controls.Add(litRecordPageCount);

            //add the text box for changing the page
            divRight.DefaultButton = "hdnChangePage";
            TextBox tbPage = new TextBox();
            tbPage.ID = "tbCurrentPage";
            tbPage.ToolTip = "Enter page number";
            tbPage.Columns = 2;
            tbPage.MaxLength = 3;
            // The box shows the one-based page number, so CurrentPageIndex 0 appears as 1. The
            // "tbCurrentPage" ID is what hdnChangePage_Click looks up in the grid's pager rows.
            tbPage.Text = (_pagedDataSource.CurrentPageIndex + 1).ToString();
            tbPage.CssClass = "pagerTextBox";
            divRight.Controls.Add(tbPage);
            // With zero or one page there is nothing to jump to, so the box is read-only.
            if (_pagedDataSource.PageCount < 2)
            {
                tbPage.Enabled = false;
            }
            litRecordPageCount = new Literal();
            litRecordPageCount.Text = " of " + _pagedDataSource.PageCount.ToString();
            divRight.Controls.Add(litRecordPageCount);
            divRight.Controls.Add(CreateHiddenChangePage());
            divRight.Controls.Add(lit);

            // The arrows carry the grid's "Page" command with "Prev" or "Next" as argument, and
            // are also wired to the dispatcher through CreateNavigationImageButton under the names
            // "PagePrev" and "PageNext".
            BRAVALINImageButton ibBRAVALINPagePrev = CreateNavigationImageButton("PagePrev", "PagePrev", "Left4.png", "Left4_Over.png", "", "BRAVALINNavButton");
            ibBRAVALINPagePrev.CommandName = "Page";
            ibBRAVALINPagePrev.CommandArgument = "Prev";
            ibBRAVALINPagePrev.SkinID = "none";
            // On the first page the previous arrow is disabled, gets the disabled CSS class and
            // has no tooltip. The next arrow below mirrors this on the last page.
            ibBRAVALINPagePrev.Enabled = !_pagedDataSource.IsFirstPage; //previous
            ibBRAVALINPagePrev.CssClass = ibBRAVALINPagePrev.Enabled ? "buttonPreviousPage" : "buttonPreviousPageDisabled";
            if (ibBRAVALINPagePrev.Enabled)
            {
                ibBRAVALINPagePrev.ToolTip = "Previous page";
            }
            divRight.Controls.Add(ibBRAVALINPagePrev);
            lit = new Literal();
            lit.Text = "&nbsp;&nbsp;";
            divRight.Controls.Add(lit);

            BRAVALINImageButton ibBRAVALINPageNext = CreateNavigationImageButton("PageNext", "PageNext", "Right4.png", "Right4_Over.png", "", "BRAVALINNavButton");
            ibBRAVALINPageNext.CommandName = "Page";
            ibBRAVALINPageNext.CommandArgument = "Next";
            ibBRAVALINPageNext.SkinID = "none";
            ibBRAVALINPageNext.CssClass = "buttonNext";
            ibBRAVALINPageNext.Enabled = !_pagedDataSource.IsLastPage;//next
            ibBRAVALINPageNext.CssClass = ibBRAVALINPageNext.Enabled ? "buttonNextPage" : "buttonNextPageDisabled";
            if (ibBRAVALINPageNext.Enabled)
            {
                ibBRAVALINPageNext.ToolTip = "Next page";
            }
            divRight.Controls.Add(ibBRAVALINPageNext);

            container.Controls.Add(divRight);

        }

        /// <summary>
        /// Create Image Button for Navigation
        /// </summary>
        /// <param name="btnName">Button Name</param>
        /// <param name="btnID">Button ID</param>
        /// <param name="imgName">Button when image is inactive</param>
        /// <param name="newImgHover">Button when image is used</param>
        /// <param name="toolTip">Button Tool Tip</param>
        /// <param name="tmpCSSClass">Button CSS Class</param>
        /// <returns>BRAVALIN Image Button</returns>
        private BRAVALINImageButton CreateNavigationImageButton(string btnName, string btnID, string imgName, string newImgHover, string toolTip, string tmpCSSClass)
        {
            // Navigation images are looked up as embedded resources under the GridViewNavigation
            // folder. The first name is the normal image and the second the hover image.
            string imgPath = MyGridView.GetResourceImage("PelbeTix.Images.GridViewNavigation." + imgName);
            string newImgPath = MyGridView.GetResourceImage("PelbeTix.Images.GridViewNavigation." + newImgHover);
            // btnName is the key the dispatcher switches on, while the control ID is the grid ID
            // plus "_" plus btnID. For example, grid "gv1" with btnID "btnNextPage" gives
            // "gv1_btnNextPage", so IDs stay distinct across grids on one page.
            BRAVALINImageButton newBRAVALINImageButton = new BRAVALINImageButton(btnName, MyGridView.ID + "_" + btnID, imgPath, newImgPath, toolTip);
            // Every button made here reports its clicks to navIconImageButton_NavImgButtonEvent,
            // which decides what to do from btnName.
            newBRAVALINImageButton.NavImgButtonEvent += navIconImageButton_NavImgButtonEvent;
            newBRAVALINImageButton.CssClass = tmpCSSClass;
            return newBRAVALINImageButton;
        }

        /// <summary>
        /// Create Image Button for Navigation Panel
        /// </summary>
        /// <param name="btnName">Button Name</param>
        /// <param name="btnID">Button ID</param>
        /// <param name="imgName">Button when image is inactive</param>
        /// <param name="newImgHover">Button when image is used</param>
        /// <param name="toolTip">Button Tool Tip</param>
        /// <returns>BRAVALIN Image Button</returns>
        private BRAVALINImageButton CreateImageButton(string btnName, string btnID, string imgName, string newImgHover, string toolTip)
        {
            // Same construction as CreateNavigationImageButton, but images come from the root
            // image folder and no CSS class is set. It is used for the close, save, show-chart and
            // delete-filter buttons inside the pop-up panels.
            string imgPath = MyGridView.GetResourceImage("PelbeTix.Images." + imgName);
            string newImgPath = MyGridView.GetResourceImage("PelbeTix.Images." + newImgHover);
            BRAVALINImageButton bravalinImageButton = new BRAVALINImageButton(btnName, MyGridView.ID + "_" + btnID, imgPath, newImgPath, toolTip);
            bravalinImageButton.NavImgButtonEvent += navIconImageButton_NavImgButtonEvent;
            return bravalinImageButton;
        }

        /// <summary>
        /// Create BRAVALIN Navigation Export Panel
        /// </summary>
        /// <returns>Panel with BRAVALIN Export Buttons</returns>
        private Panel CreateNavigationExportPanel()
        {
            // Finds the page's ScriptManager, if any, so the export buttons can be registered
            // below. Without an HTTP context, or without a ScriptManager on the page, sm stays
            // null and registration is skipped.
            ScriptManager sm = null;
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                Page p = (Page)ctx.CurrentHandler;
                if (p != null)
                {
                    sm = ScriptManager.GetCurrent(p);
                }
            }

            //Separator
            Literal lit = new Literal();
            lit.Text = "&nbsp;&nbsp;&nbsp;";

            //export panel
            pnlExport = new Panel();
            pnlExport.ID = "pnlExportButtons";
            pnlExport.CssClass = "BRAVALINExportPanel";
            // The export panel starts hidden on every build. Only the "Export" case in the
            // dispatcher shows it, and the close button or a later rebuild hides it again.
            pnlExport.Visible = false;
            Panel pnlClose = new Panel();
            pnlClose.CssClass = "BRAVALINWindowClose";
            // The close button is positioned absolutely in the panel's top-right corner. Its click
            // runs ibClose_Click, and its name "CloseExport" also reaches the dispatcher's default
            // branch.
            BRAVALINImageButton CSDRibClose = CreateImageButton("CloseExport", "ibClose", "CloseFlat.png", "CloseFlat.png", MyGridView.ToolTipCloseExportWindow);
            CSDRibClose.Style.Add("top", "2px");
            CSDRibClose.Style.Add("right", "2px");
            CSDRibClose.Style.Add("position", "absolute");
            CSDRibClose.Height = 18;
            CSDRibClose.Width = 18;
            CSDRibClose.Click += new ImageClickEventHandler(ibClose_Click);
            pnlClose.Controls.Add(CSDRibClose);
            pnlExport.Controls.Add(pnlClose);

            Panel pnlExportSelection = new Panel();
            pnlExportSelection.CssClass = "BRAVALINExportButtons";

            BRAVALINImageButton CSDRibExport = null;
            //export html button
            if (MyGridView.ShowExportHTML)
            {
                CSDRibExport = CreateNavigationImageButton("ExportHTML", "ibExportHTML", "Export_HTML.png", "Export_HTML_Over.png", MyGridView.ToolTipExportHTML, "");
                //if the sm is not null, register the button as having a postback.
                //This will register the button trigger
                if (sm != null)
                {
                    // Registering the button as a postback control makes it trigger a full
                    // postback even inside an UpdatePanel. An export written to the response needs
                    // this, because a partial postback cannot deliver a file download.
                    sm.RegisterPostBackControl(CSDRibExport);
                }
                pnlExportSelection.Controls.Add(CSDRibExport);
                // The first separator literal is used only after the HTML button. Each later
                // button creates its own literal, because one control instance can only sit in one
                // place in the tree.
                pnlExportSelection.Controls.Add(lit);
            }
            //export word button
            if (MyGridView.ShowExportWord)
            {
                CSDRibExport = CreateNavigationImageButton("ExportWord", "ibExportWord", "Export_Word.png", "Export_Word_Over.png", MyGridView.ToolTipExportWord, "");
                //if the sm is not null, register the button as having a postback.
                //This will register the button trigger
                if (sm != null)
                {
                    sm.RegisterPostBackControl(CSDRibExport);
                }
                pnlExportSelection.Controls.Add(CSDRibExport);

                lit = new Literal();
                lit.Text = "&nbsp;&nbsp;&nbsp;";
                pnlExportSelection.Controls.Add(lit);
            }
            //export excel button
            if (MyGridView.ShowExportExcel)
            {
                CSDRibExport = CreateNavigationImageButton("ExportExcel", "ibExportExcel", "Export_XLS.png", "Export_XLS_Over.png", MyGridView.ToolTipExportExcel, "");
                //if the sm is not null, register the button as having a postback.
                //This will register the button trigger
                if (sm != null)
                {
                    sm.RegisterPostBackControl(CSDRibExport);
                }
                pnlExportSelection.Controls.Add(CSDRibExport);

                lit = new Literal();
                lit.Text = "&nbsp;&nbsp;&nbsp;";
                pnlExportSelection.Controls.Add(lit);
            }
            //export csv button
            if (MyGridView.ShowExportCSV)
            {
                CSDRibExport = CreateNavigationImageButton("ExportCSV", "ibExportCSV", "Export_CSV.png", "Export_CSV_Over.png", MyGridView.ToolTipExportCSV, "");
                //if the sm is not null, register the button as having a postback.
                //This will register the button trigger
                if (sm != null)
                {
                    sm.RegisterPostBackControl(CSDRibExport);
                }
                pnlExportSelection.Controls.Add(CSDRibExport);

                lit = new Literal();
                lit.Text = "&nbsp;&nbsp;&nbsp;";
                pnlExportSelection.Controls.Add(lit);
            }
            //export pdf button
            if (MyGridView.ShowExportPDF)
            {
                // PDF is the last button in the row, so no separator follows it.
                CSDRibExport = CreateNavigationImageButton("ExportPDF", "ibExportPDF", "Export_PDF.png", "Export_PDF_Over.png", MyGridView.ToolTipExportPDF, "");
                //if the sm is not null, register the button as having a postback.
                //This will register the button trigger
                if (sm != null)
                {
                    sm.RegisterPostBackControl(CSDRibExport);
                }
                pnlExportSelection.Controls.Add(CSDRibExport);
            }
            pnlExport.Controls.Add(pnlExportSelection);
            return pnlExport;
        }

        /// <summary>
        /// Close Export Panel
        /// </summary>
        /// <param name="sender">Click Button</param>
        /// <param name="e">Click Event Image Arguements</param>
        private void ibClose_Click(object sender, ImageClickEventArgs e)
        {
            // Hides the export panel built by the latest instantiation, if one was built.
            if (pnlExport != null)
            {
                pnlExport.Visible = false;
            }
        }

        /// <summary>
        /// Create Navigation Icon Table
        /// </summary>
        /// <returns>Navigation Calls</returns>
        private Table CreateNavigationIconTable()
        {
            // Both flags come from the grid's current selection. Any selection enables Delete and
            // Export, while Edit and View need exactly one selected row.
            bool SelectedRows = MyGridView.GetSelectedIndices().Length > 0;
            bool SelectedOneRow = MyGridView.GetSelectedIndices().Length == 1;

            Table tblBRAVALINIconTable = new Table();
            tblBRAVALINIconTable.CssClass = "BRAVALINNavIconTable";
            TableRow tRow = new TableRow();

            //add new icon only if the user has the correct security access
            TableCell tCell = new TableCell();
            tCell.CssClass = "BRAVALINNavCell";
            // The New icon needs the Admin or Add role plus ShowAddButton. The first cell is only
            // added to the row inside this branch, so without it the table starts with the next
            // visible icon.
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Add))
            {
                if (MyGridView.ShowAddButton)
                {
                    tCell.Controls.Add(CreateNavigationImageButton("New", "ibNewItem", "New.png", "New_Over.png", MyGridView.ToolTipAddButton, "BRAVALINNavAction"));
                    tRow.Controls.Add(tCell);
                }
            }
            //add edit icon only if the user has the correct security access
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Edit))
            {
                // Edit appears only for Admin or Edit roles, exactly one selected row and
                // ShowEditButton. For example, two selected rows hide it even for an Admin.
                if (SelectedOneRow)
                {
                    if (MyGridView.ShowEditButton)
                    {
                        tCell = new TableCell();
                        tCell.CssClass = "BRAVALINNavCell";
                        tCell.Controls.Add(CreateNavigationImageButton("Edit", "ibEditItem", "Edit.png", "Edit_Over.png", MyGridView.ToolTipEditButton, "BRAVALINNavAction"));
                        tRow.Controls.Add(tCell);
                    }
                }
            }
            //add select icon only if the user has the correct security access
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Edit) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.ReadOnly) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Export) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Add) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Delete) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Search))
            {
                // View is allowed for any listed role except None and Chart, but still needs
                // exactly one selected row.
                if (SelectedOneRow)
                {
                    if (MyGridView.ShowViewButton)
                    {
                        tCell = new TableCell();
                        tCell.CssClass = "BRAVALINNavCell";
                        tCell.Controls.Add(CreateNavigationImageButton("View", "ibViewItem", "View.png", "View_Over.png", MyGridView.ToolTipViewButton, "BRAVALINNavAction"));
                        tRow.Controls.Add(tCell);
                    }
                }
            }
            //add delete icon only if the user has the correct security access
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Delete))
            {
                // Delete needs the Admin or Delete role and at least one selected row, so several
                // rows can be deleted in one action.
                if (SelectedRows)
                {
                    if (MyGridView.ShowDeleteButton)
                    {
                        tCell = new TableCell();
                        tCell.CssClass = "BRAVALINNavCell";

                        tCell.Controls.Add(CreateNavigationImageButton("Delete", "ibDeleteItem", "Trash.png", "Trash_Over.png", MyGridView.ToolTipDeleteButton, "BRAVALINNavAction"));
                        tRow.Controls.Add(tCell);
                    }
                }
            }
            //add search icon only if the user has the correct security access
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Edit) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.ReadOnly) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Export) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Add) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Delete) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Search))
            {
                // The search cell holds both the icon and the whole filter panel, which is why
                // pnlFilterWindow is assigned only when this branch runs.
                if (MyGridView.ShowSearchButton)
                {
                    tCell = new TableCell();
                    tCell.CssClass = "BRAVALINNavCell";
                    tCell.Controls.Add(CreateNavigationImageButton("Search", "ibSearchItem", "Search.png", "Search_Over.png", MyGridView.ToolTipSearchButton, "BRAVALINNavAction"));
                    tCell.Controls.Add(CreateFilterControl());
                    tRow.Controls.Add(tCell);
                }
            }
            //add chart icon only if the user has the correct security access
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Edit) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.ReadOnly) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Export) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Add) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Delete) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Chart))
            {
                if (MyGridView.ShowChartButton)
                {
                    tCell = new TableCell();
                    tCell.CssClass = "BRAVALINNavCell";
                    tCell.Controls.Add(CreateNavigationImageButton("Chart", "ibChartItem", "Chart.png", "Chart_Over.png", MyGridView.ToolTipChartButton, "BRAVALINNavAction"));
                    // The chart cell holds both the icon and the chart panel. Its role check lists
                    // Chart instead of Search, unlike the View and Search checks.
                    tCell.Controls.Add(CreateChartControl());
                    tRow.Controls.Add(tCell);
                }
            }
            //refresh icon - always pressent regardless of security access.
            tCell = new TableCell();
            tCell.CssClass = "BRAVALINNavCell";
            tCell.Controls.Add(CreateNavigationImageButton("Refresh", "ibRefreshItem", "Refresh.png", "Refresh_Over.png", MyGridView.ToolTipRefreshButton, "BRAVALINNavAction"));
            tRow.Controls.Add(tCell);

            //add export icon only if the user has the correct security access
            if (MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Admin) || MyGridView.GridViewSecurity.Contains(MyEnums.SecurityRoles.Export))
            {
                // Export needs the Admin or Export role, at least one selected row and
                // ShowExtractButton. The cell also holds the hidden export panel that the icon
                // opens.
                if (SelectedRows)
                {
                    if (MyGridView.ShowExtractButton)
                    {

                        tCell = new TableCell();
                        tCell.CssClass = "BRAVALINNavCell";
                        tCell.Controls.Add(CreateNavigationImageButton("Export", "ibExportItem", "ExportOptions.png", "ExportOptions_Over.png", MyGridView.ToolTipExtractButton, "BRAVALINNavAction"));
                        tCell.Controls.Add(CreateNavigationExportPanel());
                        tRow.Controls.Add(tCell);
                    }
                }
            }
            tblBRAVALINIconTable.Controls.Add(tRow);
            return tblBRAVALINIconTable;
        }

        /// <summary>
        /// Create Navigation Paging Table
        /// </summary>
        /// <returns>Navigation Paging Table</returns>
        private Table CreateNavigationPagingTable()
        {
            Table bravalinNavPaging = new Table();
            bravalinNavPaging.Style.Add("text-align", "center");
            bravalinNavPaging.Style.Add("margin", "auto");
            TableRow tRow = new TableRow();
            TableCell tCell = new TableCell();

            // First, Prev, Next and Last are dispatched by name: "PageFirst" jumps to page 1,
            // "PageLast" to PageCount, and the arrows move by one within range.
            BRAVALINImageButton BRAVALINPageFirst = CreateNavigationImageButton("PageFirst", "btnFirstPage", "First.png", "First_Over.png", MyGridView.ToolTipFirstPageButton, "BRAVALINNavButton");
            tCell.Controls.Add(BRAVALINPageFirst);
            tRow.Controls.Add(tCell);

            //Prev
            tCell = new TableCell();
            BRAVALINImageButton BRAVALINPagePrev = CreateNavigationImageButton("PagePrev", "btnPrevPage", "Left4.png", "Left4_Over.png", MyGridView.ToolTipPrevPageButton, "BRAVALINNavButton");
            tCell.Controls.Add(BRAVALINPagePrev);
            tRow.Controls.Add(tCell);

            //paging cell
            tCell = new TableCell();
            tCell.Style.Add("width", "auto");
            Panel bravalinPanel = new Panel();
            // Enter in the page box clicks the hidden "hdnChangePage" button, which reads the box
            // and jumps to the typed page.
            bravalinPanel.DefaultButton = "hdnChangePage";
            Literal lit = new Literal();
            lit.Text = "Page ";
            bravalinPanel.Controls.Add(lit);
            tbCurrentPage = new TextBox();
            // Uses the same "tbCurrentPage" ID as the compact pager, so hdnChangePage_Click can
            // read the box from either layout.
            tbCurrentPage.ID = "tbCurrentPage";
            tbCurrentPage.Width = 30;
            // Shows the one-based page number. For example, CurrentPageIndex 2 displays "3", next
            // to the label holding PageCount.
            tbCurrentPage.Text = (_pagedDataSource.CurrentPageIndex + 1).ToString();
            bravalinPanel.Controls.Add(tbCurrentPage);
            lit = new Literal();
            lit.Text = " of ";
            bravalinPanel.Controls.Add(lit);
            lblTotalPages = new Label();
            lblTotalPages.Text = _pagedDataSource.PageCount.ToString();
            bravalinPanel.Controls.Add(lblTotalPages);
            tCell.Controls.Add(bravalinPanel);
            tRow.Controls.Add(tCell);

            //Next Button
            tCell = new TableCell();
            BRAVALINImageButton BRAVALINPageNext = CreateNavigationImageButton("PageNext", "btnNextPage", "Right4.png", "Right4_Over.png", MyGridView.ToolTipNextPageButton, "BRAVALINNavButton");
            tCell.Controls.Add(BRAVALINPageNext);
            tRow.Controls.Add(tCell);

            //Last Button
            tCell = new TableCell();
            BRAVALINImageButton BRAVALINPageLast = CreateNavigationImageButton("PageLast", "btnLastPage", "Last.png", "Last_Over.png", MyGridView.ToolTipLastPageButton, "BRAVALINNavButton");
            tCell.Controls.Add(BRAVALINPageLast);
            tRow.Controls.Add(tCell);

            //drop down list with pages
            tCell = new TableCell();
            // Fixed page-size choices: 5, 10, 50, 100 and 500. A change posts back at once and
            // raises SetPageSizeEvent with the chosen value.
            ddlItemsPerPage = new DropDownList();
            ddlItemsPerPage.ID = "ddlItemsPerPage";

            ddlItemsPerPage.SelectedIndexChanged += ddlItemsPerPage_SelectedIndexChanged;
            ddlItemsPerPage.AutoPostBack = true;
            ddlItemsPerPage.Items.Add(new ListItem("5", "5"));
            ddlItemsPerPage.Items.Add(new ListItem("10", "10"));
            ddlItemsPerPage.Items.Add(new ListItem("50", "50"));
            ddlItemsPerPage.Items.Add(new ListItem("100", "100"));
            ddlItemsPerPage.Items.Add(new ListItem("500", "500"));
            // Pre-selects the current size only when it is one of the five choices. For other
            // sizes, such as 25, nothing is marked and the list shows its first entry, 5.
            if (ddlItemsPerPage.Items.FindByValue(MyGridView.PageSize.ToString()) != null)
                ddlItemsPerPage.Items.FindByValue(_pagedDataSource.PageSize.ToString()).Selected = true;

            tCell.Controls.Add(ddlItemsPerPage);
            tRow.Controls.Add(tCell);

            bravalinNavPaging.Controls.Add(tRow);
            return bravalinNavPaging;
        }

        /// <summary>
        /// Create Navigation Paging Status Panel
        /// </summary>
        /// <returns>Panel with paging statuses</returns>
        private Panel CreateNavigationPagingStatusPanel()
        {
            //status panel
            Panel statusPanel = new Panel();
            // The status text floats right inside its cell, and the empty panel after it clears
            // the float so content below is not pulled alongside.
            statusPanel.Style.Add("float", "right");
            statusPanel.Style.Add("padding-right", "5px");
            lblCurrentStatusView = new Label();
            lblCurrentStatusView.Text = GetPagingNavigationText();
            statusPanel.Controls.Add(lblCurrentStatusView);
            //clear the dom model for the grid view elements (clear left and right)
            Panel clearGridView = new Panel();
            clearGridView.Style.Add("clear", "right");
            statusPanel.Controls.Add(clearGridView);
            return statusPanel;
        }

        /// <summary>
        /// Get Paging Navigation Text
        /// </summary>
        /// <returns>Return the paging navigation text.</returns>
        public string GetPagingNavigationText()
        {
            // Computes the one-based row range of the current page, capping the upper end at the
            // row count. For example, CurrentPageIndex 2, page size 10 and 23 rows give Last 30,
            // capped to 23, and First 21, producing "View 21 - 23 of 23". With 0 rows and page
            // size 10, the result is "View 1 - 0 of 0".
            int LastIndex = (_pagedDataSource.CurrentPageIndex + 1) * _pagedDataSource.PageSize;
            int FirstIndex = LastIndex - MyGridView.PageSize + 1;
            if (LastIndex > _pagedDataSource.DataSourceCount)
            {
                LastIndex = _pagedDataSource.DataSourceCount;
            }

            return "View " + FirstIndex.ToString() + " - " + LastIndex.ToString() + " of " + _pagedDataSource.DataSourceCount;

        }

        /// <summary>
        /// Create Hidden Change Page
        /// </summary>
        /// <returns>Hidden button to change pages</returns>
        private HtmlGenericControl CreateHiddenChangePage()
        {
            // The wrapper is hidden with both display and visibility. The button inside still
            // renders and posts back when activated as a panel's default button.
            HtmlGenericControl divProcessChangePage = new HtmlGenericControl("DIV");
            divProcessChangePage.Style.Add("display", "none");
            divProcessChangePage.Style.Add("visibility", "hidden");
            Button bravalinHdnChangePage = new Button();
            // This ID must match the DefaultButton value set on the page-box panels in both pager
            // layouts.
            bravalinHdnChangePage.ID = "hdnChangePage";
            bravalinHdnChangePage.Click += new EventHandler(hdnChangePage_Click);
            divProcessChangePage.Controls.Add(bravalinHdnChangePage);
            return divProcessChangePage;
        }
        #endregion

        #region Add Filtering Controls

        /// <summary>
        /// Create an Iterator/Enum Field of a given typed parameter
        /// </summary>
        /// <typeparam name="T">Any Data Type</typeparam>
        /// <param name="t"></param>
        /// <returns>Return a collection of T typed data</returns>
        private static IEnumerable<T> SequenceByExample<T>(T t)
        {
            // Only the compile-time element type matters here. The anonymous object passed in
            // fixes the shape that both chart branches must produce, and both assign chartValues
            // before it is enumerated.
            return null;
        }

        /// <summary>
        /// Create Drop Down For Chart Type
        /// </summary>
        /// <returns>Table Control For Moved Chart Type</returns>
        private Table CreateChartTableControl()
        {
            Table tbl = new Table();
            // Builds one row with five cells: label field, group-by field, operation, value field
            // and chart type, followed by the show-chart button.
            tbl.CssClass = "BRAVALINAddChartItemTable";
            TableRow tr = new TableRow();
            tr.CssClass = "BRAVALINAddChartItemTR";
            TableCell tc = new TableCell();
            tc.CssClass = "BRAVALINAddChartItemLabelCell";
            Label lblChartLabels = new Label();
            lblChartLabels.CssClass = "BRAVALINAddChartItemLabel";
            lblChartLabels.Text = MyGridView.ChartWindowChartLabelText;
            tc.Controls.Add(lblChartLabels);
            tc.Controls.Add(new LiteralControl("<br />"));
            addChartLabelItemList = new DropDownList();
            addChartLabelItemList.ID = ddlChartLabelColumnListID;
            // Index 0 is a prompt with an empty value. showChartButton_Click treats a selected
            // index of 0 or less as "not chosen".
            addChartLabelItemList.Items.Add(new ListItem(MyGridView.ChartWindowAddChartLabelsDropDownFieldSelectText, ""));

            foreach (DataControlField column in MyGridView.Columns)
            {
                // Only columns whose exact type is the framework BoundField or this library's
                // BoundField are offered. Types derived from them, and template or button columns,
                // are left out. Each list item's value is the column's DataField name.
                if (column.GetType() == typeof(BoundField) || column.GetType() == typeof(Fields.BoundField))
                {
                    addChartLabelItemList.Items.Add(new ListItem(column.HeaderText, ((BoundField)column).DataField));
                }
            }


            tc.Style.Add("padding-right", "10px");
            tc.Controls.Add(addChartLabelItemList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddChartItemLabelCell";
            Label lblChartGroupBy = new Label();
            lblChartGroupBy.CssClass = "BRAVALINAddChartItemLabel";
            lblChartGroupBy.Text = MyGridView.ChartWindowChartGroupByLabelText;
            tc.Controls.Add(lblChartGroupBy);
            tr.Controls.Add(tc);

            tc.Controls.Add(new LiteralControl("<br />"));
            // Group-by uses the same column set as the label list. Choosing the same column in
            // both switches the chart to a single dataset.
            addChartGroupByList = new DropDownList();
            addChartGroupByList.ID = ddlAddChartGroupByListID;
            addChartGroupByList.Items.Add(new ListItem(MyGridView.ChartWindowAddChartLabelsDropDownFieldSelectText, ""));

            foreach (DataControlField column in MyGridView.Columns)
            {
                if (column.GetType() == typeof(BoundField) || column.GetType() == typeof(Fields.BoundField))
                {
                    addChartGroupByList.Items.Add(new ListItem(column.HeaderText, ((BoundField)column).DataField));
                }
            }


            tc.Controls.Add(addChartGroupByList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddChartItemLabelCell";
            Label lblChartOperation = new Label();
            lblChartOperation.CssClass = "BRAVALINAddChartItemLabel";
            lblChartOperation.Text = MyGridView.ChartWindowChartOperationText;
            tc.Controls.Add(lblChartOperation);
            tc.Controls.Add(new LiteralControl("<br />"));
            addChartOperationItemList = new DropDownList();
            addChartOperationItemList.ID = ddlChartOperationListID;
            addChartOperationItemList.Items.Add(new ListItem(MyGridView.ChartWindowAddChartLabelsDropDownFieldSelectText, ""));

            // Each enum member becomes an item whose text shows underscores as spaces and whose
            // value keeps the exact member name. The chart handler compares that value with COUNT,
            // SUM and AVERAGE.
            foreach (Filter.Operation operation in Enum.GetValues(typeof(Filter.Operation)))
            {
                addChartOperationItemList.Items.Add(new ListItem(operation.ToString().Replace("_", " "), operation.ToString()));
            }


            tc.Style.Add("padding-right", "10px");
            tc.Controls.Add(addChartOperationItemList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddChartItemLabelCell";
            Label lblChartFieldValueLabel = new Label();
            lblChartFieldValueLabel.CssClass = "BRAVALINAddChartItemLabel";
            lblChartFieldValueLabel.Text = MyGridView.ChartWindowChartFieldValueLabelText;
            tc.Controls.Add(lblChartFieldValueLabel);
            tc.Controls.Add(new LiteralControl("<br />"));
            addChartFieldValueList = new DropDownList();
            addChartFieldValueList.ID = ddlChartFieldValueListID;
            addChartFieldValueList.Items.Add(new ListItem(MyGridView.ChartWindowAddChartLabelsDropDownFieldSelectText, ""));

            foreach (DataControlField column in MyGridView.Columns)
            {
                if (column.GetType() == typeof(BoundField) || column.GetType() == typeof(Fields.BoundField))
                {
                    addChartFieldValueList.Items.Add(new ListItem(column.HeaderText, ((BoundField)column).DataField));
                }
            }


            tc.Style.Add("padding-right", "10px");
            tc.Controls.Add(addChartFieldValueList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddChartItemLabelCell";
            Label lblChartType = new Label();
            lblChartType.CssClass = "BRAVALINAddChartItemLabel";
            lblChartType.Text = MyGridView.ChartWindowChartTypeText;
            tc.Controls.Add(lblChartType);
            tc.Controls.Add(new LiteralControl("<br />"));
            addChartTypeList = new DropDownList();
            // Unlike the other four lists, this one has no prompt item, so some chart type is
            // always selected. Its value is passed to the client script as text.
            addChartTypeList.ID = ddlChartTypeListID;

            foreach (Filter.ChartType chartType in Enum.GetValues(typeof(Filter.ChartType)))
            {
                addChartTypeList.Items.Add(new ListItem(chartType.ToString().Replace("_", " "), chartType.ToString()));
            }


            tc.Style.Add("padding-right", "10px");
            tc.Controls.Add(addChartTypeList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddChartSaveCell";
            BRAVALINImageButton showChartButton = CreateImageButton("ShowChart", "ibShowChart", "Show.png", "Show_Over.png", MyGridView.ToolTipFilterWindowShowChartOptionText);
            // Runs the chart build on postback. The button's name "ShowChart" also reaches the
            // dispatcher's default branch.
            showChartButton.Click += new ImageClickEventHandler(showChartButton_Click);
            showChartButton.Width = 100;
            showChartButton.Style.Add("vertical-align", "middle");
            tc.Controls.Add(showChartButton);
            tc.Style.Add("width", "100px");
            tr.Controls.Add(tc);

            tbl.Controls.Add(tr);
            return tbl;
        }


        /// <summary>
        /// Create UI Chart Panel
        /// </summary>
        /// <returns>Panel containing Chart Control</returns>
        private Panel CreateChartControl()
        {
            pnlChartWindow = new Panel();
            pnlChartWindow.ID = "pnlChartWindow";
            // The panel opens only when the grid's ShowChartWindow flag was set. The flag is then
            // cleared, so the panel stays open for one rebuild only and is closed on the next
            // unless something sets the flag again.
            pnlChartWindow.Visible = MyGridView.ShowChartWindow;
            MyGridView.ShowChartWindow = false;
            pnlChartWindow.CssClass = "BRAVALINChartWindow";
            Panel pnlHeader = new Panel();
            pnlHeader.ID = "pnlChartHeader";
            pnlHeader.CssClass = "BRAVALINChartWindowHeader";
            Panel pnlHeaderText = new Panel();
            pnlHeaderText.CssClass = "BRAVALINChartWindowHeaderText";
            pnlHeaderText.ID = "pnlChartHeaderText";
            Label lblHeaderText = new Label();
            lblHeaderText.ID = "lblChartHeaderText";
            lblHeaderText.Text = MyGridView.ChartWindowHeaderText;
            pnlHeaderText.Controls.Add(lblHeaderText);
            pnlHeader.Controls.Add(pnlHeaderText);
            Panel pnlHeaderClose = new Panel();
            pnlHeaderClose.ID = "pnlChartHeaderClose";
            pnlHeaderClose.CssClass = "BRAVALINChartWindowHeaderClose";
            BRAVALINImageButton CSDRibHeaderClose = CreateImageButton("CloseChart", "ibChartClose", "CloseFlat.png", "CloseFlat.png", MyGridView.ToolTipCloseChartWindow);
            CSDRibHeaderClose.Height = 30;
            CSDRibHeaderClose.Click += new ImageClickEventHandler(closeChartButton_Click);
            pnlHeaderClose.Controls.Add(CSDRibHeaderClose);
            pnlHeader.Controls.Add(pnlHeaderClose);
            pnlChartWindow.Controls.Add(pnlHeader);
            Panel pnlBody = new Panel();
            pnlBody.ID = "pnlChartBody";
            pnlBody.CssClass = "BRAVALINChartWindowBody";
            //chart option elements
            pnlChartError = new Panel();
            pnlChartError.BackColor = Color.Red;
            pnlChartError.CssClass = "BRAVALINAddChartError";
            pnlChartError.Visible = false;
            lblChartError = new Label();
            pnlChartError.Controls.Add(lblChartError);
            pnlBody.Controls.Add(pnlChartError);
            //the control to determine all options for charts
            pnlBody.Controls.Add(CreateChartTableControl());

            //canvis for the chart image
            chartCanvas = new HtmlGenericControl("canvas");
            // The canvas and hidden field use the grid's ClientID with static mode, so their
            // rendered ids are exactly these strings. This keeps them unique per grid and matches
            // what is passed to the client scripts.
            chartCanvas.ID = MyGridView.ClientID + "_ChartCanvisID";
            chartCanvas.ClientIDMode = ClientIDMode.Static;
            pnlBody.Controls.Add(chartCanvas);

            //hidden field for the chart image
            myHFImageData = new HiddenField();
            myHFImageData.ID = MyGridView.ClientID + "_ChartHFID";
            myHFImageData.ClientIDMode = ClientIDMode.Static;
            pnlBody.Controls.Add(myHFImageData);

            //button for the chart image
            btnSaveChartImage = new Button();
            // The Save Chart button first runs SetChartImage on the client, with the hidden field
            // and canvas IDs, to fill in the image data. It then posts back to
            // saveChartButton_Click.
            btnSaveChartImage.ID = "SaveChartButton";
            btnSaveChartImage.Text = "Save Chart";
            btnSaveChartImage.ToolTip = "Save Chart";
            btnSaveChartImage.Click += new EventHandler(saveChartButton_Click);

            btnSaveChartImage.OnClientClick = "SetChartImage('" + myHFImageData.ClientID + "', '" + chartCanvas.ClientID + "');";
            // The button is hidden until a chart has been drawn. showChartButton_Click shows it
            // after registering the drawing script.
            btnSaveChartImage.Visible = false;
            pnlBody.Controls.Add(btnSaveChartImage);

            ScriptManager sm = null;
            HttpContext ctx = HttpContext.Current;
            if (ctx != null)
            {
                Page p = (Page)ctx.CurrentHandler;
                if (p != null)
                {
                    sm = ScriptManager.GetCurrent(p);
                    if (sm != null)
                    {
                        // A full postback is needed because the save handler replaces the response
                        // with a PNG file, which a partial postback cannot deliver.
                        sm.RegisterPostBackControl(btnSaveChartImage);
                    }
                }
            }

            pnlChartWindow.Controls.Add(pnlBody);
            return pnlChartWindow;
        }

        /// <summary>
        /// Show Chart Button Event Handler
        /// </summary>
        /// <param name="sender">Click Button</param>
        /// <param name="e">Click Event Image Arguments</param>
        private void showChartButton_Click(object sender, EventArgs e)
        {
            try
            {
                StringBuilder sbXAxis = new StringBuilder();
                StringBuilder sbChartData = new StringBuilder();
                DataTable chartDT = null;

                // Any earlier error message is hidden before the four checks. Each check stops at
                // the first missing choice and shows only that message.
                pnlChartError.Visible = false;

                if (addChartLabelItemList.SelectedIndex <= 0)
                {
                    pnlChartError.Visible = true;
                    lblChartError.Text = "Please select the labels for the chart.";
                    return;
                }

                if (addChartGroupByList.SelectedIndex <= 0)
                {
                    pnlChartError.Visible = true;
                    lblChartError.Text = "Please select the grouping for the chart.";
                    return;
                }

                if (addChartOperationItemList.SelectedIndex <= 0)
                {
                    pnlChartError.Visible = true;
                    lblChartError.Text = "Please select the Operation to use for the chart.";
                    return;
                }

                if (addChartFieldValueList.SelectedIndex <= 0)
                {
                    pnlChartError.Visible = true;
                    lblChartError.Text = "Please select the values to use for the chart.";
                    return;
                }

                // The grid's table goes through the grid's own filter step, so the chart reflects
                // the active filters. Every column is then read with Field<String>, so a
                // non-string column throws and ends up in the catch below.
                chartDT = MyGridView.FilterDataTableAsStrings(MyGridView.CustomProperties.GridViewTable);

                // labeles 
                var distinctLabels = (from p in chartDT.AsEnumerable()
                                      orderby p.Field<String>(addChartLabelItemList.SelectedValue)
                                      select new { label = p.Field<String>(addChartLabelItemList.SelectedValue) }).Distinct().ToList();

                // Builds the x-axis as a script array of distinct label values, sorted and
                // escaped. For example, rows labelled B, A, A give ["A", "B"]. The trailing ", "
                // is trimmed only when at least one label was written, so an empty table gives
                // "[]".
                sbXAxis.Append("[");
                foreach (var d in distinctLabels)
                {
                    sbXAxis.Append("\"" + HttpUtility.JavaScriptStringEncode(d.label) + "\", ");
                }
                if (sbXAxis.Length > 2)
                {
                    sbXAxis.Remove(sbXAxis.Length - 2, 2);
                }
                sbXAxis.Append("]");
                var chartValues = SequenceByExample(new
                {
                    Column1 = "",
                    Column2 = "",
                    count = 0,
                    sum = 0f,
                    avg = 0f
                });

                #region "Build Date For Charts"

                // When the group-by and label columns are the same, there is one dataset. Each
                // distinct label is joined to its rows, grouped by label, and reduced to a row
                // count, a sum and an average of the value column. For example, rows North 5,
                // North 7, South 3 give North count 2, sum 12, avg 6 and South count 1, sum 3, avg
                // 3.
                if (addChartGroupByList.SelectedValue == addChartLabelItemList.SelectedValue)
                {
                    // then only 1 label and one set
                    chartValues =
                                        from row in (from groupList in (
                            from label in distinctLabels.AsEnumerable()
                            join tmpValues in chartDT.AsEnumerable()
                                on label.label equals tmpValues.Field<String>(addChartLabelItemList.SelectedValue) into labelRows
                            from groupRow in labelRows.DefaultIfEmpty()
                            orderby label.label
                            select new
                            {
                                Column1 = label.label,
                                Column2 = label.label,
                                ItemCounter = (groupRow == null ? 0 : 1),
                                valueField = groupRow.Field<String>(addChartFieldValueList.SelectedValue)
                            }).AsEnumerable()
                                                     orderby groupList.Column1, groupList.Column2
                                                     select groupList)
                                        group row by new
                                        {
                                            row.Column1,
                                            row.Column2
                                        }

                    into newGroup
                                        select new
                                        {
                                            Column1 = newGroup.Key.Column1,
                                            Column2 = newGroup.Key.Column2,
                                            List = newGroup.ToList()
                                        }

                    into g
                                        select new
                                        {
                                            // Values are converted with SystemTools.ConvertFloat
                                            // before summing and averaging, so the value column is
                                            // text that this helper turns into numbers.
                                            Column1 = g.Column1,
                                            Column2 = g.Column2,
                                            count = g.List.Sum(x => x.ItemCounter),
                                            sum = g.List.Sum(x => SystemTools.ConvertFloat(x.valueField)),
                                            avg = g.List.Average(x => SystemTools.ConvertFloat(x.valueField))
                                        };
                }
                else
                {
                    //set up the group list
                    var groupList = (from p in chartDT.AsEnumerable()
                                     orderby p.Field<String>(addChartGroupByList.SelectedValue)
                                     select new { groupField = p.Field<String>(addChartGroupByList.SelectedValue) }).Distinct();

                    // Otherwise, every group value is paired with every label, ordered by group
                    // and then by label. Each pair counts, sums and averages only the rows
                    // matching both. Pairs with no rows get 0 through DefaultIfEmpty, so every
                    // dataset has one entry per x-axis label. Each pair rescans the whole table
                    // three times, so the work grows with groups × labels × rows.
                    chartValues =
                                    from l in distinctLabels.AsEnumerable()
                                    from g in groupList
                                    orderby g.groupField, l.label
                                    select new
                                    {
                                        Column1 = g.groupField,
                                        Column2 = l.label,
                                        count = chartDT.AsEnumerable().Where(tmpDat => tmpDat.Field<String>(addChartLabelItemList.SelectedValue) == l.label && tmpDat.Field<String>(addChartGroupByList.SelectedValue) == g.groupField).Select(tmpDat => tmpDat == null ? 0 : 1).DefaultIfEmpty(0).Sum(),
                                        sum = SystemTools.ConvertFloat(chartDT.AsEnumerable().Where(tmpDat => tmpDat.Field<String>(addChartLabelItemList.SelectedValue) == l.label && tmpDat.Field<String>(addChartGroupByList.SelectedValue) == g.groupField).Select(tmpDat => SystemTools.ConvertFloat(tmpDat.Field<String>(addChartFieldValueList.SelectedValue))).DefaultIfEmpty(0f).Sum()),
                                        avg = SystemTools.ConvertFloat(chartDT.AsEnumerable().Where(tmpDat => tmpDat.Field<String>(addChartLabelItemList.SelectedValue) == l.label && tmpDat.Field<String>(addChartGroupByList.SelectedValue) == g.groupField).Select(tmpDat => SystemTools.ConvertFloat(tmpDat.Field<String>(addChartFieldValueList.SelectedValue))).DefaultIfEmpty(0f).Average())
                                    };
                }

                #endregion

                #region "Build Date For Charts"

                sbChartData.Clear();
                sbChartData.Append("[");
                int rollCount = 0;

                // Ten fill colors at 0.4 alpha, with matching opaque border colors at the same
                // positions. A dataset's rollCount picks entry rollCount - 1 from both lists.
                List<String> rgbaColors = new List<String>() { "rgba(75,192,192,0.4)", "rgba(26, 26, 255, 0.4)", "rgba(255, 26, 26, 0.4)", "rgba(255, 255, 26, 0.4)", "rgba(255, 102, 26, 0.4)", "rgba(255, 170, 0, 0.4)", "rgba(204, 204, 0, 0.4)", "rgba(115, 230, 0, 0.4)", "rgba(0, 204, 204, 0.4)", "rgba(179, 102, 255, 0.4)" };

                List<String> rgbaBorderColors = new List<String>() { "rgba(75,192,192,1)", "rgba(26, 26, 255, 1)", "rgba(255, 26, 26, 1)", "rgba(255, 255, 26, 1)", "rgba(255, 102, 26, 1)", "rgba(255, 170, 0, 1)", "rgba(204, 204, 0, 1)", "rgba(115, 230, 0, 1)", "rgba(0, 204, 204, 1)", "rgba(179, 102, 255, 1)" };

                string lastColorLabel = null;
                StringBuilder sbValues = new StringBuilder();

                if (addChartGroupByList.SelectedValue == addChartLabelItemList.SelectedValue)
                {
                    // Single-dataset mode opens its one dataset object before the loop, fixed to
                    // the first color. The loop then only appends values to it.
                    rollCount = 1;
                    //first row
                    sbValues.Clear();
                    sbValues.Append("[");
                    sbChartData.Append("{");
                    sbChartData.Append("label: 'Chart DataSet', ");
                    sbChartData.Append("fill: false, ");
                    sbChartData.Append("strokeColor: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("pointColor: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("pointHighlightStroke: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("lineTension: 0.1, ");
                    sbChartData.Append("backgroundColor: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("borderColor: '" + rgbaBorderColors[rollCount - 1] + "', ");
                    sbChartData.Append("borderCapStyle: 'butt', ");
                    sbChartData.Append("borderDash: [], ");
                    sbChartData.Append("borderDashOffset: 0.0, ");
                    sbChartData.Append("borderJoinStyle: 'miter', ");
                    sbChartData.Append("pointBorderColor: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("pointBackgroundColor: '#fff', ");
                    sbChartData.Append("pointBorderWidth: 1, ");
                    sbChartData.Append("pointHoverRadius: 5, ");
                    sbChartData.Append("pointHoverBackgroundColor: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("pointHoverBorderColor: '" + rgbaColors[rollCount - 1] + "', ");
                    sbChartData.Append("pointHoverBorderWidth: 2, ");
                    sbChartData.Append("pointRadius: 1, ");
                    sbChartData.Append("pointHitRadius: 10, ");
                }
                foreach (var x in chartValues)
                {
                    // A new dataset starts whenever the group value (Column1) changes, which works
                    // because chartValues is ordered by group first. In single-dataset mode this
                    // condition is never true.
                    if (lastColorLabel != x.Column1 && !(addChartGroupByList.SelectedValue == addChartLabelItemList.SelectedValue))
                    {
                        rollCount++;
                        // rollCount goes back to 1 once it reaches the number of colors (10), so
                        // rollCount - 1 stays a valid index. For example, the 10th group gets
                        // rollCount 1 again and reuses the first color.
                        if (rollCount >= rgbaColors.Count) { rollCount = 1; }


                        // Closes the previous dataset before opening the next. On the first group
                        // nothing is open yet, because lastColorLabel is still null.
                        if (lastColorLabel != null)
                        {
                            if (sbValues.Length > 2)
                            {
                                sbValues.Remove(sbValues.Length - 2, 2);
                            }
                            sbValues.Append("]");
                            sbChartData.Append("data: " + sbValues.ToString() + ", ");
                            sbChartData.Append("spanGaps: false },");

                        }

                        //first row
                        sbValues.Clear();
                        sbValues.Append("[");
                        lastColorLabel = x.Column1;
                        sbChartData.Append("{");
                        sbChartData.Append("label: '" + HttpUtility.JavaScriptStringEncode(x.Column1) + "', ");
                        sbChartData.Append("fill: false, ");
                        sbChartData.Append("strokeColor: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("pointColor: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("pointHighlightStroke: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("lineTension: 0.1, ");
                        sbChartData.Append("backgroundColor: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("borderColor: '" + rgbaBorderColors[rollCount - 1] + "', ");
                        sbChartData.Append("borderCapStyle: 'butt', ");
                        sbChartData.Append("borderDash: [], ");
                        sbChartData.Append("borderDashOffset: 0.0, ");
                        sbChartData.Append("borderJoinStyle: 'miter', ");
                        sbChartData.Append("pointBorderColor: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("pointBackgroundColor: '#fff', ");
                        sbChartData.Append("pointBorderWidth: 1, ");
                        sbChartData.Append("pointHoverRadius: 5, ");
                        sbChartData.Append("pointHoverBackgroundColor: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("pointHoverBorderColor: '" + rgbaColors[rollCount - 1] + "', ");
                        sbChartData.Append("pointHoverBorderWidth: 2, ");
                        sbChartData.Append("pointRadius: 1, ");
                        sbChartData.Append("pointHitRadius: 10, ");
                    }
                    // Only COUNT, SUM and AVERAGE append a value; any other selected operation
                    // adds nothing to the data array. The numbers follow x-axis order, so with
                    // groups X and Y and labels A and B the output looks like {label: 'X', … data:
                    // [1, 0], …},{label: 'Y', … data: [2, 3], …}.
                    if (addChartOperationItemList.SelectedValue == Filter.Operation.COUNT.ToString())
                    {
                        sbValues.Append(x.count.ToString() + ", ");
                    }
                    else if (addChartOperationItemList.SelectedValue == Filter.Operation.SUM.ToString())
                    {
                        // Written in the invariant culture, so a comma decimal separator never
                        // splits one value into two in the script array.
                        sbValues.Append(x.sum.ToString(CultureInfo.InvariantCulture) + ", ");
                    }
                    else if (addChartOperationItemList.SelectedValue == Filter.Operation.AVERAGE.ToString())
                    {
                        sbValues.Append(x.avg.ToString(CultureInfo.InvariantCulture) + ", ");
                    }
                }

                // Closes the last open dataset, if any, and the outer array. If chartValues was
                // empty in grouped mode, no "{" was ever written and the array stays empty: "[]".
                if (sbChartData.Length > 1)
                {
                    // As with the x-axis, the trailing ", " is removed only when at least one
                    // value was written. A dataset with no values closes as "data: []".
                    if (sbValues.Length > 2)
                    {
                        sbValues.Remove(sbValues.Length - 2, 2);
                    }
                    sbValues.Append("]");
                    sbChartData.Append("data: " + sbValues.ToString() + ", ");
                    sbChartData.Append("spanGaps: false }");
                }
                sbChartData.Append("]");

                #endregion


                // Registers a startup script that calls ShowDataChart with the encoded chart type,
                // the canvas id, the x-axis array and the dataset array. The fixed key
                // "ShowMyDataChart" means a second registration of the same key in one request is
                // ignored.
                ScriptManager.RegisterStartupScript(MyGridView, MyGridView.GetType(), "ShowMyDataChart", "ShowDataChart('" + HttpUtility.JavaScriptStringEncode(addChartTypeList.SelectedValue) + "', '" + chartCanvas.ClientID + "'," + sbXAxis.ToString() + ", " + sbChartData.ToString() + ");", true);
                // Shows the save button only after a chart script was registered. Validation
                // failures return earlier and leave it hidden.
                btnSaveChartImage.Visible = true;
            }
            catch (Exception)
            {
                // Any exception, such as a non-string column or a missing field, is reported to
                // the user only as a generic browser alert. The details are not shown.
                ScriptManager.RegisterStartupScript(MyGridView, MyGridView.GetType(), "ChartError", "alert('Error Generating Chart');", true);
            }
        }


        /// <summary>
        /// Save Chart Button Event Handler
        /// </summary>
        /// <param name="sender">Click Button</param>
        /// <param name="e">Click Event Image Arguments</param>
        private void saveChartButton_Click(object sender, EventArgs e)
        {
            // The hidden field holds whatever SetChartImage wrote on the client before this
            // postback.
            SaveImageData(myHFImageData.Value);
        }

        /// <summary>
        /// Save Image to Local Storage
        /// </summary>
        /// <param name="p_sImageData">Image Data to Save</param>
        private void SaveImageData(string p_sImageData)
        {
            // The download name is "ExportImage_" plus the server's local time down to the second,
            // plus ".png", so two saves in the same second get the same name.
            var timeFormatString = DateTime.Now.ToString("yyyyMMddHHmmss");
            var fileName = "ExportImage_" + timeFormatString + ".png";
            // The value must be plain base64. Anything else makes Convert.FromBase64String throw a
            // FormatException before any header is written.
            var imgBytes = Convert.FromBase64String(p_sImageData);

            // The attachment disposition makes the browser download the image instead of showing
            // the page.
            MyGridView.Page.Response.AddHeader(
                              "content-disposition",
                              "attachment;filename=" + fileName);

            //Write the file to the Response
            MyGridView.Page.Response.AddHeader("Content-Length", Convert.ToString(imgBytes.Length));
            // The content type is set both as a raw header and through ContentType.
            MyGridView.Page.Response.AddHeader("Content-Type", "image/png");
            MyGridView.Page.Response.ContentType = "image/png";
            MyGridView.Page.Response.BinaryWrite(imgBytes);
            MyGridView.Page.Response.Flush();
            // Ending the response stops the rest of the page lifecycle, so no page markup is
            // appended after the image bytes.
            MyGridView.Page.Response.End();
        }

        /// <summary>
        /// Create/Define Filter Controls for Search
        /// </summary>
        /// <returns>Search Controls</returns>
        private Panel CreateFilterControl()
        {
            pnlFilterWindow = new Panel();
            pnlFilterWindow.ID = pnlFilterWindowID;
            // Same one-shot flag pattern as the chart panel. SaveFilter and filter deletion set
            // ShowFilterWindow before the grid rebuilds, so the panel reappears once with the
            // updated list and then closes on a later rebuild.
            pnlFilterWindow.Visible = MyGridView.ShowFilterWindow;
            MyGridView.ShowFilterWindow = false;
            pnlFilterWindow.CssClass = "BRAVALINFilterWindow";
            Panel pnlHeader = new Panel();
            pnlHeader.ID = "pnlHeader";
            pnlHeader.CssClass = "BRAVALINFilterWindowHeader";
            Panel pnlHeaderText = new Panel();
            pnlHeaderText.CssClass = "BRAVALINFilterWindowHeaderText";
            pnlHeaderText.ID = "pnlHeaderText";
            Label lblHeaderText = new Label();
            lblHeaderText.ID = "lblHeaderText";
            lblHeaderText.Text = MyGridView.FilterWindowHeaderText;
            pnlHeaderText.Controls.Add(lblHeaderText);
            pnlHeader.Controls.Add(pnlHeaderText);
            Panel pnlHeaderClose = new Panel();
            pnlHeaderClose.ID = "pnlHeaderClose";
            pnlHeaderClose.CssClass = "BRAVALINFilterWindowHeaderClose";
            // The close button hides the panel through closeFilterButton_Click. Its name
            // "CloseFilter" also reaches the dispatcher's default branch.
            BRAVALINImageButton CSDRibHeaderClose = CreateImageButton("CloseFilter", "ibFilterClose", "CloseFlat.png", "CloseFlat.png", MyGridView.ToolTipCloseFilterWindow);
            CSDRibHeaderClose.Height = 30;
            CSDRibHeaderClose.Click += new ImageClickEventHandler(closeFilterButton_Click);
            pnlHeaderClose.Controls.Add(CSDRibHeaderClose);
            pnlHeader.Controls.Add(pnlHeaderClose);
            pnlFilterWindow.Controls.Add(pnlHeader);
            Panel pnlBody = new Panel();
            pnlBody.ID = "pnlBody";
            pnlBody.CssClass = "BRAVALINFilterWindowBody";
            //filter option elements
            pnlError = new Panel();
            pnlError.BackColor = Color.Red;
            pnlError.CssClass = "BRAVALINAddFilterError";
            pnlError.Visible = false;
            lblError = new Label();
            pnlError.Controls.Add(lblError);
            pnlBody.Controls.Add(pnlError);
            Table tbl = new Table();
            tbl.CssClass = "BRAVALINAddFilterItemTable";
            TableRow tr = new TableRow();
            tr.CssClass = "BRAVALINAddFilterItemTR";
            TableCell tc = new TableCell();
            tc.CssClass = "BRAVALINAddFilterItemLabelCell";
            Label lblAddFilters = new Label();
            lblAddFilters.CssClass = "BRAVALINAddFilterItemLabel";
            lblAddFilters.Text = MyGridView.FilterWindowAddFilterText;
            tc.Controls.Add(lblAddFilters);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddFilterFieldsCell";
            addItemList = new DropDownList();
            addItemList.ID = ddlFilterColumnListID;
            // The prompt item has an empty value, which SaveFilter treats as "no column chosen".
            // The other items carry each bound column's DataField, shown with the column's header
            // text.
            addItemList.Items.Add(new ListItem(MyGridView.FilterWindowAddFilterDropDownFieldSelectText, ""));

            foreach (DataControlField column in MyGridView.Columns)
            {
                // The same exact-type rule as the chart lists, so derived BoundField types are not
                // filterable here.
                if (column.GetType() == typeof(BoundField) || column.GetType() == typeof(Fields.BoundField))
                {
                    addItemList.Items.Add(new ListItem(column.HeaderText, ((BoundField)column).DataField));
                }
            }

            tc.Controls.Add(addItemList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddFilterEvaluatorCell";

            addEvaluatorList = new DropDownList();
            addEvaluatorList.ID = ddlAddEvaluatorListID;
            //add enum values to filter evaluator list
            foreach (Filter.Evaluator evaluator in Enum.GetValues(typeof(Filter.Evaluator)))
            {
                // Item text shows underscores as spaces, while the value keeps the enum member
                // name so that SaveFilter can turn it back with Enum.Parse.
                addEvaluatorList.Items.Add(new ListItem(evaluator.ToString().Replace("_", " "), evaluator.ToString()));
            }

            tc.Controls.Add(addEvaluatorList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddFilterValueCell";
            filterText = new TextBox();
            filterText.ID = tbFilterID;
            filterText.Width = 100;
            tc.Controls.Add(filterText);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddFilterOperatorCell";
            addOperatorList = new DropDownList();
            addOperatorList.ID = ddlAddOperatorListID;
            //add enum values to filter operator list
            foreach (Filter.Operator oper in Enum.GetValues(typeof(Filter.Operator)))
            {
                addOperatorList.Items.Add(new ListItem(oper.ToString().Replace("_", " "), oper.ToString()));
            }

            tc.Controls.Add(addOperatorList);
            tr.Controls.Add(tc);

            tc = new TableCell();
            tc.CssClass = "BRAVALINAddFilterSaveCell";
            // The save button has no Click handler of its own. Its name "SaveFilter" is routed by
            // the dispatcher to SaveFilter.
            BRAVALINImageButton saveFilterButton = CreateImageButton("SaveFilter", "ibSaveFilter", "Save.png", "Save_Over.png", MyGridView.ToolTipFilterWindowSaveFilterOptionText);
            saveFilterButton.Width = 60;
            saveFilterButton.Style.Add("vertical-align", "middle");
            tc.Controls.Add(saveFilterButton);
            tr.Controls.Add(tc);

            tbl.Controls.Add(tr);
            pnlBody.Controls.Add(tbl);
            //if filters exist assign filter list
            if (MyGridView.Filters.Count > 0)
            {
                // The list of current filters is built only when at least one exists, with one row
                // per filter in list order.
                Panel pnlFilterHeader = new Panel();
                pnlFilterHeader.CssClass = "BRAVALINCurrentFiltersHeader";
                Label lblFilterHeader = new Label();
                lblFilterHeader.Text = MyGridView.FilterWindowCurrentFiltersHeaderText;
                pnlFilterHeader.Controls.Add(lblFilterHeader);
                pnlBody.Controls.Add(pnlFilterHeader);

                Table tblFilters = new Table();
                tblFilters.CssClass = "BRAVALINCurrentFilters";
                for (int i = 0; i < MyGridView.Filters.Count; i++)
                {

                    TableRow tRow = new TableRow();
                    //print rows back to interface as passive text
                    TableCell tCell = new TableCell();
                    tCell.CssClass = "BRAVALINCurrentFiltersCell";
                    Label lbl = new Label();
                    // Shows each filter as column header text, evaluator, value and operator,
                    // separated by spaces, with underscores in the enum names shown as spaces.
                    lbl.Text = MyGridView.Filters[i].ColumnGivenName + " " + MyGridView.Filters[i].FilterEvaluator.ToString().Replace("_", " ") + " " + MyGridView.Filters[i].FilterValue + " " + MyGridView.Filters[i].FilterOperator.ToString().Replace("_", " ");
                    tCell.Controls.Add(lbl);
                    tRow.Controls.Add(tCell);
                    //print row delete button for each row
                    tCell = new TableCell();
                    tCell.CssClass = "BRAVALINCurrentFiltersCellClose";
                    // The button name carries the filter's list index. For example, the third row
                    // is "DeleteFilter_2", and the dispatcher parses that suffix back to remove
                    // the same entry.
                    BRAVALINImageButton CSDRibDeleteFilter = CreateImageButton("DeleteFilter_" + i, "ibDeleteFilter_" + i, "CloseFlat.png", "CloseFlat.png", MyGridView.ToolTipFilterWindowDeleteFilterText);
                    CSDRibDeleteFilter.Height = 15;
                    CSDRibDeleteFilter.Style.Add("vertical-align", "middle");
                    CSDRibDeleteFilter.Style.Add("padding", "2px");
                    CSDRibDeleteFilter.Style.Add("margin", "auto");

                    tCell.Controls.Add(CSDRibDeleteFilter);
                    tRow.Controls.Add(tCell);

                    tblFilters.Controls.Add(tRow);
                }
                pnlBody.Controls.Add(tblFilters);
            }

            pnlFilterWindow.Controls.Add(pnlBody);
            return pnlFilterWindow;
        }

        #endregion

        #region Add Event Handlers

        /// <summary>
        /// Close Filter Window Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeFilterButton_Click(object sender, ImageClickEventArgs e)
        {
            // Hides the filter panel of the latest build. It reopens only through the "Search"
            // case or when ShowFilterWindow is set before a rebuild.
            pnlFilterWindow.Visible = false;
        }

        /// <summary>
        /// Close Chart Window Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void closeChartButton_Click(object sender, ImageClickEventArgs e)
        {
            // Hides the chart panel. The one-shot ShowChartWindow flag was already cleared when
            // the panel was built.
            pnlChartWindow.Visible = false;
        }

        /// <summary>
        /// Event Handler for any change in page count to show
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ddlItemsPerPage_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected value is converted with SystemTools.ConvertInt and handed to the host,
            // which applies the new size. The event is raised only when it has a subscriber.
            if (SetPageSizeEvent != null)
            {
                SetPageSizeEvent(SystemTools.ConvertInt(((DropDownList)sender).SelectedValue));
            }
        }

        /// <summary>
        /// Navigation Icon Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <param name="buttonName"></param>
        private void navIconImageButton_NavImgButtonEvent(object sender, ImageClickEventArgs e, string buttonName)
        {
            //Update pagination
            if (buttonName.Contains("DeleteFilter_"))
            {
                // Delete-filter names are checked before the switch because they carry a varying
                // index suffix. For example, "DeleteFilter_1" removes the second filter. The
                // filter panel is flagged to reopen, and the grid returns to its first page and
                // rebuilds.
                MyGridView.Filters.RemoveAt(SystemTools.ConvertInt(buttonName.Replace("DeleteFilter_", "")));
                MyGridView.ShowFilterWindow = true;
                MyGridView.PageIndex = 0;
                _pagedDataSource.CurrentPageIndex = 1;
                MyGridView.RefreshGridView();
                return;
            }
            // Dispatches on the button's btnName, not its control ID. Names without a case here,
            // such as "CloseExport", "CloseChart", "CloseFilter" and "ShowChart", fall to the
            // default branch.
            switch (buttonName)
            {
                case "Export":
                    // Shows the export panel of the latest build. That panel exists only when the
                    // export cell was built for this toolbar.
                    pnlExport.Visible = true;
                    break;
                case "PagePrev":
                    // Moves one page relative to the current one. UpdatePagingIndex ignores a move
                    // that would leave the range 1..PageCount.
                    UpdatePagingIndex(-1);
                    break;
                case "PageFirst":
                    // Page numbers passed to SetPagingIndex are one-based, so 1 is the first page
                    // and PageCount the last.
                    SetPagingIndex(1);
                    break;
                case "PageNext":
                    UpdatePagingIndex(1);
                    break;
                case "PageLast":
                    SetPagingIndex(_pagedDataSource.PageCount);
                    break;
                case "New":
                    // Action buttons only forward the click; what creating, editing, viewing or
                    // deleting does is up to the subscriber.
                    if (CreateItem != null)
                    {
                        CreateItem(sender, e);
                    }
                    break;
                case "Edit":
                    if (EditItem != null)
                    {
                        EditItem(sender, e);
                    }
                    break;
                case "View":
                    if (ViewItem != null)
                    {
                        ViewItem(sender, e);
                    }
                    break;
                case "Delete":
                    if (DeleteItem != null)
                    {
                        DeleteItem(sender, e);
                    }
                    break;
                case "Search":
                    // A subscriber replaces the built-in behavior. Without one, the filter panel
                    // from this build is shown.
                    if (SearchItem != null)
                    {
                        SearchItem(sender, e);
                    }
                    else
                    {
                        pnlFilterWindow.Visible = true;
                    }
                    break;
                case "Refresh":
                    if (RefreshItems != null)
                    {
                        RefreshItems(sender, e);
                    }
                    break;
                case "ExportHTML":
                    if (ExportHTML != null)
                    {
                        ExportHTML(sender, e);
                    }
                    break;
                case "ExportWord":
                    if (ExportWord != null)
                    {
                        ExportWord(sender, e);
                    }
                    break;
                case "ExportExcel":
                    if (ExportExcel != null)
                    {
                        ExportExcel(sender, e);
                    }
                    break;
                case "ExportCSV":
                    if (ExportCSV != null)
                    {
                        ExportCSV(sender, e);
                    }
                    break;
                case "ExportPDF":
                    if (ExportPDF != null)
                    {
                        ExportPDF(sender, e);
                    }
                    break;
                case "SaveFilter":
                    // The clicked button is passed as sender so SaveFilter can find the inputs
                    // next to it.
                    SaveFilter(sender);
                    break;
                case "Chart":
                    if (ChartItem != null)
                    {
                        ChartItem(sender, e);
                    }
                    else
                    {
                        pnlChartWindow.Visible = true;
                    }
                    break;
                // Unhandled names, including the paging commands of other buttons and the close
                // and show-chart buttons, are passed on with their names intact.
                default:
                    if (NavImgButtonEvent != null)
                    {
                        NavImgButtonEvent(sender, e, buttonName);
                    }
                    break;
            }
        }

        /// <summary>
        /// Save Filter Event Handler
        /// </summary>
        /// <param name="sender"></param>
        private void SaveFilter(object sender)
        {
            // The sender must be the save button inside the filter row, since its parent cell's
            // parent row is where the four inputs are looked up.
            BRAVALINImageButton tmpImg = (BRAVALINImageButton)sender;
            // The inputs are found from the clicked button rather than read from the fields. Every
            // instantiation reassigns those fields, so with top and bottom pagers they would point
            // at the last-built copy instead of the one the user typed into.
            TextBox tbFilter = (TextBox)tmpImg.Parent.Parent.FindControl(tbFilterID);
            DropDownList filterColumnList = (DropDownList)tmpImg.Parent.Parent.FindControl(ddlFilterColumnListID);
            DropDownList filterEvaluatorList = (DropDownList)tmpImg.Parent.Parent.FindControl(ddlAddEvaluatorListID);
            DropDownList filterOperatorList = (DropDownList)tmpImg.Parent.Parent.FindControl(ddlAddOperatorListID);
            bool requiredError = false;
            if (tbFilter.Text.Trim() == "")
            {
                lblError.Text = "You must specify a filter value before saving.";
                requiredError = true;
            }
            // Both checks always run. When both fail, the column message is the one shown because
            // it is assigned last.
            if (filterColumnList.SelectedValue == "")
            {
                lblError.Text = "You must select a filter field before saving.";
                requiredError = true;
            }
            if (requiredError)
            {
                // The typed text and choices are copied into the freshly built filter inputs, so
                // the reopened panel shows what the user entered together with the error.
                filterText.Text = tbFilter.Text;
                if (addItemList.Items.FindByValue(filterColumnList.SelectedValue) != null)
                {
                    addItemList.Items.FindByValue(filterColumnList.SelectedValue).Selected = true;
                }
                if (addEvaluatorList.Items.FindByValue(filterEvaluatorList.SelectedValue) != null)
                {
                    addEvaluatorList.Items.FindByValue(filterEvaluatorList.SelectedValue).Selected = true;
                }
                if (addOperatorList.Items.FindByValue(filterOperatorList.SelectedValue) != null)
                {
                    addOperatorList.Items.FindByValue(filterOperatorList.SelectedValue).Selected = true;
                }
                pnlError.Visible = true;
                pnlFilterWindow.Visible = true;
                return;
            }
            // The filter stores the DataField, the header text for display, the raw text value,
            // and the evaluator and operator parsed from their enum names. A posted value that is
            // not a member name makes Enum.Parse throw.
            Filter filter = new Filter(filterColumnList.SelectedValue, filterColumnList.SelectedItem.Text, tbFilter.Text, (Filter.Evaluator)Enum.Parse(typeof(Filter.Evaluator), filterEvaluatorList.SelectedValue), (Filter.Operator)Enum.Parse(typeof(Filter.Operator), filterOperatorList.SelectedValue));
            MyGridView.Filters.Add(filter);
            // The panel is flagged to reopen after the rebuild so the new filter appears in the
            // current-filters list. The grid goes back to its first page because the filtered row
            // set changes.
            MyGridView.ShowFilterWindow = true;
            MyGridView.PageIndex = 0;
            _pagedDataSource.CurrentPageIndex = 1;
            MyGridView.RefreshGridView();
        }

        /// <summary>
        /// Change Page Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hdnChangePage_Click(object sender, EventArgs e)
        {
            // The sender is the hidden change-page button, reached through a panel's DefaultButton
            // when Enter is pressed in a page box.
            Button hdBtn = (Button)sender;
            // Walks six parents up to the grid: the hidden div, the pager panel, the pager
            // container, the pager row, the grid's table, then the grid. Adding or removing a
            // wrapper around the hidden button changes the count and breaks this cast.
            GridView gvCurPanel = (GridView)hdBtn.Parent.Parent.Parent.Parent.Parent.Parent;

            // The top pager is checked first, then the bottom one; a pager row the grid does not
            // show counts as 0. Whichever box holds a page number different from the current page
            // wins. ConvertInt is expected to give 0 or less for bad input, and that is skipped.
            int idx = gvCurPanel.TopPagerRow == null ? 0 : SystemTools.ConvertInt(((TextBox)gvCurPanel.TopPagerRow.FindControl("tbCurrentPage")).Text);
            if (idx > 0)
                if (idx - 1 != MyGridView.PageIndex)
                {
                    SetPagingIndex(idx);
                    return;
                }
            idx = gvCurPanel.BottomPagerRow == null ? 0 : SystemTools.ConvertInt(((TextBox)gvCurPanel.BottomPagerRow.FindControl("tbCurrentPage")).Text);
            if (idx > 0)
                if (idx - 1 != MyGridView.PageIndex)
                {
                    SetPagingIndex(idx);
                    return;
                }
        }

        /// <summary>
        /// Update Index for Page Paging
        /// </summary>
        /// <param name="newMove">Posneg Move Function</param>
        /// <returns>always false</returns>
        private bool UpdatePagingIndex(int newMove)
        {
            // Converts the zero-based current index to a one-based page number and applies the
            // move. For example, CurrentPageIndex 2 with newMove -1 gives 2 + (-1) + 1 = 2, which
            // is page 2. On page 1, Prev gives 0 and is ignored.
            int newIndex = _pagedDataSource.CurrentPageIndex + newMove + 1;
            if (newIndex <= _pagedDataSource.PageCount && newIndex > 0)
            {
                SetPagingIndex(newIndex);
            }
            return false;
        }

        /// <summary>
        /// Set Index for Page Paging
        /// </summary>
        /// <param name="newIndex">new page number to set</param>
        /// <returns>always false</returns>
        private bool SetPagingIndex(int newIndex)
        {
            // Accepts a one-based page number between 1 and PageCount and ignores anything else,
            // such as 0 or PageCount + 1, without any message.
            if (newIndex > 0 && newIndex <= _pagedDataSource.PageCount)
            {
                _pagedDataSource.CurrentPageIndex = newIndex;
                //handle the pagination suite
                if (SetCurrentPageEvent != null)
                {
                    // The host receives the zero-based index. For example, SetPagingIndex(3)
                    // raises SetCurrentPageEvent(2).
                    SetCurrentPageEvent(newIndex - 1);
                }
            }
            return false;
        }

        /// <summary>
        /// Text Changed Event Handler Page Paging Index
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tbPage_TextChanged(object sender, EventArgs e)
        {
            // Ignores text that is not a whole number, or a number outside 1..PageCount. A valid
            // entry is passed on as tmpPage - 1.
            TextBox tmpTB = sender as TextBox;
            int tmpPage;

            if (tmpTB != null && int.TryParse(tmpTB.Text, out tmpPage) &&
                tmpPage <= _pagedDataSource.PageCount && tmpPage > 0)
            {
                SetPagingIndex(tmpPage - 1);
            }
        }

        /// <summary>
        /// Change Page Size Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ddlPageSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Receives the compact pager's list. A numeric step sends that size, and "All" sends
            // the total row count stored as its value.
            DropDownList tmpDDLPageSize = sender as DropDownList;
            if (SetPageSizeEvent != null)
            {
                SetPageSizeEvent(SystemTools.ConvertInt(tmpDDLPageSize.SelectedValue));
            }
        }


        #endregion
    }
}
