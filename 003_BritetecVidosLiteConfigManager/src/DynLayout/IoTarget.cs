/*
 * Holds the selection a dynamic-layout control acts on: devices, cameras (sub-devices), pools and
 * a TargetMode. Constructors and Set fill some of these collections and then call UpdateCameras,
 * which adds each device's cameras, or UpdateDevices, which adds the owning device of each camera,
 * so the two sides stay linked. A '|'-separated string form is resolved through DeviceManager
 * lookups. Devices and cameras are replaced through Concat or new lists rather than edited in
 * place, while Pools is cleared in place by Dispose.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class IoTarget : IIoTarget, IDisposable
    {
        public IIoTarget Parents { get; set; }

        public bool HdRecordingActive 
        {
            get
            {
                // Returns true as soon as any device has the HdRecordingActive flag set in its
                // condition bits; an empty device list gives false.
                foreach (IDevice dev in Devices)
                {
                    if ((dev.HdRecordingActive & DisableConditionEnum.HdRecordingActive) != 0)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string RemoteID { get; set; }

        public IEnumerable<IDevice> Devices { get; set; }  = new List<IDevice>();
        public List<Pool> Pools { get; set; } = new List<Pool>();  
        public IEnumerable<ISubDevice> Cameras { get; set; } = new List<ISubDevice>();
        public TargetMode SelectionMode { get; set; } = TargetMode.Unknown;
        public List<SCTreeNode> TreeNodes { get; set; } = new List<SCTreeNode>();

        public IoTarget()
        {
            Pools = new List<Pool>();
            Devices = new List<IDevice>();
        }

        public IoTarget(IEnumerable<IDevice> devices)
        {
            Devices = devices;
            SelectionMode = TargetMode.Devices;
            UpdateCameras();
        }

        /// <summary>
        /// Only Pools is set here; devices and cameras keep their empty defaults and SelectionMode
        /// stays Unknown.
        /// </summary>
        public IoTarget(List<Pool> pools)
        {
            Pools = pools;
        }

        public IoTarget(IDevice device)
        {
			Devices = new List <IDevice>{device};
            UpdateCameras();
        }

        public IoTarget(IEnumerable<IDevice> devices, List<Pool> pools)
        {
            Devices = devices;
            Pools = pools;
            UpdateCameras();
        }

        public IoTarget(Pool pool)
        {
            Pools = new List<Pool> { pool };
        }

        /// <summary>
        /// Copies the source's collections into new lists whose elements are shared with the
        /// source. A null source, or a null collection in it, keeps this object's defaults.
        /// </summary>
        public IoTarget(IIoTarget ioTarget)
        {
            if (ioTarget != null)
            {
                if (ioTarget.Devices != null)
                {
                    Devices = new List<IDevice>(ioTarget.Devices);
                }
                if (ioTarget.Pools != null)
                {
                    Pools = new List<Pool>(ioTarget.Pools);
                }
                if (ioTarget.Cameras != null)
                {
                    Cameras = new List<ISubDevice>(ioTarget.Cameras);
                }
                SelectionMode = ioTarget.SelectionMode;
            }
        }

        public IoTarget(ISubDevice camera)
        {
            Cameras = new List<ISubDevice>();
            if (camera != null)
            {
                Cameras = Cameras.Concat(camera);
            }
            UpdateDevices();
        }

        /// <summary>
        /// Each '|'-separated entry is a URL id. In VideoInputs mode it may carry a camera index
        /// and '@' in front, so "2@abc" looks up device "abc" and then its camera 2.
        /// </summary>
        public IoTarget(string target, TargetMode mode)
        {
            SelectionMode = mode;
            List<ISubDevice> subDevices = new List<ISubDevice>();
            List<IDevice> devices = new List<IDevice>();

            string[] targets = target.Split("|".ToCharArray());
            if ((targets == null) || (targets.Length == 0))
            {
                return;       
            }   

            for (int i = 0; i < targets.Length; i++)
            {
                string urlId = targets[i];
                int index = 0;     

                if (SelectionMode == TargetMode.VideoInputs)
                {
                    int indexStart = targets[i].IndexOf("@");     
                    if (indexStart >= 0)
                    {
                        urlId = targets[i].Substring(indexStart + 1);
                        // If the prefix is not a number, TryParse leaves index at 0, so camera 0
                        // is tried.
                        int.TryParse(targets[i].Substring(0, indexStart), out index);
                    }
                } 

                IDevice dev = DeviceManager.GetDeviceByUrlID(urlId);   
                if (dev != null)  
                {
                    // Devices are collected only when SelectionMode is the enum's zero value, and
                    // ids with no matching device are skipped. In VideoInputs mode only cameras
                    // are collected, and Set then adds their owning devices.
                    if (SelectionMode == 0)
                    {
                        devices.Add(dev);    
                    }
                    ISubDevice subDeivce = null; 

                    if ((SelectionMode == TargetMode.VideoInputs) && (dev.TryGetCamera(index, out subDeivce)))
                    {
                        subDevices.Add(subDeivce);    
                    }
                }
            }
            // Set is called with the default mode Unknown, so the mode assigned above is kept.
            Set(devices, subDevices); 
        }

        public void AddCamera(ISubDevice camera)
        {
            Cameras = Cameras.Concat(camera);
        }

        public void AddDevice(IDevice device)
        {
            Devices = Devices.Concat(device);
        }

        /// <summary>
        /// UpdateCameras runs first, so cameras gained from devices are then walked by
        /// UpdateDevices.
        /// </summary>
        public void Update()
        {
            if (Devices.Count() > 0)
            {
                UpdateCameras();
            }

            if (Cameras.Count() > 0)
            {
                UpdateDevices();
            }
        }
        
        private void UpdateDevices()
        {
            if (Cameras == null)
            {
                return;
            }
            foreach (ISubDevice cam in Cameras)
            {
                // Skips an owning device that is already in Devices, so several cameras of one
                // device add it once.
                if ((cam != null) && (!Devices.Contains(cam.Device)))
                {
                    Devices = Devices.Concat(cam.Device);
                }
            }
        }

        private void UpdateCameras()
        {
            if (Devices == null)
            {
                return;
            }
            if (Cameras == null)
            {
                Cameras = new List<ISubDevice>();
            }
            // Appends every camera of every device to whatever Cameras already holds, without
            // checking whether a camera is already listed.
            foreach (IDevice dev in Devices)
            {
                foreach (KeyValuePair<int, ISubDevice> th in dev.Camera)
                {
                    Cameras = Cameras.Concat(th.Value);
                }
            }
        }

        public Camera FirstCamera()
        {
            if ((Cameras == null) || (Cameras.Count() == 0))
            {
                UpdateCameras();
            }
            if (Cameras.Count() == 0)
            {
                // Falls back to the first camera of the first device. If there are no devices, or
                // the first device has no cameras (a default pair whose Value is null), the result
                // is null.
                return Devices.FirstOrDefault()?.Camera.FirstOrDefault().Value as Camera;
            }
            return Cameras.FirstOrDefault() as Camera;
        }

        /// <summary>
        /// Copies devices into a new list, replaces cameras (null becomes empty), then fills in the
        /// other side in both directions. A mode of Unknown leaves SelectionMode unchanged.
        /// </summary>
        public void Set(IEnumerable<IDevice> devices, IEnumerable<ISubDevice> cameras = null, TargetMode mode = TargetMode.Unknown)
        {
            Devices = new List<IDevice>(devices);   
            Cameras = cameras ?? new List<ISubDevice>();   
            
            if (Devices.Count() > 0)
            {
                UpdateCameras();
            }

            if (Cameras.Count() > 0)
            {
                UpdateDevices();
            }

            if (mode != TargetMode.Unknown)
            {
                SelectionMode = mode;
            }
        }

        private bool m_disposed = false;
        public void Dispose()
        {
            if (m_disposed == false)
            {
                m_disposed = true;
				Devices = new List<IDevice>();
                // Clears the list object itself, which is the same instance a caller passed to a
                // pool constructor; devices and cameras are only replaced with new lists.
                Pools?.Clear();
				Cameras = new List<ISubDevice>();  
				SelectionMode = TargetMode.Unknown;
            }
        }

        public void DebugPrint()
        {
            CmLog.Log(LoggingType.Debug,string.Format("IoTarget content. Devices:{0}, cameras:{1}, pools:{2}, targetMode:{3}", Devices.Count(), Cameras.Count(), Pools.Count, SelectionMode ));
        }
    }
}
