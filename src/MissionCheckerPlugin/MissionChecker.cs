/*
 * Adds a mission check to the host app, runs it before upload and when a flight route is
 * generated, and shows its findings. At start, RunOnStart loads the distance limits from JSON, or
 * writes the defaults if there is no file. It then adds a Ctrl+M menu item, moves the upload and
 * mission-warning clicks to PerformCheckAction, and docks a status panel on the map.
 * PerformMissionCheck takes home position and return settings from the connected vehicle when it
 * can, runs MissionCheckerLogic, and builds a numbered, capped error text, optionally in a dialog
 * where the user can accept anyway. Arming events hide the panel while armed, and route events run
 * the check in the background.
 */
using DarkUI.Forms;
using GDPlugin;
using torsaFen;
using torsaFen.Forms.Docking;
using torsaFen.MissionStorage;
using Localization;
using static MissionCheckerPlugin.MissionCheckerLogic;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Utilities;

namespace MissionCheckerPlugin
{

    public class MissionChecker : IPlugin
    {
        public DarkUI.Docking.DarkToolWindow pluginUI { get; set; }
        public bool isWidget => false;
        public string Name => "Mission Checker";

        public string InsertAfter => "";

        public string MenuPath => "";

        public string gcsVersion => "1.8.11.0";

        public bool isLicenseValidated { get; set; }

        /// <summary>
        /// Resource strings are looked up against the MissionCheckerUI type, so the dialog and the
        /// messages share one localization source.
        /// </summary>
        private LanguageProvider L = new LanguageProvider(typeof(MissionCheckerUI));
        /// <summary>
        /// Defaults stay in use only when no config file exists; if one exists it replaces the
        /// whole dictionary, so a key missing from the file is missing here too.
        /// </summary>
        public static Dictionary<string, double> MissionCheckerLimits = new Dictionary<string, double>() { { "wp_max_distance", 3000 }, { "wp_min_distance", 200 } };

        private MissionCheckerControl mCheckerControl;
        /// <summary>
        /// Holds the last background check started by OnFlightRouteGenerated, so a new one is
        /// skipped while it still runs.
        /// </summary>
        private Task _running;

        public void RunOnStart()
        {
            // Searches only the top-level menu items; if "Menu_Map_Tools" is not found, no menu
            // entry is added, but the button hooks below are still installed.
            ToolStripItem[] menuitems = MainView.GetInstance().TopMenuToolStrip.Items.Find("Menu_Map_Tools", false);
            readMissionCheckerLimits();
            if (menuitems.Length > 0)
            {
                //Mission Check using the menu
                var checkmenuitem = new System.Windows.Forms.ToolStripMenuItem
                {
                    ForeColor = System.Drawing.Color.FromArgb(220, 220, 220),
                    Name = "checkMissionToolStripMenuItem",
                    ShortcutKeys = Keys.Control | Keys.M,
                    Size = new System.Drawing.Size(180, 22),
                    Text = L.GetResourceValue("Check mission")
                };
                // The menu check is never silent and always shows a dialog; its result is ignored,
                // so it never uploads.
                checkmenuitem.Click += (sender, e) =>
                {
                    PerformMissionCheck(MainView.Mission, false, true);
                };
                ((ToolStripDropDownButton)menuitems[0]).DropDownItems.Add(new ToolStripSeparator());
                ((ToolStripDropDownButton)menuitems[0]).DropDownItems.Add(checkmenuitem);
            }
            //Unregister event to use a new one
            MainView.GetInstance().BTN_Upload.Click -= MainView.GetInstance().BTN_Upload_Click;
            // Unregister from mission warning to avoid repeating planned flight check
            MainView.GetInstance().MissionWarning.Click -= MainView.GetInstance().BTN_Upload_Click;
            //Mission Check using upload button
            MainView.GetInstance().BTN_Upload.Click += PerformCheckAction;
            //Mission Check using mission conflict notification button
            MainView.GetInstance().MissionWarning.Click += PerformCheckAction;

            // Created before the route handler is subscribed, because that handler writes to this
            // panel.
            mCheckerControl = new MissionCheckerControl();
            //Mission Check when new flight route generated. Generate flight controller specific errors
            MainView._dockMap.OnFlightRouteGenerated += OnFlightRouteGenerated;
            //Armed/disarmed event handler
            MainView.Connected += MainView_Connected;
            MainView.Disconnected += MainView_Disconnected;

            Control[] controlarray = MainView._dockMap.Controls.Find("MainMap", false);
            if (controlarray.Length > 0)
            {
                // Guards against adding the panel twice if RunOnStart runs again.
                if (!controlarray[0].Controls.Contains(mCheckerControl))
                {
                    controlarray[0].Controls.Add(mCheckerControl);
                }
                // Places the panel 5 pixels from the bottom-right corner; for example an 800x600
                // map and a 200x100 panel give (595, 495).
                mCheckerControl.Location = new Point((controlarray[0].Width) - mCheckerControl.Width - 5,
                                                     (controlarray[0].Height) - mCheckerControl.Height - 5);
                // The anchor keeps that corner offset when the map is resized.
                mCheckerControl.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
                mCheckerControl.MinimizePanel();
            }
        }

