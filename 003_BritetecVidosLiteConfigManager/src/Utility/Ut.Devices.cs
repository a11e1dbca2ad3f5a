using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public static partial class Ut
    {
        /// <summary>
        /// The users (user, service, live) the devices are connected with; multipleUsers is set
        /// when they are not all the same.
        /// </summary>
        public static VJAuthenticationUserEnum GetAuthenticationUsers(IEnumerable<IDevice> devices, ref bool multipleUsers)
        {
            VJAuthenticationUserEnum users = VJAuthenticationUserEnum.None;
            foreach (IDevice device in devices)
            {
                VJAuthenticationUserEnum user;
                if (!Enum.TryParse(device.URL.Username, true, out user))
                    user = VJAuthenticationUserEnum.None;
                if (users != VJAuthenticationUserEnum.None && user != users)
                    multipleUsers = true;
                users |= user;
            }
            return users;
        }

        /// <summary>
        /// Start of the help file name of the VCA plugin: the algorithm of the first target camera
        /// that has one, e.g. "viproc_c56_", else "viproc_".
        /// </summary>
        public static string GetPluginHelpBase(IResourceView view = null)
        {
            string algorithm = view?.Targets?.Cameras.Cast<Camera>()
                .Select(c => c?.VCAAlgorithm).FirstOrDefault(a => !string.IsNullOrEmpty(a));
            return (algorithm ?? "viproc") + "_";
        }
    }
}
