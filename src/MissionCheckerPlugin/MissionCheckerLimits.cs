/*
 * Holds the numeric limits used by mission checks as JSON-mapped properties with built-in
 * defaults, and shares one instance through Current. Load replaces Current from the settings file
 * when that file exists, then writes Current back so the file lists every property. Callers should
 * run Load before reading Current; until then the defaults apply.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;

namespace MissionCheckerPlugin
{
    /// <summary>
    /// All geometry/limit parameters used during mission checks.
    /// Loaded from %USERPROFILE%\Documents\torsafen\MissionCheckerLimits.json.
    /// </summary>
    public class MissionCheckerLimits
    {
        /// <summary>
        /// Starts as a default instance, so checks have values before Load runs or when it fails.
        /// </summary>
        public static MissionCheckerLimits Current { get; private set; } = new MissionCheckerLimits();

        /// <summary>
        /// Recomputed on each access; on Windows, Personal resolves to the user's Documents folder.
        /// </summary>
        public static string FilePath
        {
            get
            {
                string folder = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.Personal), "torsafen");
                return Path.Combine(folder, "MissionCheckerLimits.json");
            }
        }

        [JsonProperty("terrain_clearance_min_m")]
        public double TerrainClearanceMin { get; set; } = 34.0;

        [JsonProperty("terrain_clearance_far_min_m")]
        public double TerrainClearanceFarMin { get; set; } = 59.0;

        [JsonProperty("terrain_clearance_far_from_m")]
        public double TerrainClearanceFarFrom { get; set; } = 1000.0;

        [JsonProperty("terrain_probe_step_m")]
        public double TerrainProbeStep { get; set; } = 50.0;

        [JsonProperty("loiter_probe_step_deg")]
        public double LoiterProbeStep { get; set; } = 10.0;

        [JsonProperty("climb_angle_max_deg")]
        public double ClimbAngleMax { get; set; } = 17.0;

        [JsonProperty("descent_angle_max_deg")]
        public double DescentAngleMax { get; set; } = 10.0;

        [JsonProperty("climb_rate_max_ms")]
        public double ClimbRateMax { get; set; } = 5.0;

        [JsonProperty("sink_rate_max_ms")]
        public double SinkRateMax { get; set; } = 3.0;

        [JsonProperty("slope_check_speed_ms")]
        public double SlopeCheckSpeed { get; set; } = 15.0;

        [JsonProperty("takeoff_distance_min_m")]
        public double TakeoffDistanceMin { get; set; } = 50.0;

        [JsonProperty("landing_approach_min_m")]
        public double LandingApproachMin { get; set; } = 200.0;


        [JsonProperty("loiter_radius_min_m")]
        public double LoiterRadiusMin { get; set; } = 100.0;

        [JsonProperty("mission_distance_max_m")]
        public double MissionDistanceMax { get; set; } = 60000.0;

        /// <summary>
        /// A file that still uses the wp_min_distance key sets LandingApproachMin through this
        /// property. It has no getter, so the key is not written back. A null or missing value
        /// leaves LandingApproachMin unchanged.
        /// </summary>
        [JsonProperty("wp_min_distance")]
        private double? landingApproachMinOldName { set { if (value.HasValue) LandingApproachMin = value.Value; } }

        public static void Load()
        {
            // Any exception is swallowed. If reading throws, Current keeps its previous value and
            // the file is not rewritten.
            try
            {
                if (File.Exists(FilePath))
                {
                    // A file that deserializes to null falls back to defaults, so Current never
                    // becomes null.
                    Current = torsaFen.JsonFile.Read<MissionCheckerLimits>(FilePath) ?? new MissionCheckerLimits();
                }
                // Always (re)write so any newly added fields appear in the file with defaults.
                torsaFen.JsonFile.Write(Current, FilePath);
            }
            catch (Exception) { }
        }
    }
}
