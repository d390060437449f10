/*
 * Tests the sample site served by the shared SiteHost, each with its own SiteForm so that view
 * state is never shared. Default.aspx shows the sample as users get it, with a licence error in
 * both pagers, and Behind.aspx is used where a test needs the pager's icons, filter, export or
 * chart windows. Steps post the form back with changed fields or image-button clicks, then read
 * the decoded text, the HTML or a downloaded body.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UglyToad.PdfPig;
using Xunit;

namespace PelbeTix.Tests
{
    /// <summary>
    /// The sample site as its users get it, through the host
    /// </summary>
    [Collection("site")]
    public class SiteTests
    {
        private readonly SiteHost _host;

        public SiteTests(SiteHost host)
        {
            _host = host;
        }

        [Fact]
        public void DefaultShowsFirstPageOfTestDataAndLicenceErrorInBothPagers()
        {
            SiteForm page = new SiteForm(_host, "Default.aspx");
            // The header row comes first, then the first page of rows; the last row checked
            // belongs to the next page and must be missing.
            Assert.Contains("Name Department City Salary Select Alice Brown Sales Leeds 42000 Select Bob Carter", page.Text);
            Assert.Contains("Jack King", page.Text);
            Assert.DoesNotContain("Karen Lee", page.Text);
            // The error is shown exactly twice, once in each pager.
            Assert.Equal(2, Regex.Matches(page.Text, "License is Not Valid or Expired.").Count);

            // a postback is served from view state: the rows stay, and the selected row looks selected
            page.Post("__EVENTTARGET", "gvBRAVALINPagerName", "__EVENTARGUMENT", "Select$1");
            Assert.Contains("Jack King", page.Text);
            // Select$1 marks the second row, which is drawn with the LightSteelBlue background.
            Assert.Matches("<tr style=\"background-color:LightSteelBlue;\">\\s*<td>.*?</td><td>Bob Carter", page.Html);
        }

        [Fact]
        public void Default2OpensWithNoRowsAndNoError()
        {
            SiteForm page = new SiteForm(_host, "Default2.aspx");
            Assert.Contains("<form", page.Html);
            Assert.DoesNotContain("<tr", page.Html);
            // Default2.aspx renders a form with no table rows and no licence text.
            Assert.DoesNotContain("License", page.Html);
        }

        [Fact]
        public void FilterThatMatchesNothingKeepsPagersAndFilterWindowSoItCanBeRemoved()
        {
            SiteForm page = new SiteForm(_host, "Behind.aspx");
            page.Click("ibSearchItem");
            // Posts the filter field, evaluator and a value that matches no row together with the
            // save click.
            page.Click("ibSaveFilter", page.Name("ddlFilterColumnList"), "DEPARTMENT", page.Name("ddlAddEvaluatorList"), "Equal_To", page.Name("tbFilterID"), "Nobody");
            // Both pagers still render with an empty range, which keeps the filter window
            // reachable.
            Assert.Equal(2, Regex.Matches(page.Text, "View 1 - 0 of 0").Count);
            Assert.Contains("Current filters Department Equal To Nobody", page.Text);
            Assert.DoesNotContain("Alice Brown", page.Text);

            // the pager rows are made again on postback, so the filter's remove button raises its event
            page.Click("ibDeleteFilter_0");
            // Without the filter all 25 rows are back, shown ten per page.
            Assert.Contains("View 1 - 10 of 25", page.Text);
            Assert.Contains("Alice Brown", page.Text);
        }

        [Fact]
        public void ExportSendsSelectedRowsInEachFormat()
        {
            SiteForm page = new SiteForm(_host, "Behind.aspx");
            // Two postbacks select rows 1 and 3; the view state carried by each post keeps the
            // first selection.
            page.Post("__EVENTTARGET", "gvBRAVALINPagerName", "__EVENTARGUMENT", "Select$1");
            page.Post("__EVENTTARGET", "gvBRAVALINPagerName", "__EVENTARGUMENT", "Select$3");
            page.Click("ibExportItem");
            Assert.Contains("pnlExportButtons", page.Html);
            // Each format is clicked from the same page holding the export panel.
            string html = page.Html;

            foreach (string[] format in new[]
            {
                new[] { "HTML", "text/html", "Export.html" },
                new[] { "Word", "application/msword", "Export.doc" },
                new[] { "Excel", "application/vnd.ms-excel", "Export.xls" },
                new[] { "CSV", "text/csv", "Export.csv" },
                new[] { "PDF", "application/pdf", "Export.pdf" }
            })
            {
                page.Html = html;
                page.Click("ibExport" + format[0]);
                Assert.Equal(format[1], page.Response.Content.Headers.ContentType.MediaType);
                Assert.Equal("attachment", page.Response.Content.Headers.ContentDisposition.DispositionType);
                Assert.Equal(format[2], page.Response.Content.Headers.ContentDisposition.FileName);
                string text = format[0] == "PDF"
                    ? string.Join(" ", PdfDocument.Open(page.Body).GetPages().Select(pdfPage => pdfPage.Text))
                    : Encoding.UTF8.GetString(page.Body);
                // The unselected first row must not be exported.
                Assert.DoesNotContain("Alice", text);
                if (format[0] == "CSV")
                {
                    // CSV has a header of column titles, unquoted fields and \n line ends, and
                    // only the two selected rows.
                    Assert.Equal("Name,Department,City,Salary\nBob Carter,Sales,York,38500\nDan Evans,Support,Hull,29000\n", text);
                }
                else if (format[0] == "PDF")
                {
                    // The body starts with the PDF header bytes; its text is read back through
                    // PdfPig.
                    Assert.StartsWith("%PDF", Encoding.ASCII.GetString(page.Body, 0, 4));
                    Assert.Contains("Bob Carter", text);
                    Assert.Contains("Dan Evans", text);
                    Assert.Contains("38500", text);
                }
                else
                {
                    // HTML, Word and Excel all carry the same table markup.
                    Assert.Contains("<tr><th>Name</th><th>Department</th><th>City</th><th>Salary</th></tr><tr><td>Bob Carter</td><td>Sales</td><td>York</td><td>38500</td></tr><tr><td>Dan Evans</td>", text);
                }
            }

            // the panel's close button hides it
            page.Html = html;
            page.Click("ibClose");
            Assert.DoesNotContain("pnlExportButtons", page.Html);
        }

        [Fact]
        public void ChartWindowDrawsCountSumAndAverageReportsMissingChoicesAndSavesItsImage()
        {
            // a server culture whose decimal separator is a comma
            SiteForm page = new SiteForm(_host, "Behind.aspx?culture=de-DE");
            page.Click("ibChartItem");
            // Sets the label, group, operation, value (SALARY) and type lists and clicks Show
            // Chart, then returns the labels array followed by each dataset's label and data from
            // the ShowDataChart call.
            Func<string, string, string, string> show = (label, group, operation) =>
            {
                page.Click("ibShowChart", page.Name("ddlChartLabelColumnList"), label, page.Name("ddlAddChartGroupByList"), group, page.Name("ddlChartOperationList"), operation, page.Name("ddlChartFieldValueList"), "SALARY", page.Name("ddlChartTypeList"), "Bar");
                Match call = Regex.Match(page.Html, "ShowDataChart\\('Bar', 'gvBRAVALINPagerName_ChartCanvisID',(\\[.*?\\]), \\[(.*)\\]\\);");
                Assert.True(call.Success, page.Text);
                return call.Groups[1].Value + " " + string.Join(" ", Regex.Matches(call.Groups[2].Value, "label: '([^']*)'|data: (\\[[^\\]]*\\])").Cast<Match>().Select(match => match.Groups[1].Value + match.Groups[2].Value));
            };
            // The 25 rows count 8 in Finance, 9 in Sales and 8 in Support.
            Assert.Equal("[\"Finance\", \"Sales\", \"Support\"] Chart DataSet [8, 9, 8]", show("DEPARTMENT", "DEPARTMENT", "COUNT"));
            Assert.Equal("[\"Finance\", \"Sales\", \"Support\"] Chart DataSet [413500, 363000, 208000]", show("DEPARTMENT", "DEPARTMENT", "SUM"));
            // Averages are rounded to two places and written with a dot under de-DE: 363000 / 9 =
            // 40333.33.
            Assert.Equal("[\"Finance\", \"Sales\", \"Support\"] Chart DataSet [51687.5, 40333.33, 26000]", show("DEPARTMENT", "DEPARTMENT", "AVERAGE"));
            // Grouping by city gives one dataset per city, each holding a value for every
            // department label.
            Assert.Equal("[\"Finance\", \"Sales\", \"Support\"] Hull [2, 2, 3] Leeds [3, 4, 3] York [3, 3, 2]", show("DEPARTMENT", "CITY", "COUNT"));
            Assert.Equal("[\"Finance\", \"Sales\", \"Support\"] Hull [104000, 77500, 89000] Leeds [152500, 170500, 59500] York [157000, 115000, 59500]", show("DEPARTMENT", "CITY", "SUM"));
            Assert.Equal("[\"Finance\", \"Sales\", \"Support\"] Hull [52000, 38750, 29666.67] Leeds [50833.33, 42625, 19833.33] York [52333.33, 38333.33, 29750]", show("DEPARTMENT", "CITY", "AVERAGE"));
            // an empty group value (Zoe Baker's salary) is a dataset of its own, the first
            Assert.StartsWith("[\"Hull\", \"Leeds\", \"York\"]  [0, 1, 0] 27500 [0, 0, 1] ", show("CITY", "SALARY", "COUNT"));

            // The page with the chart window, reused for each missing choice and for the save.
            string saveChart = page.Html;
            foreach (string[] missing in new[]
            {
                new[] { "ddlChartLabelColumnList", "Please select the labels for the chart." },
                new[] { "ddlAddChartGroupByList", "Please select the grouping for the chart." },
                new[] { "ddlChartOperationList", "Please select the Operation to use for the chart." },
                new[] { "ddlChartFieldValueList", "Please select the values to use for the chart." }
            })
            {
                page.Html = saveChart;
                // Emptying one list shows its message and draws no chart.
                page.Click("ibShowChart", page.Name(missing[0]), "");
                Assert.Contains(missing[1], page.Text);
                Assert.DoesNotContain("ShowDataChart(", page.Html);
            }

            page.Html = saveChart;
            byte[] image = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
            // The image goes base64 in the ChartHFID hidden field, and the Save Chart button is
            // posted by its name and value.
            page.Post(page.Name("ChartHFID"), Convert.ToBase64String(image), page.Name("SaveChartButton"), "Save Chart");
            Assert.Equal("image/png", page.Response.Content.Headers.ContentType.MediaType);
            // The file name is ExportImage_ followed by fourteen digits.
            Match stamp = Regex.Match(page.Response.Content.Headers.ContentDisposition.FileName, "^ExportImage_(\\d{14})\\.png$");
            Assert.True(stamp.Success, page.Response.Content.Headers.ContentDisposition.FileName);
            // the stamp is the time of the save, on the 24-hour clock
            Assert.InRange(DateTime.ParseExact(stamp.Groups[1].Value, "yyyyMMddHHmmss", CultureInfo.InvariantCulture), DateTime.Now.AddMinutes(-2), DateTime.Now);
            // The download must hold exactly the bytes that were posted.
            Assert.Equal(image, page.Body);
        }
    }
}
