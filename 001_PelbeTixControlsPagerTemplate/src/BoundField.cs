namespace PelbeTix.Controls.Fields
{
    /// <summary>
    /// PelbeTix Bound Field: a bound column that the grid's filter and chart windows offer
    /// </summary>
    public class BoundField : System.Web.UI.WebControls.BoundField
    {
    }
}
