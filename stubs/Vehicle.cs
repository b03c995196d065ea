// Stand-in for the vehicle link: a simulated vehicle whose state and parameters come from a small
// JSON file, and which stores the mission items it is sent.
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Utilities;

namespace torsaFen
{
    public class VehicleState
    {
        public double VehicleLatitude { get; set; }
        public double VehicleLongitude { get; set; }
        public int VehicleGPS_Count { get; set; }
        public bool IsVehicleArmed { get; set; }
        public string VehicleFlightMode { get; set; } = "";
    }

    public class VehicleParameter
    {
        private readonly double value;

        public VehicleParameter(double value)
        {
            this.value = value;
        }

        public double GetValue()
        {
            return value;
        }
    }

    public class VehicleParameterList
    {
        private readonly Dictionary<string, double> values;

        public VehicleParameterList(Dictionary<string, double> values)
        {
            this.values = values;
        }

        /// <summary>Null when the vehicle has no parameter of that name.</summary>
        public VehicleParameter this[string name] => values.TryGetValue(name, out double value) ? new VehicleParameter(value) : null;
    }

    /// <summary>
    /// The file's shape: { "CurrentState": { "VehicleLatitude", "VehicleLongitude", "VehicleGPS_Count",
    /// "IsVehicleArmed", "VehicleFlightMode" }, "Params": { name: value } }.
    /// </summary>
    public class VehicleConnection
    {
        public VehicleState CurrentState { get; set; } = new VehicleState();
        public Dictionary<string, double> Params { get; set; } = new Dictionary<string, double>();

        [JsonIgnore]
        public VehicleParameterList ParamList => new VehicleParameterList(Params);

        [JsonIgnore]
        public List<Locationwp> MissionItems { get; } = new List<Locationwp>();

        /// <summary>Time the simulated link takes for one mission item.</summary>
        private const int ItemDelayMs = 100;

        public event EventHandler<bool> OnArmingStateChanged;

        public void SetArmed(bool armed)
        {
            CurrentState.IsVehicleArmed = armed;
            OnArmingStateChanged?.Invoke(this, armed);
        }

        public void ClearMission()
        {
            lock (MissionItems)
            {
                MissionItems.Clear();
            }
        }

        public void SendMissionItem(Locationwp item)
        {
            Thread.Sleep(ItemDelayMs);
            lock (MissionItems)
            {
                MissionItems.Add(item);
            }
        }
    }
}
