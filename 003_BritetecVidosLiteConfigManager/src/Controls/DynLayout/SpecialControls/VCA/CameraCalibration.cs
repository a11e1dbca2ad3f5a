/*
 * Hosts the camera calibration page as a dynamic layout control. It checks once per process
 * whether the calibration engine's system requirements are met and shows an RTF explanation when
 * they are not. Otherwise it loads or creates a calibration project for the first camera of the
 * parent view, loading a camera only once until reset or frozen. A Windows Forms timer polls the
 * inner control, keeps the control state and the main window's save button in step with unsaved
 * changes, and treats an open activation dialog as saving. SaveValues saves the project and, for
 * some working states, opens that dialog, which the timer then picks up.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;

public class CameraCalibration : DynControl<CameraCalibrationControl>
{
    private enum SupportState
    {
        Unknown,
        Supported,
        UnmatchedMinRequirements
    }

    protected static ClassInfo m_classInfo;

    private System.Windows.Forms.Timer m_stateUpdateTimer;

    private Camera m_loadedCamera;

    /// <summary>
    /// Static, so the requirements check runs at most once for all instances unless it throws.
    /// </summary>
    private static SupportState m_supportedState;

    public static bool IsSupported()
    {
        if (m_supportedState == SupportState.Unknown)
        {
            int requirementsResult = 0;
            try
            {
                requirementsResult = CaAPI.CheckSystemRequirements();
            }
            catch (DllNotFoundException)
            {
                // No calibration engine (its native library is missing, as off Windows): the requirements are not met.
            }
            // Only a result of 1 counts as supported. A missing native library leaves 0 and is
            // cached as unmet requirements. Any other exception leaves the state Unknown, so the
            // next call checks again.
            m_supportedState = ((requirementsResult == 1) ? SupportState.Supported : SupportState.UnmatchedMinRequirements);
        }
        return m_supportedState == SupportState.Supported;
    }

    /// <summary>
    /// Chains to the attribute constructor with null and then applies the same flag changes again.
    /// </summary>
    public CameraCalibration()
        : this(null)
    {
        Info.Flags |= ControlFlags.BackgroundSaving;
        DisableCondition &= ~Controls.DynLayout.Util.DisableConditionEnum.ExternalControl;
    }

    public CameraCalibration(Attributes a)
    {
        Info.Flags |= ControlFlags.BackgroundSaving;
        DisableCondition &= ~Controls.DynLayout.Util.DisableConditionEnum.ExternalControl;
        base.m_control = new CameraCalibrationControl();
        // The timer is created with the default Windows Forms interval of 100 ms. It runs until
        // Dispose stops it.
        m_stateUpdateTimer = new System.Windows.Forms.Timer();
        m_stateUpdateTimer.Tick += OnStateUpdateTimer_Tick;
        m_stateUpdateTimer.Start();
    }

    /// <summary>
    /// Skipped while frozen. The save button always reflects the inner control's unsaved changes
    /// before the state is worked out.
    /// </summary>
    private void OnStateUpdateTimer_Tick(object sender, EventArgs e)
    {
        if (base.State == ControlState.Freeze)
        {
            return;
        }
        if (base.m_control is CameraCalibrationControl cameraCalibrationControl)
        {
            bool hasUnsavedChanges = cameraCalibrationControl.HasUnsavedChanges();
            GlobalState.Instance.MainWindow?.SetSaveButtonState(hasUnsavedChanges);
            // While the activation dialog is open, the control counts as saving and the save
            // button is disabled, whatever the unsaved changes are.
            if (cameraCalibrationControl.IsShowingCalibrationActivationDialog())
            {
                SetState(ControlState.Saving);
                GlobalState.Instance.MainWindow?.SetSaveButtonState(value: false);
                return;
            }
            // Ends a saving phase once the dialog has closed, and returns to Loaded whenever
            // nothing is unsaved. If changes remain, the next check switches to Changed in the
            // same tick.
            if (base.State == ControlState.Saving || !hasUnsavedChanges)
            {
                SetState(ControlState.Loaded);
            }
            if (hasUnsavedChanges && base.State != ControlState.Freeze)
            {
                SetState(ControlState.Changed);
            }
        }
    }

    public override void Dispose()
    {
        m_loadedCamera = null;
        if (m_stateUpdateTimer != null)
        {
            m_stateUpdateTimer.Stop();
        }
        base.Dispose();
    }

    public override void Reset()
    {
        base.Reset();
        m_loadedCamera = null;
    }

    /// <summary>
    /// Freezing also clears the remembered camera, so the next LoadValues loads the project again.
    /// </summary>
    public override void Freeze(bool on)
    {
        base.Freeze(on);
        if (base.m_control is CameraCalibrationControl cameraCalibrationControl)
        {
            cameraCalibrationControl.Freeze(on);
        }
        if (on)
        {
            m_loadedCamera = null;
        }
    }

    /// <summary>
    /// Loads only the first camera of the parent view's targets. Any other cameras are ignored.
    /// </summary>
    public override void LoadValues()
    {
        if (!IsSupported())
        {
            // RTF shown in place of the page when the graphics requirements are not met.
            string message = "{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0\\fswiss Segoe UI;}}{\\colortbl ;\\red0\\green102\\blue204;}\r\n\\f0\\fs20\r\n{\\b\\fs30 Graphics card not supported by calibration page.}\\par\r\n\\par\r\n{\\b Minimum Requirements:}\\par\r\n\\u8226? Direct3D 11 Feature Level 10.1\\par\r\n\\par\r\n{\\b Supported GPUs:}\\par\r\n\\u8226? Intel HD Graphics >= Gen6\\par\r\n\\u8226? NVidia GeForce/Quadro >= Fermi series (2010+)\\par\r\n\\u8226? AMD Radeon >= HD3000 series (2010+)\\par\r\n\\par\r\nNote: Hyper-V is only supported with vGPU enabled\\par\r\n\\par\r\n\\u8226? {\\b  What is a \"Feature Level\"?}\\par\r\nA feature level is a hardware characteristic of your graphics card. Even if you have the latest software (DirectX 12) installed, your hardware may be limited to an older feature level such as 10.1 or 11.0.\\par\r\n\\par\r\n\\u8226? {\\b How to Fix Error Messages}\\par\r\nTry the following steps:\\par\r\n\\par\r\n1. Update your graphics driver: Install the latest drivers directly from the manufacturer's website (NVIDIA, AMD, or Intel). Often, only an updated driver unlocks support for certain feature levels.\\par\r\n\\par\r\n2. Run Windows Update: DirectX updates are delivered exclusively through {\\field{\\*\\fldinst{HYPERLINK \"https://support.microsoft.com/en-us/windows/which-version-of-directx-is-on-your-pc-3c688307-6c44-2ff5-9df7-d90d92bf5239\"}}{\\fldrslt{\\ul\\cf1 Windows Update}}} on Windows 10 and 11.\\par\r\n\\par\r\n3. DirectX End-User Runtimes: Install the {\\field{\\*\\fldinst{HYPERLINK \"https://www.microsoft.com/en-za/download/details.aspx?id=35\"}}{\\fldrslt{\\ul\\cf1 DirectX End-User Runtime Web Installer}}} package from Microsoft. It adds missing libraries that many games require.\\par\r\n\\par\r\n4. Hardware Check: Press Windows key + R, type dxdiag, and check the Feature Levels section in the Display tab. If 10.1 is not listed there, your current graphics card does not technically support this requirement.\\par\r\n\\par\r\nImportant Note: If your graphics card is physically too old (e.g., only supports Feature Level 10.0), this cannot be changed through software downloads. In this case, only a hardware upgrade will help.\\par\r\n}";
            if (base.m_control is CameraCalibrationControl cameraCalibrationControl)
            {
                cameraCalibrationControl.SetInfoMessage(message, isRTF: true);
            }
        }
        else
        {
            IIoTarget targets = base.Info.IDynParentControl.IResourceView.Targets;
            Camera camera = targets.Cameras.FirstOrDefault() as Camera;
            // An input marked as calibration-dependent in the device's capability description is
            // rejected unless the device is a PTZ camera. In that case no state change happens.
            if (camera != null && camera.Device.Capabilities.TryGetRcpp(out var descr) && descr.CalibrationLineDependencies.CalibrationDependent(camera.ID) && !camera.Device.IsPTZCamera)
            {
                AddErrorMessage("Camera or video input cannot be calibrated.");
            }
            else
            {
                SetState(ControlState.Loading);
                if (camera != null)
                {
                    // The project is loaded only when the camera differs from the last one loaded.
                    // Reset, Freeze(true) and Dispose clear m_loadedCamera to force a new load.
                    if (camera != m_loadedCamera && m_control is CameraCalibrationControl calibrationControl)
                    {
                        Url url = ((IDeviceBase)camera.Device).URL;
                        string httpUrl = camera.Device.HttpUrl;
                        int videoInput = camera.ID;
                        string macAddress = camera.MacAddress;
                        string username = url.Username;
                        // The plain password is used only inside the delegate for the load call
                        // and is not stored in a field.
                        SecureStringTools.Use(url.SecurePassword, delegate(string securePwd)
                        {
                            calibrationControl.LoadOrCreateCalibrationProject(camera.Name, httpUrl, username, securePwd, videoInput, macAddress);
                        });
                        m_loadedCamera = camera;
                    }
                }
                SetState(ControlState.Loaded);
            }
        }
    }

    /// <summary>
    /// The project is saved in every case. The two listed working states go on to the activation
    /// dialog and leave the state unchanged for the timer to handle, and all others return to
    /// Loaded at once.
    /// </summary>
    public override void SaveValues()
    {
        if (base.m_control is CameraCalibrationControl cameraCalibrationControl)
        {
            switch (cameraCalibrationControl.GetProjectWorkingState())
            {
                case CaAPI.ProjectWorkingState.Available:
                case CaAPI.ProjectWorkingState.ActiveOnDevice:
                    cameraCalibrationControl.SaveCalibrationProject();
                    cameraCalibrationControl.ShowCalibrationActivationDialog();
                    break;
                default:
                    cameraCalibrationControl.SaveCalibrationProject();
                    SetState(ControlState.Loaded);
                    break;
            }
        }
    }

    public static IDynControl CreateDynControl(Attributes a)
    {
        return new CameraCalibration(a);
    }

    public override ClassInfo ClassInfo
    {
        get
        {
            return GetClassInfo();
        }
    }

    /// <summary>
    /// Creates the shared class description on first use. Both the regular and the web factory
    /// point to CreateDynControl.
    /// </summary>
    public static ClassInfo GetClassInfo()
    {
        if (m_classInfo == null)
        {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("cameracalibration");
            m_classInfo.createControl = (m_classInfo.createWebControl = CreateDynControl);
        }
        return m_classInfo;
    }

    public override void SetAttribute(string key, string val)
    {
        base.SetAttribute(key, val);
    }
}
