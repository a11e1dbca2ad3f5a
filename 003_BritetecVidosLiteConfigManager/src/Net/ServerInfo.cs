/*
 * Pairs a device with a user name and password. DeviceID and Name come from the device and are
 * empty strings when there is none. ToString returns DeviceID.
 */
using System;
using System.Security;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Net
{
    public class ServerInfo
    {
        public string DeviceID
        {
            get
            {
                if (Device != null)
                {
                    return Device.URL.ID;
                }
                return "";
            }
        }
        
        public string Name
        {
            get
            {
                if (Device != null)
                {
                    return Device.Name;
                }
                return "";
            }
        }
        
        public IDevice Device;
        public String User = "";
        /// <summary>
        /// Starts as an empty SecureString. The three-argument constructor replaces it with the
        /// given instance.
        /// </summary>
        public SecureString Password = new SecureString();

        public ServerInfo()
        {
        }

        public ServerInfo(IDevice device)
        {
            Device = device;
        }

        public ServerInfo(IDevice device, String user, SecureString password)
        {
            this.Device = device;
            this.User = user;
            this.Password = password;
        }

        public override string ToString()
        {
            return DeviceID;
        }
    }
}
