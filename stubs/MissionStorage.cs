// Stand-in for the host's mission storage: a mission read from a .plan file, its geofences, and
// the upload of its items to the simulated vehicle (see Vehicle.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Utilities;

namespace torsaFen.MissionStorage
{
    public class Mission
    {
        private List<Locationwp> items = new List<Locationwp>();
        private List<GeoFence> geoFences = new List<GeoFence>();
        private int uploadId;
        private readonly object uploadLock = new object();

        public Locationwp HomePosition { get; set; }
        public float ReturnAltitude { get; set; }
        public bool SyncInProgress { get; set; }
        public bool IsDirty { get; set; }

        /// <summary>
        /// Reads a .plan file: mission.items (command, frame, params p1..p4, lat, lon, alt),
        /// mission.plannedHomePosition [lat, lon, alt] and geoFence.polygons.
        /// </summary>
        public void LoadFromFile(string path)
        {
            JObject plan = JObject.Parse(File.ReadAllText(path));
            JToken home = plan["mission"]["plannedHomePosition"];
            HomePosition = new Locationwp { lat = (double)home[0], lng = (double)home[1], alt = (float)home[2] };
            items = plan["mission"]["items"].Select(item =>
            {
                // A plan writes null for a parameter that is not set.
                double[] p = item["params"].Select(v => v.Type == JTokenType.Null ? 0 : (double)v).ToArray();
                return new Locationwp { id = (ushort)item["command"], frame = (byte)item["frame"], p1 = (float)p[0], p2 = (float)p[1], p3 = (float)p[2], p4 = (float)p[3], lat = p[4], lng = p[5], alt = (float)p[6] };
            }).ToList();
            geoFences = (plan["geoFence"]?["polygons"] ?? new JArray()).Select(fence =>
                new GeoFence((bool)fence["inclusion"], fence["polygon"].Select(v => new PointLatLngAlt((double)v[0], (double)v[1], 0)).ToList())).ToList();
            IsDirty = true;
        }

        /// <summary>The mission items in order, without the home position.</summary>
        public List<Locationwp> GeneratePlainMission()
        {
            return new List<Locationwp>(items);
        }

        public List<GeoFence> GetGeoFences()
        {
            return geoFences;
        }

        /// <summary>Stops the running upload before its next item.</summary>
        public void DoCancel()
        {
            lock (uploadLock)
            {
                uploadId++;
            }
        }

        /// <summary>
        /// Sends the plain mission to the connected vehicle item by item, advancing the progress bar.
        /// Throws when the link is down; a new upload or DoCancel stops a running one.
        /// </summary>
        public void UploadWPS(ProgressBar progressBar)
        {
            int id;
            List<Locationwp> plain = GeneratePlainMission();
            lock (uploadLock)
            {
                id = ++uploadId;
                SyncInProgress = true;
                MainView.MavConnection.ClearMission();
            }
            try
            {
                for (int i = 0; i < plain.Count; i++)
                {
                    lock (uploadLock)
                    {
                        if (id != uploadId)
                        {
                            MainView.log.Info("Mission upload cancelled.");
                            return;
                        }
                        if (!MainView.GetInstance().IsConnected)
                        {
                            throw new IOException("Vehicle link is down.");
                        }
                        MainView.MavConnection.SendMissionItem(plain[i]);
                    }
                    ControlPropertyHelper.SetControlPropertyThreadSafe(progressBar, "Value", (i + 1) * 100 / plain.Count);
                }
                IsDirty = false;
                MainView.log.Info(string.Format("Mission uploaded: the vehicle holds {0} items.", MainView.MavConnection.MissionItems.Count));
            }
            finally
            {
                lock (uploadLock)
                {
                    if (id == uploadId)
                    {
                        SyncInProgress = false;
                    }
                }
            }
        }
    }

    /// <summary>A polygon fence: an inclusion fence must hold the flight, an exclusion fence must not.</summary>
    public class GeoFence
    {
        public bool Inclusion { get; }
        public List<PointLatLngAlt> Polygon { get; }

        public GeoFence(bool inclusion, List<PointLatLngAlt> polygon)
        {
            Inclusion = inclusion;
            Polygon = polygon;
        }

        /// <summary>True when the point breaks the fence.</summary>
        public bool CheckGeofenceViolation(PointLatLngAlt p)
        {
            bool inside = false;
            for (int i = 0, j = Polygon.Count - 1; i < Polygon.Count; j = i++)
            {
                PointLatLngAlt a = Polygon[i], b = Polygon[j];
                if ((a.Lat > p.Lat) != (b.Lat > p.Lat) && p.Lng < (b.Lng - a.Lng) * (p.Lat - a.Lat) / (b.Lat - a.Lat) + a.Lng)
                {
                    inside = !inside;
                }
            }
            return inside != Inclusion;
        }

        /// <summary>True when the leg from a to b breaks the fence: an end breaks it, or the leg crosses its edge.</summary>
        public bool CheckGeofenceViolationVector(PointLatLngAlt a, PointLatLngAlt b)
        {
            if (CheckGeofenceViolation(a) || CheckGeofenceViolation(b))
            {
                return true;
            }
            for (int i = 0, j = Polygon.Count - 1; i < Polygon.Count; j = i++)
            {
                if (Side(a, b, Polygon[i]) * Side(a, b, Polygon[j]) < 0 && Side(Polygon[i], Polygon[j], a) * Side(Polygon[i], Polygon[j], b) < 0)
                {
                    return true;
                }
            }
            return false;
        }

        static int Side(PointLatLngAlt from, PointLatLngAlt to, PointLatLngAlt p)
        {
            return Math.Sign((to.Lng - from.Lng) * (p.Lat - from.Lat) - (to.Lat - from.Lat) * (p.Lng - from.Lng));
        }
    }
}
