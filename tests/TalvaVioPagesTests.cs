/*
 * Drives the 011 _layouts pages the way a browser would and checks what they show against the
 * SharePoint lists and web properties behind them. WebPage loads a page, collects the fields its
 * form would submit, and posts them back to the form's action with a button and optional edits.
 * The fixture walks up to the folder holding Lorlevo.slnx, starts start.sh on a free port and
 * waits until ocrconfig.aspx answers. Each test then gets a page, posts it, and reads the farm
 * through SharePointFarmFixture or polls it until the conversion services have written their
 * results.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.SharePoint;
using TalvaVio;
using Xunit;

namespace Tests
{
    /// <summary>A served page as a browser holds it: its address, its HTML and the fields its form posts.</summary>
    public class WebPage
    {
        /// <summary>
        /// The address that answered, taken from the response and so the end of any redirect; Post
        /// resolves the form action against it.
        /// </summary>
        public Uri Url;
        public string Html;
        /// <summary>
        /// What the form would submit, filled by Load; Post copies it, so edits to one postback
        /// never change this page.
        /// </summary>
        public NameValueCollection Fields = new NameValueCollection();

        /// <summary>
        /// WebClient does not expose the final response address, so this override records it on
        /// every request for Load.
        /// </summary>
        class Client : WebClient
        {
            public Uri ResponseUri;
            protected override WebResponse GetWebResponse(WebRequest request)
            {
                WebResponse r = base.GetWebResponse(request);
                ResponseUri = r.ResponseUri;
                return r;
            }
        }

        /// <summary>
        /// With no form, Load fetches the page with DownloadData rather than posting.
        /// </summary>
        public static WebPage Get(string url) { return Load(new Uri(url), null); }

        /// <summary>Posts the form back as the browser does when the button is pressed (null: as the page script submits it).</summary>
        public WebPage Post(string button, Action<NameValueCollection> edit = null)
        {
            NameValueCollection form = new NameValueCollection(Fields);
            // Only the pressed submit input is sent, with its value attribute, as a browser does;
            // with null no button name is posted.
            if (button != null) form[button] = Attr(Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(button) + "\"[^>]*>").Value, "value");
            if (edit != null) edit(form);
            // Because the action is resolved against the current Url, a relative action such as
            // "ocrconfigedit.aspx?ID=3" posts to this page's folder.
            return Load(new Uri(Url, Attr(Regex.Match(Html, "<form[^>]*>").Value, "action")), form);
        }

        static WebPage Load(Uri url, NameValueCollection form)
        {
            using (Client c = new Client())
            {
                byte[] body;
                // A non-success status raises WebException; when the server sent a body, it
                // becomes the message so that a failing test shows the server's error page.
                try { body = form == null ? c.DownloadData(url) : c.UploadValues(url, form); }
                catch (WebException e) when (e.Response != null)
                {
                    using (StreamReader r = new StreamReader(e.Response.GetResponseStream())) throw new Exception(r.ReadToEnd(), e);
                }
                // The body is always decoded as UTF-8, whatever charset the response declares.
                WebPage p = new WebPage { Url = c.ResponseUri, Html = Encoding.UTF8.GetString(body) };
                foreach (Match m in Regex.Matches(p.Html, "<input\\b[^>]*>"))
                {
                    // An input without a type counts as text, and a later input with the same name
                    // overwrites an earlier one.
                    string type = Attr(m.Value, "type") ?? "text", name = Attr(m.Value, "name");
                    if (name == null || type == "submit" || type == "button") continue;
                    // An unchecked checkbox or radio is not submitted, so of a radio group only
                    // the checked member reaches Fields.
                    if ((type == "checkbox" || type == "radio") && !m.Value.Contains("checked=")) continue;
                    // A checked checkbox without a value sends "on", the browser default.
                    p.Fields[name] = Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : "");
                }
                // Singleline lets .*? span the lines between <select> and </select>.
                foreach (Match m in Regex.Matches(p.Html, "<select\\b[^>]*>.*?</select>", RegexOptions.Singleline))
                {
                    List<string> tags = Regex.Matches(m.Value, "<option\\b[^>]*>").Cast<Match>().Select(o => o.Value).ToList();
                    // The option marked selected wins, otherwise the first option, as a browser
                    // preselects; a select with no options adds nothing.
                    string selected = tags.FirstOrDefault(t => t.Contains("selected=")) ?? tags.FirstOrDefault();
                    if (selected != null) p.Fields[Attr(m.Value, "name")] = Attr(selected, "value");
                }
                return p;
            }
        }

        static string Attr(string tag, string name)
        {
            // The leading whitespace keeps "name" from matching inside "data-name", and only
            // double-quoted values are found; for value="a &amp; b" the result is "a & b".
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
            // Null means the attribute is absent, which callers turn into defaults such as type
            // "text" or Value's "".
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>The text inside the element with this id, null when the page does not show it.</summary>
        public string Text(string id)
        {
            // Only the text before the element's first child tag is taken, so an element whose
            // content starts with a tag gives "" rather than null.
            Match m = Regex.Match(Html, "id=\"" + id + "\"[^>]*>([^<]*)<");
            return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>
        /// An input or value attribute that is missing yields "", so tests compare against "" or
        /// "CLOSE" without null checks.
        /// </summary>
        public string Value(string id) { return Attr(Regex.Match(Html, "<input[^>]*id=\"" + id + "\"[^>]*>").Value, "value") ?? ""; }

        public List<string> Options(string name)
        {
            // An absent select gives an empty string here and so an empty list; the option values
            // keep document order.
            string select = Regex.Match(Html, "<select[^>]*name=\"" + Regex.Escape(name) + "\".*?</select>", RegexOptions.Singleline).Value;
            return Regex.Matches(select, "<option\\b[^>]*>").Cast<Match>().Select(o => Attr(o.Value, "value")).ToList();
        }
    }

    /// <summary>
    /// 011's pages served as the README starts them (stubs/SharePointWeb/start.sh on a free port) on the collection's
    /// farm, with the services they call (BelneLio, TellaTra) started by TellaTraFixture.
    /// </summary>
    public class TalvaVioPagesFixture : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so the conversion services are up
        /// before the web server starts.
        /// </summary>
        public readonly TellaTraFixture Services = new TellaTraFixture();
        /// <summary>
        /// Base address ending in "/_layouts/15/", to which tests append page paths such as
        /// "LorlevoOCR/ocrconfig.aspx".
        /// </summary>
        public readonly string Layouts;
        readonly Process web;

        public TalvaVioPagesFixture()
        {
            string bin = Path.GetDirectoryName(typeof(TalvaVioPagesFixture).Assembly.Location);
            string root = bin;
            while (!File.Exists(Path.Combine(root, "Lorlevo.slnx"))) root = Path.GetDirectoryName(root);
            // Random.Next(10000) gives 0 to 9999, so the start is an even port from 20000 to
            // 39998; stepping by two keeps it even while the pair is checked.
            int port = 20000 + new Random().Next(10000) * 2;
            while (!Free(port) || !Free(port + 1)) port += 2;
            ProcessStartInfo start = new ProcessStartInfo("bash", "\"" + Path.Combine(root, "stubs", "SharePointWeb", "start.sh") + "\" " + port) { UseShellExecute = false };
            // CONFIG is the name of the build folder above the assembly's: for an assembly in
            // bin/Release/<framework> it is "Release".
            start.EnvironmentVariables["CONFIG"] = Path.GetFileName(Path.GetDirectoryName(bin));
            web = Process.Start(start);
            Layouts = "http://127.0.0.1:" + port + "/_layouts/15/";
            // Readiness means ocrconfig.aspx answers; failures are retried once a second while
            // fewer than 120 tries have passed and the server is alive, after which the exception
            // escapes and the fixture fails.
            for (int i = 0; ; i++)
            {
                try { WebPage.Get(Layouts + "LorlevoOCR/ocrconfig.aspx"); break; }
                catch (Exception) when (i < 120 && !web.HasExited) { Thread.Sleep(1000); }
            }
        }

        static bool Free(int port)
        {
            // Binding a loopback listener is the probe; a SocketException means the port is taken.
            try { TcpListener l = new TcpListener(IPAddress.Loopback, port); l.Start(); l.Stop(); return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            // kill without a signal sends SIGTERM, giving start.sh the chance to stop; after 15
            // seconds the process is killed outright.
            Pages.Run("kill", web.Id.ToString());
            if (!web.WaitForExit(15000)) web.Kill();
            // The services are stopped only after the pages that call them.
            Services.Dispose();
        }
    }

    /// <summary>011's _layouts pages and user control, each through the served page: GET, then the postback of its button.</summary>
    [Collection("SharePoint farm")]
    public class TalvaVioPagesTests : IClassFixture<TalvaVioPagesFixture>
    {
        readonly SharePointFarmFixture farm;
        readonly TalvaVioPagesFixture fx;
        /// <summary>
        /// Sent as BACK; after a successful save each page is expected to echo it into tbBackURL.
        /// </summary>
        const string Back = "http://127.0.0.1/_layouts/15/LorlevoOCR/ocrconfig.aspx";

        public TalvaVioPagesTests(SharePointFarmFixture farm, TalvaVioPagesFixture fx) { this.farm = farm; this.fx = fx; }

        /// <summary>
        /// The languages BelneLio reports, in its order, which the language dropdowns must list
        /// exactly.
        /// </summary>
        List<string> InstalledLanguages() { return fx.Services.BelneLio.Call(c => c.GetInstalledLanguages()).ToList(); }

        /// <summary>The root web's "Lorlevo Converter Config" (ocrconfig creates it) and a row for a new library.</summary>
        SPList ConfiguredLibrary(string prefix, string suffix, out SPListItem row)
        {
            // Requesting ocrconfig makes it create the "Lorlevo Converter Config" list before
            // AddConfigRow looks it up.
            WebPage.Get(fx.Layouts + "LorlevoOCR/ocrconfig.aspx");
            SPWeb web = farm.Site().RootWeb;
            SPList lib = farm.NewLibrary(web, prefix);
            row = TalvaVioTests.AddConfigRow(web, lib, suffix);
            return lib;
        }

        List<SPListItem> ConfigRows(SPList lib)
        {
            SPList config = farm.Site().RootWeb.Lists.TryGetList(converterdefs.SYS_LIST_NAME);
            // Rows are keyed by a Title holding the library ID as text, the way AddConfigRow
            // writes them.
            return config.Items.Cast<SPListItem>().Where(i => i[config.Fields.GetFieldByInternalName("Title").Id] as string == lib.ID.ToString()).ToList();
        }

        SPFile WaitForFile(SPList lib, string name)
        {
            for (int i = 0; ; i++)
            {
                // Retried once a second while fewer than 180 misses have passed; the next
                // FileNotFoundException escapes and fails the test.
                try { return (SPFile)farm.Site().RootWeb.GetFileOrFolderObject(lib.RootFolder.ServerRelativeUrl + "/" + name); }
                catch (FileNotFoundException) when (i < 180) { Thread.Sleep(1000); }
            }
        }

        [Fact]
        public void OcrConfigShowsDefaultsQueueAndConfiguredLibraries()
        {
            SPSite site = farm.Site();
            SPWeb web = site.RootWeb;
            // The site defaults are properties of the root web that ocrconfig reads and
            // ocrlangedit writes.
            web.Properties["LORLEVO_OCR_LANGUAGE"] = "English";
            web.Properties["LORLEVO_OCR_LANGUAGE_1"] = "German";
            web.Properties["LORLEVO_OCR_SUFFIX"] = "_site";
            web.Properties["LORLEVO_OCR_DELETE"] = "FALSE";
            web.Properties.Update();
            SPListItem row;
            SPList lib = ConfiguredLibrary("Shown", "_lib", out row);
            // Queues a file so that the page's queue counts include at least one waiting item.
            new globfunc().AddItemToQueue(lib.RootFolder.ServerRelativeUrl + "/waiting.png", site.ID, web.ID, lib.ID, false);
            List<SPListItem> queue = globfunc.GetJobList(web).Items.Cast<SPListItem>().ToList();
            // A row with an ItemGUID counts as in progress and every other row as waiting, the
            // split the page's counts are checked against.
            int inProgress = queue.Count(i => !string.IsNullOrEmpty(i["ItemGUID"] as string));
            // A library whose settings have no language is listed too.
            SPListItem blank;
            SPList unset = ConfiguredLibrary("Unset", "_unset", out blank);
            blank["Language"] = null;
            blank.Update();

            string html = WebPage.Get(fx.Layouts + "LorlevoOCR/ocrconfig.aspx").Html;

            // Both default languages are joined with ", " and the suffix is shown in quotes.
            Assert.Contains("Default OCR languages: English, German. Default suffix: \"_site\"", html);
            // &#39; is the encoded apostrophe, so the attribute holds ws_editdefaultlang('').
            Assert.Contains("ws_editdefaultlang(&#39;&#39;)", html);
            Assert.Contains("Waiting: " + (queue.Count - inProgress) + "; In progress: " + inProgress, html);
            // The Edit and Delete cells carry the row ID, followed by title, language, suffix and
            // Overwrite, shown as lowercase false.
            Assert.Matches("ws_edititem\\(" + row.ID + ",&#39;&#39;\\)[^>]*>Edit</td><td[^>]*ws_delitem\\(" + row.ID + ",&#39;&#39;\\)[^>]*>Delete</td><td>"
                + lib.Title + "</td><td>English</td><td>_lib</td><td>false</td>", html);
            Assert.Contains("<td>" + unset.Title + "</td>", html);
        }

        [Fact]
        public void OcrConfigEditAddsAndEditsLibrarySettings()
        {
            WebPage.Get(fx.Layouts + "LorlevoOCR/ocrconfig.aspx");
            SPList lib = farm.NewLibrary(farm.Site().RootWeb, "Edit");
            string url = fx.Layouts + "LorlevoOCR/ocrconfigedit.aspx?BACK=" + Uri.EscapeDataString(Back);
            WebPage page = WebPage.Get(url);
            // The dropdown must match the installed languages in both content and order.
            Assert.Equal(InstalledLanguages(), page.Options("ucConfig1$cbLangs"));
            Assert.Contains(lib.ID.ToString(), page.Options("ucConfig1$cbDocLibs"));

            // A suffix of one space counts as empty, so the save is refused.
            WebPage empty = page.Post("ucConfig1$bOk", f => { f["ucConfig1$cbDocLibs"] = lib.ID.ToString(); f["ucConfig1$target"] = "rbSuffix"; f["ucConfig1$tbSuffix"] = " "; });
            Assert.Equal("All fields are requiered", empty.Text("ucConfig1_lbError"));
            Assert.Empty(ConfigRows(lib));

            // Posting from the error page keeps its library and target choices; only the suffix is
            // filled in.
            WebPage added = empty.Post("ucConfig1$bOk", f => f["ucConfig1$tbSuffix"] = "_lib");
            Assert.Equal("CLOSE", added.Value("ucConfig1_tbAction"));
            Assert.Equal(Back, added.Value("tbBackURL"));
            SPListItem row = Assert.Single(ConfigRows(lib));
            // With no language picked, both language columns keep the value Load read from the
            // select, and the suffix target stores Overwrite as FALSE.
            Assert.Equal(new[] { "English", "English", "_lib", "FALSE" }, new[] { (string)row["Language"], (string)row["Language1"], (string)row["Suffix"], (string)row["Overwrite"] });

            // A second record for the same library is refused even though its suffix differs.
            WebPage twice = WebPage.Get(url).Post("ucConfig1$bOk", f => { f["ucConfig1$cbDocLibs"] = lib.ID.ToString(); f["ucConfig1$tbSuffix"] = "_x"; });
            Assert.Equal("Configuration record for library " + lib.Title + " already exists", twice.Text("ucConfig1_lbError"));

            WebPage edit = WebPage.Get(url + "&ID=" + row.ID);
            Assert.Equal(lib.ID.ToString(), edit.Fields["ucConfig1$cbDocLibs"]);
            Assert.Equal("_lib", edit.Fields["ucConfig1$tbSuffix"]);
            // Switching the target to overwrite saves at once and closes the page.
            Assert.Equal("CLOSE", edit.Post("ucConfig1$bOk", f => f["ucConfig1$target"] = "rbOverwrite").Value("ucConfig1_tbAction"));
            row = Assert.Single(ConfigRows(lib));
            // With overwrite chosen, the suffix is cleared and Overwrite becomes TRUE.
            Assert.Equal(new[] { "", "TRUE" }, new[] { (string)row["Suffix"], (string)row["Overwrite"] });

            // A hidden library's record opens with that library chosen.
            lib.Hidden = true;
            lib.Update();
            // The record still opens with its library selected after the library is hidden.
            Assert.Equal(lib.ID.ToString(), WebPage.Get(url + "&ID=" + row.ID).Fields["ucConfig1$cbDocLibs"]);
        }

        [Fact]
        public void OcrConfigDeleteRemovesLibrarySettings()
        {
            SPListItem row;
            SPList lib = ConfiguredLibrary("Delete", "_lib", out row);
            WebPage page = WebPage.Get(fx.Layouts + "LorlevoOCR/ocrconfigdelete.aspx?ID=" + row.ID + "&BACK=" + Uri.EscapeDataString(Back));
            // The confirmation ends with the library title in quotes followed by " ?".
            Assert.EndsWith("\"" + lib.Title + "\" ?", page.Text("lblDel"));

            WebPage done = page.Post("bOk");
            Assert.Equal("CLOSE", done.Value("tbAction"));
            Assert.Equal(Back, done.Value("tbBackURL"));
            Assert.Empty(ConfigRows(lib));
        }

        /// <summary>
        /// The page is checked under the LorlevoOCR folder and directly under _layouts/15.
        /// </summary>
        [Theory]
        [InlineData("LorlevoOCR/ocrlangedit.aspx")]
        [InlineData("ocrlangedit.aspx")]
        public void OcrLangEditSavesSiteDefaultsIntoRootWeb(string path)
        {
            SPSite site = farm.Site();
            WebPage page = WebPage.Get(fx.Layouts + path + "?BACK=" + Uri.EscapeDataString(Back));
            Assert.Equal(InstalledLanguages(), page.Options("cbLang"));
            Assert.Null(page.Text("lbError"));

            // An empty suffix with the suffix target is refused, and tbAction stays empty, so the
            // page does not close.
            WebPage empty = page.Post("bOk", f => { f["target"] = "rbSuffix"; f["tbSuffix"] = ""; });
            Assert.NotNull(empty.Text("lbError"));
            Assert.Equal("", empty.Value("tbAction"));

            // Six random hex digits make this run's saved suffix distinct from any value left by
            // earlier runs.
            string suffix = "_" + Guid.NewGuid().ToString("N").Substring(0, 6);
            WebPage saved = empty.Post("bOk", f => f["tbSuffix"] = suffix);
            Assert.Equal("CLOSE", saved.Value("tbAction"));
            Assert.Equal(Back, saved.Value("tbBackURL"));
            // A new SPSite reads the properties as stored rather than through the test's own site
            // object.
            SPPropertyBag props = new SPSite(site.ID).RootWeb.Properties;
            Assert.Equal(new[] { "English", "English", suffix, "FALSE" },
                new[] { props["LORLEVO_OCR_LANGUAGE"], props["LORLEVO_OCR_LANGUAGE_1"], props["LORLEVO_OCR_SUFFIX"], props["LORLEVO_OCR_DELETE"] });
        }

        [Theory]
        [InlineData("LorlevoOCR/wsConvert.aspx")]
        [InlineData("wsConvert.aspx")]
        public void WsConvertConvertsTheDocumentAndPollsUntilSuccess(string path)
        {
            SPListItem row;
            SPList lib = ConfiguredLibrary("Convert", "_ocr", out row);
            SPFile scan = SharePointFarmFixture.AddImage(lib, "letter.png", "HELLO PAGES");

            WebPage page = WebPage.Get(fx.Layouts + path + "?item=" + scan.ServerRelativeUrl);
            // The default name is the file stem, the library suffix and ".pdf": letter + _ocr +
            // .pdf.
            Assert.Equal("letter_ocr.pdf", page.Fields["textNewDocName"]);
            Assert.Equal("English", page.Text("tdLanguages"));

            // A colon in the name is refused before anything is sent for conversion.
            WebPage bad = page.Post("btnOK", f => f["textNewDocName"] = "bad:name.pdf");
            Assert.Equal("invalidchars", bad.Text("lblError"));

            // While tbAction is PROCESS the page shows progressinfo; each round waits 2 s and
            // posts with no button, as the page script does, for at most 120 rounds, about four
            // minutes.
            Func<WebPage, WebPage> poll = run =>
            {
                for (int i = 0; i < 120 && run.Value("tbAction") == "PROCESS"; i++)
                {
                    Assert.Equal("progressinfo", run.Text("lblInformation"));
                    Thread.Sleep(2000);
                    run = run.Post(null);
                }
                return run;
            };
            WebPage done = poll(bad.Post("btnOK", f => f["textNewDocName"] = "letter_ocr.pdf"));
            Assert.Equal("success", done.Text("lblInformation"));
            // The PDF is copied out of the library and its text layer read back with pdftotext.
            Assert.Contains("HELLO PAGES", Pages.PdfText(Pages.Local(WaitForFile(lib, "letter_ocr.pdf"))));

            // Posted again, the collected request is unknown to TellaTra (NOTEXISTS): the document is sent anew.
            Assert.Equal("success", poll(done.Post(null)).Text("lblInformation"));

            // An item that cannot be read is named in the error as it was asked for.
            if (path.StartsWith("LorlevoOCR/")) Assert.EndsWith(" /Missing/scan<2>.png", WebPage.Get(fx.Layouts + path + "?item=/Missing/scan<2>.png").Text("lblError"));
        }

        [Fact]
        public void WsConvertMultipleAndConvertLibQueueItemsAndLibrary()
        {
            SPSite site = farm.Site();
            SPList lib = farm.NewLibrary(site.RootWeb, "Queue");
            // One-byte files are enough, since only queuing is checked and nothing is converted.
            SPFile a = SharePointFarmFixture.AddFile(lib, "a.png", new byte[] { 1 });
            SPFile b = SharePointFarmFixture.AddFile(lib, "b.tif", new byte[] { 1 });
            // The list ID is passed in braces, the form the page receives it in.
            string list = "&list={" + lib.ID + "}";

            // One document that is not a Word file is converted on wsConvert instead.
            Assert.EndsWith("/_layouts/15/LorlevoOCR/wsConvert.aspx", WebPage.Get(fx.Layouts + "LorlevoOCR/wsConvertMultiple.aspx?items=" + a.Item.ID + list).Url.AbsolutePath);

            // Item IDs are joined with ";"; both files are queued with priority 1.
            WebPage queued = WebPage.Get(fx.Layouts + "LorlevoOCR/wsConvertMultiple.aspx?items=" + a.Item.ID + ";" + b.Item.ID + list).Post("btnOK");
            Assert.Equal("CLOSE", queued.Value("fldClose"));
            // Sorted, because the order of the queue rows is not what is being checked.
            Assert.Equal(new[] { a.ServerRelativeUrl + " 1", b.ServerRelativeUrl + " 1" }, farm.Queued(lib).Select(i => i["ItemURL"] + " " + i["Priority"]).OrderBy(s => s));

            // Queuing a whole library adds a single row whose ItemURL is "LIST", with priority 1.
            WebPage all = WebPage.Get(fx.Layouts + "LorlevoOCR/convertlib.aspx?ListID=" + lib.ID).Post("btnOK");
            Assert.Equal("CLOSE", all.Value("fldClose"));
            Assert.Contains("LIST 1", farm.Queued(lib).Select(i => i["ItemURL"] + " " + i["Priority"]));
        }

        [Fact]
        public void OcrUrlMergeQueuesAFolderThatTellaTraMergesIntoOnePdf()
        {
            SPSite site = farm.Site();
            // Reactivation makes sure the stored timer job exists for Assert.Single below.
            TalvaVioTests.ActivateLibraryFeature(site);
            SPList lib = farm.NewLibrary(site.RootWeb, "Merge");
            SharePointFarmFixture.AddImage(lib, "one.png", "FIRST PAGE");
            SharePointFarmFixture.AddImage(lib, "two.png", "SECOND PAGE");

            WebPage page = WebPage.Get(fx.Layouts + "LorlevoOCR/ocrurlmerge.aspx?ListID=" + lib.ID);
            // The folder field starts as the site URL followed by the library's server-relative
            // path.
            Assert.Equal(site.Url + lib.RootFolder.ServerRelativeUrl, page.Fields["tbURL"]);

            WebPage empty = page.Post("btnMerge");
            Assert.Equal("Merged document name cannot be empty", empty.Text("lbError"));

            // The merged name is given as .docx, yet the result is looked for as bundle.pdf.
            WebPage queued = empty.Post("btnMerge", f => f["tbMergedName"] = "bundle.docx");
            Assert.Equal("CLOSE", queued.Value("tbAction"));

            // Queued as a Waiting row of "Lorlevo OCR Merge"; the stored timer job then asks TellaTra to serve the site's requests.
            for (int i = 0; i < 60 && !farm.MergeRows().Any(r => (string)r["FolderURL"] == lib.RootFolder.ServerRelativeUrl && (string)r["Status"] == "Waiting"); i++)
                Thread.Sleep(500);
            // Running the job once hands the waiting merge to TellaTra; WaitForFile then polls
            // until the PDF lands.
            Assert.Single(farm.OcrJobs()).RunNow();
            string text = Pages.PdfText(Pages.Local(WaitForFile(lib, "bundle.pdf")));
            Assert.Contains("FIRST PAGE", text);
            Assert.Contains("SECOND PAGE", text);

            // Waits up to 30 s for the folder's row to reach Completed before the site merge
            // starts.
            for (int i = 0; i < 60 && !farm.MergeRows().Any(r => (string)r["FolderURL"] == lib.RootFolder.ServerRelativeUrl && (string)r["Status"] == "Completed"); i++)
                Thread.Sleep(500);

            // A site merge, opened from ocrconfig: one Waiting row per library of the web, then back to ocrconfig.
            page = WebPage.Get(fx.Layouts + "LorlevoOCR/ocrurlmerge.aspx");
            // Named "site" with no extension, the rows carry FileName site.pdf.
            WebPage back = page.Post("btnMerge", f => { f["tbURL"] = site.Url; f["cbMergeSite"] = "on"; f["tbMergedName"] = "site"; });
            // The redirect to ocrconfig shows in Url, which comes from the recorded response
            // address.
            Assert.EndsWith("/LorlevoOCR/ocrconfig.aspx", back.Url.AbsolutePath);
            Func<List<SPListItem>> waiting = () => farm.MergeRows().Where(r => (string)r["Status"] == "Waiting" && (string)r["FileName"] == "site.pdf").ToList();
            for (int i = 0; i < 60 && !waiting().Any(r => (string)r["FolderURL"] == lib.RootFolder.ServerRelativeUrl); i++)
                Thread.Sleep(500);
            Assert.Contains(lib.RootFolder.ServerRelativeUrl, waiting().Select(r => (string)r["FolderURL"]));
            // The Waiting site rows are deleted, so later runs of the stored job do not find them.
            foreach (SPListItem r in waiting()) r.Delete();
        }
    }
}
