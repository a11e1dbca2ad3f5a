/*
 * Edits the DHCP flag and the IPv4 address, subnet mask and gateway of every target device through
 * four slave controls. LoadValues snapshots the devices and starts one read task per device.
 * ValueForwarderDoneRead counts the replies; once all have arrived with no receive error, the
 * cached device values are copied into per-device ValueCollection entries and pushed into the
 * slave controls by InitGUI. Edits pass through OnValueChanged into the changed-controls record of
 * m_deviceValueCollection, which SaveValues turns into one write per device. CheckDHCP keeps the
 * address fields disabled whenever DHCP may be on.
 */
using System ;
using System.Collections.Generic ;
using System.Linq;
using Britetec.RcpPlus ;
using Britetec.VidosLite.ConfigManager ;
using Britetec.VidosLite.ConfigManager.RcppTools ;
using Britetec.VidosLite.ConfigManager.Resources.Devices ;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.DynLayout ;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public class CmNetworkSettings : DynControlManager<object>
	{
		/// <summary>
		/// Built once by GetClassInfo and then shared by all instances.
		/// </summary>
		private static ClassInfo m_classInfo       = null;
        /// <summary>
        /// Holds one ValueCollection per device plus the controls edited by the user; it is emptied
        /// by Reset before each load.
        /// </summary>
        private DeviceValueCollection m_deviceValueCollection = new DeviceValueCollection();
        /// <summary>
        /// Device list captured in LoadValues; the read callback and
        /// ProcessReceivedValuesFromValueForwarder iterate this snapshot, not the live target list.
        /// </summary>
        private List <IDevice>        m_devices ;
        /// <summary>
        /// Set by any reply of the current load that reports a receive error, so a failure in an
        /// early reply still blocks the GUI update after the last reply.
        /// </summary>
        private bool                  m_anyReceiveError ;

        public CmNetworkSettings()
        {
            m_control   = new object();
            m_needReset = true; 
        }
        
        /// <summary>
        /// Records the edit under the control's key so SaveValues can apply it; a DHCP edit also
        /// re-evaluates which address fields are enabled.
        /// </summary>
        protected override void OnValueChanged(IDynControl iDynControl)
        {
            base.OnValueChanged(iDynControl);
            SetValueChanged();
            m_deviceValueCollection.ChangedControls.Add(0, GetKey(iDynControl), iDynControl.ValueString);

            switch (GetKey(iDynControl))
            {
                case CIDs.DHCP:
                    CheckDHCP();
                    break;
                default:
                    break;
            }
        }

        public override ClassInfo ClassInfo
        {
            get
            {
                return GetClassInfo();
            }
        }
        
        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmNetworkSettings() ;
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmNetworkSettings() ;
        }

        /// <summary>
        /// Creates the class description on first use and returns the same instance afterwards;
        /// desktop and web creation both map to CreateDynControl, which ignores its attributes.
        /// </summary>
        public static ClassInfo GetClassInfo()
        {
            if( m_classInfo == null )
            {
                m_classInfo                   = new ClassInfo() ;
                m_classInfo.SetName("cmnetworksettings") ;
                m_classInfo.SetProperties     ( DCProperties.CoverGroupOnError             ) ;
                m_classInfo.createControl     = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl  = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }
            return m_classInfo ;
        }

        public override void LoadValues()
        {
            // Without a device list nothing is reset or requested, so the controls keep their
            // previous values.
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null)
            {
                return ;
            }
            
            // Clears per-device values from an earlier load before new replies can arrive.
            Reset() ;
            m_anyReceiveError = false ;

            m_devices = Info.IDynParentControl.IResourceView.Targets.Devices.ToList();

            BeginLoad(1);
            
            List <ForwarderValue> forwarderValues = new List<ForwarderValue> {
                new ForwarderValue((OpCode)0x00AF0130u, 0, 1, 5000),
                new ForwarderValue((OpCode)0xD0520C30u, 0, 1, 5000),
            } ;

            // Each task reads both values from one device and reports through
            // ValueForwarderDoneRead.
            foreach (IDevice device in m_devices)
            {
                new ValueForwarderLoadTask(this, device, forwarderValues, new ValueForwarderDoneEvent(ValueForwarderDoneRead));
            }

            EndLoad();
        }

        public override void SaveValues()
        {
            BeginSave();

            // dhcpIsChanged is true only for a single DHCP value above zero: "1" gives enableDhcp
            // 1 and a DHCP write, while "0" or a multiple value falls through to the IP address
            // write.
            IDynControl slaveControl                              = GetSlave(CIDs.DHCP) ;
            byte enableDhcp                                       = GuardedConvert.ToByte(slaveControl.ValueString) ;
            bool dhcpIsChanged                                    = !slaveControl.MultipleValue && (enableDhcp > 0) ;

            // Edits are not per device, so every device receives the same changed fields applied
            // onto its own loaded address.
            Dictionary <String, ChangedControl>.ValueCollection controlsValueCollection = m_deviceValueCollection.ChangedControls.Values;

            foreach(KeyValuePair<IDevice,ValueCollection> kvp in m_deviceValueCollection)
            {
                if( dhcpIsChanged )
                {
                    // m_requestCount is raised before every write, one per device on either
                    // branch.
                    m_requestCount++;
                    kvp.Key.WriteDeviceValue((OpCode)0x00AF0131u, 0, enableDhcp, GetValueOptions()) ;
                }
                else
                {
                    ValueCollection deviceValueCollection = kvp.Value;

                    //besitzen wir nur textboxen also ist die ChangedControls.ValueCollection die tatsächliche wahrheit
                    foreach (ChangedControl changedControl in controlsValueCollection)
                    {
                        switch (changedControl.ControlId)
                        {
                            case "IPv4Address":
                                deviceValueCollection.RcppDeviceIpAddress.Ipv4Address = changedControl.Value;
                                break;
                                
                            case "IPv4SubnetMask":
                                deviceValueCollection.RcppDeviceIpAddress.Ipv4SubnetMask = changedControl.Value;
                                break; 
                                
                            case "IPv4Gateway":
                                deviceValueCollection.RcppDeviceIpAddress.Ipv4Gateway = changedControl.Value;
                                break; 
                        }
                        // Version and selector are set only inside the loop, so only when at least
                        // one field changed; the selector names all three IPv4 fields, so
                        // unchanged ones are sent with their loaded values.
                        deviceValueCollection.RcppDeviceIpAddress.Version = 3;
                        deviceValueCollection.RcppDeviceIpAddress.Selector = RcppDeviceIpAddressSelectorEn.IPV4_ADDRESS | RcppDeviceIpAddressSelectorEn.IPV4_SUBNETMASK | RcppDeviceIpAddressSelectorEn.IPV4_GATEWAY;  
                    }
                    m_requestCount++;
                    // The whole address block is sent, carrying both the edited and the loaded
                    // fields.
                    kvp.Key.WriteDeviceValue((OpCode)0xD0520C31u, 0, deviceValueCollection.RcppDeviceIpAddress.ValueArray, GetValueOptions()) ;
                }
            }

            EndSave();
        }
        
        public override void Reset()
        {
            base.Reset();
            m_deviceValueCollection.Clear() ;
        }
        
        private void ValueForwarderDoneRead( IDevice device, ValueForwarderEventArgs args )
        {
            // While frozen the reply is dropped without being counted, so ReceivedCount does not
            // advance for it.
            if (State == ControlState.Freeze)
            {
                return;
            }

            AddErrorMessages(args);
            foreach (KeyValuePair<ushort, ForwarderValue> replyPair in args.Values)
            {
                if (replyPair.Value.RcpPlusValueStatus.ReceiveError > 0)
                {
                    m_anyReceiveError = true ;
                }
            }
            ++ReceivedCount;
            // Processing runs only on the reply that makes ReceivedCount equal RequestCount;
            // earlier replies only record errors.
            if (ReceivedCount == RequestCount)
            {
                bool bAnyErrorHasOccured = m_anyReceiveError ;

                foreach (IDevice deviceLoop in m_devices)
                {
                    if( !bAnyErrorHasOccured )
                    {
                        // Errors of earlier replies are already in m_anyReceiveError; the reply
                        // that completed the count is inspected here.
                        foreach (KeyValuePair<ushort, ForwarderValue> valuePair in args.Values)
                        {
                            if (valuePair.Value.RcpPlusValueStatus.ReceiveError > 0)
                            {
                                ReadWriteError = true ;
                                bAnyErrorHasOccured = true ;
                            }
                        }
                        
                    }
                }

                // On any error the group shows an error message and the controls are not filled.
                if( bAnyErrorHasOccured )
                {
                    ReadWriteError = true ;
                    SetErrorMessageInGroup(ParentControl);
                    return ;
                }

                ProcessReceivedValuesFromValueForwarder();
            }
        }
               
        private void ProcessReceivedValuesFromValueForwarder()
        {
            Dictionary <string, int> errorMessages = new Dictionary<string, int>() ;

            foreach( IDevice device in m_devices)
            {
                // Each device gets its own entry; a value missing from the device cache leaves
                // DHCP at 0 or the address unset.
                ValueCollection deviceValueCollection = m_deviceValueCollection.CreateAddValueCollection(device) ;
                
                RcpPlusValue newValue = device.GetDeviceValue((ushort)0x00AF) ;
                if( newValue != null )
                {
                    deviceValueCollection.DHCP = newValue.GetByte(0) ;
                }
                
                newValue = device.GetDeviceValue((ushort)0xD052) ;
                if (newValue != null) 
                {
                    deviceValueCollection.RcppDeviceIpAddress = new RcppDeviceIpAddress(newValue.GetByteArray(0));
                }
            }
            InitGUI();
        }
        
        private void InitGUI()
        {
            // Every entry writes into the same four slave controls in turn, so with one device
            // they simply show its values.
            foreach (ValueCollection deviceValueCollection in m_deviceValueCollection.Values)
            {
                GetSlave(CIDs.DHCP).ValueString          = deviceValueCollection.DHCP.ToString();
                GetSlave(CIDs.IPv4Address).ValueString    = deviceValueCollection.RcppDeviceIpAddress.Ipv4Address;
                GetSlave(CIDs.IPv4SubnetMask).ValueString = deviceValueCollection.RcppDeviceIpAddress.Ipv4SubnetMask;
                GetSlave(CIDs.IPv4Gateway).ValueString    = deviceValueCollection.RcppDeviceIpAddress.Ipv4Gateway;
            }
            
            // Runs after the DHCP control is filled, so the enabled state of the address fields
            // matches the loaded value.
            CheckDHCP();
            SendEventValueReceived() ;
        }

        private void CheckDHCP()
        {
        	IDynControl dhcpControl = GetSlave(CIDs.DHCP);
            // A multiple value counts as active, so the fields are enabled only when a single
            // value of 0 is shown; "1" or a multiple value disables all three.
            bool        dhcpActive  = dhcpControl.MultipleValue || (GuardedConvert.ToByte(dhcpControl.ValueString) > 0) ;

            GetSlave(CIDs.IPv4Address).AlwaysDisabled     = dhcpActive ;
            GetSlave(CIDs.IPv4SubnetMask).AlwaysDisabled  = dhcpActive ;
            GetSlave(CIDs.IPv4Gateway).AlwaysDisabled     = dhcpActive ;
        }
        
		/// <summary>
		/// Keys of the slave controls; the address keys match the strings SaveValues switches on.
		/// </summary>
		public class CIDs
        {
			public const string DHCP             = "DHCP";
            public const string IPv4Address      = "IPv4Address";
            public const string IPv4SubnetMask    = "IPv4SubnetMask";
            public const string IPv4Gateway       = "IPv4Gateway";
            public CIDs() {}
        }
        
        public class DeviceValueCollection : DeviceValueCollectionBase<ValueCollection>
        {
        }

        /// <summary>
        /// Per-device values filled from the read replies and modified by SaveValues before
        /// writing.
        /// </summary>
        public class ValueCollection : ValueCollectionBase
        {
            public RcppDeviceIpAddress RcppDeviceIpAddress;
            public byte DHCP                ;
        }
        
        /// <summary>
        /// Translates text with this class name as the context.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate(nameof(CmNetworkSettings), text);
        }
    }
}
