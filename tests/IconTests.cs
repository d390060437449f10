/*
 * Reads the BRAVALIN top pager's icon row and checks which icons show for the grid's security
 * roles and its selected rows. It then checks that New, Edit, View and Delete raise the grid's
 * events, and that Refresh rebinds from the grid's stored table. Rows are selected through
 * GridHarness.Select, so selection goes through the grid's postback handling.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using PelbeTix.Classes;
using PelbeTix.Controls;
using Xunit;
using GridView = PelbeTix.Controls.GridView;

namespace PelbeTix.Tests
{
    /// <summary>
    /// Row selection and the BRAVALIN pager's icons
    /// </summary>
    public class IconTests
    {
        private static string Icons(GridHarness pager)
        {
            // The fixed layout is walked: the single panel in the pager cell, its single table,
            // that table's first cell and the nested icon table, if any.
            Table icons = pager.Grid.TopPagerRow.Cells[0].Controls.OfType<Panel>().Single().Controls.OfType<Table>().Single().Rows[0].Cells[0].Controls.OfType<Table>().SingleOrDefault();
            // Each icon is named by its button ID without gv_ib and Item, so gv_ibSearchItem reads
            // Search; with no icon table the result is an empty string.
            return icons == null ? "" : string.Join(" ", icons.Rows[0].Cells.Cast<TableCell>().Select(cell => cell.Controls.OfType<BRAVALINImageButton>().First().ID.Replace("gv_ib", "").Replace("Item", "")));
        }

        [Fact]
        public void IconsFollowRolesAndSelection()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager);
            // With nothing selected, only the icons that need no row are shown.
            Assert.Equal("New Search Chart Refresh", Icons(pager));
            pager.Select(1);
            Assert.Equal(new[] { 1 }, pager.Grid.GetSelectedIndices());
            Assert.Equal("New Edit View Delete Search Chart Refresh Export", Icons(pager));
            Assert.Equal(DataControlRowState.Selected, pager.Grid.Rows[1].RowState & DataControlRowState.Selected);
            pager.Click("gv_btnNextPage");
            pager.Select(0);
            // Selections are kept across pages by their index in the whole table: row 0 of page 2
            // is index 5. With two rows selected, Edit and View go while Delete and Export stay.
            Assert.Equal(new[] { 1, 5 }, pager.Grid.GetSelectedIndices());
            Assert.Equal("New Delete Search Chart Refresh Export", Icons(pager));
            // Selecting a selected row again unselects it.
            pager.Select(0);
            Assert.Equal(new[] { 1 }, pager.Grid.GetSelectedIndices());

            Dictionary<MyEnums.SecurityRoles, string> expected = new Dictionary<MyEnums.SecurityRoles, string>
            {
                { MyEnums.SecurityRoles.Add, "New View Search Chart Refresh" },
                { MyEnums.SecurityRoles.Edit, "Edit View Search Chart Refresh" },
                { MyEnums.SecurityRoles.ReadOnly, "View Search Chart Refresh" },
                { MyEnums.SecurityRoles.Delete, "View Delete Search Chart Refresh" },
                { MyEnums.SecurityRoles.Export, "View Search Chart Refresh Export" },
                { MyEnums.SecurityRoles.Search, "View Search Refresh" },
                { MyEnums.SecurityRoles.Chart, "Chart Refresh" },
                { MyEnums.SecurityRoles.None, "" }
            };
            foreach (KeyValuePair<MyEnums.SecurityRoles, string> role in expected)
            {
                // setUp clears the default roles before binding, so each case has exactly one
                // role, checked with row 0 selected.
                pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager, setUp: grid => { grid.GridViewSecurity.Clear(); grid.GridViewSecurity.Add(role.Key); });
                pager.Select(0);
                Assert.Equal(role.Value, Icons(pager));
            }
        }

        [Fact]
        public void NewEditViewAndDeleteReachThePageAndRefreshRebinds()
        {
            List<string> reached = new List<string>();
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager, setUp: grid =>
            {
                // The handlers are attached in setUp, before the grid is bound.
                grid.CreateItem += (sender, e) => reached.Add("New");
                grid.EditItem += (sender, e) => reached.Add("Edit");
                grid.ViewItem += (sender, e) => reached.Add("View");
                grid.DeleteItem += (sender, e) => reached.Add("Delete");
            });
            pager.Select(0);
            foreach (string icon in new[] { "New", "Edit", "View", "Delete" })
            {
                pager.Click("gv_ib" + icon + "Item");
            }
            Assert.Equal(new[] { "New", "Edit", "View", "Delete" }, reached);

            // Changing the stored table alters nothing shown until Refresh, clicked here in the
            // bottom pager, binds the grid to it again.
            pager.Grid.CustomProperties.GridViewTable.Rows[0]["NAME"] = "Renamed";
            Assert.Equal("Name01", pager.Names[0]);
            pager.Click("gv_ibRefreshItem", true);
            Assert.Equal("Renamed", pager.Names[0]);
        }
    }
}
