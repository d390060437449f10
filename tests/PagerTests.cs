/*
 * Checks the pagers against the harness's twelve rows: the BRAVALIN buttons, page box and
 * rows-per-page list, the PagePreviousNext pager with its rows list and found text, the table
 * title, and keys that LicenseKeyIsValid must refuse. Every move is made by raising control events
 * through GridHarness and is read back from PageIndex, the rows shown and the pager text, top or
 * bottom.
 */
using System;
using System.Linq;
using System.Web.UI.WebControls;
using Xunit;
using GridView = PelbeTix.Controls.GridView;

namespace PelbeTix.Tests
{
    /// <summary>
    /// The BRAVALIN and PagePreviousNext pagers, the table title and the licence check
    /// </summary>
    public class PagerTests
    {
        [Fact]
        public void BravalinButtonsMoveBetweenPages()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager);
            // Twelve rows at five per page make three pages, the last holding only two rows.
            Assert.Contains("Page 1 of 3", pager.PagerText());
            Assert.Contains("View 1 - 5 of 12", pager.PagerText());

            pager.Click("gv_btnNextPage");
            Assert.Equal(new[] { "Name06", "Name07", "Name08", "Name09", "Name10" }, pager.Names);
            // The bottom pager shows the same view range as the top one.
            Assert.Contains("View 6 - 10 of 12", pager.PagerText(true));
            pager.Click("gv_btnLastPage", true);
            Assert.Equal(new[] { "Name11", "Name12" }, pager.Names);
            Assert.Contains("View 11 - 12 of 12", pager.PagerText());
            // From the last page, index 2, Previous goes to index 1.
            pager.Click("gv_btnPrevPage");
            Assert.Equal(1, pager.Grid.PageIndex);
            pager.Click("gv_btnFirstPage");
            Assert.Equal("Name01", pager.Names.First());
            // on the first page there is no previous page to go to
            pager.Click("gv_btnPrevPage");
            Assert.Equal(0, pager.Grid.PageIndex);
        }

        [Fact]
        public void PageBoxSubmitsThroughHiddenButtonFromEitherPagerAndIgnoresBadNumbers()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager);
            // The page box is one-based and is submitted by the hidden hdnChangePage button: 3
            // means index 2, which holds Name11 and Name12.
            pager.Find<TextBox>("tbCurrentPage", true).Text = "3";
            pager.Click("hdnChangePage", true);
            Assert.Equal(new[] { "Name11", "Name12" }, pager.Names);

            pager.Find<TextBox>("tbCurrentPage").Text = "2";
            pager.Click("hdnChangePage");
            Assert.Equal(1, pager.Grid.PageIndex);

            // Text that is not a number, page 0, and page 4 beyond the last page all leave the
            // page index where it was.
            foreach (string bad in new[] { "abc", "0", "4" })
            {
                pager.Find<TextBox>("tbCurrentPage").Text = bad;
                pager.Click("hdnChangePage");
                Assert.Equal(1, pager.Grid.PageIndex);
            }

            // a grid with its pager only at the bottom has no top pager row to read
            pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager, setUp: grid => grid.PagerSettings.Position = PagerPosition.Bottom);
            // The page box is read from the bottom pager, and the move still happens.
            pager.Find<TextBox>("tbCurrentPage", true).Text = "2";
            pager.Click("hdnChangePage", true);
            Assert.Equal(1, pager.Grid.PageIndex);
        }

        [Fact]
        public void RowsPerPageListSetsPageSizeFromFirstPage()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager);
            DropDownList list = pager.Find<DropDownList>("ddlItemsPerPage");
            // The list's values are fixed, and the selected one matches the page size of 5.
            Assert.Equal(new[] { "5", "10", "50", "100", "500" }, list.Items.Cast<ListItem>().Select(item => item.Value));
            Assert.Equal("5", list.SelectedValue);

            // Moving to page 2 first shows that a new page size sends the grid back to page index
            // 0.
            pager.Click("gv_btnNextPage");
            pager.Choose("ddlItemsPerPage", "10");
            Assert.Equal(10, pager.Grid.PageSize);
            Assert.Equal(0, pager.Grid.PageIndex);
            Assert.Equal(10, pager.Names.Length);
            Assert.Contains("Page 1 of 2", pager.PagerText());
            Assert.Contains("View 1 - 10 of 12", pager.PagerText());
            // The bottom pager's list follows the choice made in the top one.
            Assert.Equal("10", pager.Find<DropDownList>("ddlItemsPerPage", true).SelectedValue);
        }

        [Fact]
        public void PreviousNextPagerShowsRowsListFoundTextAndMovesOnePage()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.PagePreviousNext);
            // The rows list has no ID to find it by, so it is reached by position: the second
            // child of the cell's first control.
            DropDownList showRows = (DropDownList)pager.Grid.TopPagerRow.Cells[0].Controls[0].Controls[1];
            // For twelve records the list offers 5, 10 and All, whose value is the record count,
            // 12.
            Assert.Equal(new[] { "5:5", "10:10", "All:12" }, showRows.Items.Cast<ListItem>().Select(item => item.Text + ":" + item.Value));
            Assert.Contains("Found 12 records. Page 1 of 3", pager.PagerText());
            // Previous is disabled on the first page.
            Assert.False(pager.Find<ImageButton>("gv_PagePrev").Enabled);

            pager.Click("gv_PageNext");
            Assert.Equal(new[] { "Name06", "Name07", "Name08", "Name09", "Name10" }, pager.Names);
            Assert.Contains("Page 2 of 3", pager.PagerText());
            pager.Click("gv_PagePrev", true);
            Assert.Equal(0, pager.Grid.PageIndex);

            showRows = (DropDownList)pager.Grid.TopPagerRow.Cells[0].Controls[0].Controls[1];
            // Choosing All (12) puts every row on one page, and the page box is disabled.
            GridHarness.Choose(showRows, "12");
            Assert.Equal(12, pager.Names.Length);
            Assert.Contains("Found 12 records. Page 1 of 1", pager.PagerText());
            Assert.False(pager.Find<TextBox>("tbCurrentPage").Enabled);

            // fewer than five records: only "All", and one record is not "records"
            pager = new GridHarness(GridView.CustomPagerMode.PagePreviousNext, rowCount: 1);
            showRows = (DropDownList)pager.Grid.TopPagerRow.Cells[0].Controls[0].Controls[1];
            Assert.Equal(new[] { "All" }, showRows.Items.Cast<ListItem>().Select(item => item.Text));
            Assert.Contains("Found 1 record. Page 1 of 1", pager.PagerText());
        }

        [Fact]
        public void TableTitleShowsAboveThePagerAndAloneInTitleOnlyMode()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager, setUp: grid => { grid.ShowTableTitle = true; grid.TableTitle = "Staff"; });
            // Above the BRAVALIN pager the title panel has the PelbeTixTableTitle class, and the
            // title leads the pager text.
            Assert.Equal("PelbeTixTableTitle", pager.Find<Panel>("pnlTableTitle").CssClass);
            Assert.StartsWith("Staff ", pager.PagerText());

            pager = new GridHarness(GridView.CustomPagerMode.TitleOnly, setUp: grid => { grid.ShowTableTitle = true; grid.TableTitle = "Staff"; });
            // In title-only mode the panel takes another class, and the title is the only text.
            Assert.Equal("PelbeTixTableTitleNoHeader", pager.Find<Panel>("pnlTableTitle").CssClass);
            Assert.Equal("Staff ", pager.PagerText());

            // A title without ShowTableTitle, or ShowTableTitle with a blank title, leaves the
            // pager cell empty.
            foreach (Action<GridView> noTitle in new Action<GridView>[] { grid => grid.TableTitle = "Staff", grid => { grid.ShowTableTitle = true; grid.TableTitle = "  "; } })
            {
                pager = new GridHarness(GridView.CustomPagerMode.TitleOnly, setUp: noTitle);
                Assert.Empty(pager.Grid.TopPagerRow.Cells[0].Controls);
            }
        }

        [Fact]
        public void LicenceCheckRefusesKeysItCannotVerify()
        {
            // Each key must be refused: no key, an empty one, a date without a signature, a date
            // with a signature that fails verification, a signature that is not base64, and a date
            // in another format.
            foreach (string key in new[] { null, "", "2999-12-31", "2999-12-31." + Convert.ToBase64String(new byte[256]), "2999-12-31.not base64", "31/12/2999." + Convert.ToBase64String(new byte[256]) })
            {
                Assert.False(new GridView { LicenseKey = key }.LicenseKeyIsValid);
            }
        }
    }
}
