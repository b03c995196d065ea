// Stand-in for the host's helpers: navigation command test, JSON files and display units.
using System.IO;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen
{
    public static class Common
    {
        /// <summary>MAVLink navigation commands are the ids below 95; DO_ and condition commands lie above.</summary>
        public static bool isNavigationCommand(Locationwp wp)
        {
            return wp.id < 95;
        }
    }

    public static class JsonFile
    {
        public static T Read<T>(string path)
        {
            return JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
        }

        /// <summary>Writes the object as indented JSON, creating the folder first.</summary>
        public static void Write(object value, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }

    /// <summary>Metric display units.</summary>
    public class UnitsConverter
    {
        public double DistanceToDisplayUnits(double metres)
        {
            return metres;
        }

        public string GetDistanceUnits => "m";
    }
}
