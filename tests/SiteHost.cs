/*
 * Serves a temporary copy of the sample site for the site tests and removes it afterwards. The
 * constructor climbs from the test binaries to the solution root and copies the site's source
 * without obj folders. It adds Behind.aspx, picks a free loopback port, starts the host script
 * through bash with PORT and SITE set, and polls until a page answers. SiteCollection has xUnit
 * build one SiteHost for every test in the site collection and dispose of it after them. SiteForm
 * holds one page's HTML and posts its fields back as a browser form would.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PelbeTix.Tests
{
    /// <summary>
    /// The sample site, served by the README's start command (nginx and fastcgi-mono-server4) from a copy
    /// of the built site. The copy also holds Behind.aspx: the sample's Default.aspx whose pager rows are laid
    /// out behind the licence check, as the tests begin (../shared/PROJECT.md, Licence); ?culture=… sets its culture.
    /// </summary>
    public sealed class SiteHost : IDisposable
    {
        /// <summary>
        /// Appended after Default.aspx's markup, this script block becomes part of that page.
        /// OnInit takes the culture from the query string and hooks RowCreated before any rows are
        /// made, including the rows rebuilt from view state on postback.
        /// </summary>
        private const string BehindLicence = @"
<script runat=""server"">
    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        if (Request.QueryString[""culture""] != null)
        {
            Culture = Request.QueryString[""culture""];
        }
        gvBRAVALINPagerName.RowCreated += new GridViewRowEventHandler(LayOutPager);
    }

    private void LayOutPager(object sender, GridViewRowEventArgs e)
    {
        if (e.Row.RowType == DataControlRowType.Pager)
        {
            object template = gvBRAVALINPagerName.PagerTemplate;
            e.Row.Cells[0].Controls.Clear();
            template.GetType().GetMethod(""BRAVALINTemplate"", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(template, new object[] { e.Row.Cells[0] });
        }
    }
</script>";

        /// <summary>
        /// The bash process that execs the host script, killed in Dispose.
        /// </summary>
        private readonly Process _server;
        private readonly string _site;
        public readonly string Url;

        public SiteHost()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs one directory at a time until PelbeTix.slnx is found; once the file system
            // root is passed, GetDirectoryName returns null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "PelbeTix.slnx")))
            {
                root = Path.GetDirectoryName(root);
            }
            string source = Path.Combine(root, "002_SampleGridViewApplication", "src");
            // A new folder for each host, so copies from separate runs never share files.
            _site = Path.Combine(Path.GetTempPath(), "pelbetix-site-" + Guid.NewGuid().ToString("N"));
            // The obj filter uses forward slashes, matching Unix paths; each target keeps the
            // file's path relative to src.
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories).Where(file => !file.Contains("/obj/")))
            {
                string target = _site + file.Substring(source.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Behind.aspx is Default.aspx's text with the script block appended.
            File.WriteAllText(Path.Combine(_site, "Behind.aspx"), File.ReadAllText(Path.Combine(source, "Default.aspx")) + BehindLicence);

            // Port 0 lets the system choose a free port; the listener is stopped at once so that
            // the host can bind the port.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            // bash runs the script passed as $0 with exec and sends its output to host.log in the
            // copy; exec replaces bash, so _server.Id is the host's own process.
            ProcessStartInfo start = new ProcessStartInfo("bash", "-c 'exec \"$0\" > \"$SITE/host.log\" 2>&1' " + Path.Combine(root, "002_SampleGridViewApplication", "host", "start.sh")) { UseShellExecute = false };
            start.EnvironmentVariables["PORT"] = port.ToString();
            start.EnvironmentVariables["SITE"] = _site;
            _server = Process.Start(start);
            // Polls every half second for up to three minutes; an OK answer from Default2.aspx
            // ends the wait.
            for (DateTime end = DateTime.Now.AddMinutes(3); ; Thread.Sleep(500))
            {
                try
                {
                    using (HttpClient client = new HttpClient())
                    {
                        if (client.GetAsync(Url + "Default2.aspx").Result.StatusCode == HttpStatusCode.OK)
                        {
                            break;
                        }
                    }
                }
                catch (AggregateException) when (DateTime.Now < end)
                {
                }
                // A non-OK answer keeps the loop going; once the deadline passes, the assertion
                // fails and shows the host's log.
                Assert.True(DateTime.Now < end, "the site did not start: " + File.ReadAllText(Path.Combine(_site, "host.log")));
            }
        }

        public void Dispose()
        {
            // kill sends TERM to the host, which then gets up to 30 seconds to exit before its
            // files are deleted.
            Process.Start("kill", "-TERM " + _server.Id).WaitForExit();
            _server.WaitForExit(30000);
            Directory.Delete(_site, true);
        }
    }

    [CollectionDefinition("site")]
    public sealed class SiteCollection : ICollectionFixture<SiteHost>
    {
    }

    /// <summary>
    /// A page of the site as a browser holds it: its form's fields, posted back with the user's input
    /// </summary>
    internal sealed class SiteForm
    {
        private readonly HttpClient _client = new HttpClient();
        private readonly string _url;
        /// <summary>
        /// Html keeps the last page that was not a download; tests set it back to post again from
        /// an earlier page state.
        /// </summary>
        public string Html;
        public HttpResponseMessage Response;
        public byte[] Body;

        public SiteForm(SiteHost host, string page)
        {
            _url = host.Url + page;
            Read(_client.GetAsync(_url).Result);
        }

        private void Read(HttpResponseMessage response)
        {
            Response = response;
            // Body is always read, and a failed status fails the test with the response text.
            Body = response.Content.ReadAsByteArrayAsync().Result;
            Assert.True(response.IsSuccessStatusCode, System.Text.Encoding.UTF8.GetString(Body));
            // A response sent as an attachment leaves Html alone, so the form that asked for the
            // download can be posted again.
            if (response.Content.Headers.ContentDisposition == null && !response.Content.Headers.Contains("content-disposition"))
            {
                Html = System.Text.Encoding.UTF8.GetString(Body);
            }
        }

        /// <summary>The page's text, without its tags</summary>
        public string Text => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Html, "<script.*?</script>|<[^>]+>", " ", RegexOptions.Singleline)), @"\s+", " ");

        /// <summary>The form name of the n-th control whose name ends with the suffix</summary>
        public string Name(string suffix, int nth = 0)
        {
            // ElementAt throws when fewer than nth + 1 names end with the suffix.
            return Regex.Matches(Html, "name=\"([^\"]*" + Regex.Escape(suffix) + ")\"").Cast<Match>().Select(match => match.Groups[1].Value).ElementAt(nth);
        }

        /// <summary>
        /// Collects what a browser would post: every hidden and text input, including view state,
        /// and each select's selected option, before the caller's name and value pairs override
        /// them.
        /// </summary>
        public SiteForm Post(params string[] namesAndValues)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input [^>]*type=\"(?:hidden|text)\"[^>]*>"))
            {
                fields[Attribute(input.Value, "name")] = WebUtility.HtmlDecode(Attribute(input.Value, "value"));
            }
            foreach (Match select in Regex.Matches(Html, "<select name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
            {
                Match selected = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                // With no option marked selected, the first option is posted, as a browser does.
                fields[select.Groups[1].Value] = (selected.Success ? selected : Regex.Match(select.Value, "<option value=\"([^\"]*)\"")).Groups[1].Value;
            }
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                fields[namesAndValues[i]] = namesAndValues[i + 1];
            }
            // The response replaces Response, Body and, unless it is a download, Html.
            Read(_client.PostAsync(_url, new FormUrlEncodedContent(fields)).Result);
            return this;
        }

        private static string Attribute(string tag, string name)
        {
            // Matches only double-quoted attributes preceded by a space; a missing attribute gives
            // an empty string.
            return Regex.Match(tag, " " + name + "=\"([^\"]*)\"").Groups[1].Value;
        }

        /// <summary>Click the image button whose name ends with the suffix</summary>
        public SiteForm Click(string suffix, params string[] namesAndValues)
        {
            string name = Name(suffix);
            // An image button posts its click as name.x and name.y coordinates.
            return Post(namesAndValues.Concat(new[] { name + ".x", "1", name + ".y", "1" }).ToArray());
        }
    }
}
