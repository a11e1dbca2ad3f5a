/*
 * Shows a live status strip for one selected device: two CPU load bars, a network throughput bar,
 * a recording status LED bar, a WLAN signal picture, and a painted logo with a status icon.
 * SetDevice fills optional URL and type boxes, then hands a qualifying device to a DevSysMonitor.
 * The monitor's events may arrive off the UI thread, so each handler marshals itself onto it,
 * deferring until the window handle exists. Each handler caches the values in fields, updates the
 * bars and rebuilds the tooltip of the child under the mouse. Hovering starts a delay timer that
 * builds that tooltip and asks the monitor for per-coder CPU detail; leaving switches the detail
 * off. Start, Stop and the Suspend flag gate polling, and ReleaseDevice zeroes the cached values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using static Britetec.VidosLite.ConfigManager.Utility.CMSecurity;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Child controls are placed left to right in the order they are added, because InitControl
    /// reads DefaultLeft, which is the right edge of the last child. The control's width then
    /// follows the last child, plus the logo when there is no border.
    /// </summary>
    public class DevSysMonitorControl : UserControl
    {
        /// <summary>
        /// Raised for clicks on this control and on every child set up by InitControl; the sender
        /// is always this control, not the child.
        /// </summary>
        public delegate void ControlMouseEventHandler(object sender, MouseEventArgs e);
        public event ControlMouseEventHandler controlMouseClick;
        public event ControlMouseEventHandler controlMouseUp;

        /// <summary>
        /// Keys of m_wifiImages. DevSysMonitorWlanLinkQualityChangedInvoke picks one key per signal
        /// level.
        /// </summary>
        public enum WiFiLevelEn
        {
            /// <summary>
            /// WIFI = 0
            /// </summary>
            _0,
            lo50,
            _50,
            /// <summary>
            /// WIFI > 60%
            /// </summary>
            _100,
        }

        /// <summary>
        /// Target logo height. OnSizeChanged compares it with the current logo to decide whether to
        /// re-render; for example, Height 40 gives 30.
        /// </summary>
        private int ImgHeight => (int)(Height * 0.75); // 75%
        /// <summary>
        /// Traced: Height 40 gives ImgHeight 30, so logoWidth is 30 * 4.62 * 1.21 ≈ 167.7,
        /// truncated to 167. A Width of 250 therefore returns 83.
        /// </summary>
        public int ImageOffset
        {
            get
            {
                double factor = 4.62;
                double logoWidth = ImgHeight * factor * 1.21;
                return Width - (int)logoWidth;
            }
        }

        /// <summary>
        /// Filled asynchronously by AddWiFiSvg. A level has no entry if its file was missing or its
        /// conversion failed, and GetWiFiImage then yields null.
        /// </summary>
        private Dictionary<WiFiLevelEn, Image> m_wifiImages = new Dictionary<WiFiLevelEn, Image>();

        /// <summary>
        /// Bar i shows CPU i + 1 as numbered by the monitor's events. A bar becomes visible only
        /// when the initialized event reports enough CPUs.
        /// </summary>
        private MultiValueProgressBar[] m_cpuLoad = new MultiValueProgressBar[2];
        private MultiValueProgressBar m_network = new MultiValueProgressBar();

        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox m_devType;
        private Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox m_url;
        /// <summary>
        /// Supplied by AddDeviceDetails. SetDevice calls it with false first, and with true once a
        /// single device's URL and type have been written.
        /// </summary>
        private Action<bool> updateVisibleDeviceInfo;
        private PictureBox m_wifiControl;
        private RecStatusControl m_recStatusControl;
        private ToolTip m_toolTip;
        private ContextMenuStrip m_contextMenu;
        private ToolStripMenuItem m_suspendItem;

        /// <summary>
        /// m_suspend is assigned before Start runs, so that Start's own suspend check does not
        /// block the restart. Switching on restarts polling only if a device is set; switching off
        /// stops polling and zeroes the bars and images.
        /// </summary>
        public bool Suspend
        {
            get
            {
                return m_suspend;
            }
            set
            {
                m_suspend = value;
                if (m_suspend) // switch off control
                {
                    Stop();
                    ClearControls();
                }
                else // switch on control
                {
                    Start();
                }
            }
        }

        public CustomBorder CustomBorder
        {
            get
            {
                return m_customBorder;
            }
        }

        /// <summary>
        /// Hover delay before a tooltip is built; the constructor starts it at 10 ms.
        /// </summary>
        public int ToolTipDelay { set { m_delayTimer.Interval = value; } }
        /// <summary>
        /// Null until SetDevice has passed an authenticated, eligible device to the monitor.
        /// </summary>
        public IDevice Device { get { return m_devSysMonitor.Device; } }

        /// <summary>
        /// The three slots of a CPU always add up to 100 minus idle. For example, idle 30, coder 40
        /// and vca 10 are stored as 20, 40, 10, giving 70. The larger of the two CPUs' totals is
        /// returned.
        /// </summary>
        public int MaxCpuLoad
        {
            get
            {
                int cpuLoad0 = m_valueCpuLoad[0, 0] + m_valueCpuLoad[0, 1] + m_valueCpuLoad[0, 2];
                int cpuLoad1 = m_valueCpuLoad[1, 0] + m_valueCpuLoad[1, 1] + m_valueCpuLoad[1, 2];
                return (cpuLoad0 > cpuLoad1) ? cpuLoad0 : cpuLoad1;
            }
        }

        /// <summary>
        /// Adds the raw received values. These may still carry the 0x8000 flag bit that
        /// CreateNetworkToolTipString reads as "value in Mbps".
        /// </summary>
        public int TotalEthLinkTroughput => m_ethLinkTroughput[0] + m_ethLinkTroughput[1];
        public RecStatusControl RecStatusControl => m_recStatusControl;

        // to avoid QueueUserWorkItem on inactive controls (in case of minimized mainform)
        private bool m_isActiveControl = true;
        /// <summary>
        /// When false, OnPaint draws nothing and the availability, link, throughput, WLAN and
        /// tooltip-update paths return at once. CPU load values are still stored, but the bars are
        /// not updated.
        /// </summary>
        public bool IsActiveControl { get => m_isActiveControl; set => m_isActiveControl = value; }

        CustomBorder m_customBorder = new CustomBorder();

        /// <summary>
        /// Starts at LU_1 and becomes 4 when a border is drawn. It drives child top and left
        /// placement and DefaultHeight.
        /// </summary>
        private int m_margin = WinUtil.LU_1;

        /// <summary>
        /// Its events are wired once in the constructor; SetDevice and ReleaseDevice only switch
        /// the device it watches.
        /// </summary>
        private DevSysMonitor m_devSysMonitor = new DevSysMonitor();

        private bool m_bottomBorder;
        private Control m_activeGuiControl;
        private Timer m_delayTimer;
        private bool m_suspend;
        /// <summary>
        /// One flag per CPU, replaced by the array from the initialized event. It decides whether
        /// the tooltip adds per-camera coder rows.
        /// </summary>
        private bool[] m_cpuLoadCoderInstPossible = new bool[2];
        /// <summary>
        /// Slot 0 is 100 minus idle, coder and vca; slot 1 is coder; slot 2 is vca. All are
        /// percentages.
        /// </summary>
        private int[,] m_valueCpuLoad = new int[2, 3]; // [dev][cKind]
        /// <summary>
        /// Two 13-byte arrays, one per CPU, each replaced whole by the coder-instance event. The
        /// tooltip reads bytes 0-2 and 3-5 as camera rows and byte 12 as the scaler, each as a
        /// share of the coder load.
        /// </summary>
        private List<byte[]> m_valueCpuLoadCoderInst = new List<byte[]>();
        private int m_cpuCount;
        private int m_videoInputCount;
        private int[] m_ethLinkTroughput = new int[2]; // 0=uplink; 1=downlink
        /// <summary>
        /// Link status code from the monitor (0 = no link, 1-5 and 8 wired speeds, 7 WLAN).
        /// m_ethLinkSpeed holds the matching speed in Mbps, used as the divisor for the throughput
        /// bar.
        /// </summary>
        private int m_ethLinkStatus;
        private int m_ethLinkSpeed;

        private Image m_iconImage;
        /// <summary>
        /// Glyph string drawn with IconFont in m_iconColor[0] by OnPaint; set by ShowInfoLabel and
        /// cleared by SetDevice.
        /// </summary>
        private string m_iconText;
        private Color[] m_iconColor;
        private Font m_iconFont;
        private Image logo;
        private IContainer components;

        /// <summary>
        /// Created on first use and disposed in Dispose.
        /// </summary>
        private Font IconFont
        {
            get {
                if (m_iconFont == null) {
                    m_iconFont = new Font(IxdalinFonts.Icons, WinUtil.ICON_SIZE, FontStyle.Regular, GraphicsUnit.Pixel);
                }
                return m_iconFont;
            }
        }

        /// <summary>
        /// Ten units scaled by the Windows scale factor; for example, WinScale 1.5 gives 15 pixels.
        /// </summary>
        private int DefaultWidth => (int)(10f * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
        /// <summary>
        /// Leaves room for the margin above and below each child.
        /// </summary>
        private int DefaultHeight => Height - m_margin * 4;
        private int DefaultTop => m_margin;
        /// <summary>
        /// The first child starts at the margin. Every later child starts one margin right of the
        /// last added child, so InitControl must run before the new child is added to Controls.
        /// </summary>
        private int DefaultLeft
        {
            get
            {
                int left = m_margin;
                if (Controls.Count > 0)
                {
                    left = Controls[Controls.Count - 1].Right + m_margin;
                }
                return left;
            }
        }

        private static Color[] DefaultColor = new Color[] { IxdalinColors2.IxdalinDarkBlue };
        /// <summary>
        /// Turned off when any selected device is on the CPP13 platform; it then hides the VCA,
        /// Coder and Other lines in the CPU tooltip.
        /// </summary>
        private bool m_showCpuDetails = true;

        /// <summary>
        /// The order of creation is the on-screen order: CPU 1, CPU 2, network, recording status,
        /// WLAN. The width is computed only after all of them are added. With hideControls, every
        /// child stays hidden until the initialized event reveals the CPU and network bars.
        /// </summary>
        public DevSysMonitorControl(CustomBorder.BorderStyleEn border, bool deviceURL = false, bool bottomBorder = false, bool hideControls = true)
        {
            InitializeComponent();

            m_bottomBorder = bottomBorder;

            // create context menu
            m_contextMenu = new ContextMenuStrip();
            m_suspendItem = new ToolStripMenuItem();
            m_suspendItem.Name = "Suspend";
            m_suspendItem.Text = tr("Suspend");
            m_suspendItem.CheckOnClick = true;
            m_suspendItem.Click += new EventHandler(m_contextMenuStripDevSysMonitorSuspend_Click);
            m_suspendItem.Checked = Settings.Settings.SuspendDevSysMonitor;
            m_contextMenu.Items.Add(m_suspendItem);

            m_customBorder.Style = border;
            // A bordered control uses a fixed margin of 4 so that children clear the border.
            if (border != CustomBorder.BorderStyleEn.None) { m_margin = 4; }

            m_toolTip = new ToolTip();
            m_toolTip.IsBalloon = true;
            m_toolTip.AutoPopDelay = 6500;
            m_toolTip.ShowAlways = true;
            m_toolTip.ToolTipTitle = "";
            // One-shot hover timer. ProgressBarMouseEnter starts it, and DelayTimerEventProcessor
            // stops it before building the tooltip.
            m_delayTimer = new Timer();
            m_delayTimer.Interval = 10;
            m_delayTimer.Tick += new EventHandler(DelayTimerEventProcessor);

            Color[] colorCPU = new Color[3]{
                System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(213)))), ((int)(((byte)(219)))), ((int)(((byte)(55))))), //sum
                System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(0)))), ((int)(((byte)(127)))), ((int)(((byte)(246))))), //coder
                System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(17)))), ((int)(((byte)(246)))), ((int)(((byte)(44))))) //vca
            };

            // Each bar is positioned by InitControl at the current DefaultLeft, so it must be
            // added to Controls before the next bar is created.
            m_cpuLoad[0] = CreateProgressBar(0, colorCPU);
            Controls.Add(m_cpuLoad[0]);
            m_cpuLoad[1] = CreateProgressBar(1, colorCPU);
            Controls.Add(m_cpuLoad[1]);
            // Slot 0 is uplink and slot 1 downlink, matching the array built in the throughput
            // handler.
            Color[] colorNW = new Color[2] { Color.DarkOrange, Color.Green };
            m_network = CreateProgressBar(2, colorNW);
            Controls.Add(m_network);

            m_recStatusControl = new RecStatusControl();
            InitControl(m_recStatusControl);
            m_recStatusControl.Logic.DisplayMode = DisplayModeEn.LedBar;
            Controls.Add(m_recStatusControl);

            m_wifiControl = new PictureBox();
            InitControl(m_wifiControl);
            // Overrides the DefaultWidth set by InitControl. This is done before the control is
            // added, so later children are placed after the wider box.
            m_wifiControl.Width = (int)(36 * Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.Scale.WinScale);
            // Starts asynchronous loads; the images may appear only after the constructor has
            // returned.
            InitWiFiControl();
            Controls.Add(m_wifiControl);

            m_devSysMonitor.availabilityChanged += new DevSysMonitor.AvailabilityChangedEvent(DevSysMonitorAvailabilityChangedInvoke);
            m_devSysMonitor.initialized += new DevSysMonitor.InitializedEvent(DevSysMonitorInitializedInvoke);
            m_devSysMonitor.cpuLoadChanged += new DevSysMonitor.CpuLoadChangedEvent(DevSysMonitorCpuLoadChangedInvoke);
            m_devSysMonitor.cpuLoadCoderInstChanged += new DevSysMonitor.CpuLoadCoderInstChangedEvent(DevSysMonitorCpuLoadCoderInstChangedInvoke);
            m_devSysMonitor.ethLinkStatusChanged += new DevSysMonitor.EthLinkStatusChangedEvent(DevSysMonitorEthLinkStatusChangedInvoke);
            m_devSysMonitor.ethLinkTroughputChanged += new DevSysMonitor.EthLinkTroughputChangedEvent(DevSysMonitorEthLinkTroughputChangedInvoke);
            m_devSysMonitor.wlanLinkQualityChanged += new DevSysMonitor.WlanLinkQualityChangedEvent(DevSysMonitorWlanLinkQualityChangedInvoke);

            // Pre-sized to two entries so that the coder-instance handler's range check accepts
            // indexes 1 and 2.
            m_valueCpuLoadCoderInst.Add(new byte[13]);
            m_valueCpuLoadCoderInst.Add(new byte[13]);

            MouseClick += new MouseEventHandler(DevSysMonitorControl_MouseClick);
            MouseUp += new MouseEventHandler(DevSysMonitorControl_MouseUp);

            // Without a border the logo is rendered at 75% of the current height, and the width
            // covers the children plus the logo. With a border the width ends one margin after the
            // WLAN box.
            if (border == CustomBorder.BorderStyleEn.None) {
                logo = ResizeImage(IconManager.GetImage("iqsight_logo"), (int)(Height * 0.75));
                Width = DefaultLeft + logo.Width;
            }
            else {
                Width = DefaultLeft;
            }

            if (hideControls)
            {
                HideControls();
            }
        }

        /// <summary>
        /// Wraps a single device in a list.
        /// </summary>
        public void SetDevice(IDevice device)
        {
            SetDevice(new List<IDevice> { device });
        }

        /// <summary>
        /// Clears the device info and status icon first. Nothing further happens for an empty
        /// selection. A single device fills the URL and type boxes and is handled by its status.
        /// Several devices skip to the recording section, where recDevices stays empty and the
        /// recording and WLAN boxes are hidden.
        /// </summary>
        public void SetDevice(IEnumerable<IDevice> devices)
        {
            updateVisibleDeviceInfo?.Invoke(false);
            // An empty icon string makes ShowInfoLabel drop the icon; the empty message also
            // empties the tooltip.
            ShowInfoLabel(string.Empty, string.Empty, Color.Transparent);

            // no item
            if (devices == null || devices.Count() == 0)
            {
                m_recStatusControl.Visible = false;
                return;
            }

            if (devices.Count() == 1) // only to identify the attributes
            {
                var dev = devices.First();

                if (m_url != null) {
                    m_url.Text = dev.URL.URL;
                    // Picks the URL box's left icon by certificate trust; other trust levels leave
                    // the icon as it was.
                    switch (dev.TrustLevel)
                    {
                        case TrustLevel.Unknown:
                        case TrustLevel.NoCertificate:
                            m_url.SetLeftIcon("\uEB0C", IxdalinColors2.IxdalinYellow_Warning);
                            break;

                        case TrustLevel.NotTrusted:
                            m_url.SetLeftIcon("\uE1C9", IxdalinColors2.IxdalinRed_Error);
                            break;

                        case TrustLevel.Trusted:
                            m_url.SetLeftIcon("\uE237", IxdalinColors2.IxdalinLightGreen_OK);
                            break;
                    }

                }
               
                if (m_devType != null) { m_devType.Text = dev.TypeInfo.Name; }
                updateVisibleDeviceInfo?.Invoke(true);

                // Only Authenticated reaches the monitor. Unreachable and Online show a message
                // and return before the recording section; any other status falls through to it.
                switch (dev.Status)
                {
                    case DeviceStatus.Authenticated:
                        if (dev != null)
                        {
                            if (dev.RcppDeviceClass != null || dev.OnvifDeviceClass != null)
                            {
                                // some DEC device must not be tested for etherlink status and/or cpu-load - the device will resets the network
                                if (dev.URL.IpAddress != "192.168.0.1" && dev.TypeInfo.Platform != DTPlatform.DEC)
                                {
                                    // Stored for the CPU tooltip, which divides it by the CPU
                                    // count to know how many camera rows to show.
                                    m_devSysMonitor.SetDevice(dev);
                                    m_videoInputCount = dev.Capabilities.VideoInputCount;
                                }
                            }
                        }
                        break;

                    case DeviceStatus.Unreachable:
                        // Reuses the monitor's availability handler so the offline icon and
                        // message look the same as when the monitor reports it.
                        DevSysMonitorAvailabilityChangedInvoke((int)DeviceStatus.Unreachable, "");
                        return;

                    case DeviceStatus.Online:
                        // An Online but unauthenticated device is shown with the "Authorization
                        // required" message.
                        DevSysMonitorAvailabilityChangedInvoke((int)DeviceStatus.Authorization, "");
                        return;
                }
            }

            #region Recording status display
            // Without a monitored device there is nothing to show recording state for, so the
            // status icon is cleared and repainted.
            if (m_devSysMonitor.Device == null)
            {
                m_recStatusControl.Visible = false;

                m_iconImage = null;
                m_iconText = null;
                Invalidate();

                return;
            }

            // Becomes false for a recording camera whose SWVersionInt is below 1024, and is passed
            // to Initiate as its enable flag.
            bool enableState = true;
            var recDevices = new System.Collections.ArrayList();

            if (devices.Count() == 1) // only to identify the attributes
            {
                #region singleDevice
                foreach (IDevice dev in devices)
                {
                    if (dev.RcppDeviceClass != null)
                    {
                        if (dev.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Encoder)
                            && dev.TypeInfo.Platform != DTPlatform.DEC)
                        {
                            if (dev.TypeInfo.FeatureSet.HasFlag(DeviceFeature.Camera)
                                && dev.RecordingManager != null && dev.RecordingManager.Recording != null)
                            {
                                if (dev.SWVersionInt < 1024) { enableState = false; }
                                // new device
                                recDevices.Add(dev);
                            }
                        }
                    }
                }
                // Evaluated only for a single device; with several devices the previous value is
                // kept.
                m_showCpuDetails = !devices.Any(dev => (dev.TypeInfo.Platform == DTPlatform.CPP13));
                #endregion
            }

            // update recording status fromSource
            if (recDevices.Count == 1)
            {
                m_recStatusControl.Visible = true;
                m_recStatusControl.Logic.Initiate(recDevices, true, enableState, false);
                m_recStatusControl.Logic.ClearCameraFilter();
            }
            else
            {
                m_recStatusControl.Visible = false;
                m_wifiControl.Visible = false;
            }
            #endregion
        }

        #region Public Functions
        /// <summary>
        /// Hides all children and zeroes the cached link and CPU values. The tooltip and bars then
        /// start from zero on the next device.
        /// </summary>
        public void ReleaseDevice()
        {
            HideControls();
            m_devSysMonitor.ReleaseDevice();
            m_recStatusControl.Stop();
            m_recStatusControl.Logic.Clear();
            m_wifiControl.Image = null;
            m_ethLinkStatus = 0;
            m_ethLinkSpeed = 0;
            for (int i = 0; i < 2; i++)
            {
                for (int k = 0; k < 3; k++)
                {
                    m_valueCpuLoad[i, k] = 0;
                }
                m_ethLinkTroughput[i] = 0;
            }
        }

        /// <summary>
        /// Does nothing while suspended or when no device is being monitored.
        /// </summary>
        public void Start()
        {
            if (m_suspend) { return; }
            if (m_devSysMonitor.Device == null) { return; }
            m_devSysMonitor.Start();
            m_recStatusControl.Start();
        }

        /// <summary>
        /// Does not check m_suspend, so the Suspend setter can use it to stop polling.
        /// </summary>
        public void Stop()
        {
            if (m_devSysMonitor.Device == null) { return; }
            m_devSysMonitor.Stop();
            m_recStatusControl.Stop();
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// All user-visible strings go through this method, with this control's name as the
        /// translation context.
        /// </summary>
        private string tr(string text)
        {
            return Translator.Translate("DevSysMonitorControl", text);
        }

        /// <summary>
        /// The index follows the hovered bar and defaults to CPU 1. For the VRM proxy case only
        /// slot 0 is shown. Otherwise the total is the sum of the three slots, followed by VCA and
        /// Coder when details are enabled and by per-camera rows when coder-instance data is
        /// available.
        /// </summary>
        private string CreateCpuToolTipString()
        {
            if (m_suspend) { return tr("Control suspended"); }
            int index = 0;
            if (m_activeGuiControl == m_cpuLoad[0]) { index = 0; }
            if (m_activeGuiControl == m_cpuLoad[1]) { index = 1; }
            string toolTipStr = "\n";
            if (m_devSysMonitor.IsVRMProxy) // CPPE8-8789
            {
                toolTipStr += tr("CPU") + "\t" + m_valueCpuLoad[index, 0] + "%\n\n";
            }
            else
            {
                int load = m_valueCpuLoad[index, 0] + m_valueCpuLoad[index, 1] + m_valueCpuLoad[index, 2];
                toolTipStr += tr("CPU") + " " + (index + 1) + "\t" + load + "%\n";
                toolTipStr += "\n";
                if (m_showCpuDetails)
                {
                    toolTipStr += tr("VCA") + "\t" + m_valueCpuLoad[index, 2] + "%\n";
                    toolTipStr += tr("Coder") + "\t" + m_valueCpuLoad[index, 1] + "%\n";
                }
                // additional Informations
                if (m_cpuLoadCoderInstPossible[index] && m_videoInputCount > 0 && m_cpuCount > 0
                    && m_valueCpuLoadCoderInst.Count > index && m_valueCpuLoadCoderInst[index].Length == 13)
                {
                    // Traced: 4 video inputs on 2 CPUs give 2, so CPU index 1 shows cameras 3 and
                    // 4. With 1 input on 2 CPUs the division gives 0 and is reset to 1. Counts
                    // other than 1 or 2 add only the header, scaler and other rows.
                    int camPerCpu = m_videoInputCount / m_cpuCount;
                    if (camPerCpu == 0) { camPerCpu = m_videoInputCount; } // one CPU for all cameras
                    toolTipStr += "\t\t\t\t" + tr("Stream 1") + "\t" + tr("Stream 2") + "\t" + tr("JPEG") + "\n";
                    // The coder-instance bytes are shares of the coder load. With coder at 40, fac
                    // is 0.4, so a byte of 50 shows as 20%.
                    float fac = m_valueCpuLoad[index, 1] / 100f;
                    switch (camPerCpu)
                    {
                        case 1:
                            toolTipStr += CreateCpuToolTipStringCamera(index, index + 1, 0, fac);
                            break;

                        case 2:
                            toolTipStr += CreateCpuToolTipStringCamera(index, (index * 2) + 1, 0, fac);
                            toolTipStr += CreateCpuToolTipStringCamera(index, (index * 2) + 2, 1, fac);
                            break;
                    }
                    // scaler cpu
                    int scaler = (int)Math.Round(m_valueCpuLoadCoderInst[index][12] * fac);
                    // other cpu
                    int other = 0;
                    // Sums all 13 scaled bytes. The row labelled Other shows the coder load minus
                    // that sum; for example, coder 40 with a scaled sum of 35 shows 5%.
                    for (int i = 0; i < m_valueCpuLoadCoderInst[index].Length; i++)
                        other += (int)Math.Round(m_valueCpuLoadCoderInst[index][i] * fac);
                    int rest = m_valueCpuLoad[index, 1] - other;
                    toolTipStr += "\t\t" + tr("Scaler") + "\t" + scaler + "%\n";
                    toolTipStr += "\t\t" + tr("Other") + "\t" + rest + "%\n";
                }
                // Slot 0 is the remainder of the load outside coder and VCA.
                if (m_showCpuDetails) { toolTipStr += tr("Other") + "\t" + m_valueCpuLoad[index, 0] + "%"; }
            }
            return toolTipStr;
        }

        /// <summary>
        /// Title shared by every tooltip of this control; only the label is shown when no device is
        /// monitored.
        /// </summary>
        private string CreateToolTipStringTitle()
        {
            string toolTipStr = tr("Device: ");
            if (m_devSysMonitor.Device != null)
            {
                toolTipStr += " " + m_devSysMonitor.Device.TypeStringOEM + ", " + m_devSysMonitor.Device.URL.ID;
            }
            return toolTipStr;
        }




        private string CreateCpuToolTipStringCamera(int index, int cameraID, int line, float fac)
        {
            int cpuCoderIncoming = 0, cpuCoderEncode = 0, cpuCoderStream = 0;
            int start = 0;
            if (line > 0) { start = 3; }
            cpuCoderIncoming = (int)Math.Round(m_valueCpuLoadCoderInst[index][start] * fac);
            cpuCoderEncode = (int)Math.Round(m_valueCpuLoadCoderInst[index][start + 1] * fac);
            cpuCoderStream = (int)Math.Round(m_valueCpuLoadCoderInst[index][start + 2] * fac);
            
            return "\t\t" + tr("Camera") + " " + cameraID + "\t" + cpuCoderIncoming + "%\t\t" + cpuCoderEncode + "%\t\t" + cpuCoderStream + "%\n";
        }

        /// <summary>
        /// Codes 6 and unknown values add no link text.
        /// </summary>
        private string CreateNetworkToolTipString()
        {
            if (m_suspend) { return tr("Control suspended"); }
            string toolTipStr = "\n" + tr("Network") + "\t";
            switch (m_ethLinkStatus)
            {
                case 0:
                    toolTipStr += tr("No link");
                    break;
                case 1:
                    toolTipStr += tr("10 Mbps HD");
                    break;
                case 2:
                    toolTipStr += tr("10 Mbps FD");
                    break;
                case 3:
                    toolTipStr += tr("100 Mbps HD");
                    break;
                case 4:
                    toolTipStr += tr("100 Mbps FD");
                    break;
                case 5:
                    toolTipStr += tr("1000 Mbps FD");
                    break;
                case 7:
                    toolTipStr += tr("WLAN");
                    break;
                case 8:
                    toolTipStr += tr("10 Gbps FD"); // [Gbps] !!
                    break;
            }
            toolTipStr += "\n\n";
            string kbps = tr("kbps");
            string mbps = tr("Mbps");
            // When bit 0x8000 is set, the low 15 bits are shown in Mbps; otherwise the raw value
            // is shown in kbps. For example, 0x8005 shows "5 Mbps" and 750 shows "750 kbps".
            string up = $"{((m_ethLinkTroughput[0] & 0x8000) > 0 ? m_ethLinkTroughput[0] & 0x7FFF : m_ethLinkTroughput[0])} {((m_ethLinkTroughput[0] & 0x8000) > 0 ? mbps : kbps)}";
            string down = $"{((m_ethLinkTroughput[1] & 0x8000) > 0 ? m_ethLinkTroughput[1] & 0x7FFF : m_ethLinkTroughput[1])} {((m_ethLinkTroughput[1] & 0x8000) > 0 ? mbps : kbps)}";
            toolTipStr += tr("Uplink") + "\t\t" + up + "\n";
            toolTipStr += tr("Downlink") + "\t" + down + "\n";
            return toolTipStr;
        }

        /// <summary>
        /// Used only when the WLAN event carries no tooltip text of its own.
        /// </summary>
        private string CreateWlanLinkQualityToolTipString(int signalLevel)
        {
            if (m_suspend) { return tr("Control suspended"); }
            return string.Format(tr("WLAN signal level: {0}%"), signalLevel);
        }

        /// <summary>
        /// Colors are added in order, one per value slot of the bar.
        /// </summary>
        private MultiValueProgressBar CreateProgressBar(int index, Color[] colors)
        {
            MultiValueProgressBar ctl = new MultiValueProgressBar();
            InitControl(ctl);
            ctl.ValueMargin = false;
            ctl.CustomBorder.Style = CustomBorder.BorderStyleEn.Line3dSunken;
            foreach (Color c in colors)
            {
                ctl.ValueColor.Add(c);
            }
            return ctl;
        }

        /// <summary>
        /// Hides every child, including the recording and WLAN boxes, not only the bars.
        /// </summary>
        private void HideControls()
        {
            foreach (Control ctl in Controls)
            {
                ctl.Visible = false;
            }
        }

        /// <summary>
        /// Sets the title, then the text on both the hovered child and this control. Each
        /// assignment is skipped when the value is already equal.
        /// </summary>
        private void SetToolTipText(string text)
        {
            string titleTemp = CreateToolTipStringTitle();
            if (m_toolTip.ToolTipTitle != titleTemp)
            {
                m_toolTip.ToolTipTitle = titleTemp;
            }
            Control ctl = m_activeGuiControl;
            if (ctl != null && m_toolTip.GetToolTip(ctl) != text)
            {
                m_toolTip.SetToolTip(ctl, text);
            }
            if (m_toolTip.GetToolTip(this) != text)
            {
                m_toolTip.SetToolTip(this, text);
            }
        }

        /// <summary>
        /// Zeroes the bars and clears recording and WLAN visuals without touching the cached
        /// values.
        /// </summary>
        private void ClearControls()
        {
            foreach (MultiValueProgressBar ctl in m_cpuLoad)
            {
                ctl.Value = new int[3] { 0, 0, 0 };
            }
            m_network.Value = new int[2] { 0, 0 };
            m_recStatusControl.Logic.ClearControls();
            m_wifiControl.Image = null;
        }

        /// <summary>
        /// Re-posts itself to the UI thread when needed. An empty image clears the icon, and msg
        /// becomes the tooltip text.
        /// </summary>
        private void ShowInfoLabel(string image, string msg, Color color)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(()
                    =>
                { ShowInfoLabel(image, msg, color); }), null);
                return;
            }

            m_iconImage = null;
            m_iconText = null;
            m_iconColor = null;
            if (!string.IsNullOrEmpty(image))
            {
                m_iconText = image;
                m_iconColor = new Color[] { color };
            }
            SetToolTipText(msg);
            Invalidate();
        }

        /// <summary>
        /// Places the child at the current DefaultLeft, anchors it to stretch vertically, and
        /// routes its hover and mouse events to this control. It must be called before the child is
        /// added to Controls.
        /// </summary>
        private void InitControl(Control c)
        {
            c.Top = m_margin * 2;
            c.Left = DefaultLeft;
            c.Width = DefaultWidth;
            c.Height = DefaultHeight;
            c.Anchor = ((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left);
            c.MouseEnter += ProgressBarMouseEnter;
            c.MouseLeave += ProgressBarMouseLeave;
            c.MouseClick += new MouseEventHandler(DevSysMonitorControl_MouseClick);
            c.MouseUp += new MouseEventHandler(DevSysMonitorControl_MouseUp);
        }

        /// <summary>
        /// Either text box may be null; SetDevice checks both before writing to them.
        /// </summary>
        public void AddDeviceDetails(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox url, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.TextBox deviceType, Action<bool> updateVisible)
        {
            m_url = url;
            m_devType = deviceType;
            updateVisibleDeviceInfo = updateVisible;
        }
        /// <summary>
        /// Each call runs asynchronously, so the four images may finish loading in any order.
        /// </summary>
        private void InitWiFiControl()
        {
            AddWiFiSvg(WiFiLevelEn._0, "/images/WiFi_0.svg");
            AddWiFiSvg(WiFiLevelEn.lo50, "/images/WiFi_lo50.svg");
            AddWiFiSvg(WiFiLevelEn._50, "/images/WiFi_50.svg");
            AddWiFiSvg(WiFiLevelEn._100, "/images/WiFi_100.svg");
        }
        /// <summary>
        /// The file is read synchronously and the conversion is awaited. An empty file leaves svg
        /// null, so the await throws and the catch skips that level; a missing file returns before
        /// anything is added.
        /// </summary>
        private async void AddWiFiSvg(WiFiLevelEn level, string file)
        {
            Task<Bitmap> svg = null;
            var f = Config.GetDeviceConfigPath() + file;
            if (!File.Exists(f)) { return; }
            string svgData = File.ReadAllText(f);
            if (!string.IsNullOrEmpty(svgData))
            {
                svg = SVG.ToBitmap(svgData, new SizeF(1f, 1f));
            }
            try
            {
                await svg;
                m_wifiImages.Add(level, svg.Result);
            }
            catch { }
        }

        #region Events
        /// <summary>
        /// Below a width of REM(6) only the border is painted. The logo is right-aligned, and w
        /// marks its left edge; the status image or glyph is drawn REM_3_0 to the left of w.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!m_isActiveControl) { return; }
            m_customBorder.Paint(e.Graphics, Width, Height);

            int w = Width;
            if (this.Width < WinUtil.REM(6)) {
                return;
            }
            //iqsight logo
            if (logo != null)
            {
                // Traced: Width 250 and a logo 140 wide give 140 * 1.21 = 169.4, truncated to 169,
                // so w = 81.
                w = Width - (int)(logo.Width * 1.21);
                e.Graphics.DrawImage(logo, w, (Height - logo.Height) / 2);
            }
            // icon
            if (m_iconImage != null)
            {
                e.Graphics.DrawImage(m_iconImage,
                    new Point(w - WinUtil.REM_3_0,
                             (Height - m_iconImage.Height) / 2)
                             );
            }
            else if (!string.IsNullOrEmpty(m_iconText) && m_iconColor != null && m_iconColor.Length > 0)
            {
                using (Brush b = new SolidBrush(m_iconColor[0]))
                {
                    e.Graphics.DrawString(m_iconText, IconFont, b,
                                          new PointF(w - WinUtil.REM_3_0, (Height - IconFont.Height) / 2));
                }
            }
            if (m_bottomBorder)
            {
                using (Pen p = new Pen(IxdalinColors2.IxdalinLightGray, WinUtil.LU(1)))
                {
                    // Raises the line by half the pen width, and by at least 1, so the line stays
                    // inside the control. A width of 3 gives 1, truncated from 1.5.
                    int offset = (int)(p.Width > 1 ? p.Width / 2 : 1);
                    e.Graphics.DrawLine(p, new Point(0, Height - offset), new Point(Width, Height - offset));
                }
            }
        }

        /// <summary>
        /// Keeps the aspect ratio at the given height. A 400x100 image resized to height 30 has
        /// factor 4, so it becomes 120x30. Null is returned when either size would be 0.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int height)
        {
            double factor = (double)image.Width / image.Height;
            int width = (int)Math.Ceiling(height * factor);
            Bitmap destImage = null;
            if (width != 0 && height != 0)
            {
                destImage = new Bitmap(width, height);
                destImage.SetResolution((float)WinUtil.ScreenPPI, (float)WinUtil.ScreenPPI);

                using (Graphics graphics = Graphics.FromImage(destImage))
                {
                    // SourceCopy replaces destination pixels, alpha included, instead of blending
                    // them.
                    graphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceCopy;
                    graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;

                    graphics.DrawImage(image, new Rectangle(0, 0, width, height), 0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                }
            }
            return destImage;
        }

        /// <summary>
        /// Only unbordered controls carry the logo. The logo is re-rendered when the height
        /// changes, and the width is adjusted to the children plus 1.21 times the logo width. That
        /// width change re-enters this method, but the new logo's height already equals ImgHeight,
        /// so it is not rendered again.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (m_customBorder.Style == CustomBorder.BorderStyleEn.None)
            {
                if (logo == null || logo.Height != ImgHeight)
                {
                    if (logo != null) { logo.Dispose(); }
                    logo = ResizeImage(IconManager.GetImage("Ixdalin_LV_2C_RGB"), (int)(Height * 0.75));
                    var w = DefaultLeft + (int)(logo.Width * 1.21);
                    if (Width != w)
                    {
                        this.Width = w;
                    }
                }
                Invalidate();

            }
        }

        /// <summary>
        /// Repaints after a move so that the border and logo are redrawn at the new place.
        /// </summary>
        protected override void OnLocationChanged(EventArgs e)
        {
            base.OnLocationChanged(e);
            Invalidate();
        }

        /// <summary>
        /// Records the hovered child and restarts the delay, so the tooltip is built only after the
        /// pointer rests on it.
        /// </summary>
        private void ProgressBarMouseEnter(Object sender, EventArgs e)
        {
            m_activeGuiControl = sender as Control;
            m_delayTimer.Start();
        }

        /// <summary>
        /// Switches off per-coder detail for both CPUs and hides the tooltip, so the monitor stops
        /// sending detail nobody is viewing.
        /// </summary>
        private void ProgressBarMouseLeave(Object sender, EventArgs e)
        {
            m_delayTimer.Stop();
            m_activeGuiControl = null;
            m_devSysMonitor.SetCpuLoadCoderInstEnabled(0, false);
            m_devSysMonitor.SetCpuLoadCoderInstEnabled(1, false);
            m_toolTip.Hide(this);
        }

        private void DevSysMonitorControl_MouseClick(object sender, MouseEventArgs e)
        {
            controlMouseClick?.Invoke(this, e);
        }
        /// <summary>
        /// A right button release opens the Suspend menu after the event has been relayed.
        /// </summary>
        private void DevSysMonitorControl_MouseUp(object sender, MouseEventArgs e)
        {
            controlMouseUp?.Invoke(this, e);
            if (e.Button == MouseButtons.Right)
            {
                m_contextMenu.Show(this, e.Location);
            }
        }
        /// <summary>
        /// Builds the tooltip for the hovered bar. Over a CPU bar it also asks the monitor for that
        /// CPU's coder-instance data, which later events fold into the tooltip. The recording and
        /// WLAN boxes get nothing here.
        /// </summary>
        private void DelayTimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            m_delayTimer.Stop();
            if (m_activeGuiControl == null) { return; }

            if (m_activeGuiControl == m_cpuLoad[0])
            {
                // first and second control are specified in property
                SetToolTipText(CreateCpuToolTipString());
                m_devSysMonitor.SetCpuLoadCoderInstEnabled(0, true);
            }
            else if (m_activeGuiControl == m_cpuLoad[1])
            {
                SetToolTipText(CreateCpuToolTipString());
                m_devSysMonitor.SetCpuLoadCoderInstEnabled(1, true);
            }
            else if (m_activeGuiControl == m_network)
            {
                SetToolTipText(CreateNetworkToolTipString());
                m_devSysMonitor.SetCpuLoadCoderInstEnabled(1, true);
            }
        }

        /// <summary>
        /// Maps the monitor's status to an icon, message and color. Authenticated leaves all three
        /// empty and so clears the icon. Any other unknown status shows errMsg as an error.
        /// </summary>
        private void DevSysMonitorAvailabilityChangedInvoke(int status, string errMsg)
        {

            if (!m_isActiveControl) return;
            if (!m_isActiveControl) { return; }
            if (InvokeRequired)
            {
                // ================================================
                /*
                 * sometimes, the form is loaded at first time,
                 * but pointer is not created so far
                 * at this point the invoker must be invoker at
                 * handle created event
                 */
                if (!IsHandleCreated)
                {
                    // The handler removes itself before replaying, so the deferred call runs
                    // exactly once when the handle is created.
                    EventHandler onHandleCreated = null;
                    onHandleCreated = (sender, args) =>
                    {
                        HandleCreated -= onHandleCreated;
                        DevSysMonitorAvailabilityChangedInvoke(status, errMsg);
                    };
                    HandleCreated += onHandleCreated;
                    return;//BeginInvoke
                }
                // ================================================

                BeginInvoke(new Action(() =>
                    {
                        DevSysMonitorAvailabilityChangedInvoke(status, errMsg);
                    }));
                return;
            }
            string iconStr = "";
            string msg = "";
            Color msgColor = IxdalinColors2.IxdalinDarkBlue;
            switch (status)
            {
                case (int)DeviceStatus.Authorization:
                    msg = tr("Authorization required.");
                    iconStr = "\uE1C8";
                    break;

                case (int)DeviceStatus.Unreachable:
                    msg = tr("Device offline");
                    iconStr = "\uEB08";
                    msgColor = IxdalinColors2.IxdalinRed_Error;
                    break;

                case (int)DeviceStatus.Authenticated:
                    break;

                default:
                    msg = errMsg;
                    iconStr = "\uEB08";
                    msgColor = IxdalinColors2.IxdalinRed_Error;
                    break;
            }
            ShowInfoLabel(iconStr, msg, msgColor);
        }

        /// <summary>
        /// Reveals one CPU bar per reported CPU when the count fits the two bars. It stores the
        /// count and per-CPU detail flags for the tooltip, and shows the network bar only if a link
        /// is reported.
        /// </summary>
        private void DevSysMonitorInitializedInvoke(int cpuCount, bool[] cpuLoadCoderInst, bool ethLink)
        {
            if (InvokeRequired)
            {
                // ================================================
                /*
                 * sometimes, the form is loaded at first time,
                 * but pointer is not created so far
                 * at this point the invoker must be invoker at
                 * handle created event
                 */
                if (!IsHandleCreated)
                {
                    EventHandler onHandleCreated = null;
                    onHandleCreated = (sender, args) =>
                    {
                        HandleCreated -= onHandleCreated;
                        DevSysMonitorInitializedInvoke(cpuCount, cpuLoadCoderInst, ethLink);
                    };
                    HandleCreated += onHandleCreated;
                    return;//BeginInvoke
                }
                // ================================================

                BeginInvoke(new Action(() =>
                    {
                        DevSysMonitorInitializedInvoke(cpuCount, cpuLoadCoderInst, ethLink);
                    }));
                return;
            }
            if (cpuCount <= m_cpuLoad.Length)
            {
                for (int i = 0; i < cpuCount; i++)
                {
                    m_cpuLoad[i].Visible = true;
                }
            }
            m_cpuCount = cpuCount;
            m_cpuLoadCoderInstPossible = cpuLoadCoderInst;
            m_network.Visible = ethLink;
        }

        /// <summary>
        /// The index is 1-based and the idle share is not stored. Values are cached before the UI
        /// hop so the tooltip sees them even before the bar updates. For example, idle 30, coder 40
        /// and vca 10 give bar values 20, 40, 10.
        /// </summary>
        private void DevSysMonitorCpuLoadChangedInvoke(int index, int idle, int coder, int vca)
        {
            if (index < 1 || index > m_cpuLoad.Length) { return; }
            int[] val = new int[3];
            m_valueCpuLoad[index - 1, 0] = val[0] = 100 - idle - coder - vca; //sum
            m_valueCpuLoad[index - 1, 1] = val[1] = coder;
            m_valueCpuLoad[index - 1, 2] = val[2] = vca;

            UpdateCPUToolTip(
                new Action(() => { m_cpuLoad[index - 1].Value = val; }
                )
            );
        }

        /// <summary>
        /// The index is 1-based; the array replaces the stored one whole and then refreshes an open
        /// CPU tooltip.
        /// </summary>
        private void DevSysMonitorCpuLoadCoderInstChangedInvoke(int index, byte[] val)
        {
            if (index < 1 || index > m_valueCpuLoadCoderInst.Count) { return; }
            m_valueCpuLoadCoderInst[index - 1] = val;
            UpdateCPUToolTip();
        }

        /// <summary>
        /// Any given action runs on the UI thread before the tooltip is rebuilt. The tooltip is
        /// refreshed only while a CPU bar is hovered.
        /// </summary>
        private void UpdateCPUToolTip(Action action = null)
        {

            if (!m_isActiveControl) return;
            // ================================================
            /*
             * sometimes, the form is loaded at first time,
             * but pointer is not created so far
             * at this point the invoker must be invoker at
             * handle created event
             */
            if (InvokeRequired)
            {
                if (!IsHandleCreated)
                {
                    EventHandler onHandleCreated = null;
                    onHandleCreated = (sender, args) =>
                    {

                        HandleCreated -= onHandleCreated;
                        UpdateCPUToolTip();
                    };
                    HandleCreated += onHandleCreated;
                    return;//BeginInvoke
                }
                // ================================================

                BeginInvoke(new Action(() =>
                {
                    UpdateCPUToolTip(action);
                }));
                return;

            }

            action?.Invoke();

            if (m_activeGuiControl == m_cpuLoad[0] || m_activeGuiControl == m_cpuLoad[1])
            {
                SetToolTipText(CreateCpuToolTipString());
            }


        }

        /// <summary>
        /// Status 0 zeroes the throughput; codes 6 and unknown values keep the previous speed. The
        /// status code itself is always stored for the tooltip.
        /// </summary>
        private void DevSysMonitorEthLinkStatusChangedInvoke(int index, int status)
        {
            if (!m_isActiveControl) { return; }
            if (InvokeRequired)
            {
                // ================================================
                /*
                 * sometimes, the form is loaded at first time,
                 * but pointer is not created so far
                 * at this point the invoker must be invoker at
                 * handle created event
                 */
                if (!IsHandleCreated)
                {
                    EventHandler onHandleCreated = null;
                    onHandleCreated = (sender, earg) =>
                    {

                        HandleCreated -= onHandleCreated;
                        DevSysMonitorEthLinkStatusChangedInvoke(index, status);
                    };
                    HandleCreated += onHandleCreated;
                    return;//BeginInvoke
                }
                // ================================================

                BeginInvoke(new Action(() =>
                    {
                        DevSysMonitorEthLinkStatusChangedInvoke(index, status);
                    }));
                return;
            }

            switch (status)
            {
                case 0:
                    m_ethLinkSpeed = 0;
                    m_ethLinkTroughput[0] = m_ethLinkTroughput[1] = 0;
                    break;
                case 1: case 2: m_ethLinkSpeed = 10; break;
                case 3: case 4: m_ethLinkSpeed = 100; break;
                case 5: m_ethLinkSpeed = 1000; break;
                case 7: m_ethLinkSpeed = 100; break; // 6 not defined, fixed 100Mbps at WLAN
                case 8: m_ethLinkSpeed = 10000; break;
            }
            m_ethLinkStatus = status;

        }

        /// <summary>
        /// Throughput is ignored until a link speed is known, which also avoids dividing by zero.
        /// Values without the 0x8000 flag are kbps divided by 1000. For example, at 100 Mbps an
        /// uplink of 25000 gives 25%, and a downlink of 0x8000 | 50 gives 50%.
        /// </summary>
        private void DevSysMonitorEthLinkTroughputChangedInvoke(int index, int downlink, int uplink)
        {
            if (!m_isActiveControl) { return; }
            if (InvokeRequired)
            {
                // ================================================
                /*
                 * sometimes, the form is loaded at first time,
                 * but pointer is not created so far
                 * at this point the invoker must be invoker at
                 * handle created event
                 */
                if (!IsHandleCreated)
                {
                    EventHandler onHandleCreated = null;
                    onHandleCreated = (sender, args) =>
                    {

                        HandleCreated -= onHandleCreated;
                        DevSysMonitorEthLinkTroughputChangedInvoke(index, downlink, uplink);
                    };
                    HandleCreated += onHandleCreated;
                    return;//BeginInvoke
                }
                // ================================================

                BeginInvoke(new Action(() =>
                    {
                        DevSysMonitorEthLinkTroughputChangedInvoke(index, downlink, uplink);
                    }));
                return;
            }
            if (m_ethLinkSpeed == 0)
            {
                return;
            }

            m_ethLinkTroughput[0] = uplink;
            m_ethLinkTroughput[1] = downlink;
            int downlinkValue = (downlink & 0x8000) > 0 ? downlink & 0x7FFF : (int)Math.Round(downlink / 1000f);
            int uplinkValue = (uplink & 0x8000) > 0 ? uplink & 0x7FFF : (int)Math.Round(uplink / 1000f);
            int[] val = new int[2];
            val[0] = (int)Math.Round((float)((float)uplinkValue / (float)m_ethLinkSpeed) * 100);
            val[1] = (int)Math.Round((float)((float)downlinkValue / (float)m_ethLinkSpeed) * 100);
            m_network.Value = val;

            // update tooltip
            if (m_activeGuiControl == m_network)
            {
                SetToolTipText(CreateNetworkToolTipString());
            }
        }

        /// <summary>
        /// A negative level hides the WLAN box. Otherwise the image is chosen by level, and a
        /// hovered box gets the event's text or a formatted percentage.
        /// </summary>
        private void DevSysMonitorWlanLinkQualityChangedInvoke(int signalLevel, string tooltipText)
        {
            if (!m_isActiveControl) { return; }
            if (InvokeRequired)
            {
                // ================================================
                /*
                 * sometimes, the form is loaded at first time,
                 * but pointer is not created so far
                 * at this point the invoker must be invoker at
                 * handle created event
                 */
                if (!IsHandleCreated)
                {
                    EventHandler onHandleCreated = null;
                    onHandleCreated = (sender, args) =>
                    {

                        HandleCreated -= onHandleCreated;
                        DevSysMonitorWlanLinkQualityChangedInvoke(signalLevel, tooltipText);
                    };
                    HandleCreated += onHandleCreated;
                    return;//BeginInvoke
                }
                // ================================================

                BeginInvoke(new Action(() =>
                    {
                        DevSysMonitorWlanLinkQualityChangedInvoke(signalLevel, tooltipText);
                    }));
                return;
            }

            if (signalLevel < 0)
            {
                m_wifiControl.Visible = false;
                return;
            }
            m_wifiControl.Visible = true;
            // Signal level mapping: 0, 1..40, 41..60 and above 60. No image is shown if the
            // matching SVG was missing or has not finished loading, since AddWiFiSvg adds entries
            // asynchronously and skips missing files.
            if (signalLevel == 0)
            {
                m_wifiControl.Image = GetWiFiImage(WiFiLevelEn._0);
            }
            else if (signalLevel <= 40)
            {
                m_wifiControl.Image = GetWiFiImage(WiFiLevelEn.lo50);
            }
            else if (signalLevel <= 60)
            {
                m_wifiControl.Image = GetWiFiImage(WiFiLevelEn._50);
            }
            else
            {
                m_wifiControl.Image = GetWiFiImage(WiFiLevelEn._100);
            }

            if (m_activeGuiControl == m_wifiControl)
            {
                if (!string.IsNullOrEmpty(tooltipText))
                {
                    SetToolTipText(tooltipText);
                }
                else
                {
                    SetToolTipText(CreateWlanLinkQualityToolTipString(signalLevel));
                }
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Returns null when the image for the level has not been loaded.
        /// </summary>
        private Image GetWiFiImage(WiFiLevelEn level)
        {
            Image img;
            return m_wifiImages.TryGetValue(level, out img) ? img : null;
        }

        /// <summary>
        /// With CheckOnClick, Checked already holds the toggled state when Click is raised.
        /// </summary>
        private void m_contextMenuStripDevSysMonitorSuspend_Click(object sender, EventArgs e)
        {
            Suspend = m_suspendItem.Checked;
        }

        /// <summary>
        /// The icon font is created outside the component container, so it is disposed here
        /// separately.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            m_iconFont?.Dispose();
        }

        /// <summary>
        /// The designer size of 83x40 is only a starting point; the constructor and OnSizeChanged
        /// set the final width.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // DevSysMonitorControl
            // 
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Name = "DevSysMonitorControl";
            this.Size = new System.Drawing.Size(83, 40);
            this.ResumeLayout(false);
        }
    }
}