        /// <summary>
        /// Reads limits from the "torsafen" folder under the user's Personal folder; if there is no
        /// file, the current defaults are written there so the user can edit them.
        /// </summary>
        public void readMissionCheckerLimits()
        {
            string cfgFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsafen", "MissionCheckerLimits.json");
            if (File.Exists(cfgFile))
            {

                MissionCheckerLimits = JsonFile.Read<Dictionary<string, double>>(cfgFile);
            }
            else
            {
                JsonFile.Write(MissionCheckerLimits, cfgFile);
            }
        }

        private void MainView_Connected(object sender, EventArgs e)
        {
            //Register connected disconnected event only when connected 
            //in case for example ardupilot vehicle tries to re-arm event is raised
            if (MainView.MavConnection != null)
                MainView.MavConnection.OnArmingStateChanged += MavConnection_OnArmingStateChanged;
            
            // Connected may be raised on a non-UI thread, so the visibility change is marshalled
            // to the control's thread, once the panel has a handle. The panel is hidden while armed.
            if (MainView.MavConnection != null && mCheckerControl.IsHandleCreated)
                mCheckerControl.Invoke((MethodInvoker)delegate {
                    // Shows the panel only while the vehicle is disarmed.
                    mCheckerControl.Visible = !MainView.MavConnection.CurrentState.IsVehicleArmed;
                    mCheckerControl.Invalidate();
                });
        }
        /// <summary>
        /// Connected subscribes again on every connection, so this removal keeps the arming handler
        /// from running twice after a reconnect.
        /// </summary>
        private void MainView_Disconnected(object sender, EventArgs e)
        {
            if (MainView.MavConnection != null)
                MainView.MavConnection.OnArmingStateChanged -= MavConnection_OnArmingStateChanged;
        }

        /// <summary>
        /// Invoke blocks this thread until the UI thread has applied the change; without a handle
        /// the event is dropped.
        /// </summary>
        private void MavConnection_OnArmingStateChanged(object sender, bool isArmed)
        {
            if (mCheckerControl.IsHandleCreated)
            {
                mCheckerControl.Invoke((MethodInvoker)delegate {
                    mCheckerControl.Visible = !isArmed;
                    mCheckerControl.Invalidate();
                });
            }
        }

