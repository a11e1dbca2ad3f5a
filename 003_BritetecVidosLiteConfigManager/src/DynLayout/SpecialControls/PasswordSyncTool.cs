/*
 * Copies new device credentials into the saved system configuration and reports one success or
 * failure back to the owning control. Either SaveValues overload compares each device's stored URL
 * with the new settings, queues updates for those that differ and starts the collection. If
 * nothing is queued, it responds with success at once. The reply handler runs on the DeviceManager
 * synchronizing thread; on success it applies the new credentials to each changed device and
 * reconnects it, then responds. SendResponse clears m_control and unsubscribes, so a tool answers
 * only once and any later calls do nothing.
 */
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    public class PasswordSyncTool
    {
        public enum SyncState
        {
            Init,
            Pending,
            Completed
        }

        public SyncState State
        {
            get
            {
                return m_state;
            }
        }

        /// <summary>
        /// Init until SaveValues runs, Pending while the collection is working, and Completed once
        /// a response has been sent.
        /// </summary>
        private SyncState m_state;
        private SCAddRemoveItemsCollection m_scAddRemoveItemsCollection = new SCAddRemoveItemsCollection();
        private List<IDevice> m_devices;
        /// <summary>
        /// Holds only the devices whose stored credentials differ. The reply handler updates and
        /// reconnects just these devices.
        /// </summary>
        private Dictionary<IDevice, ConfAdvUserSettings> m_passwords = new Dictionary<IDevice, ConfAdvUserSettings>();
        private IDynControl m_control;

        public PasswordSyncTool(IDynControl parentcontrol)
        {
            m_control = parentcontrol;
            m_scAddRemoveItemsCollection.reply += m_scAddRemoveItemsCollection_reply;
        }

        /// <summary>
        /// Status is 0 for success and -1 for failure, sent through a ValueOptions built for the
        /// owning control with the id "PasswordSyncTool". Clearing m_control afterwards makes every
        /// later call return early.
        /// </summary>
        private void SendResponse(bool success)
        {
            ValueOptions vo = new ValueOptions(m_control, null);
            vo.IsReadOperation = false;
            vo.Status = success ? 0 : -1;
            vo.SendResponse(null, "PasswordSyncTool");
            m_control = null;
            m_scAddRemoveItemsCollection.reply -= m_scAddRemoveItemsCollection_reply;
        }

        void m_scAddRemoveItemsCollection_reply(SCAddRemoveItemsCollection instance, bool success)
        {
            // Once a response has gone out, m_control is null, so late or repeated replies are
            // ignored.
            if (m_control == null)
            {
                return;
            }
            // Re-enters on the synchronizing object's thread, where the m_control check runs
            // again.
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke(new Action(() => 
                {
                    m_scAddRemoveItemsCollection_reply(instance, success);
                }), null);
                return;
            }
            // On failure, devices keep their current URL credentials, but the state still becomes
            // Completed and a failure response is sent.
            if (success)
            {
                foreach (IDevice device in m_devices)
                {
                    ConfAdvUserSettings settings;
                    if (m_passwords.TryGetValue(device, out settings))
                    {
                        device.URL.SecurePassword = settings.UserPassword;
                        device.URL.Username = settings.UserName;
                        device.Reconnect();
                    }
                }
            }
            m_state = SyncState.Completed;
            m_passwords.Clear();
            SendResponse(success);
        }

        /// <summary>
        /// Syncs only settings for each device's current user name, and only when they are
        /// password-type, flagged SyncNeeded and different from the stored password. Devices
        /// missing from the configuration are skipped.
        /// </summary>
        public void SaveValues(ConfAdvUserManagement2.DeviceValueCollection dvc)
        {
            if (m_control == null)
            {
                return;
            }
            m_devices = new List<IDevice>();
            ISystemConfig cnf = m_control.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            m_scAddRemoveItemsCollection.Init();
            int updateCount = 0;
            if (cnf != null)
            {
                foreach (IDevice target in dvc.Keys)
                {
                    m_devices.Add(target);
                    ConfAdvUserSettings newSettings = dvc.GetUserSettings(target, target.URL.Username);
                    if (newSettings != null && newSettings.UserType == ConfAdvUserSettings.UserTypeEn.Password && newSettings.SyncNeeded)
                    {
                        //find corresponding sc device
                        SCDevice sc_device = cnf.GetDeviceByUrlID(target.URL.ID);
                        if (sc_device != null)
                        {
                            //Do not write the object if password is unchanged
                            if (!SecureStringTools.IsEqual(sc_device.URL.SecurePassword, newSettings.UserPassword))
                            {
                                sc_device.UpdatableURL.SecurePassword = newSettings.UserPassword;
                                m_passwords.Add(target, newSettings);
                                // An update is counted only when the collection accepts the item.
                                // If none are accepted, success is reported at once and the
                                // entries in m_passwords are never applied.
                                if (m_scAddRemoveItemsCollection.AddItemUpdateSCDeviceURL(cnf.ID, sc_device.UpdatableURL, sc_device, target))
                                {
                                    updateCount++;
                                }
                            }
                        }
                    }
                }
            }
            //there are no device to be synced.
            if (updateCount == 0)
            {
                m_state = SyncState.Completed;
                SendResponse(true);
                return;
            }

            m_state = SyncState.Pending;
            m_scAddRemoveItemsCollection.Start();
        }

        /// <summary>
        /// Unlike the other overload, this also compares and writes the user name, so a change of
        /// name alone is enough to trigger an update.
        /// </summary>
        public void SaveValues(IEnumerable<IDevice> devices, ConfAdvUserSettings settings)
        {
            if (m_control == null)
            {
                return;
            }
            m_devices = new List<IDevice>();
            ISystemConfig cnf = m_control.Info.IDynParentControl.IResourceView.CurrentISystemConfig;
            m_scAddRemoveItemsCollection.Init();
            int updateCount = 0;
            if (cnf != null)
            {
                foreach (IDevice device in devices)
                {
                    m_devices.Add(device);
                    //find corresponding sc device
                    SCDevice scDevice = cnf.GetDeviceByUrlID(device.URL.ID);
                    if (scDevice != null)
                    {
                        //Do not write the object if password is unchanged
                        if (!SecureStringTools.IsEqual(scDevice.URL.SecurePassword, settings.UserPassword) ||
                            scDevice.URL.Username != settings.UserName)
                        {
                            scDevice.UpdatableURL.SecurePassword = settings.UserPassword;
                            scDevice.UpdatableURL.Username = settings.UserName;
                            // A device listed twice in one call makes Dictionary.Add throw,
                            // because each device may appear only once as a key.
                            m_passwords.Add(device, settings);
                            if (m_scAddRemoveItemsCollection.AddItemUpdateSCDeviceURL(cnf.ID, scDevice.UpdatableURL, scDevice, device))
                            {
                                updateCount++;
                            }
                        }
                    }
                }
            }

            //there are no device to be synced.
            if (updateCount == 0)
            {
                m_state = SyncState.Completed;
                SendResponse(true);
                return;
            }

            // The response comes later, from the reply handler, once the collection finishes.
            m_state = SyncState.Pending;
            m_scAddRemoveItemsCollection.Start();
        }
    }
}
