using System;
using System.Linq;
using System.Drawing;

using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
public class VCAReferenceImage : DynControl<VCAReferenceImageControl>
{
    private static ClassInfo m_classInfo;
    /// <summary>
    /// Reset sets both counters to 0 and LoadValues raises m_valuesToLoad to 1. The checked image
    /// raises m_valuesLoaded to match, which sends SendEventValueReceived and sets m_valuesToLoad
    /// to -1 so later values do not send it again.
    /// </summary>
    private int m_valuesLoaded = -1;
    private int m_valuesToLoad = -1;
    private ushort m_videoLineID = 1;
    private bool m_isHD = false;

    private const OpCode ReferenceImageOpCode = (OpCode)0x08061030;

    public const string m_imageChecked = "img:imageChecked";
    private WebImageLoader m_webImageLoader;
    private IDevice m_device;

    //-------------------------------------------------------------------------
    public override ClassInfo ClassInfo 
    { 
        get { return GetClassInfo(); } 
    }

    public static IDynControl CreateDynControl(Britetec.VidosLite.ConfigManager.DynLayout.Attributes a)
    {
        return new VCAReferenceImage();
    }

    /// <summary>
    /// Built once and shared by all instances; it registers the name vcaReferenceImage and the
    /// factory.
    /// </summary>
    public static ClassInfo GetClassInfo()
    {
        if (m_classInfo == null) 
        {
            m_classInfo = new ClassInfo();
            m_classInfo.SetName("vcaReferenceImage");
            m_classInfo.SetProperties(DCProperties.UserPrivileges);
            m_classInfo.createControl = CreateDynControl;
        }

        return m_classInfo;
    }

    public VCAReferenceImage()
    {
        m_control = new VCAReferenceImageControl(this);
    }

    private void CheckIfImageExists(IDevice device, string path)
    {
        // The loader is created on first use and reused for later loads.
        if (m_webImageLoader == null)
        {
            m_webImageLoader = new WebImageLoader(Control);
            m_webImageLoader.imageReceived = WebImageLoaderImageReceived;
            m_webImageLoader.error = WebImageLoaderError;
        }

        m_webImageLoader.LoadPicture(path, device);
    }

    private void WebImageLoaderImageReceived(object sender, Image image)
    {
        if (State == ControlState.Freeze)
            return;

        // Images with no width or height are dropped and do not advance the loaded count.
        if (image != null && image.Width > 0 && image.Height > 0)
        {
            AddValue(m_imageChecked, image, new ValueOptions());
        }
    }

    /// <summary>
    /// A load error signals completion directly, without touching the counters.
    /// </summary>
    private void WebImageLoaderError(object sender, string message)
    {
        SendEventValueReceived();
    }

    public override void AddValue(string id, object val, ValueOptions vo = null)
    {
        if (State == ControlState.Freeze)
            return;

        // The read value is a file name on the device, which is looked up under /ext/vol_2/.
        if (RcppUtil.IsEqualTag(id, ReferenceImageOpCode))
            CheckIfImageExists(m_device, "/ext/vol_2/" + val.ToString());
        
        if (id == m_imageChecked)
        {
            if (val != null)
                DControl.SetReferenceImage(val as Image);

            m_valuesLoaded++;
        }
        
        if (m_valuesToLoad == m_valuesLoaded)
        {
            m_valuesToLoad = -1;
            SendEventValueReceived();
        }
    }

    private string tr(string text)
    {
        return Translator.Translate("VCA", text);
    }

    public override void LoadValues()
    {
        if (State == ControlState.Freeze)
            return;

        Reset();

        if (Info.IDynParentControl.IResourceView.Targets.Devices == null || 
            Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 0)
        {
            LockControl(tr("No device selected."));
            SendEventValueReceived();
            return;
        }

        if (Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 1)
        {
            LockControl(tr("Multiselection"));
            SendEventValueReceived();
            return;
        }

        m_device = Info.IDynParentControl.IResourceView.Targets.Devices.First();

        ConfCapabilityList confCapabilityList;
        if (!m_device.Capabilities.TryGetCommon(out confCapabilityList))
        {
            LockControl(tr("Device capability unknown."));
            SendEventValueReceived();
            return;
        }

        bool device_encoder = false;
        bool device_cameras = false;
        bool device_other = false;

        // The auto dome types count as encoders from firmware 1104 on and as other devices below
        // it; every other type counts as a camera.
        bool hasVCADataService = RcppUtil.IsDeviceFirmwareVersion(m_device, ">=", 1104);

        switch (m_device.Type)
        {
            case DeviceType.Gen4_Auto_Dome:
            case DeviceType.Auto_Dome_Easy_IP_2:
            case DeviceType.Auto_Dome_Easy_IP_2_E:
            case DeviceType.VG4_AutoDome:
            case DeviceType.Auto_Dome_Jr_800_HD:
            case DeviceType.Auto_Dome_Jr_800_HD_Fixed:
                if (hasVCADataService)
                    device_encoder = true;
                else
                    device_other = true;
                break;
            default:
                device_cameras = true;
                break;
        }

        if (!device_encoder && !device_cameras && !device_other)
        {
            LockControl(tr("No device selected."));
            SendEventValueReceived();
            return;
        }

        if (m_device.Capabilities.VideoInputCount <= 0)
        {
            LockControl("Video input count is 0.");
            SendEventValueReceived();
            return;
        }

        m_isHD = m_device.Capabilities.IsHD;

        ValueOptions opts = GetValueOptions();

        // After Reset this equals 1, so one image is expected.
        ++m_valuesToLoad;
        m_device.ReadDeviceValue(ReferenceImageOpCode, m_videoLineID, opts);
    }

    public override void Reset()
    {
        DControl.SetDefaultBG();
        m_valuesLoaded = 0;
        m_valuesToLoad = 0;
        base.Reset();
    }
}
}
