// Stand-in for the host's main window: just what the plug-in looks up or hooks (Tools menu, upload
// and mission-warning buttons, progress bar, map dock) and a Connect and an Arm button for the
// simulated vehicle.
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using torsaFen.Forms.Docking;
using torsaFen.MissionStorage;

namespace torsaFen
{
    public class MainView : Form
    {
        private static MainView instance;

        public static Mission Mission = new Mission();
        public static DockMap _dockMap;
        public static VehicleConnection MavConnection = new VehicleConnection();
        public static UnitsConverter UnitsConverter = new UnitsConverter();
        public static readonly ILog log = LogManager.GetLogger(typeof(MainView));
        public static event EventHandler Connected;
        public static event EventHandler Disconnected;

        public ToolStrip TopMenuToolStrip;
        public Button BTN_Upload;
        public Button MissionWarning;
        public Button BTN_Connect;
        public Button BTN_Arm;
        public ProgressBar MainProgressBar;

        public bool IsConnected { get; private set; }

        public static MainView GetInstance()
        {
            return instance;
        }

        public MainView()
        {
            instance = this;
            Text = "Ground control station";
            ClientSize = new Size(1000, 650);
            BackColor = Color.FromArgb(45, 45, 48);

            ToolStripDropDownButton tools = new ToolStripDropDownButton("Tools") { Name = "Menu_Map_Tools", ForeColor = Color.FromArgb(220, 220, 220) };
            tools.DropDown.BackColor = Color.FromArgb(60, 63, 65);
            TopMenuToolStrip = new ToolStrip { Dock = DockStyle.Top, BackColor = Color.FromArgb(60, 63, 65), GripStyle = ToolStripGripStyle.Hidden, RenderMode = ToolStripRenderMode.System };
            TopMenuToolStrip.Items.Add(tools);

            BTN_Connect = HostButton("Connect");
            BTN_Arm = HostButton("Arm");
            BTN_Upload = HostButton("Upload");
            MissionWarning = HostButton("Mission warning");
            MainProgressBar = new ProgressBar { Width = 200, Height = 23, Visible = false };
            FlowLayoutPanel buttonBar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32, Padding = new Padding(2) };
            buttonBar.Controls.AddRange(new Control[] { BTN_Connect, BTN_Arm, BTN_Upload, MissionWarning, MainProgressBar });

            BTN_Upload.Click += BTN_Upload_Click;
            MissionWarning.Click += BTN_Upload_Click;
            BTN_Connect.Click += (sender, e) => SetConnected(!IsConnected);
            BTN_Arm.Click += (sender, e) => MavConnection.SetArmed(!MavConnection.CurrentState.IsVehicleArmed);
            MavConnection.OnArmingStateChanged += (sender, armed) => BTN_Arm.Text = armed ? "Disarm" : "Arm";

            _dockMap = new DockMap { Dock = DockStyle.Fill };
            Controls.Add(_dockMap);
            Controls.Add(buttonBar);
            Controls.Add(TopMenuToolStrip);
        }

        static Button HostButton(string text)
        {
            return new Button { Text = text, AutoSize = true, FlatStyle = FlatStyle.Flat, ForeColor = Color.FromArgb(220, 220, 220) };
        }

        /// <summary>Opens or closes the link to the simulated vehicle.</summary>
        public void SetConnected(bool connected)
        {
            IsConnected = connected;
            BTN_Connect.Text = connected ? "Disconnect" : "Connect";
            (connected ? Connected : Disconnected)?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The host's own upload, without a check.</summary>
        public async void BTN_Upload_Click(object sender, EventArgs e)
        {
            try
            {
                await Task.Run(() => Mission.UploadWPS(MainProgressBar));
            }
            catch (Exception ex)
            {
                log.Error("Upload failed.", ex);
            }
        }
    }
}

namespace torsaFen.Forms.Docking
{
    /// <summary>The map dock: holds the map control "MainMap" and tells when the flight route is regenerated.</summary>
    public class DockMap : UserControl
    {
        public event EventHandler OnFlightRouteGenerated;

        public DockMap()
        {
            Controls.Add(new Panel { Name = "MainMap", Dock = DockStyle.Fill, BackColor = Color.FromArgb(38, 50, 56) });
        }

        public void GenerateFlightRoute()
        {
            OnFlightRouteGenerated?.Invoke(this, EventArgs.Empty);
        }
    }
}
