using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
	/// A DynStructControl that automatically subscribes to a specific opcode.
	/// This is design to be used by Timer-Driven DynStructControls.
    /// You only need to call subscription once after this is created,
    /// else this will repeateadly send rcp poll command if you call
    /// subscription every loop call, which will create progressively
    /// larger network bandwidth use.
	/// </summary>
	public class DynSubscribingStructControl : DynStructControl, IMessageConsumer
	{

        #region Fields

        private static ClassInfo m_classInfo;

        /// <summary>
        /// Opcode that we want to subscribe to.
        /// </summary>
		protected OpCode m_opCodeToSubscribe;

        /// <summary>
        /// Stores if this has already subscribed.
        /// </summary>
        protected bool m_subscribed;

        /// <summary>
        /// Devices that were subscribed, so the same devices are unsubscribed later.
        /// </summary>
        private readonly List<IDevice> m_subscribedDevices = new List<IDevice>();

        /// <summary>
        /// Controls whether this checks against Number or Description
        /// matching for when parsing the Rcpp value received.
        /// 
        /// TRUE: When this matches for Number OR Description, the control will
        /// be updated. This is the default setting.
        /// 
        /// FALSE: Update control regardless of Number OR Description matching.
        /// This is used when the OpCode we are subscribing to does not contain
        /// information about Address Number.
        /// </summary>
		protected bool m_checkNumDesc = true;

        #endregion

        #region Properties

        /// <summary>
        /// Override ClassInfo to provide unique class creation method
        /// </summary>
        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }

        #endregion

        #region Methods and Functions

        /// <summary>
        /// Return a new instance of this Class.
        /// </summary>
        /// <param name="a">Attributes list, not used.</param>
        /// <returns>New instance of this Class.</returns>
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynSubscribingStructControl();
        }

        /// <summary>
        /// Get information related to this Class.
        /// 
        /// This ClassInfo instance will be reused for
        /// all instances of this class.
        /// </summary>
        /// <returns>Returns a ClassInfo instance to represent this class.</returns>
        public static ClassInfo GetClassInfo()
        {
            // One ClassInfo is built on first use and shared by every instance. It creates both
            // the normal and the web control through CreateDynControl.
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("subscribingstructcontrol");
                m_classInfo.createControl = CreateDynControl;
                m_classInfo.createWebControl = CreateDynControl;
            }
            return m_classInfo;
        }

        /// <summary>
        /// Reaction to on received message.
        /// 
        /// This will trigger the on_message_received script.
        /// </summary>
        /// <param name="device">System specific notes:
        ///                     When the device parameter is null, it means this was forced 
        ///                     by a RCPP button or behavior.  A device value of null usually 
        ///                     just means that the message originated from the client software decoding 
        ///                     an rcpp packet being sent to the VRM. Calling MessageReceived passing 
        ///                     the device value allows the DynLayout Manager to set reactive 
        ///                     DynControls with the same address as the rcpp arriving on the wire.
        ///                     This prevents endless loops of rcpp messages being sent over the wire.
        /// </param>
        /// <param name="opCode">opcode received.</param>
        /// <param name="num">Number of opcode.</param>
        /// <param name="val">value.</param>
        public void MessageReceived(IDevice device, OpCode opCode, UInt16 num, object val)
        {
            // Freeze also unsubscribes (see Freeze), but messages already in flight are still
            // filtered out here.
            if (this.State == ControlState.Loading || this.State == ControlState.Freeze || !m_subscribed)
                return;

            lock (m_lock)
            {
                // A registered id still mapped to null means the bound controls are not all
                // resolved yet, so the push is ignored instead of being applied to part of them.
                if (m_registeredControlsByID.Any(kvp => kvp.Value == null))
                    return;
            }

            // Only messages from devices in the current target are handled. A null m_target drops
            // everything.
            if (m_target == null || !(m_target.Devices.Contains(device)))
                return;

            if (m_opCodeToSubscribe != opCode)
                return;

			// With checking off, every message that passed the device and opcode filters is
			// accepted.
			bool matchInfLevel = !m_checkNumDesc; 

			if (m_checkNumDesc) 
			{
                int indexInFormId = IndexCtrl != null ? IndexCtrl.IdIndex : -1;
				Camera camera;
				
				{
					if (indexInFormId != -1) 
					{
						// When the form id carries an index, only messages whose number equals
						// that index are accepted, whatever the target modes are.
						matchInfLevel = indexInFormId == num;
					} 
					else 
					{						
						// Matching depends on the parent view's selection mode together with this
						// control's own TargetMode. Any combination not listed below rejects the
						// message.
						TargetMode fieldValue = this.Info.IDynParentControl.IResourceView.Targets.SelectionMode; 
						
						if (fieldValue == TargetMode.Devices) 
						{
							if (this.TargetMode == TargetMode.VideoInputs || this.TargetMode == TargetMode.Devices) 
							{
								matchInfLevel = true;
							}
						}
						else if (fieldValue == TargetMode.VideoInputs && this.TargetMode == TargetMode.VideoInputs) 
						{
							foreach (Camera cam in m_target.Cameras) 
							{
								if (cam.Device == device && cam.ID == num) 
								{
									matchInfLevel = true;
									break;
								}
							}
						}
						else if (fieldValue == TargetMode.VideoInputs && this.TargetMode == TargetMode.Devices) 
						{
							matchInfLevel = true;
						}
						else 
						{
							matchInfLevel = false;
						}
					}
				}

				// This runs after the target-mode checks and can only clear a match. A message
				// whose number is not a camera on the device is dropped even when the mode rules
				// accepted it.
				if (!device.TryGetCamera(num, out camera)) 
				{
					matchInfLevel = false;
				}
			} 

            if (matchInfLevel)
            {
                // Convert the Rcpp raw data to a string
                byte[] valBytes = null;

                // A value that cannot be turned into bytes is dropped without running the script.
                if (!ConvertObjectToByteArray(val, ref valBytes))
                    return;

                // The value id is built from the opcode and number, so the bound controls that
                // match it receive the value.
                String id = RcpPlusValue.GetCmd(opCode, num);

                string urlWithCamNum = device.URL.ID;
                if (this.TargetMode == TargetMode.VideoInputs)
                {
                    // For video inputs the cache key includes the input number, so device "X"
                    // input 3 is stored as "X[3]", and each input keeps its own value.
                    urlWithCamNum = urlWithCamNum + "[" + num.ToString() + "]";
                }

                // remove existing value in cache if exists, because vidos lite sequence will screw up 
                byte[] cachedValBytes = null;
                // The old entry is removed first so that AddValue stores the pushed value as new
                // instead of merging it with an earlier one.
                if (m_valueByTarget.ContainsKey(urlWithCamNum))
                {
                    m_valueByTarget.TryRemove(urlWithCamNum, out cachedValBytes);
                }

                // AddValue is made to see this push as one complete answer to a single request:
                // one expected response and none received yet. Only m_requestCount is put back
                // afterwards; ReceivedCount stays as AddValue leaves it.
                int tmpReq = this.m_requestCount;
                this.ReceivedCount = 0;
                this.m_requestCount = 1;
                ValueOptions vo = new ValueOptions();
                vo.Device = device;
                // Add the new value to the cache
                // This already triggers the onReceive events for all registered controls,
                // required control processing routine will be triggered indirectly.
                AddValue(id, val, vo);

                // restore the changed settings for courteousity
                this.m_requestCount = tmpReq;

                // Execute after all the registered DynControls have processed the push data
                // This fires off the on_message_received to allow authors to do post processing after
                // the controls have been updated (in case user wants to alter the controls manually)
                this.ExecuteScript(Methods.OnMessageReceived, new object[] { true });
            }
        }

        /// <summary>
        /// Subscribe/Unsubscribe to the opcode.
        /// 
        /// This relies on the "subscribeMessage" attribute to be in the DynControl tag.
        /// </summary>
        /// <param name="subscribe">True to subscribe, false to unsubscribe.</param>
        private void SubscribeMessages(bool subscribe)
        {
            OpCode[] ops = new OpCode[] { m_opCodeToSubscribe };

            if (subscribe)
            {
                // This guard keeps a device from being subscribed more than once, which would
                // repeat its poll traffic.
                if (!m_subscribed)
                {
                    // Only the devices targeted at this moment are subscribed. Unsubscribing walks
                    // the same devices that were subscribed here.
                    m_subscribedDevices.Clear();
                    foreach (IDevice device in this.Info.IDynParentControl.IResourceView.Targets.Devices)
                    {
                        device.SubscribeMessage(this, ops, this.Info.IDynParentControl.Sync);
                        m_subscribedDevices.Add(device);
                    }
                    m_subscribed = true;
                }
            }
            else
            {
                if (m_subscribed)
                {
                    foreach (IDevice device in m_subscribedDevices)
                    {
                        device.UnSubscribeMessage(this, ops);
                    }
                    m_subscribedDevices.Clear();
                    m_subscribed = false;
                }
            }
        }

        /// <summary>
        /// Override Dispose, to Unsubscribe on Dispose.
        /// </summary>
		public override void Dispose()
        {
            // Unsubscribe before base disposal so devices stop calling MessageReceived on a
            // disposed control.
            this.SubscribeMessages(false);

            base.Dispose();
        }

        /// <summary>
        /// Override RWError to trigger the OnMessageReceive script with false.
        /// </summary>
        /// <param name="id">ID of request.</param>
        /// <param name="vo">ValueOptions.</param>
        public override void RWError(String id, ValueOptions vo)
        {
            base.RWError(id, vo);

            // Only read failures run the script, with false, so a failed read looks to the script
            // like a message that did not arrive. Write failures only reach the base handling.
            if (vo.IsReadOperation)
                this.ExecuteScript(Methods.OnMessageReceived, new object[] { false });
        }

        /// <summary>
        /// Override the Freeze method, to subscribe/unsubscribe from this control.
        /// </summary>
        /// <param name="on">True to freeze, False to unfreeze.</param>
        public override void Freeze(bool on)
        {
            base.Freeze(on);

            // Freezing unsubscribes and unfreezing subscribes again. The m_subscribed flag makes
            // repeated calls do nothing.
            this.SubscribeMessages(!on);
        }

        /// <summary>
        /// Set attribute to control.
        /// 
        /// This control requires "subscribeMessage" to be set.
        /// </summary>
        /// <param name="key">Key of Attribute.</param>
        /// <param name="val">Value of Attribute.</param>
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);

            if (key == "subscribeMessage") // Opcode to subscribe to.
            {
                int i;
                // Any value of only digits and A–F parses here, so "subscribeMessage" is read as
                // hex first: "10" becomes opcode 0x10, not 10. The decimal branch is reached only
                // when the hex parse fails, for example with a leading sign.
                if (int.TryParse(val, System.Globalization.NumberStyles.HexNumber, null, out i)) // Check if it is hex.
                {
                    m_opCodeToSubscribe = (OpCode)i;
                    // Setting the attribute subscribes at once. Because of the m_subscribed guard,
                    // a later "subscribeMessage" changes the opcode that MessageReceived accepts,
                    // but the devices stay subscribed to the first one.
                    this.SubscribeMessages(true);
                }
                else if (int.TryParse(val, out i)) // Check if it is dec.
                {
                    m_opCodeToSubscribe = (OpCode)i;
                    this.SubscribeMessages(true);
                }
            }
            else if (key == "checknumdesc")
            {
                // bool.TryParse writes false to its out argument when parsing fails, so any
                // unrecognised value turns number/description checking off.
                bool.TryParse(val, out m_checkNumDesc);
            }
        }

        #endregion

    }
}