        /// <summary>
        /// Route events that arrive while a check runs are dropped, not queued, so only the first
        /// of a burst is checked.
        /// </summary>
        private void OnFlightRouteGenerated(object sender, EventArgs e)
        {

            if (_running != null && !_running.IsCompleted)
            {
                return;
            }
            // A Task created and then started runs the check on the thread pool, away from the UI
            // thread.
            _running = new Task(() =>
            {
                Tuple<bool, System.Text.StringBuilder> checkResult;
                // Locking the mission object keeps this check apart from other code that locks the
                // same object while changing the mission.
                lock (MainView.Mission)
                {
                    // Silent and without a dialog; if the vehicle is connected and armed, the
                    // check returns success at once with "Uav is Armed.".
                    checkResult = this.PerformMissionCheck(MainView.Mission, true, false);
                }

                // The text is set on the UI thread through Invoke; the builder holds the success
                // line or the numbered errors.
                mCheckerControl.Invoke((MethodInvoker)delegate {
                    mCheckerControl.TB_CheckerList.Text = checkResult.Item2.ToString();
                });

                try
                {
                    // Success collapses the panel, and failure expands it so the error list is
                    // visible; exceptions from either call are discarded.
                    if (checkResult.Item1)
                    {
                        //Change checker state
                        mCheckerControl.MinimizePanel();
                    }
                    else
                    {
                        mCheckerControl.MaximizePanel();
                    }
                }
                catch (Exception) { }

            });
            _running.Start();
        }

        /// <summary>
        /// Runs in order: connection check, in-flight guard, mission check, cancel prompt for an
        /// upload already running, then upload.
        /// </summary>
        private async void PerformCheckAction(object sender, EventArgs e)
        {
            if (!MainView.GetInstance().IsConnected)
            {
                DarkMessageBox.ShowInformation(L.GetResourceValue("Please check your connection"), "Communication error", DarkDialogButton.Ok);
                return;
            }

            // An armed vehicle flying in MISSION mode makes the click do nothing, without a
            // message.
            if ((MainView.MavConnection.CurrentState.VehicleFlightMode.Equals("MISSION")) && MainView.MavConnection.CurrentState.IsVehicleArmed)
            {
                //Can't upload missions in flight
                return;
            }

            try
            {
                // Silent but with a dialog: success shows nothing, and failure shows the list,
                // where answering Yes makes Item1 true and lets the upload go on. If the check
                // throws, the exception is caught here and the upload continues.
                if (PerformMissionCheck(MainView.Mission, true, true).Item1 == false)
                    return;
            }
            catch
            {
            }


            //Check if mission is already uploading
            try
            {
                if (MainView.Mission.SyncInProgress)
                {
                    // Yes cancels the running sync, clears its flag and goes on to a new upload;
                    // No leaves the running one alone.
                    if (DarkMessageBox.ShowWarning("Mission uploading in progress, cancel?", "Warning", DarkDialogButton.YesNo) == DialogResult.Yes)
                    {
                        MainView.Mission.DoCancel();
                        MainView.Mission.SyncInProgress = false;
                    }
                    else
                    {
                        return;
                    }

                }
                // The upload runs on a worker thread, so the progress bar is toggled through the
                // thread-safe helper.
                await Task.Run(() =>
                {
                    ControlPropertyHelper.SetControlPropertyThreadSafe(MainView.GetInstance().MainProgressBar, "Visible", true);
                    MainView.Mission.UploadWPS(MainView.GetInstance().MainProgressBar);
                    ControlPropertyHelper.SetControlPropertyThreadSafe(MainView.GetInstance().MainProgressBar, "Visible", false);
                });




            }
            catch (Exception ex)
            {
                // On any upload error the bar is hidden and the mission marked dirty, so it counts
                // as not in sync, and the error is logged.
                ControlPropertyHelper.SetControlPropertyThreadSafe(MainView.GetInstance().MainProgressBar, "Visible", false);
                MainView.Mission.IsDirty = true;
                MainView.log.Error("BTN_Upload click action fails.", ex);
            }
        }

        /// <summary>
        /// Unused lifecycle hook.
        /// </summary>
        public void Run()
        {
        }

        /// <summary>
        /// Unused lifecycle hook.
        /// </summary>
        public void RunOnClose()
        {
        }

