/*
 * Application class whose start handler is empty, so no startup work runs here.
 */
using System;
using System.Web;

namespace SampleGridViewApplication
{
    public partial class Global : System.Web.HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {

        }
    }
}
