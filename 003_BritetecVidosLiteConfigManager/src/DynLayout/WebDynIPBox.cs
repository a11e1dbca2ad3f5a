/*
 * Adds a life check to the web variant of the IP box. A one-second timer looks up the entered
 * address and records in m_ipStatus whether the device there passes DeviceLifeCheck. Known devices
 * come from DeviceManager, and an unknown address gets a probe device that is kept until the
 * address changes.
 */
using System;
using System.Drawing;
using System.Timers;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
  public class WebDynIPBox : DynIPBoxBase<WebDynIPBoxControl>
  {
    public enum IpStatus
    {
      IPInvalid = 0,
      IPValid,
    }

    IpStatus m_ipStatus = IpStatus.IPValid;

    protected WebDynIPBox()
    {
      // User edits reach the shared TextChanged handler, which ignores programmatic writes.
      DControl.TextChanged += this_TextChanged;
    }

    protected override void InitLifeCheckTimer()
    {
      // The timer is created only once; its handler runs on a thread-pool thread because no
      // synchronizing object is set.
      if (m_lifeCheckTimer != null)
        return;
      m_lifeCheckTimer = new System.Timers.Timer();
      m_lifeCheckTimer.Interval = 1000;
      m_lifeCheckTimer.Elapsed += new ElapsedEventHandler(LifeCheckTimerEventProcessor);
    }

    private void LifeCheckTimerEventProcessor(Object myObject,
                                                ElapsedEventArgs myEventArgs)
    {
      if (DControl.Address == "0.0.0.0")
      {
        m_ipStatus = IpStatus.IPInvalid;
        return;
      }
      if (!IsValidData())
      {
        m_ipStatus = IpStatus.IPInvalid;
        return;
      }

      string address = DControl.Address;
      IDevice destDev = DeviceManager.GetDeviceByUrlID(address);
      if (destDev != null)
      {
        m_ipStatus = (DeviceLifeCheck(destDev) == Color.Red ? IpStatus.IPInvalid : IpStatus.IPValid);
        return;
      }

      if (m_lifeCheckDevice != null && m_lifeCheckDevice.URL.ID == address)
      {
        m_ipStatus = (DeviceLifeCheck(m_lifeCheckDevice) == Color.Red ? IpStatus.IPInvalid : IpStatus.IPValid);
        m_lifeCheckDeviceUpdateCount++;
        // Every tenth tick on the same probe device re-reads its version info; ticks one to nine
        // only evaluate the status.
        if (m_lifeCheckDeviceUpdateCount >= 10)
        {
          m_lifeCheckDeviceUpdateCount = 0;
          m_lifeCheckDevice.ReadDeviceValue(Britetec.RcpPlus.OpCode.VersionInfo, 0x0, ValueOptions.ReadValueOptions());
        }
      }
      else
      {
        // A new or changed address shuts down the previous probe device and creates one for the
        // new address; the status stays invalid until a later tick finds it matching.
        Url url = new Url(address);
        m_ipStatus = IpStatus.IPInvalid;
        if (m_lifeCheckDevice != null)
        {
          m_lifeCheckDevice.Shutdown = true;
          m_lifeCheckDeviceUpdateCount = 0;
        }
        m_lifeCheckDevice = new RcppDevice(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices.DeviceType.Undefined, address, url);
        m_lifeCheckDevice.LoadInitialValues(LoadInitialValuesMode.All);
      }


    }

    public static IDynControl CreateDynControl(Attributes a)
    {
      return new WebDynIPBox();
    }
  }
}
