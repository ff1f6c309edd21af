/*
 * Runs the configurator's window through its own entry point on an STA thread, on a private X
 * display, with the farm folder switched for the length of each test. A WinForms timer on that
 * thread does two jobs: it answers every modal message box with OK while keeping its text, and
 * once the window's startup has filled the web application list it posts the test body onto the
 * window. The tests reach private fields and click handlers by reflection and then check the farm
 * through the shared fixture. The farm variable is set before Main runs and restored after the
 * thread ends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ConverterConfigurator;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using TalvaVio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 006's window started by its Main and driven through Form1's own handlers, each test on a farm folder of its own with 011's feature
    /// folders deployed. Activation reaches the fixture's ValroRen through the feature receiver. Message boxes are
    /// answered OK and their texts kept.
    /// </summary>
    [Collection("SharePoint farm")]
    public class ConverterConfiguratorTests : IClassFixture<ConverterConfiguratorTests.Display>
    {
        /// <summary>
        /// An Xvfb of the tests' own on a free display number. WinForms keeps its connection until the test process
        /// ends, so a shell ends the Xvfb only then.
        /// </summary>
        public class Display
        {
            /// <summary>
            /// Takes the first display number from 90 up that has no lock file: if /tmp/.X90-lock
            /// exists and .X91-lock does not, the server runs on :91.
            /// </summary>
            public Display()
            {
                int n = 90;
                while (File.Exists("/tmp/.X" + n + "-lock")) n++;
                // The shell starts Xvfb in the background, then tail --pid blocks until this test
                // process exits, and only then kills the server; output is discarded so the shell
                // holds none of the test's streams.
                Process.Start(new ProcessStartInfo("sh", "-c \"exec >/dev/null 2>&1 </dev/null; Xvfb :" + n + " -screen 0 1024x768x24 -nolisten tcp & x=$!; tail --pid="
                    + Process.GetCurrentProcess().Id + " -f /dev/null; kill $x\"") { UseShellExecute = false });
                // Waits at most 100 × 100 ms = 10 s for the server's socket, and goes on even if
                // it never appears.
                for (int i = 0; i < 100 && !File.Exists("/tmp/.X11-unix/X" + n); i++) Thread.Sleep(100);
                // Set process-wide before any form exists, so every window created later connects
                // to this server.
                Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
            }
        }

        readonly SharePointFarmFixture fx;
        /// <summary>
        /// Asking for Display makes xunit build the class fixture, and so set DISPLAY, before any
        /// test in this class runs.
        /// </summary>
        public ConverterConfiguratorTests(SharePointFarmFixture fx, Display display) { this.fx = fx; }

        /// <summary>
        /// The text each configurator handler shows in its message box when it succeeds.
        /// </summary>
        const string Done = "Operation completed successfully";

        /// <summary>
        /// GetField returns null for a name Form1 lacks, so a renamed field shows up here as a
        /// NullReferenceException.
        /// </summary>
        static T Get<T>(Form1 form, string field)
        {
            return (T)typeof(Form1).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        static void Call(Form1 form, string handler)
        {
            // The handler gets the form as sender, as a click would; its exceptions arrive wrapped
            // in TargetInvocationException, which WithForm unwraps.
            typeof(Form1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
        }


        /// <summary>
        /// Starts the window on a thread of its own through its Main, in a new farm; once the window's startup tick has
        /// filled the lists, runs test on the window's thread with the web application chosen, then closes the window.
        /// Returns the texts of the message boxes shown.
        /// </summary>
        List<string> WithForm(Action<Form1> test)
        {
            // A farm of its own per window, with the features deployed before Main, so each test
            // starts from the same state.
            string farm = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid().ToString("N"));
            fx.DeployFeatures(farm);
            Environment.SetEnvironmentVariable("LORLEVO_SP_FARM", farm);
            List<string> messages = new List<string>();
            Exception error = null;
            Thread t = new Thread(() =>
            {
                // Ticks every 100 ms on the window's thread, so it can answer boxes that block a
                // handler running on that same thread.
                using (System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    bool started = false;
                    answer.Tick += (s, e) =>
                    {
                        // Copied with ToList, since answering a box changes OpenForms while the
                        // loop is still running.
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                        {
                            messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                            // Setting DialogResult closes the modal box, and its ShowDialog
                            // returns OK to the handler that raised it.
                            box.DialogResult = DialogResult.OK;
                        }
                        Form1 form = Application.OpenForms.OfType<Form1>().FirstOrDefault();
                        // Waits until the form is open, its startup timer1 has stopped and
                        // cbApplications holds entries; started makes sure the test is posted only
                        // once.
                        if (started || form == null || Get<System.Windows.Forms.Timer>(form, "timer1").Enabled || Get<ComboBox>(form, "cbApplications").Items.Count == 0) return;
                        started = true;
                        // Posted, so that this timer goes on answering the message boxes that test brings up.
                        form.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                // Chosen through SelectedIndex, so the combo box raises its change
                                // event as a user's choice would.
                                Get<ComboBox>(form, "cbApplications").SelectedIndex = 0;
                                test(form);
                            }
                            catch (Exception ex) { error = ex; }
                            // Closed whether or not the test failed, so the message loop ends,
                            // Main returns and Join below returns.
                            form.Close();
                        }));
                    };
                    EventHandler idle = null;
                    // The handler removes itself, so the timer starts once, and only after the
                    // message loop is running.
                    idle = (s, e) => { Application.Idle -= idle; answer.Start(); };
                    Application.Idle += idle;
                    // Main runs on this thread, so the window, the timer and the posted test share
                    // one message loop.
                    typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
                }
            });
            // WinForms needs a single-threaded apartment.
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            // Puts back the fixture's farm for the other tests in the collection.
            Environment.SetEnvironmentVariable("LORLEVO_SP_FARM", fx.Farm);
            try { Directory.Delete(farm, true); }
            catch { }
            // Rethrows with its original stack, unwrapping what Call's reflection wrapped.
            if (error != null) ExceptionDispatchInfo.Capture(error is TargetInvocationException ? error.InnerException : error).Throw();
            return messages;
        }

        [Fact]
        public void EnableRegistersTheJobAndDisableRemovesItWithTheFeatures()
        {
            List<string> messages = WithForm(form =>
            {
                Assert.Equal("SharePoint - 80", Get<ComboBox>(form, "cbApplications").SelectedItem);
                Assert.Single(Get<ComboBox>(form, "cbServer").Items);
                Assert.True(Get<Button>(form, "btnEnable").Enabled);
                Assert.Empty(fx.OcrJobs());

                Call(form, "btnEnable_Click");
                // A second Enable leaves one job; the job runs every 5 minutes.
                Assert.Equal(5, Assert.IsType<wsOCRTimerJob>(Assert.Single(fx.OcrJobs())).Schedule.Interval);
                Assert.Equal(2, Get<ComboBox>(form, "cbSiteCollections").Items.Count);
                Call(form, "btnEnable_Click");
                Assert.Single(fx.OcrJobs());

                // Features added directly, to check that Disable removes them together with the
                // job.
                SPSite site = SPWebService.ContentService.WebApplications.First().Sites[0];
                site.Features.Add(SharePointFarmFixture.FeatureId("GarraLixLibrary"));
                site.Features.Add(SharePointFarmFixture.FeatureId("GarraLixMenu"));
                Call(form, "btnDisable_Click");
                Assert.Empty(fx.OcrJobs());
                Assert.Null(site.Features[SharePointFarmFixture.FeatureId("GarraLixLibrary")]);
                Assert.Null(site.Features[SharePointFarmFixture.FeatureId("GarraLixMenu")]);
                Assert.True(Get<Button>(form, "btnEnable").Enabled);
            });
            // One Done each for the two Enables and the Disable.
            Assert.Equal(new[] { Done, Done, Done }, messages);
        }

        [Fact]
        public void ActivateAndDeactivateChangeTheFeaturesOfTheChosenSiteCollection()
        {
            List<string> messages = WithForm(form =>
            {
                Call(form, "btnEnable_Click");
                // Index 1 is the second site collection.
                Get<ComboBox>(form, "cbSiteCollections").SelectedIndex = 1;
                // The list's items pair a display string with the site collection's id.
                SPSite site = new SPSite(((KeyValuePair<string, Guid>)Get<ComboBox>(form, "cbSiteCollections").SelectedItem).Value);
                Assert.True(Get<Button>(form, "btnAdd").Enabled);

                // The library feature's receiver throws unless it installed the job through ValroRen.
                Call(form, "btnAdd_Click");
                Assert.NotNull(site.Features[SharePointFarmFixture.FeatureId("GarraLixLibrary")]);
                Assert.NotNull(site.Features[SharePointFarmFixture.FeatureId("GarraLixMenu")]);
                Assert.True(Get<Button>(form, "btnRemove").Enabled);

                Call(form, "btnRemove_Click");
                Assert.Null(site.Features[SharePointFarmFixture.FeatureId("GarraLixLibrary")]);
                Assert.Null(site.Features[SharePointFarmFixture.FeatureId("GarraLixMenu")]);
                Assert.True(Get<Button>(form, "btnAdd").Enabled);
            });
            // One Done each for Enable, Add and Remove.
            Assert.Equal(new[] { Done, Done, Done }, messages);
        }

        [Fact]
        public void WordAutomationServiceTestConvertsTestDocx()
        {
            List<string> messages = WithForm(form =>
            {
                Call(form, "btnWord_Click");
                // The test list is gone again once the test completes.
                Assert.Null(SPWebService.ContentService.WebApplications.First().Sites[0].RootWeb.Lists.TryGetList("LorlevoConverterTest"));
            });
            // The confirmation question is answered OK, and then the success box follows.
            Assert.Equal(new[] { "This operation may take up to 5 minutes. Do you want to continue?", "Word Automation Services test completed successfully" }, messages);
        }
    }
}
