/*
 * Fills the "valuemap" attribute of the control registered under the key "index" with one entry
 * per audio input that every target device offers. RegisterControl and DeregisterControl keep that
 * control in m_tab, so LoadValues must run only while it is registered. LoadValues resets the
 * manager, marks it as loading, builds the map from the devices of the parent's resource view and
 * then marks it as loaded.
 */
using System;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class AudioAlarmValueMap : DynControlManager<object>
  {
    private DynIndexTab m_tab = null;

    static public string tr(string text) { return Translator.Translate("AudioAlarmVM", text); }

    public override void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
    {
      base.RegisterControl(iDynControl, attibuteName, key);

      if (key == "index")
      {
        m_tab = iDynControl as DynIndexTab;
      }
    }

    public override void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
    {
      base.DeregisterControl(iDynControl, attibuteName, key);

      // The reference is cleared only when the control being removed is the one held, so removing
      // some other "index" control keeps the current tab.
      if (key == "index" && m_tab == iDynControl)
      {
        m_tab = null;
      }
    }

    public override ClassInfo ClassInfo
    {
      get { return AudioAlarm.GetClassInfo(); }
    }

    public override void LoadValues()
    {
      this.Reset();
      this.SetState(ControlState.Loading);
      this.InitTabControl();
      this.SetState(ControlState.Loaded);
    }

    private void InitTabControl()
    {
      // Starts at int.MaxValue so that each device can only lower it; it keeps that value when
      // there are no devices.
      int cntMax = int.MaxValue;

      foreach (var device in this.Info.IDynParentControl.IResourceView.Targets.Devices)
      {
        switch (device.Type)
        {
          // Brauchen immmer nur einen AI-Port
          case DeviceType.VRU_4A_Nano:
          case DeviceType.VRU_4A_Nano_LP:
          case DeviceType.VRU_4A_Nano_4ports:
          case DeviceType.VRU_4A_Nano_LP_4ports:
          case DeviceType.VRU_6A_Micro:
          case DeviceType.VRU_Lite_6A_PoE:
          case DeviceType.VRU_Lite_6A_Micro:
          case DeviceType.VRU_Lite_6A_Micro_wo_POE:
          case DeviceType.VIP_A0:
          case DeviceType.VIP_A0_LP:
            // These device types count as one input whatever their capabilities report, so a
            // single such device limits the whole map to one entry.
            cntMax = Math.Min(1, cntMax);
            break;
          default:
            cntMax = Math.Min(device.Capabilities.AudioInputCount, cntMax);
            break;
        }
      }

      // No devices, or any device without audio inputs, clears the map; the tab's current value is
      // left as it is.
      if (cntMax == int.MaxValue || cntMax == 0)
      {
        this.m_tab.SetAttribute("valuemap", "");
      }
      else
      {
        string dftValue = null;
        StringBuilder sb = new StringBuilder();

        // Example: with cntMax 2 the map becomes "1=Audio In 1|2=Audio In 2" (names passed through
        // tr) and the default value is "1".
        for (int i = 0; i < cntMax; i++)
        {
          if (sb.Length > 0)
            sb.Append("|");

          string value = String.Format("{0}", i + 1);
          string name = String.Format(tr("Audio In {0}"), i + 1);

          sb.Append(String.Format("{0}={1}", value, name));

          if (dftValue == null)
            dftValue = value;
        }

        this.m_tab.SetAttribute("valuemap", sb.ToString());
        this.m_tab.ValueString = dftValue;
      }
    }
  }
};
