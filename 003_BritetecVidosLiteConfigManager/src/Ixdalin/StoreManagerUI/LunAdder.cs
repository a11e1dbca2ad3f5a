/*
 * Keeps at most one add-LUN window open, held in a static field. Later calls bring that window to
 * the front instead of opening a second one. A window is created only when the view is a
 * SystemDeviceResourceView with a current system config. Its Closed handler disposes the window
 * and clears the field, so the next call opens a fresh one.
 */
using System;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.SystemConfig;


using Britetec.VidosLite.ConfigManager.Resources.Devices;


namespace Ixdalin.StoreManagerUI
{
    /// <summary>
    /// Class to add a target to the VRM F/M
    /// </summary>
    public class LunAdder
    {
        private static StorageResourceAddLun m_formAddLun = null;
        private static IResourceView m_res = null;


        /// <summary>
        /// Static function to translate text
        /// </summary>
        /// <param name="text">text to translate</param>
        /// <returns>Translated text</returns>
        static string tr(string text)
        {
            return Britetec.Translator.Translate("LunAdder", text);
        }

        public static void AddTarget(IResourceView res, Storage.IscsiNode iNode)
        {
            // The view is stored even when iNode is null and the method returns.
            m_res = res;
            if (iNode == null)
            {
                return;
            }

            // An already open window keeps its original node, and the new iNode is ignored.
            if (m_formAddLun == null)
            {
                SystemDeviceResourceView dev = (m_res as SystemDeviceResourceView);
                if (dev == null)
                {
                    return;
                }

                ISystemConfig iConfig = dev.CurrentISystemConfig;
                // A null config silently shows nothing.
                if (iConfig != null)
                {
                    m_formAddLun = new StorageResourceAddLun(iNode, iConfig);
                    m_formAddLun.Closed += new EventHandler(m_formAddLun_Closed);
                    m_formAddLun.Show();
                }

            }
            else
            {
                m_formAddLun.BringToFront();
            }
        }

        static void m_formAddLun_Closed(object sender, EventArgs e)
        {
            m_formAddLun.Closed -= new EventHandler(m_formAddLun_Closed);
            m_formAddLun.Dispose();
            // Clearing the field lets the next AddTarget call create a new window.
            m_formAddLun = null;
        }
    }
}
