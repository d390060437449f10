using System.Web.UI;
using System.Web.UI.WebControls;

namespace PelbeTix.Controls
{
    /// <summary>
    /// BRAVALIN Image Button: shows its hover image under the mouse and names itself when clicked
    /// </summary>
    public class BRAVALINImageButton : ImageButton
    {
        private readonly string _buttonName;

        public delegate void BRAVALINImageButtonHandler(object sender, ImageClickEventArgs e, string buttonName);
        public event BRAVALINImageButtonHandler NavImgButtonEvent;

        /// <summary>
        /// BRAVALIN Image Button Constructor
        /// </summary>
        /// <param name="buttonName">name passed on with every click</param>
        /// <param name="buttonID">control ID</param>
        /// <param name="imageUrl">image when the mouse is elsewhere</param>
        /// <param name="hoverImageUrl">image under the mouse</param>
        /// <param name="toolTip">tool tip</param>
        public BRAVALINImageButton(string buttonName, string buttonID, string imageUrl, string hoverImageUrl, string toolTip)
        {
            _buttonName = buttonName;
            ID = buttonID;
            ImageUrl = imageUrl;
            ToolTip = toolTip;
            Attributes.Add("onmouseover", "this.src='" + hoverImageUrl + "';");
            Attributes.Add("onmouseout", "this.src='" + imageUrl + "';");
        }

        /// <summary>
        /// Raise Click, then NavImgButtonEvent with the button's name
        /// </summary>
        /// <param name="e">Click Event Image Arguments</param>
        protected override void OnClick(ImageClickEventArgs e)
        {
            base.OnClick(e);
            if (NavImgButtonEvent != null)
            {
                NavImgButtonEvent(this, e, _buttonName);
            }
        }
    }
}
