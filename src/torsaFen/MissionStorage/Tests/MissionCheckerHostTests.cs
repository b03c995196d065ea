/*
 * Runs the plug-in end to end inside the host window. One window is opened for the whole class on
 * a background STA thread through the example's StartHost, which also starts the plug-in when the
 * window is shown. Every read or write of a control or of the static MainView state goes through
 * Ui, which marshals it onto that thread with Invoke, while the test thread polls with WaitUntil.
 * ResetVehicle restores the simulated vehicle before each test. The window, the loaded mission and
 * the limits file are shared across tests; the limits file is moved aside at start and restored at
 * the end.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MissionCheckerPlugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace torsaFen.MissionStorage.Tests
{
    /// <summary>
    /// The plug-in in the stand-in host window, started as the example starts it, on a UI thread of
    /// its own; each test acts as the user does and reads what the window shows.
    /// </summary>
    [TestClass]
    public class MissionCheckerHostTests
    {
        /// <summary>
        /// The limits file in the user's Documents folder under torsafen.
        /// StartAddsMenuItemPanelAndLimitsFile expects it to hold wp_max_distance 3000 and
        /// wp_min_distance 200.
        /// </summary>
        static readonly string LimitsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsafen", "MissionCheckerLimits.json");
        /// <summary>
        /// Stays null when no limits file existed at start; StopHost then deletes the file without
        /// writing one back.
        /// </summary>
        static string savedLimits;
        /// <summary>
        /// Created on the UI thread; the test thread reads it only after started has been set, and
        /// touches its members only through Ui.
        /// </summary>
        static MainView window;

        /// <summary>
        /// Runs once before any test in the class.
        /// </summary>
        [ClassInitialize]
        public static void StartHost(TestContext context)
        {
            // The user's own limits file is put back when the tests end.
            if (File.Exists(LimitsFile))
            {
                // Read and deleted so the plug-in starts without the user's limits.
                savedLimits = File.ReadAllText(LimitsFile);
                File.Delete(LimitsFile);
            }
            // Its Shown handler is added after the one StartHost adds, and handlers run in the
            // order they were added. The signal therefore comes after RunOnStart and the first
            // GenerateFlightRoute.
            ManualResetEventSlim started = new ManualResetEventSlim();
            // A background thread does not keep the test process alive if the window is never
            // closed.
            Thread ui = new Thread(() =>
            {
                window = Example.Program.StartHost(@"Assets\MissionShouldPass.plan", "vehicle.json");
                window.Shown += (sender, e) => started.Set();
                Application.Run(window);
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment, and this must be set before Start.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Fails the class setup if the window has not been shown within 30 seconds.
            Assert.IsTrue(started.Wait(30000), "The host window did not open.");
        }

        [ClassCleanup]
        public static void StopHost()
        {
            // Closing the window on its own thread ends Application.Run there.
            Ui(() => window.Close());
            File.Delete(LimitsFile);
            if (savedLimits != null)
            {
                File.WriteAllText(LimitsFile, savedLimits);
            }
        }

        /// <summary>
        /// Runs before each test.
        /// </summary>
        [TestInitialize]
        public void ResetVehicle()
        {
            Ui(() =>
            {
                // Disconnecting first raises Disconnected, so the plug-in sees a link drop before
                // the state is replaced.
                if (window.IsConnected)
                {
                    window.SetConnected(false);
                }
                VehicleConnection file = JsonFile.Read<VehicleConnection>("vehicle.json");
                // The state and parameters are assigned onto the existing MavConnection rather
                // than replacing it. This keeps handlers already hooked to it, such as the Arm
                // button's OnArmingStateChanged, attached.
                MainView.MavConnection.CurrentState = file.CurrentState;
                MainView.MavConnection.Params = file.Params;
                // Empties the vehicle's mission, so upload tests start from a count of 0.
                MainView.MavConnection.ClearMission();
            });
        }

        /// <summary>
        /// Invoke runs the delegate on the window's thread and blocks until it returns.
        /// </summary>
        static void Ui(Action action) => window.Invoke(action);
        /// <summary>
        /// Invoke returns object, so the result is cast back to T.
        /// </summary>
        static T Ui<T>(Func<T> function) => (T)window.Invoke(function);

        /// <summary>
        /// Evaluates the condition on the UI thread every 20 ms. It fails with the given text once
        /// the time limit, 15 s by default, has passed.
        /// </summary>
        static void WaitUntil(Func<bool> condition, string what, int milliseconds = 15000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Ui(condition))
            {
                Assert.IsTrue(watch.ElapsedMilliseconds < milliseconds, "Timed out waiting for " + what);
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Finds the plug-in's panel by control name inside the map control "MainMap". An unknown
        /// name gives null, and the next member access then throws.
        /// </summary>
        static MissionCheckerControl Panel => Ui(() => (MissionCheckerControl)MainView._dockMap.Controls["MainMap"].Controls["MissionCheckerControl"]);

        /// <summary>
        /// The path is relative to the process's current directory.
        /// </summary>
        static void Load(string plan) => Ui(() => MainView.Mission.LoadFromFile(@"Assets\" + plan + ".plan"));

        /// <summary>Loads the plan, raises the host's route event and returns the panel's text.</summary>
        static string RouteCheck(string plan)
        {
            Load(plan);
            MissionCheckerControl panel = Panel;
            // Clearing the text makes an empty list the sign that no new result has arrived yet.
            Ui(() => panel.TB_CheckerList.Text = "");
            // An event raised while the last check is finishing is dropped, so it is raised again.
            for (int tries = 0; Ui(() => panel.TB_CheckerList.Text) == ""; tries++)
            {
                // About 5 seconds in all: ten tries 500 ms apart.
                Assert.IsTrue(tries < 10, "The route check did not run.");
                Ui(() => MainView._dockMap.GenerateFlightRoute());
                Thread.Sleep(500);
            }
            string text = Ui(() => panel.TB_CheckerList.Text);
            bool passed = text.StartsWith("Mission checked successfully.");
            // A passed check is expected to collapse the panel to 20 px and a failed one to widen
            // it to 377 px. Waiting for that width lets callers see the final layout.
            WaitUntil(() => panel.Width == (passed ? 20 : 377), "the panel to settle");
            return text;
        }

        /// <summary>Does the action later on the UI thread, waits for the dialog it opens and returns its text.</summary>
        static Form OpenDialog(Action action, out string text)
        {
            // BeginInvoke queues the action and returns. Invoke would block the test thread until
            // the modal dialog opened by the action was closed, which only the test can do.
            window.BeginInvoke(action);
            // Any visible open form other than the main window counts as the dialog.
            Func<Form> dialog = () => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f != window && f.Visible);
            WaitUntil(() => dialog() != null, "a dialog");
            Form form = Ui(dialog);
            // The texts of all labels in the dialog, joined by newlines. A DarkMessageBox holds
            // one label, so UploadRefusedWhenNotConnected can compare the whole text.
            text = Ui(() => string.Join("\n", Descendants(form).OfType<Label>().Select(l => l.Text)));
            return form;
        }

        static void Press(Form dialog, string button)
        {
            // First throws when no button has exactly this text.
            Ui(() => Descendants(dialog).OfType<Button>().First(b => b.Text == button).PerformClick());
            WaitUntil(() => !dialog.Visible, "the dialog to close");
        }

        /// <summary>
        /// Depth-first, each control before its children.
        /// </summary>
        static IEnumerable<Control> Descendants(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(Descendants(c)));

        /// <summary>
        /// Calls the protected OnClick by reflection, which raises Click, so controls without a
        /// public PerformClick can be clicked.
        /// </summary>
        static void Click(Control control) => Ui(() => control.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty }));

        [TestMethod]
        public void StartAddsMenuItemPanelAndLimitsFile()
        {
            // Single fails unless the plug-in added exactly one item to the Tools menu.
            ToolStripMenuItem item = Ui(() => ((ToolStripDropDownButton)window.TopMenuToolStrip.Items["Menu_Map_Tools"]).DropDownItems.OfType<ToolStripMenuItem>().Single());
            Assert.AreEqual("Check mission", item.Text);
            Assert.AreEqual(Keys.Control | Keys.M, item.ShortcutKeys);

            RouteCheck("MissionShouldPass");
            MissionCheckerControl panel = Panel;
            Control map = Ui(() => panel.Parent);
            Assert.AreEqual("MainMap", map.Name);
            // The panel is expected to sit 5 px inside the map's right and bottom edges.
            Assert.AreEqual(Ui(() => map.Width - 5), Ui(() => panel.Right));
            Assert.AreEqual(Ui(() => map.Height - 5), Ui(() => panel.Bottom));

            // Read straight from disk, as the plug-in left it.
            Dictionary<string, double> limits = JsonFile.Read<Dictionary<string, double>>(LimitsFile);
            Assert.AreEqual(3000, limits["wp_max_distance"]);
            Assert.AreEqual(200, limits["wp_min_distance"]);
        }

        [TestMethod]
        public void MenuCheckShowsResultDialog()
        {
            ToolStripItem item = Ui(() => ((ToolStripDropDownButton)window.TopMenuToolStrip.Items["Menu_Map_Tools"]).DropDownItems["checkMissionToolStripMenuItem"]);
            Load("MissionShouldPass");
            // The menu check opens a modal result dialog, so it is clicked through OpenDialog.
            Form dialog = OpenDialog(() => item.PerformClick(), out string text);
            StringAssert.Contains(text, "Mission checked successfully.");
            Press(dialog, "Accept");

            Load("MissionWpDistanceFail");
            dialog = OpenDialog(() => item.PerformClick(), out text);
            StringAssert.Contains(text, "1. Distance between waypoints: 4 and 5 is too big.");
            // Abort closes the dialog of the failed check.
            Press(dialog, "Abort");
        }

        [TestMethod]
        public void RouteCheckShowsResultInPanel()
        {
            StringAssert.StartsWith(RouteCheck("MissionLoiterRadiusGroundCollision"), "1. Possible ground collision at loiter waypoint id: 3.");
            // A failed check shows the list, and a passed one hides it.
            Assert.IsTrue(Ui(() => Panel.TB_CheckerList.Visible));
            StringAssert.StartsWith(RouteCheck("MissionShouldPass"), "Mission checked successfully.");
            Assert.IsFalse(Ui(() => Panel.TB_CheckerList.Visible));
        }

        [TestMethod]
        public void PanelStripClickTogglesPanel()
        {
            RouteCheck("MissionShouldPass");
            MissionCheckerControl panel = Panel;
            // Searches all nested controls; [0] throws if no control has that name.
            Control strip = Ui(() => panel.Controls.Find("HideShowBtn", true)[0]);
            int right = Ui(() => panel.Right);
            // The width toggles between 20 and 377 px while Right stays put, so the panel grows
            // and shrinks towards the left.
            Click(strip);
            Assert.AreEqual(377, Ui(() => panel.Width));
            Assert.AreEqual(right, Ui(() => panel.Right));
            Click(strip);
            Assert.AreEqual(20, Ui(() => panel.Width));
            Assert.AreEqual(right, Ui(() => panel.Right));
        }

        [TestMethod]
        public void LimitsFileSetsWaypointDistance()
        {
            try
            {
                // A 1000 m maximum is expected to make the leg from 2 to 3 of the passing plan too
                // long.
                JsonFile.Write(new Dictionary<string, double> { { "wp_max_distance", 1000 }, { "wp_min_distance", 200 } }, LimitsFile);
                // The test relies on a fresh MissionChecker's read reaching the check that the
                // running plug-in performs.
                new MissionChecker().readMissionCheckerLimits();
                StringAssert.StartsWith(RouteCheck("MissionShouldPass"), "1. Distance between waypoints: 2 and 3 is too big.");
            }
            finally
            {
                // Puts back the 3000 and 200 values that StartAddsMenuItemPanelAndLimitsFile
                // expects, even when the assertion fails.
                JsonFile.Write(new Dictionary<string, double> { { "wp_max_distance", 3000 }, { "wp_min_distance", 200 } }, LimitsFile);
                new MissionChecker().readMissionCheckerLimits();
            }
        }

        [TestMethod]
        public void UploadRefusedWhenNotConnected()
        {
            Load("MissionShouldPass");
            Form dialog = OpenDialog(() => window.BTN_Upload.PerformClick(), out string text);
            Assert.AreEqual("Please check your connection", text);
            Press(dialog, "Ok");
            // A refused upload sends nothing, and ResetVehicle left the vehicle empty.
            Assert.AreEqual(0, MainView.MavConnection.MissionItems.Count);
        }

        [TestMethod]
        public void CheckedUploadReachesVehicle()
        {
            Ui(() => window.SetConnected(true));
            Load("MissionShouldPass");
            // BeginInvoke, so a dialog, if one opened, would not block the test thread.
            window.BeginInvoke((Action)(() => window.BTN_Upload.PerformClick()));
            // Mission.UploadWPS clears IsDirty only after every item has been sent; both plans are
            // expected to give 7 items.
            WaitUntil(() => MainView.MavConnection.MissionItems.Count == 7 && !MainView.Mission.IsDirty, "the upload");

            Load("MissionWpDistanceFail");
            // Emptied so that a count of 0 after Abort shows nothing was sent.
            MainView.MavConnection.ClearMission();
            Form dialog = OpenDialog(() => window.BTN_Upload.PerformClick(), out string text);
            StringAssert.Contains(text, "is too big.");
            Press(dialog, "Abort");
            // Gives a wrongly started upload time to send items before the count is checked.
            Thread.Sleep(300);
            Assert.AreEqual(0, MainView.MavConnection.MissionItems.Count);
            dialog = OpenDialog(() => window.MissionWarning.PerformClick(), out text);
            // Accepting the warning is expected to upload the failing mission anyway.
            Press(dialog, "Accept");
            WaitUntil(() => MainView.MavConnection.MissionItems.Count == 7 && !MainView.Mission.IsDirty, "the upload");
        }

        [TestMethod]
        public void UploadDuringSyncAndAfterLinkLoss()
        {
            Ui(() => window.SetConnected(true));
            Load("MissionShouldPass");
            window.BeginInvoke((Action)(() => window.BTN_Upload.PerformClick()));
            // Waits until the first upload is running, so the second click is made during it.
            WaitUntil(() => MainView.Mission.SyncInProgress, "the first upload to start");
            Form dialog = OpenDialog(() => window.BTN_Upload.PerformClick(), out string text);
            Assert.AreEqual("Mission uploading in progress, cancel?", text);
            // Yes cancels the running upload and starts a new one, which must deliver all 7 items.
            Press(dialog, "Yes");
            WaitUntil(() => !MainView.Mission.SyncInProgress && MainView.MavConnection.MissionItems.Count == 7, "the new upload");

            window.BeginInvoke((Action)(() => window.BTN_Upload.PerformClick()));
            WaitUntil(() => MainView.Mission.SyncInProgress, "the upload to start");
            // Mission.UploadWPS checks the link before each item and throws when it is down. Its
            // finally block still clears SyncInProgress.
            Ui(() => window.SetConnected(false));
            // The failed upload leaves the mission dirty.
            WaitUntil(() => !MainView.Mission.SyncInProgress && MainView.Mission.IsDirty, "the upload to fail");
            // The upload stopped before its last item.
            Assert.IsTrue(MainView.MavConnection.MissionItems.Count < 7);
        }

        [TestMethod]
        public void PanelHiddenWhileArmed()
        {
            MissionCheckerControl panel = Panel;
            // The vehicle is armed before connecting, so the panel must be hidden as soon as the
            // link opens.
            Ui(() => MainView.MavConnection.CurrentState.IsVehicleArmed = true);
            Ui(() => window.SetConnected(true));
            Assert.IsFalse(Ui(() => panel.Visible));
            Ui(() => MainView.MavConnection.SetArmed(false));
            Assert.IsTrue(Ui(() => panel.Visible));
            Ui(() => window.BTN_Arm.PerformClick());
            Assert.IsFalse(Ui(() => panel.Visible));
            // Raises the arming change again, so the panel and the Arm button text are back before
            // the next test. ResetVehicle replaces the state without raising it.
            Ui(() => MainView.MavConnection.SetArmed(false));
        }

        [TestMethod]
        public void VehiclePositionAndReturnParametersChangeTheCheck()
        {
            Ui(() => window.SetConnected(true));
            // The vehicle stands on the takeoff point.
            Ui(() => { MainView.MavConnection.CurrentState.VehicleLatitude = 47.201; MainView.MavConnection.CurrentState.VehicleLongitude = 8.2; });
            // With a connected vehicle, its position stands in for home, and the takeoff waypoint
            // lies too close to it.
            StringAssert.StartsWith(RouteCheck("MissionShouldPass"), "1. First takeoff waypoint is too close.");
            Ui(() => MainView.MavConnection.CurrentState.VehicleGPS_Count = 3);
            // With a GPS count of 3, the same position no longer fails the takeoff distance rule.
            StringAssert.StartsWith(RouteCheck("MissionShouldPass"), "Mission checked successfully.");

            Ui(() => { MainView.MavConnection.CurrentState.VehicleLatitude = 47.47; MainView.MavConnection.CurrentState.VehicleLongitude = 8.5; });
            // Trim drops whitespace that the panel text may carry after the message.
            Assert.AreEqual("1. Possible ground collision when RTL from WP 5 to Home.", RouteCheck("MissionLowReturn").Trim());
            // A return type and a 600 m return altitude clear the hill, as in the 600 m case of
            // the rule tests, leaving only the missing land start.
            Ui(() => { MainView.MavConnection.Params["RTL_TYPE"] = 1; MainView.MavConnection.Params["RTL_RETURN_ALT"] = 600; });
            Assert.AreEqual("1. No DO_LAND sequence defined. Advice: define Land Start waypoint before landing point.", RouteCheck("MissionLowReturn").Trim());
        }
    }
}
