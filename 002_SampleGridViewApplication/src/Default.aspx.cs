/*
 * Reads a comma-separated file from the application root into a DataTable of string columns and
 * binds it to the page's grid on the first request only. The first nonblank line supplies the
 * column names, and every later nonblank line becomes a row.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace SampleGridViewApplication
{
    public partial class Default : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postback the file is not reread and the grid is not rebound here.
            if (!IsPostBack)
            {
                gvBRAVALINPagerName.DataSource = GetCSVDataTable();
                gvBRAVALINPagerName.DataBind();
            }
        }

        private System.Data.DataTable GetCSVDataTable()
        {
            // The path is resolved against the application root. The finally block below closes
            // the reader even if parsing throws.
            System.IO.StreamReader sr = new System.IO.StreamReader(Server.MapPath("~/TestData.csv"));
            System.Data.DataTable dt = null;
            int iRowCount = 0;
            string[] headers = null;
            string[] values = null;
            try
            {
                while (!sr.EndOfStream)
                {
                    // Blank or whitespace-only lines are skipped and never count as the header.
                    string input = sr.ReadLine().Trim();
                    if (input.Length > 0)
                    {
                        values = input.Split(',');
                        // If the file has no nonblank lines, dt stays null and null is returned.
                        if (iRowCount == 0)
                        {
                            iRowCount = 1;
                            headers = input.Split(',');
                            dt = new System.Data.DataTable();
                            foreach (string item in headers)
                            {
                                // Column names are upper-cased, so two headers that differ only by
                                // case collide and Columns.Add throws.
                                System.Data.DataColumn dc = new System.Data.DataColumn(item.ToUpper(), Type.GetType("System.String"));
                                //Added default values here as some text contains "null" values during loading data.
                                dc.DefaultValue = string.Empty;
                                dt.Columns.Add(dc);
                            }
                        }
                        else
                        {
                            System.Data.DataRow dr = dt.NewRow();
                            for (int x = 0; x < headers.Length; x++)
                            {
                                dr[headers[x]] = (x >= values.Length || values[x] == null) ? string.Empty : values[x];
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
            }
            finally
            {
                sr.Close();
                sr.Dispose();
            }
            return dt;
        }
    }
}
