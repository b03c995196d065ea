using System;
using System.Windows.Forms;
using log4net.Config;
using MissionCheckerPlugin;
using torsaFen;

namespace Example
{
    /// <summary>
    /// Does the host's part: opens the main window with the mission from a .plan file and the
    /// simulated vehicle from a JSON file, and starts the plug-in once the window is shown.
    /// Usage: Example.exe mission.plan [vehicle.json]
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            BasicConfigurator.Configure();
            Application.Run(StartHost(args[0], args.Length > 1 ? args[1] : null));
        }

        public static MainView StartHost(string planFile, string vehicleFile)
        {
            if (vehicleFile != null)
            {
                MainView.MavConnection = JsonFile.Read<VehicleConnection>(vehicleFile);
            }
            MainView window = new MainView();
            MainView.Mission.LoadFromFile(planFile);
            window.Shown += (sender, e) =>
            {
                new MissionChecker().RunOnStart();
                MainView._dockMap.GenerateFlightRoute();
            };
            return window;
        }
    }
}
