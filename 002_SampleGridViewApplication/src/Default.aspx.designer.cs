namespace SampleGridViewApplication
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::PelbeTix.Controls.GridView gvBRAVALINPagerName;
    }
}
