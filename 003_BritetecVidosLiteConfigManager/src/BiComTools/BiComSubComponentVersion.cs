/*
 * Reads firmware version strings from one device for a queue of subcomponents, one at a time. Each
 * step writes the head subcomponent's number to one BiCom id. The write callback then reads the
 * version descriptor from a second id. The read callback stores the formatted version, removes the
 * head and either starts the next step or raises done. The queue is shared between Load and the
 * device callbacks and is locked each time it is used. A failed read skips its subcomponent, so
 * Version can hold fewer entries than were requested.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.BiCom;
using System;
using System.Collections.Generic;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BiComTools
{
    public class BiComSubComponentVersion
    {
        static string tr(string text)
        {
            return Translator.Translate("BiComSubComponentVersion", text);
        }

        /// <summary>
        /// The subcomponent number is written to this id, and the code treats the descriptor read
        /// that follows as that subcomponent's version.
        /// </summary>
        private const string ConfigComponentResponseId = "bicom:0002018703us";
        private const string ProductVersionDescriptorId = "bicom:0002011001a";

        private RcppDevice m_device = null;
        /// <summary>
        /// Pending subcomponents, with the head being the one in progress. The list is also the
        /// lock object for the whole chain.
        /// </summary>
        private List<BiComSubComponentEn> m_subComponentsToLoad = new List<BiComSubComponentEn>();

        /// <summary>
        /// Results keyed by subcomponent; cleared when a non-empty load starts.
        /// </summary>
        public Dictionary<BiComSubComponentEn, string> Version { get; } = new Dictionary<BiComSubComponentEn, string>();

        #region Event delegates
        public delegate void DoneEvent(BiComSubComponentVersion sender);
        public event DoneEvent done;
        #endregion

        public BiComSubComponentVersion(RcppDevice device)
        {
            m_device = device;
        }

        public void Dispose()
        {

        }

        #region Methods
        /// <summary>
        /// Default set, read in this order: SysCtrl, Fpga, Cmc and CmcBoot.
        /// </summary>
        public void Load()
        {
            m_subComponentsToLoad.Clear();
            m_subComponentsToLoad.Add(BiComSubComponentEn.SysCtrl);
            m_subComponentsToLoad.Add(BiComSubComponentEn.Fpga);
            m_subComponentsToLoad.Add(BiComSubComponentEn.Cmc);
            m_subComponentsToLoad.Add(BiComSubComponentEn.CmcBoot);
            Version.Clear();
            ProcessLoad();
        }

        public void Load(BiComSubComponentEn[] subComponent)
        {
            m_subComponentsToLoad.Clear();
            // A null or empty request raises done at once, before Version is cleared, so the
            // previous results remain.
            if (subComponent == null || subComponent.Length == 0)
            {
                SendDoneEvent();
                return;
            }
            for (int i = 0; i < subComponent.Length; i++)
            {
                m_subComponentsToLoad.Add(subComponent[i]);
            }
            Version.Clear();
            ProcessLoad();
        }

        private void ProcessLoad()
        {
            lock (m_subComponentsToLoad)
            {
                if (m_subComponentsToLoad.Count > 0)
                {
                    // Only the head is requested here, with its enum value written as an int; the
                    // write callback carried in the options continues the chain.
                    m_device.WriteBiComValue(ConfigComponentResponseId, (int)m_subComponentsToLoad[0], new ValueOptions(new Device.ValueResponseEvent(m_device_biComValueWritten), null));
                }
            }
        }

        private void SendDoneEvent()
        {
            done?.Invoke(this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Display names for subcomponents; any value not listed gives an empty string.
        /// </summary>
        public static string GetGuiText(BiComSubComponentEn subComponent)
        {
            switch (subComponent)
            {
                case BiComSubComponentEn.ActiveComponent:
                    return "Active Subcomponent";
                case BiComSubComponentEn.SysCtrl:
                    return "System Controller";
                case BiComSubComponentEn.SysCtrlBootLoader:
                    return "System C. Bootloader";
                case BiComSubComponentEn.Cam:
                    return "Camera";
                case BiComSubComponentEn.Fpga:
                    return "FPGA";
                case BiComSubComponentEn.ExtComm:
                    return "Ext. Communication";
                case BiComSubComponentEn.LangLoader:
                    return "Language Loader";
                case BiComSubComponentEn.VcaApp:
                    return "VCA";
                case BiComSubComponentEn.VcaBootLoader:
                    return "VCA Bootloader";
                case BiComSubComponentEn.Cmc:
                    return "CMC App";
                case BiComSubComponentEn.CmcBoot:
                    return "CMC Boot";
                default:
                    return "";
            }
        }

        private string GetVersion(byte[] versionArr)
        {
            if (versionArr == null || versionArr.Length != 4)
            {
                return "";
            }
            string temp = "";
            for (int i = 0; i < 4; i++)
            {
                if (temp.Length > 0)
                {
                    temp += ".";
                }
                temp += Convert.ToString(versionArr[i], 10);
            }
            return temp;
        }

        private void m_device_biComValueChanged(string id, object value, ValueOptions vo)
        {
            // On an error status the head is dropped without a Version entry and the chain moves
            // on, so one failure does not stop the remaining reads.
            if (vo.Status != ErrorCodeEn.NoError)
            {
                // Callbacks for other ids are ignored and leave the queue unchanged.
                if (id == ProductVersionDescriptorId)
                {
                    lock (m_subComponentsToLoad)
                    {
                        if (m_subComponentsToLoad.Count > 0)
                        {
                            m_subComponentsToLoad.Remove(m_subComponentsToLoad[0]);
                        }
                        if (m_subComponentsToLoad.Count > 0)
                        {
                            ProcessLoad();
                        }
                        else
                        {
                            SendDoneEvent();
                        }
                    }
                }
            }
            else
            {
                if (id == ProductVersionDescriptorId)
                {
                    lock (m_subComponentsToLoad)
                    {
                        if (m_subComponentsToLoad.Count > 0)
                        {
                            // Replaces any earlier entry for the same subcomponent. The value is
                            // cast to byte[], so a response of another type throws here, while
                            // null produces an empty version.
                            if (!Version.ContainsKey(m_subComponentsToLoad[0]))
                            {
                                Version.Add(m_subComponentsToLoad[0], GetVersion((byte[])value));
                            }
                            else
                            {
                                Version[m_subComponentsToLoad[0]] = GetVersion((byte[])value);
                            }
                            m_subComponentsToLoad.Remove(m_subComponentsToLoad[0]);
                        }
                        // ProcessLoad locks the same list again on this thread; C# locks are
                        // reentrant, so this does not deadlock.
                        if (m_subComponentsToLoad.Count > 0)
                        {
                            ProcessLoad();
                        }
                        else
                        {
                            SendDoneEvent();
                        }
                    }
                }
            }
        }

        private void m_device_biComValueWritten(string id, object value, ValueOptions vo)
        {
            // Once the select write is reported, the descriptor is read only if a subcomponent is
            // still queued.
            if (id == ConfigComponentResponseId)
            {
                lock (m_subComponentsToLoad)
                {
                    if (m_subComponentsToLoad.Count > 0)
                    {
                        m_device.ReadBiComValue(ProductVersionDescriptorId, new ValueOptions(new Device.ValueResponseEvent(m_device_biComValueChanged), null));
                    }
                }
            }
        }
        #endregion
    }
}
