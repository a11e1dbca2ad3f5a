/*
 * Shows the stored error and warning messages of one selected device as a tree list, with one icon
 * per message type. LoadValues hides the parent control unless exactly one device is selected;
 * otherwise InitGUI clears the tree, builds nodes through CreateNodes, and hides the parent when
 * there is nothing to show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Contains the definitions of a CmDeviceMessages control (configuration and defaults)
    /// </summary>
    public class CmDeviceMessages : DynControlManager<object>
    {
        public class CIDs
        {
            public const string MessageList="MessageList";
        };

        #region Attributes
        private static ClassInfo m_classInfo = null;
        /// <summary>
        /// Image list for the tree; index 0 marks errors and index 1 marks warnings, matching
        /// ImageIndex in CreateNodes.
        /// </summary>
        private static string[] Images = new string[] { "StateErrorRed_24"
                                                      , "StateErrorYellow_24" };
        #endregion
        #region Public

        public override ClassInfo ClassInfo
        {
            get { return GetClassInfo(); }
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new CmDeviceMessages();
        }

        public static IDynControl CreateDynControlParams()
        {
            return new CmDeviceMessages();
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("cmdevicemessages");
                m_classInfo.createControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
                m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate(CreateDynControl);
            }

            return m_classInfo;
        }

        /// <summary>
        /// read the values from the device
        /// </summary>
        public override void LoadValues()
        {
            //only react for single device selection
            if (Info.IDynParentControl.IResourceView.Targets.Devices == null || 
                Info.IDynParentControl.IResourceView.Targets.Devices.Count() != 1)
            {
                // Even when hidden, the control is marked Loaded.
                ParentControl.Visible = false;
                SetState(ControlState.Loaded);
                return;
            }

            Reset();
            InitGUI();
        }

        #endregion
        #region Private

        /// <summary>
        /// shortcut for Translate
        /// </summary>
        /// <param name="text">The text to be translated</param>
        /// <returns></returns>
        private static string tr(string text)
        {
            return Translator.Translate("CmDeviceMessages", text);
        }

        public CmDeviceMessages()
        {
            m_control = new object();
        }

        protected void InitGUI()
        {
            // Does nothing unless the MessageList slave is a FormsDynTree; this return, like the
            // one for a missing device, skips SetState(Loaded).
            var ctrl = GetSlave(CIDs.MessageList);
            if (!(ctrl is FormsDynTree))
            {
                return;
            }

            var messageListCtrl = (FormsDynTree)ctrl;
            DynTreeControl MessageListDc = messageListCtrl.DControl;
            MessageListDc.SetImages(Images); //set the image list
            // Old nodes are removed first, so reloading does not list messages twice.
            MessageListDc.RemoveNodes();

            IDevice dev = Info.IDynParentControl.IResourceView.Targets.Devices.Count() == 1
                        ? Info.IDynParentControl.IResourceView.Targets.Devices.First()
                        : null;

            if (dev == null)
            {
                return;
            }

            var messages = dev.GetMessages(); 

            List<CNode> nodes = new List<CNode>();

            if (messages.Count > 0)
            {
                // Errors are collected before warnings, so every error node comes before the
                // warning nodes in the list.
                CreateNodes(messages, nodes, "Error");
                CreateNodes(messages, nodes, "Warning");
            }
            
            if (nodes.Count > 0)
            {
                MessageListDc.AddNodes(nodes, false);
            }
            else
            {
                // With no error or warning message, the whole parent control is hidden.
                ParentControl.Visible = false;
            }

            SetState(ControlState.Loaded);
        }

        /// <summary>
        /// Adds a node for each message whose MessageType name starts with errorType. The icon and
        /// translated tooltip follow errorType, and an errorType other than Error or Warning leaves
        /// both at their defaults. The message text goes in column 1.
        /// </summary>
        private void CreateNodes(Dictionary<Device.MessageType, string> messages, List<CNode> nodes, string errorType)
        {
            foreach (var message in messages)
            {
                if (message.Key.ToString().StartsWith(errorType))
                {
                    CNode node = new CNode() { ColText = new SortedList<int, string>() };
                    switch (errorType)
                    {
                        case "Error":
                            node.ImageIndex = 0;
                            node.ToolTipTextBody = tr(errorType);
                            break;

                        case "Warning":
                            node.ImageIndex = 1;
                            node.ToolTipTextBody = tr(errorType);
                            break;
                    }
                    node.ColText.Add(1, message.Value);
                    nodes.Add(node);
                }
            }
        }
        #endregion
    }
}
