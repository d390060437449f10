/*
 * Drives the grid's filter window through GridHarness as posted list choices and clicks would,
 * then checks which of the twelve generated rows remain, the top pager's text and the grid's
 * filter list. Filters are saved through the window's lists and text box, or put into Grid.Filters
 * directly and applied by RefreshGridView. Each test starts from a fresh harness with five rows
 * per page.
 */
using System.Web.UI.WebControls;
using PelbeTix.Classes;
using Xunit;
using GridView = PelbeTix.Controls.GridView;

namespace PelbeTix.Tests
{
    /// <summary>
    /// The filter window and the filters it keeps
    /// </summary>
    public class FilterTests
    {
        /// <summary>
        /// The three lists are set without raising their change events and the value is typed, so
        /// only the save click posts anything; joinNext picks the operator that joins this filter
        /// to the next one.
        /// </summary>
        private static void SaveFilter(GridHarness pager, string field, string evaluator, string value, string joinNext)
        {
            pager.Choose("ddlFilterColumnList", field, false);
            pager.Choose("ddlAddEvaluatorList", evaluator, false);
            pager.Choose("ddlAddOperatorList", joinNext, false);
            pager.Find<TextBox>("tbFilterID").Text = value;
            pager.Click("gv_ibSaveFilter");
        }

        [Fact]
        public void SavedFilterNarrowsRowsIsListedAndRemovable()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager);
            // Row 0 is selected and the grid moved to page 2 before filtering, so the later checks
            // can show that saving a filter resets both.
            pager.Select(0);
            pager.Click("gv_btnNextPage");
            pager.Click("gv_ibSearchItem");
            Assert.True(pager.Find<Panel>("pnlFilterWindow").Visible);

            // Department equal to lower-case sales still matches the rows whose department is
            // Sales, which are those with i % 3 == 0: 3, 6, 9 and 12.
            SaveFilter(pager, "DEPARTMENT", "Equal_To", "sales", "And");
            Assert.Equal(new[] { "Name03", "Name06", "Name09", "Name12" }, pager.Names);
            Assert.Equal(0, pager.Grid.PageIndex);
            // the selected row's index would name another row in the filtered table
            Assert.Empty(pager.Grid.GetSelectedIndices());
            Assert.True(pager.Find<Panel>("pnlFilterWindow").Visible);
            // The listing uses the column's header text and the evaluator name with its underscore
            // read as a space, followed by the join operator.
            Assert.Contains("Current filters Department Equal To sales And", pager.PagerText());

            // Joined by And to the first filter, name ends with 2 keeps only Name12, the one Sales
            // row whose name ends in 2.
            SaveFilter(pager, "NAME", "Ends_With", "2", "Or");
            Assert.Equal(new[] { "Name12" }, pager.Names);
            Assert.Contains("Department Equal To sales And Name Ends With 2 Or", pager.PagerText());

            // Filter 0 is removed, so only the name filter is left, and it matches Name02 and
            // Name12.
            pager.Click("gv_ibDeleteFilter_0");
            Assert.Equal(new[] { "Name02", "Name12" }, pager.Names);
            pager.Click("gv_ibDeleteFilter_0");
            // With no filters left, the first page of all twelve rows is back and the filter
            // listing disappears.
            Assert.Equal(5, pager.Names.Length);
            Assert.Contains("View 1 - 5 of 12", pager.PagerText());
            Assert.DoesNotContain("Current filters", pager.PagerText());

            pager.Click("gv_ibFilterClose");
            Assert.False(pager.Find<Panel>("pnlFilterWindow").Visible);
        }

        [Fact]
        public void FiltersJoinLeftToRightAndOrderingComparesNumbersAsNumbers()
        {
            // Twenty rows per page, so every match fits on one page.
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager, pageSize: 20);
            // Each filter's operator joins it to the filter after it.
            pager.Grid.Filters.Add(new Filter("DEPARTMENT", "Department", "Finance", Filter.Evaluator.Equal_To, Filter.Operator.Or));
            pager.Grid.Filters.Add(new Filter("NAME", "Name", "Name0", Filter.Evaluator.Starts_With, Filter.Operator.And));
            pager.Grid.Filters.Add(new Filter("SALARY", "Salary", "3000", Filter.Evaluator.Greater_Than, Filter.Operator.And));
            pager.Grid.RefreshGridView();
            // (Finance or Name01-09) and over 3000
            Assert.Equal(new[] { "Name04", "Name05", "Name06", "Name07", "Name08", "Name09", "Name10" }, pager.Names);

            pager.Grid.Filters.Clear();
            // SALARY is an int column, so Name10 to Name12 (10000 to 12000) pass; compared as
            // text, 10000 would sort below 9000.
            pager.Grid.Filters.Add(new Filter("SALARY", "Salary", "9000", Filter.Evaluator.Greater_Than, Filter.Operator.And));
            pager.Grid.RefreshGridView();
            Assert.Equal(new[] { "Name10", "Name11", "Name12" }, pager.Names);

            // Ordinally every Name value sorts before lower-case name03, so only a comparison that
            // ignores case keeps this to Name01 and Name02; not Sales and contains nan then leave
            // the one Finance row, Name01.
            pager.Grid.Filters[0] = new Filter("NAME", "Name", "name03", Filter.Evaluator.Less_Than, Filter.Operator.And);
            pager.Grid.Filters.Add(new Filter("DEPARTMENT", "Department", "Sales", Filter.Evaluator.Not_Equal_To, Filter.Operator.And));
            pager.Grid.Filters.Add(new Filter("DEPARTMENT", "Department", "nan", Filter.Evaluator.Contains, Filter.Operator.And));
            pager.Grid.RefreshGridView();
            Assert.Equal(new[] { "Name01" }, pager.Names);
        }

        [Fact]
        public void MissingValueOrFieldShowsErrorKeepsInputAndAddsNothing()
        {
            GridHarness pager = new GridHarness(GridView.CustomPagerMode.BRAVALINPager);
            // A value of a single space counts as missing; the window stays open and the lists
            // keep their choices.
            SaveFilter(pager, "DEPARTMENT", "Contains", " ", "Or");
            Assert.Contains("You must specify a filter value before saving.", pager.PagerText());
            Assert.True(pager.Find<Panel>("pnlFilterWindow").Visible);
            Assert.Equal("DEPARTMENT", pager.Find<DropDownList>("ddlFilterColumnList").SelectedValue);
            Assert.Equal("Or", pager.Find<DropDownList>("ddlAddOperatorList").SelectedValue);

            // With no field chosen, the error names the field, and the typed value survives for
            // another try.
            SaveFilter(pager, "", "Contains", "Sales", "And");
            Assert.Contains("You must select a filter field before saving.", pager.PagerText());
            Assert.Equal("Sales", pager.Find<TextBox>("tbFilterID").Text);
            // Neither failed save added a filter, so the first page still shows five rows.
            Assert.Empty(pager.Grid.Filters);
            Assert.Equal(5, pager.Names.Length);
        }
    }
}
