/*
 * Defines a base for protocol-specific managers that load and save dynamic-layout control values.
 * It also defines a collection that registers one instance of each concrete manager against a
 * shared resource view and selects one by id prefix, plus static helpers that rewrite rcpp ids
 * with a control's index. The control-based LoadValue and SaveValue overloads take the id and
 * ValueOptions from the control and forward to the string-id overloads, which subclasses override.
 * FlushAll then calls Flush on each registered manager.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.BiComTools;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Onvif;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.BiComTools.Bilinx;
using Britetec.VidosLite.ConfigManager.DynLayout.ESeries;
using Britetec.VidosLite.ConfigManager.VcaTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    //-------------------------------------------------------------------------------------
    //    PROTOCOLMANAGER
    //
    // Base class for protocol managers
    public abstract class ProtocolManager : IProtocolManager
    {   
        // Standard timeout values
        static int DefTTL = Convert.ToInt32(5100L) - 500;
        protected IResourceView m_resourceView; 
        /// <summary>
        /// These properties read through m_resourceView on every access, so they reflect the view's
        /// current targets, configuration and resource; a null view makes them throw.
        /// </summary>
        protected IIoTarget Targets { get { return m_resourceView.Targets; } }
        protected Britetec.VidosLite.ConfigManager.SystemConfig.ISystemConfig CurrentISystemConfig { get { return m_resourceView.CurrentISystemConfig; } } 
        protected Britetec.VidosLite.ConfigManager.Resources.CM_Resource ResourceType { get { return m_resourceView.Resource; } }
        /// <summary>
        /// The empty default matches every id in GetProtocolManager, since any string starts with
        /// the empty string.
        /// </summary>
        public virtual string Protocol { get { return ""; } }
        
        //-------------------------------------------------------------------------------------
        //  CONSTRUCTOR
        //
        protected ProtocolManager(IResourceView rv)
        {
            m_resourceView = rv;
        }

        //-------------------------------------------------------------------------------------
        //  LOADVALUE
        //
        public virtual void LoadValue(IDynControl dynControl, IIoTarget ioTarget)
        {
            // Takes the id and options from the control and passes the control itself along as the
            // last argument.
            LoadValue(dynControl.Info.ID, dynControl.GetValueOptions(), ioTarget, dynControl);
        }
        public virtual void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
        }
        // ------------------------------------------------------------------------------------
        // SAVEVALUE

        public void SaveValue(object val, IDynControl dynControl)
        {
           // Passes a null target, so the five-argument overload receives no ioTarget.
           SaveValue(val, dynControl, null);
        }

        public virtual void SaveValue(object val, IDynControl dynControl, IIoTarget ioTarget)
        {
             SaveValue(val, dynControl.Info.ID, dynControl.GetValueOptions(), ioTarget, dynControl);
        }

        public virtual void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
        {
        }

        // Run last commands
        public virtual void Flush()
        {
        }
        
        // Query the value of a non supported setting
        public virtual string GetRawValue(string command, int StreamID, IIoTarget ioTarget, IDynControl dynControl) { return ""; }

        // Calculate a time to live parameter for IO tasks
        public virtual int IoTaskTimeout(uint SID) { return DefTTL; }

        /// <summary>
        /// Returns the control's IdIndex, or -1 when there is no control or no index control;
        /// GetCurrentID treats only values of 0 and above as an index.
        /// </summary>
        public static int GetIdIndex(IDynControl dynControl)
        {
            if (dynControl != null)
            {
                IDynIndexControl indexControl = dynControl.IndexCtrl;                 
                if (indexControl != null)
                {
                    return indexControl.IdIndex; 
                }
            }                                       
            return -1;
        }
        /// <summary>
        /// The result depends only on dcontrol's TargetMode; with no control it is false.
        /// </summary>
        protected bool IsVideoLineMode(ValueOptions vo, IIoTarget ioTarget, IDynControl dcontrol = null)
        {
            if (dcontrol != null)   
            {
                return dcontrol.TargetMode == TargetMode.VideoInputs;
            } 
            return false; 
        }
    }

    //-------------------------------------------------------------------------------------
    //    PROTOCOL MANAGER COLLECTION
    public class ProtocolManagerCollection
    {   
        private List<IProtocolManager> m_protocolManager = new List<IProtocolManager>();
        public List<IProtocolManager> Items { get { return m_protocolManager; } }
        
        public ProtocolManagerCollection(IResourceView resourceView)
        {
            // Registration order matters: GetProtocolManager returns the first manager whose
            // Protocol is a prefix of the id, so an earlier match wins over a longer prefix listed
            // later.
            m_protocolManager.Add(new RcpPlusProtocolManager(resourceView)); 
            m_protocolManager.Add(new BiComProtocolManager(resourceView));
            m_protocolManager.Add(new BilinxProtocolManager(resourceView));
            m_protocolManager.Add(new XpathProtocolManager(resourceView));        
            m_protocolManager.Add(new OnvifProtocolManager(resourceView));
            m_protocolManager.Add(new WinRegProtocolManager(resourceView)); 
            m_protocolManager.Add(new CgidrhProtocolManager(resourceView));
            m_protocolManager.Add(new CustomProtocolManager(resourceView));
            m_protocolManager.Add(new DevicePropertyProtocolManager(resourceView));
            m_protocolManager.Add(new VcaProtocolManager(resourceView));
            m_protocolManager.Add(new ESeriesProtocolManager(resourceView));
        }
        
        /// <summary>
        /// Returns null when no prefix matches, and also after Shutdown has emptied the list.
        /// </summary>
        public IProtocolManager GetProtocolManager(string id)
        {
            foreach (IProtocolManager iprot in m_protocolManager)
            {
                if (id.StartsWith(iprot.Protocol))
                {
                    return iprot;
                }   
            }
            return null;
        }
        
        public void FlushAll()
        {
            foreach (IProtocolManager ipm in Items )
            {    
                ipm.Flush();
            }    
        }

        public void Shutdown()
        {
            if (m_protocolManager != null)
            {
                // Items exposes this same list, so callers holding a reference to it also see it
                // emptied.
                m_protocolManager.Clear();
            }      
        }
    }

    public class ProtocolManagerTools
    {
        /// <summary>
        /// For an rcpp id of at least 14 characters, keeps the first 14 and appends the index, so a
        /// 20-character id with index 3 becomes its first 14 characters followed by "3". Shorter
        /// ids and other ids come back unchanged.
        /// </summary>
        public static string ConvertValueID(string id, int index)
        {   
            if (id.StartsWith("rcpp:"))  
            {
                if (id.Length >= 14)
                {   
                    string newId;  
                    newId = id.Substring(0, 14) + index.ToString(); 
                    return newId;
                }    
            }
            return id;
        }

        /// <summary>
        /// Replaces the character just before the first "n" with "0": in "rcpp:5n" the n is at
        /// position 6, so the result is "rcpp:0n". Ids without an n are returned as they are.
        /// </summary>
        public static string ConvertValueToRead(string id)
        {
            if (id.StartsWith("rcpp:"))
            {
                int i  = id.IndexOf("n");
                if (i <= 0)
                {
                    return id;
                }
                else
                {
                    return id.Substring(0, i-1) + "0" + id.Substring(i);
                }
            } 
            return id;
        }

        public static string GetCurrentID(IDynControl idc)
        {
            // Without an index of 0 or more, the stored id is used unchanged.
            string id = idc.Info.ID;
            int index = ProtocolManager.GetIdIndex(idc);
            if (index >= 0)
            {
                id = ProtocolManagerTools.ConvertValueID(idc.Info.ID, index);
            } 
            return id;
        }
    } 
}
