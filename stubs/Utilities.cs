// Stand-in for the host's Utilities library: mission items, geographic points, SRTM terrain
// heights and the thread-safe control setter that the plug-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Utilities
{
    /// <summary>One mission item: MAVLink command id, its four parameters, position and frame.</summary>
    public struct Locationwp
    {
        public ushort id;
        public float p1, p2, p3, p4;
        public double lat, lng;
        public float alt;
        public byte frame;

        public PointLatLngAlt toLatLonAlt()
        {
            return new PointLatLngAlt(this);
        }
    }

    public class PointLatLngAlt
    {
        const double EarthRadius = 6371000; // metres

        public double Lat { get; set; }
        public double Lng { get; set; }
        public double Alt { get; set; }

        public PointLatLngAlt(double lat, double lng, double alt)
        {
            Lat = lat;
            Lng = lng;
            Alt = alt;
        }

        public PointLatLngAlt(Locationwp wp) : this(wp.lat, wp.lng, wp.alt)
        {
        }

        /// <summary>Great-circle (haversine) distance in metres.</summary>
        public double GetDistance(PointLatLngAlt other)
        {
            double dLat = ToRad(other.Lat - Lat);
            double dLng = ToRad(other.Lng - Lng);
            double a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(ToRad(Lat)) * Math.Cos(ToRad(other.Lat)) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(a)));
        }

        /// <summary>The point reached from here along a great circle, bearing in degrees, distance in metres.</summary>
        public PointLatLngAlt newpos(double bearing, double distance)
        {
            double d = distance / EarthRadius, b = ToRad(bearing), lat1 = ToRad(Lat), lng1 = ToRad(Lng);
            double lat2 = Math.Asin(Math.Sin(lat1) * Math.Cos(d) + Math.Cos(lat1) * Math.Sin(d) * Math.Cos(b));
            double lng2 = lng1 + Math.Atan2(Math.Sin(b) * Math.Sin(d) * Math.Cos(lat1), Math.Cos(d) - Math.Sin(lat1) * Math.Sin(lat2));
            return new PointLatLngAlt(lat2 * 180 / Math.PI, lng2 * 180 / Math.PI, Alt);
        }

        static double ToRad(double deg) => deg * Math.PI / 180;
    }

    /// <summary>
    /// Terrain heights from SRTM .hgt tiles (big-endian 16-bit metres, N x N samples, named after the
    /// tile's south-west corner, e.g. N47E008.hgt) in a folder "srtm" beside this assembly.
    /// Heights are interpolated bilinearly; 0 where no tile is there.
    /// </summary>
    public static class srtm
    {
        public class altresponce
        {
            public double alt;
        }

        static readonly Dictionary<string, short[,]> tiles = new Dictionary<string, short[,]>();

        static readonly string datadirectory = Path.Combine(Path.GetDirectoryName(typeof(srtm).Assembly.Location), "srtm");

        public static altresponce getAltitude(double lat, double lng, double zoom = 16)
        {
            int latFloor = (int)Math.Floor(lat), lngFloor = (int)Math.Floor(lng);
            short[,] tile = GetTile(string.Format("{0}{1:00}{2}{3:000}.hgt", latFloor >= 0 ? "N" : "S", Math.Abs(latFloor), lngFloor >= 0 ? "E" : "W", Math.Abs(lngFloor)));
            if (tile == null)
            {
                return new altresponce();
            }
            int last = tile.GetLength(0) - 1;
            // Row 0 is the tile's north edge.
            double row = (latFloor + 1 - lat) * last, col = (lng - lngFloor) * last;
            int r = Math.Min((int)row, last - 1), c = Math.Min((int)col, last - 1);
            double fr = row - r, fc = col - c;
            double top = tile[r, c] * (1 - fc) + tile[r, c + 1] * fc;
            double bottom = tile[r + 1, c] * (1 - fc) + tile[r + 1, c + 1] * fc;
            return new altresponce { alt = top * (1 - fr) + bottom * fr };
        }

        static short[,] GetTile(string name)
        {
            lock (tiles)
            {
                if (!tiles.TryGetValue(name, out short[,] tile))
                {
                    string file = Path.Combine(datadirectory, name);
                    if (File.Exists(file))
                    {
                        byte[] data = File.ReadAllBytes(file);
                        int size = (int)Math.Round(Math.Sqrt(data.Length / 2));
                        tile = new short[size, size];
                        for (int i = 0; i < size * size; i++)
                        {
                            tile[i / size, i % size] = (short)((data[2 * i] << 8) | data[2 * i + 1]);
                        }
                    }
                    tiles[name] = tile;
                }
                return tile;
            }
        }
    }

    public static class ControlPropertyHelper
    {
        /// <summary>
        /// Sets a public property of a control by name, on the thread of its window: a hidden control
        /// may have no handle yet, and then only its window knows that thread.
        /// </summary>
        public static void SetControlPropertyThreadSafe(Control control, string propertyName, object propertyValue)
        {
            Control window = control.TopLevelControl ?? control;
            if (window.InvokeRequired)
            {
                window.Invoke((MethodInvoker)(() => SetControlPropertyThreadSafe(control, propertyName, propertyValue)));
                return;
            }
            control.GetType().GetProperty(propertyName).SetValue(control, propertyValue, null);
        }
    }
}
