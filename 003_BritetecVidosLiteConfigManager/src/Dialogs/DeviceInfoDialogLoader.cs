/*
 * Keeps at most one open info dialog per device. Load creates and registers a dialog the first
 * time a device is asked for, then shows and focuses whichever dialog is registered. The dialog's
 * FormClosed handler drops the entry, so the next Load builds a fresh dialog. The static
 * dictionary is shared by both methods, and each locks on it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.SystemConfig;

namespace Britetec.VidosLite.ConfigManager.Dialogs
{
    public class DeviceInfoDialogLoader
    {
        private static Dictionary<IDevice, DeviceInfoDialog> m_deviceInfoDialogByDevice = new Dictionary<IDevice, DeviceInfoDialog>();

        public static void Load(IDevice device, ISystemConfig systemConfig)
        {
            lock (m_deviceInfoDialogByDevice)
            {
                if (!m_deviceInfoDialogByDevice.ContainsKey(device))
                {
                    var dialog = new DeviceInfoDialog(device, systemConfig);
                    dialog.TopMost = Settings.Settings.DeviceInfoDialogTopMost;
                    dialog.FormClosed += DeviceInfoDialogClosed;
                    m_deviceInfoDialogByDevice.Add(device, dialog);
                }

                // This runs on every call, so asking again for a device whose dialog is already
                // open brings that same window forward.
                m_deviceInfoDialogByDevice[device].Show();
                m_deviceInfoDialogByDevice[device].Focus();
            }
            
        }
        private static void DeviceInfoDialogClosed(Object sender, FormClosedEventArgs e)
        {
            var dialog = (DeviceInfoDialog)sender;
  
            // A null sender casts to null and stops here.
            if (dialog == null)
            {
                return;
            }

            lock (m_deviceInfoDialogByDevice)
            {
                if (m_deviceInfoDialogByDevice.ContainsKey(dialog.Device))
                {
                    m_deviceInfoDialogByDevice.Remove(dialog.Device);
                    dialog.FormClosed -= DeviceInfoDialogClosed;
                }
            }
                
            
        }
            
    }
}
