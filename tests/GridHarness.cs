/*
 * Builds a paged custom GridView on a Page, bound to a generated table, and stands in for
 * postbacks: Click, Choose and Select call the protected event raisers of buttons, lists and the
 * grid by reflection, so the grid's own handlers run. Every pager row the grid creates is emptied
 * and refilled by the pager template's private layout method for the chosen mode. Find and
 * PagerText look the pager row up again on each call, the top one unless bottom is asked for.
 */
using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web.UI;
using System.Web.UI.WebControls;
using GridView = PelbeTix.Controls.GridView;

namespace PelbeTix.Tests
{
    /// <summary>
    /// A grid on a page, in process, whose pager rows are laid out behind the licence check: the layout
    /// method that InstantiateIn would call for the mode runs on the template the grid created for that row.
    /// </summary>
    internal sealed class GridHarness
    {
        public readonly GridView Grid;

        /// <summary>
        /// The defaults give 12 rows at 5 per page; setUp runs before the table is bound, so
        /// settings it changes shape the very first binding.
        /// </summary>
        public GridHarness(GridView.CustomPagerMode mode, int rowCount = 12, int pageSize = 5, Action<GridView> setUp = null)
        {
            Grid = new GridView { ID = "gv", AllowPaging = true, PageSize = pageSize, AutoGenerateColumns = false, CustomPagerSettingsMode = mode };
            foreach (string column in new[] { "NAME", "DEPARTMENT", "SALARY" })
            {
                // Header text is the column name in title case, so DEPARTMENT is shown as
                // Department in the pager's filter listing.
                Grid.Columns.Add(new BoundField { DataField = column, HeaderText = column.Substring(0, 1) + column.Substring(1).ToLower() });
            }
            new Page().Controls.Add(Grid);
            // Any mode other than BRAVALINPager and PagePreviousNext, such as TitleOnly, gets the
            // title-only layout.
            string layout = mode == GridView.CustomPagerMode.BRAVALINPager ? "BRAVALINTemplate" : mode == GridView.CustomPagerMode.PagePreviousNext ? "GenericTemplate" : "AddTableTitle";
            // The handler is attached before DataBind, so the first pager rows already get the
            // layout; the cell is cleared first so it holds only what the layout adds.
            Grid.RowCreated += (sender, e) =>
            {
                if (e.Row.RowType == DataControlRowType.Pager)
                {
                    object template = Grid.PagerTemplate;
                    e.Row.Cells[0].Controls.Clear();
                    template.GetType().GetMethod(layout, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(template, new object[] { e.Row.Cells[0] });
                }
            };
            setUp?.Invoke(Grid);
            DataTable table = new DataTable();
            table.Columns.Add("NAME");
            table.Columns.Add("DEPARTMENT");
            // SALARY is typed int so that filters and ordering on it see numbers.
            table.Columns.Add("SALARY", typeof(int));
            for (int i = 1; i <= rowCount; i++)
            {
                // Row i gets a two-digit name, a department cycling by i % 3 (Finance for i = 1)
                // and a salary of i * 1000; i = 12 gives Name12, Sales, 12000.
                table.Rows.Add("Name" + i.ToString("00"), new[] { "Sales", "Finance", "Support" }[i % 3], i * 1000);
            }
            Grid.DataSource = table;
            Grid.DataBind();
        }

        /// <summary>The names shown in the data rows</summary>
        public string[] Names => Grid.Rows.Cast<GridViewRow>().Select(row => row.Cells[0].Text).ToArray();

        public T Find<T>(string id, bool bottom = false) where T : Control
        {
            // The cast fails if the control with that ID has another type, and the lookup fails
            // outright when the chosen pager row does not exist.
            return (T)(bottom ? Grid.BottomPagerRow : Grid.TopPagerRow).FindControl(id);
        }

        public string PagerText(bool bottom = false)
        {
            // Runs of whitespace become single spaces, so phrases spread over several controls can
            // be matched as one string.
            return Regex.Replace(Text(bottom ? Grid.BottomPagerRow : Grid.TopPagerRow), @"\s+", " ");
        }

        private static string Text(Control control)
        {
            // A hidden control contributes nothing, and neither do its children, so a closed
            // window's text disappears.
            if (!control.Visible)
            {
                return "";
            }
            // List controls are skipped because their Text is the selected value, which would add
            // choices to the visible text.
            string text = control is ITextControl && !(control is ListControl) ? ((ITextControl)control).Text + " " : "";
            return text + string.Concat(control.Controls.Cast<Control>().Select(Text));
        }

        /// <summary>Click a pager button the way a postback raises it: Click, then Command</summary>
        public void Click(string id, bool bottom = false)
        {
            IButtonControl button = Find<Control>(id, bottom) as IButtonControl;
            // An ImageButton's OnClick takes ImageClickEventArgs; every other button is treated as
            // a Button.
            Type type = button is ImageButton ? typeof(ImageButton) : typeof(Button);
            type.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { button is ImageButton ? new ImageClickEventArgs(1, 1) : EventArgs.Empty });
            // Command follows Click and carries the button's own CommandName and CommandArgument,
            // so handlers on either event run.
            type.GetMethod("OnCommand", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(button, new object[] { new CommandEventArgs(button.CommandName, button.CommandArgument) });
        }

        /// <summary>Choose a list item as a posted form would, raising SelectedIndexChanged</summary>
        public void Choose(string id, string value, bool raise = true, bool bottom = false)
        {
            Choose(Find<DropDownList>(id, bottom), value, raise);
        }

        public static void Choose(DropDownList list, string value, bool raise = true)
        {
            list.SelectedValue = value;
            if (raise)
            {
                // OnSelectedIndexChanged is protected, so it is reached by reflection.
                typeof(ListControl).GetMethod("OnSelectedIndexChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(list, new object[] { EventArgs.Empty });
            }
        }

        /// <summary>A row's select button, as its postback reaches the grid</summary>
        public void Select(int rowIndex)
        {
            ((IPostBackEventHandler)Grid).RaisePostBackEvent("Select$" + rowIndex);
        }
    }
}
