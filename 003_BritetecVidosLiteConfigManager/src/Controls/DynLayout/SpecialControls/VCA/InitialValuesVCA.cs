/*
 * Makes sure authenticated devices have a fixed set of VCA values loaded for all their video
 * inputs. TryLoad reads each missing device's values through a value forwarder task and returns
 * true only when nothing is missing. In that case it starts no reads and does not call the
 * continuation. When reads are started, each callback removes its device, and the last removal
 * runs the continuation once unless Cancel has cleared it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Britetec.RcpPlus;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA;

internal class InitialValuesVCA
{
    private static List<OpCode> VCAValues = new List<OpCode>
    {
        OpCode.VCA_MODE,
        OpCode.VCA_INP_SINGLE_IMAGE_MODE,
        OpCode.VCA_MASK,
        OpCode.VCA_MASK_LENGTH,
        OpCode.VCA_WAIT_TO_ALARM
    };

    protected System.Action m_continueWith;

    private List<IDevice> m_missingVCA = new List<IDevice>();

    public bool TryLoad(IEnumerable<IDevice> devices, System.Action continueWith, ISynchronizeInvoke sync)
    {
        bool result = true;
        m_continueWith = continueWith;
        foreach (IDevice dev in devices)
        {
            uint inputCount = (uint)((dev.Capabilities != null) ? dev.Capabilities.VideoInputCount : 0);
            // A device counts as missing if it has video inputs, is authenticated, and any listed
            // value is absent or not set for its input count.
            if (inputCount != 0 && dev.Status == DeviceStatus.Authenticated && VCAValues.Any((OpCode v) => dev.GetDeviceValue(v)?.IsNumDescrSet((ushort)inputCount) != true))
            {
                m_missingVCA.Add(dev);
            }
        }
        result = m_missingVCA.Count == 0;
        // The timeout is raised from 5000 to 30000 if any passed device is a PTZ camera, and then
        // applies to every read.
        int timeout = 5000;
        if (devices.Any((IDevice d) => d.IsPTZCamera))
        {
            timeout = 30000;
        }
        foreach (IDevice dev2 in m_missingVCA)
        {
            uint inputCount = (uint)((dev2.Capabilities != null) ? dev2.Capabilities.VideoInputCount : 0);
            List<ForwarderValue> values = new List<ForwarderValue>();
            VCAValues.ForEach(delegate(OpCode vcaVal)
            {
                // Each value is requested for inputs 1 up to the device's input count.
                values.Add(new ForwarderValue(vcaVal, 1, inputCount, timeout));
            });
            new ValueForwarderLoadTask(dev2, values, ValueForwarderDoneRead, sync);
        }
        return result;
    }

    public void Cancel()
    {
        m_continueWith = null;
    }

    private void ValueForwarderDoneRead(IDevice device, ValueForwarderEventArgs args)
    {
        lock (m_missingVCA)
        {
            if (device != null && m_missingVCA.Contains(device))
            {
                m_missingVCA.Remove(device);
            }
            // Reached on every callback. m_continueWith is nulled after it runs, so it fires at
            // most once.
            if (m_missingVCA.Count() == 0)
            {
                m_continueWith?.Invoke();
                m_continueWith = null;
            }
        }
    }
}