        /**
         * Checks current mission validity
         * return [boolean, string] first item is true if mission check was successful
         */
        public Tuple<bool, System.Text.StringBuilder> PerformMissionCheck(Mission plannedMission, bool silentCheck = false, bool showDialog = true)
        {
            // 99 shown errors for silent text output; cut to 7 below when a dialog is shown.
            int maxErrorShowLimit = 99;
            // Becomes true only when the vehicle's RTL_TYPE rounds to 1.
            bool returnActionSet = false;
            // True only when the vehicle is disarmed and reports more than 3 satellites, i.e. 4 or
            // more, so its position replaces home.
            bool isPositionFixed = false;
            // Local copies are used as fallbacks when no vehicle position or RTL parameters are
            // available. Locationwp is a struct, so setting lat/lng below leaves the mission's
            // home as it is.
            Locationwp homeLocation = MainView.Mission.HomePosition;
            float returnAltitude = MainView.Mission.ReturnAltitude;

            // The cap counts numbered errors, not lines, so a wrapped message can still take more
            // room.
            if (showDialog)
            {
                //Limit error output to 7 lines
                maxErrorShowLimit = 7;
            }

            //Checking rtl limit parameters
            try
            {
                //If uav is not connected - use mission alt, home position 
                if (MainView.GetInstance().IsConnected && MainView.MavConnection.CurrentState.VehicleLatitude != 0 && MainView.MavConnection.CurrentState.VehicleLongitude != 0)
                {
                    // Background checks pass an armed vehicle at once, so no errors are reported
                    // in flight.
                    if (MainView.MavConnection.CurrentState.IsVehicleArmed && !showDialog)
                    {
                        return new Tuple<bool, System.Text.StringBuilder>(true, new System.Text.StringBuilder("Uav is Armed."));
                    }
                    if (!MainView.MavConnection.CurrentState.IsVehicleArmed && MainView.MavConnection.CurrentState.VehicleGPS_Count > 3)
                    {
                        homeLocation.lat = MainView.MavConnection.CurrentState.VehicleLatitude;
                        homeLocation.lng = MainView.MavConnection.CurrentState.VehicleLongitude;
                        isPositionFixed = true;
                    }
                    // Checking rtl altitude parameters
                    try
                    {
                        // Return altitude is taken from the vehicle only when RTL_TYPE exists and
                        // rounds to 1; otherwise the mission's own return altitude stays.
                        if (MainView.MavConnection.ParamList["RTL_TYPE"] != null)
                        {
                            // Rounding makes a stored value such as 0.6 or 1.4 count as 1.
                            if ((int)Math.Round(MainView.MavConnection.ParamList["RTL_TYPE"].GetValue()) == 1)
                            {
                                returnActionSet = true;
                                // returnActionSet is already true at this point, so only the
                                // parameter's presence decides.
                                if (returnActionSet && MainView.MavConnection.ParamList["RTL_RETURN_ALT"] != null)
                                {
                                    returnAltitude = (float)MainView.MavConnection.ParamList["RTL_RETURN_ALT"].GetValue();
                                }
                            }
                        }

                    }
                    catch
                    {
                        // A failed parameter read is reported only in dialog mode; the check goes
                        // on with the fallbacks.
                        if (showDialog)
                            DarkMessageBox.ShowInformation(L.GetResourceValue("Unable to read Return mode action settings. Not critical."), "Information", DarkDialogButton.Ok);
                    }

                }
            }
            catch { }
            // The logic gets home, return action and altitude at creation and the planned mission
            // per call; a position fix changes how the takeoff distance is judged.
            List<MissionCheckerResult> results = MissionCheckerLogic.GetInstance(homeLocation, returnActionSet, returnAltitude).CheckMission(plannedMission, isPositionFixed);

            System.Text.StringBuilder sb = new System.Text.StringBuilder("");
            bool status = false;
            // Success needs a single MISSION_OK result, or exactly a missing-DO_LAND result
            // followed by MISSION_OK.
            if (results.Count == 1 && results[0].status == MissionCheckerStatus.MISSION_OK)
            {
                sb.AppendLine(L.GetResourceValue("Mission checked successfully."));
                status = true;
            }
            if ((results.Count == 2) && results[0].status == MissionCheckerStatus.MISSION_FAIL_NO_DO_LAND && results[1].status == MissionCheckerStatus.MISSION_OK)
            {
                sb.AppendLine(L.GetResourceValue("Mission checked successfully."));
                status = true;
            }
            // Any missing-DO_LAND result clears the text and sets status false, and that also
            // undoes the two-result success above.
            if (results.FindIndex((MissionCheckerLogic.MissionCheckerResult item) => item.status == MissionCheckerStatus.MISSION_FAIL_NO_DO_LAND) >= 0)
            {
                sb.Clear();
                status = false;
            }
            // Errors are grouped by type, not listed in result order: the first pass lists
            // takeoff, landing, distance and terrain errors, and the second lists geofence,
            // loiter, spacing, slope and RTL errors.
            if(!status)
            {
                int errorDisplayCount = 0;
                foreach (MissionCheckerResult item in results)
                {
                    if (item.status != MissionCheckerStatus.MISSION_OK)
                    {
                        // The cap is checked before each non-OK result; with a limit of 7, the 8th
                        // such result appends "..." and ends this pass, even if its type belongs
                        // to the other pass.
                        if (errorDisplayCount >= maxErrorShowLimit) { sb.Append("..."); break; }
                        switch (item.status)
                        {
                            case MissionCheckerStatus.MISSION_FAIL_NO_TAKEOFF:
                                sb.AppendLine(string.Format("{0}. {1}", ++errorDisplayCount, L.GetResourceValue("Planned mission contains no TAKEOFF command.")));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_NO_LAND:
                                sb.AppendLine(string.Format("{0}. {1}", ++errorDisplayCount, L.GetResourceValue("Planned mission contains no LAND command.")));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_NO_DO_LAND:
                                sb.AppendLine(string.Format("{0}. {1}", ++errorDisplayCount, L.GetResourceValue("No DO_LAND sequence defined. Advice: define Land Start waypoint before landing point.")));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_TOTAL_DISTANCE:
                                // The checker's limits are in meters before unit conversion.
                                sb.AppendLine(string.Format("{0}. {1} ", ++errorDisplayCount, L.GetResourceValue("Total flight distance is more than")) + MainView.UnitsConverter.DistanceToDisplayUnits(MISSION_MAX_DISTANCE).ToString("0.00") + " " + MainView.UnitsConverter.GetDistanceUnits + ".");
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_NOT_ENOUGH_WAYPOINTS:
                                sb.AppendLine(string.Format("{0}. {1}", ++errorDisplayCount, L.GetResourceValue("Planned mission contains not enough waypoints.")));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_TAKEOFF_DISTANCE:
                                sb.AppendLine(string.Format("{0}. {1} ", ++errorDisplayCount, L.GetResourceValue("First takeoff waypoint is too close. Please place takeoff waypoint")) + MainView.UnitsConverter.DistanceToDisplayUnits(TAKEOFF_MIN_DISTANCE).ToString("0.00") + " " + MainView.UnitsConverter.GetDistanceUnits + " " + L.GetResourceValue("from UAV away."));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_GROUND_CROSSING:
                                // Terrain crossing names the segment from WaypointID to the next
                                // one; loiter collision below shows only WaypointID+1.
                                sb.AppendLine(string.Format("{0}. {1} {2} {3} {4}.", ++errorDisplayCount, L.GetResourceValue("Planned path low over terrain between waypoints:"), item.WaypointID, L.GetResourceValue("and"), item.WaypointID + 1));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_LOITER_GROUND_CROSSING:
                                sb.AppendLine(string.Format("{0}. {1} {2}.", ++errorDisplayCount, L.GetResourceValue("Possible ground collision at loiter waypoint id:"), item.WaypointID + 1));
                                break;
               
                        }
                    }
                }
                // The second pass continues the same numbering and shares the same error cap, and
                // adds no second "..." after the first pass's.
                foreach (MissionCheckerResult item in results)
                {
                    if (item.status != MissionCheckerStatus.MISSION_OK)
                    {
                        if (errorDisplayCount >= maxErrorShowLimit) { if (!sb.ToString().EndsWith("...")) sb.Append("..."); break; }
                        switch (item.status)
                        {
                            case MissionCheckerStatus.MISSION_FAIL_GF_BREACH:
                                sb.AppendLine(string.Format("{0}. {1} {2}.", ++errorDisplayCount, L.GetResourceValue("Geofence breach at"), item.WaypointID + 1));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_GF_BREACH_VECTOR:
                                // A geofence segment breach names both ends, WaypointID and
                                // WaypointID+1, while a point breach shows just WaypointID+1.
                                sb.AppendLine(string.Format("{0}. {1} {2} - {3}.", ++errorDisplayCount, L.GetResourceValue("Geofence breach at"), item.WaypointID, item.WaypointID + 1));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_LOITER_RADIUS:
                                sb.AppendLine(string.Format("{0}. {1} ", ++errorDisplayCount, L.GetResourceValue("Loiter radius is less than:")) + string.Format("{0}", MainView.UnitsConverter.DistanceToDisplayUnits(LOITER_MIN_RADIUS)) + string.Format("{0} {1} {2}.", MainView.UnitsConverter.GetDistanceUnits, L.GetResourceValue("at point"), item.WaypointID + 1));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_WP_DISTANCE:
                                sb.AppendLine(string.Format("{0}. {1} {2} {3} {4} {5}", ++errorDisplayCount, L.GetResourceValue("Distance between waypoints:"), item.WaypointID, L.GetResourceValue("and"), item.WaypointID + 1, L.GetResourceValue("is too big.")));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_LAND_DISTANCE:
                                sb.AppendLine(string.Format("{0}. {1} {2} {3}", ++errorDisplayCount, L.GetResourceValue("Landing approach distance at waypoint id:"), item.WaypointID + 1, L.GetResourceValue("must be at least 200 meters.")));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_STALL:
                                sb.AppendLine(string.Format("{0}. {1} {2} {3} {4}.", ++errorDisplayCount, L.GetResourceValue("Dangerous slope angle between waypoints:"), item.WaypointID, L.GetResourceValue("and"), item.WaypointID + 1));
                                break;
                            case MissionCheckerStatus.MISSION_FAIL_WP_LOW_RTH:
                                // A land-start waypoint (LandStartID of 0 or more) is named as the
                                // return target; otherwise the return target is Home.
                                if (item.LandStartID >= 0)
                                {
                                    sb.AppendLine(string.Format("{0}. {1} {2} {3} {4}.", ++errorDisplayCount, L.GetResourceValue("Possible ground collision when RTL from WP"), item.WaypointID, L.GetResourceValue("to WP"), item.LandStartID));
                                }
                                else
                                {
                                    sb.AppendLine(string.Format("{0}. {1} {2} {3}", ++errorDisplayCount, L.GetResourceValue("Possible ground collision when RTL from WP"), item.WaypointID, L.GetResourceValue("to Home.")));
                                }
                                break;

                        }
                    }
                }
            }
            

            // A passed check shows the info dialog only when not silent; a failed one shows the
            // error dialog whenever showDialog is set, silent or not.
            if (status && !silentCheck)
            {
                if (showDialog)
                {
                    // Mission is fine, show info window
                    var infodlg = new MissionCheckerUI(Truncate(sb.ToString(), 500), this.L);
                    // Answering Yes in the dialog makes the returned status true, even after a
                    // failed check.
                    if (infodlg.Result == DialogResult.Yes)
                    {
                        status = true;
                    }
                }
            }
            else
            {
                if (!status)
                {
                    if (showDialog)
                    {

                        var infodlg = new MissionCheckerUI(Truncate(sb.ToString(), 500), L);
                        if (infodlg.Result == DialogResult.Yes)
                        {
                            status = true;
                        }
                    }
                }
            }
            // The builder is returned in every case, so a silent pass still carries the success
            // line for the panel.
            return new Tuple<bool, System.Text.StringBuilder>(status, sb);

        }

        /// <summary>
        /// Keeps at most maxChars characters and appends "..." when cut; a 510-character string
        /// gives 500 characters plus "...", 503 in all.
        /// </summary>
        public static string Truncate(string value, int maxChars)
        {
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }
    }
}
