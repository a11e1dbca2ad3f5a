/*
 * Chooses and shows the configuration layout (a ConfigXml) for the devices, pools or video inputs
 * selected in a ResourceView, and keeps it in step with later device changes. A selection change
 * or config creation leads to InitDynLayout, which runs InitDynLayoutInternal between
 * SuspendLayout and ResumeLayout on the tab control's thread. InitDynLayoutInternal picks, in
 * order of precedence, a web-app layout, a pending info message prepared by CheckDbForGartevo, or
 * a layout derived from the selection: loading, error or certificate message, not-configured
 * notice, initial-password page, or a device-specific layout with fallbacks and merged parent
 * pages. While a selection-based layout is shown, OnPropertiesChanged is attached to each selected
 * Device and refreshes the header or message text, or reloads the view. Shutdown detaches the
 * selection and property handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using Britetec.Util;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;
using Ixdalin.StoreManagerUI.Storage;
using Britetec.VidosLite.ConfigManager.Net;

namespace Britetec.VidosLite.ConfigManager.Resources.Devices
{
    /// <summary>
    /// Base for device configuration views; subclasses fill in the empty virtual hooks
    /// UpdateHeadControls, UpdateHeaderLayout, GetTabControl and InitDynLayoutUpadeSystemMonitor,
    /// which this class calls at fixed points while building a layout.
    /// </summary>
    public class DeviceConfigView : ConfigViewBase, IDeviceConfigView
    {
        /// <summary>
        /// Set while a SystemConfigCBS root is not yet connected; the first message layout built
        /// after the connection succeeds consumes it to show the connected text once, then clears
        /// it.
        /// </summary>
        private bool m_showCBSConnectedMessage;

        /// <summary>
        /// Looks up user-visible text under the "DeviceConfigView" context; static so the static
        /// caption field at the end of the class can use it during type initialization.
        /// </summary>
        static protected string tr (string text)
        {
           return Translator.Translate("DeviceConfigView", text);
        }

        /// <summary>
        /// Every later use of m_dynTabControl goes through this control, and the methods that touch
        /// it return early while it is null.
        /// </summary>
        protected override void CreateDynTabControl()
        {
            m_dynTabControl = new LogicDynTabControl(m_resourceView, this);
        }

        public DeviceConfigView(ResourceView resourceView)
            :
            base(resourceView)
        {
            // Paired with the removal in Shutdown; until then the resource view holds a reference
            // to this view through the handler.
            resourceView.selectionStarted += UpdateHeadControls;
        }

        /// <summary>
        /// The m_shutdown guard makes repeated calls return at once. The property handlers are
        /// removed from the devices in m_targets, which is the set they were last attached to in
        /// InitDynLayoutInternal; GetDevices yields nothing when m_targets is null.
        /// </summary>
        public override void Shutdown()
        {
            if (m_shutdown)
                return;
            m_resourceView.selectionStarted -= UpdateHeadControls;
            base.Shutdown();

            foreach (Device device in GetDevices(m_targets))
            {
                device.propertiesChanged -= OnPropertiesChanged;
            }
        }

        /// <summary>
        /// Prepares an info message that replaces the next layout when the system config's device
        /// cannot be used: no config or device gives the offline text, an authenticated device
        /// whose firmware is below 848 by RcppUtil gives the version text, an unauthenticated
        /// device gives the offline text, and a connected read-only config gives the read-only
        /// text. If none applies, txt stays empty and nothing is stored, so any message set by an
        /// earlier call is still pending.
        /// </summary>
        protected void CheckDbForGartevo(ISystemConfig systemConfig)
        {
            string txt = "";
            IDevice scDevice = null;
            if (systemConfig != null)
            {
                scDevice = systemConfig.Device;
            }
            if (scDevice != null)
            {
                // The firmware test is only made for authenticated devices; an unauthenticated
                // device falls through to the offline text in the else branch.
                if (scDevice.Status == DeviceStatus.Authenticated &&
                    RcppUtil.IsDeviceFirmwareVersion(scDevice, "<", 848))
                {
                    txt = tr("Invalid VRM version.");
                }
                else
                {
                    if (systemConfig != null)
                    {
                        if (scDevice.Status != DeviceStatus.Authenticated)
                        {
                            txt = tr("VRM is offline or authentication is invalid.");
                        }
                        else if (systemConfig.ConnectionStatus == SCDBConnectionStatus.Connected &&
                            systemConfig.ReadOnly == true)
                        {
                            txt = tr("VRM is read-only.");
                        }
                    }
                }
            }
            else
            {
                txt = tr("VRM is offline or authentication is invalid.");
            }

            // The message is not shown here; the flag makes the next InitDynLayoutInternal load
            // the "info_message" layout with this item and clear the flag again.
            if (txt.Length > 0)
            {
                m_setInfoMessage = true;
                m_infoMessageItem =
                    new InfoMessageItem(
                        "",
                        txt,
                        DynLayout.SpecialControls.InfoMessageIcon.Information);
            }
        }

        /// <summary>
        /// Empty here; called when a selection starts, before each layout rebuild in
        /// SelectedTargetsChanged, and when the name of a single selected device changes.
        /// </summary>
        public virtual void UpdateHeadControls(IIoTarget targets)
        {

        }

        /// <summary>
        /// Empty here; called after the loading layout and after the info or certificate message
        /// layouts are set.
        /// </summary>
        protected virtual void UpdateHeaderLayout()
        {
        }

        /// <summary>
        /// Clears m_layoutInited first, so on a null argument or a missing resource view the flag
        /// stays false. The layout itself is built from m_resourceView.Targets, not from the
        /// argument, which is only used for the log line.
        /// </summary>
        public virtual void SelectedTargetsChanged(IIoTarget Targets)
        {
            m_layoutInited = false;
            if (Targets == null || m_resourceView == null)
                return;

            Logger.LogInfo("Selected " + Targets.Devices.Count() + " devices.");

            // An exception from InitDynLayout is logged and swallowed, and m_layoutInited is still
            // set to true afterwards.
            Action action = () =>
            {
                UpdateHeadControls(m_resourceView.Targets);
                try
                {
                    InitDynLayout();
                }
                catch
                {
                    Logger.Log("Info", "InitDynLayout failed");
                }
                m_layoutInited = true;
            };

            // Off the DeviceManager synchronizing thread the work is queued with BeginInvoke, so
            // this method returns before the layout exists; on that thread it runs at once.
            if (DeviceManager.SynchronizingObject.InvokeRequired)
                DeviceManager.SynchronizingObject.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Does not rebuild the layout; it only makes the page currently shown re-evaluate which of
        /// its controls are disabled.
        /// </summary>
        public virtual void DeviceStatusChanged(IDevice device, DeviceStatus status)
        {
            if (m_dynTabControl == null)
                return;
            if (m_dynTabControl.SelectedPage != null)
                m_dynTabControl.SelectedPage.CheckDisableCondition();
        }

        private void DeviceManager_devicePropertyChanged(IDeviceBase source, DBProperty property)
        {

        }


        /// <summary>
        /// A first creation waits while any selected device is still loading its initial values, so
        /// the layout is not built from incomplete data; a reload goes through
        /// SelectedTargetsChanged and may be queued to the synchronizing thread.
        /// </summary>
        protected virtual void OnConfigCreated(bool isReload)
        {
            if (m_resourceView == null)
            {
                return;
            }
            if (isReload == false)
            {
                if (m_resourceView.Targets.Devices.Any(d => d.InitialValuesState == InitialValuesState.Loading))
                {
                    //delay initialization
                    return;
                }
                Action<string> activated = null;
                // The variable is declared as null first so the lambda can refer to itself; the
                // handler removes itself on the first page activation and does nothing else.
                activated = (page) => { m_dynTabControl.pageActivated -= activated; };
                m_dynTabControl.pageActivated += activated;
                InitDynLayout();
            }
            if (isReload == true)
            {
                SelectedTargetsChanged(m_resourceView.Targets);
            }
        }

        /// <summary>
        /// Empty hook, called in InitDynLayout after m_configXml is cleared and before a new layout
        /// is chosen.
        /// </summary>
        protected virtual void InitDynLayoutUpadeSystemMonitor()
        {
        }

        /// <summary>
        /// With null, as here, SuspendLayout and ResumeLayout run on the calling thread and skip
        /// the WinForms layout suspension.
        /// </summary>
        protected virtual Control GetTabControl()
        {
            return null;
        }

        /// <summary>
        /// Freezes screen updates, removes every tab page and suspends the tab control's layout,
        /// using a synchronous Invoke when the tab control belongs to another thread. Must be
        /// followed by ResumeLayout, otherwise window updates stay locked; InitDynLayout ensures
        /// this with a finally block.
        /// </summary>
        protected void SuspendLayout()
        {
            Control tabControl = GetTabControl();

            Action action = () =>
                                {
                                    m_dynTabControl.LockWindowUpdate();

                                    m_dynTabControl.RemoveTabPages();

                                    if (tabControl != null)
                                        tabControl.SuspendLayout();
                                };
            if (tabControl != null && tabControl.InvokeRequired)
                tabControl.Invoke(action);
            else
                action();
        }

        /// <summary>
        /// With lastPage true the previously selected tab page is recreated and activated,
        /// otherwise the default page is; only the device-specific layout path asks for the last
        /// page, so message layouts open on their default page.
        /// </summary>
        protected void ResumeLayout(bool lastPage = false)
        {
            Control tabControl = GetTabControl();

            Action action = () =>
            {
                if (lastPage == false)
                {
                    m_dynTabControl.CreateActivatePage();
                }
                else
                {
                    m_dynTabControl.CreateActivateLastSelectedTabPage();
                }

                if (tabControl != null)
                    tabControl.ResumeLayout(true);

                // Unlocked last, after the pages exist and layout has resumed, so the new layout
                // is painted in one step.
                m_dynTabControl.UnLockWindowUpdate();
            };
            if (tabControl != null && tabControl.InvokeRequired)
                tabControl.Invoke(action);
            else
                action();
        }


        /// <summary>
        /// Returns without touching the UI when no config collection is loaded, there is no tab
        /// control, or the view is shut down.
        /// </summary>
        public override void InitDynLayout()
        {
            if (ConfigXmlCollectionFactory.ConfigXmlCollection == null)
            {
                return;
            }

            if (m_dynTabControl == null || m_shutdown)
                return;

            PerformanceDebugLogger.Log("DeviceConfigView.InitDynLayout " + m_resourceView.Resource.ToString() + " begin", PerformanceDebugLogger.PerformanceLoggerSource.Other);

            SuspendLayout();
            bool restoreLastPage = false;
            try
            {
                // Cleared before the new choice, so OnPropertiesChanged, which skips its error and
                // warning handling while m_configXml is null, does not react to the old layout
                // during the rebuild.
                m_configXml = null;

                InitDynLayoutUpadeSystemMonitor();

                // Exceptions from the selection logic are caught and ignored so that the finally
                // block still resumes layout and unlocks window updates; after an exception
                // restoreLastPage keeps its false value and the default page is opened.
                InitDynLayoutInternal(out restoreLastPage);
            }
            catch
            {
            }
            finally
            {
                ResumeLayout(restoreLastPage);
            }

            PerformanceDebugLogger.Log("DeviceConfigView.InitDynLayout " + m_resourceView.Resource.ToString() + " end", PerformanceDebugLogger.PerformanceLoggerSource.Other);
        }



        /// <summary>
        /// Handlers are first removed from the previous targets; only the selection-based branch
        /// updates m_targets and re-attaches them, so while a web-app or pending info-message
        /// layout is shown no device property changes are tracked.
        /// </summary>
        private void InitDynLayoutInternal(out bool restoreLastPage)
        {
            restoreLastPage = false;

            foreach (var device in GetDevices(m_targets))
            {
                device.propertiesChanged -= OnPropertiesChanged;
            }

            if (m_webAppAttributes != null && m_webAppAttributes.Count > 0)
            {
                // Takes the first child node of the first group of the first page; if any level is
                // missing the null-conditional chain yields null, the attributes are not applied,
                // and the layout is still set if it was found.
                m_configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("web_app");
                ConfigXmlNode configXmlNode =
                    m_configXml?.ConfigXmlPages?
                        .FirstOrDefault()?.ConfigXmlGroups?
                        .FirstOrDefault()?.ConfigXmlChildNodes?
                        .FirstOrDefault();
                foreach (var attribute in m_webAppAttributes)
                {
                    configXmlNode?.SetAttribute(attribute.Key, attribute.Value);
                }

                if (m_configXml != null)
                {
                    SetConfigXml(m_configXml);
                }
            }
            else if (m_setInfoMessage)
            {
                // Cleared before loading so the pending message is shown once; the next rebuild
                // returns to the selection-based layout.
                m_setInfoMessage = false;

                m_configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("info_message");
                if (m_configXml != null)
                {
                    m_dynTabControl.InfoMessageItem = m_infoMessageItem;
                    SetConfigXml(m_configXml);
                }
            }
            else
            {
                m_targets = m_resourceView.Targets;

                foreach (var device in GetDevices(m_targets))
                {
                    device.propertiesChanged += OnPropertiesChanged;
                }

                // In external devices mode an empty selection means devices are still arriving, so
                // the "loading" layout is shown rather than a no-devices message.
                if ((m_targets.Devices.Count() == 0) && (MainStartup.ExternalDevicesMode))
                {
                    m_configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("loading");
                    SetConfigXml(m_configXml);
                    UpdateHeaderLayout();
                }
                else
                {
                    // noDevice needs both a host outside the 192.168.x.x network and a selected
                    // device still at RcppDevice.NotConfiguredIP with a ZombieTTL of zero.
                    bool noDevice = (NetUtil.IsHostNet_192_168_x_x == false)
                                    && (m_targets.Devices.Any(d => d.URL.IpAddress == RcppDevice.NotConfiguredIP && d.ZombieTTL == 0));
                    // Excluded when noDevice holds, so a not-configured device gets the
                    // not-configured notice rather than the error text. Example: two devices, one
                    // with a non-empty Error and neither booting, makes securityFailed true and
                    // onlyWarning false.
                    bool securityFailed = (noDevice == false) && (m_targets.Devices.Count() > 0) && (m_targets.Devices.Any(d => !string.IsNullOrEmpty(d.Error)));
                    // True as soon as any selected device's Warning contains
                    // Device.BootingWarning; it can be true together with securityFailed.
                    bool onlyWarning = (m_targets.Devices.Count() > 0) && (m_targets.Devices.Any(d => (d.Warning != null) && d.Warning.Contains(Device.BootingWarning)));

                    if (((m_targets.Devices.Count() == 0) && (m_targets.Pools.Count == 0))
                        || securityFailed || onlyWarning)
                    {
                        string id = "info_message";

                        bool isSecurityError = false;
                        bool isDuplicateAddressError = false;

                        //Security check
                        IEnumerable<Device> devices = m_targets.Devices.Select(d => d as Device).Where(d => d != null);
                        // Only concrete Device instances are checked. A security error switches to
                        // the "cert_message" layout; a duplicate-address error is tracked
                        // separately, and both can be set.
                        if (securityFailed)
                        {
                            if (devices.Any(d => d.HasErrorMessage(Device.MessageType.ErrorSecurity)))
                            {
                                id = "cert_message";
                                isSecurityError = true;
                            }

                            if (devices.Any(d => d.HasErrorMessage(Device.MessageType.ErrorDuplicateAddress)))
                            {
                                isDuplicateAddressError = true;
                            }
                        }

                        m_configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml(id);
                        if (m_configXml != null)
                        {
                            // The message text starts as the no-selection text and is overwritten
                            // step by step; later overrides win, so with both an error and a
                            // booting warning the warning text is shown because it is applied
                            // last.
                            string txt = tr("No devices selected.");
                            string buttonText = txt;
                            string actionText = null;
                            Action actionButton = null;
                            if (m_resourceView.Resource == CM_Resource.SystemDevices)
                            {
                                if (SystemConfigCollection.RootSystemConfig is SystemConfigCBS)
                                {
                                    // While the root config is not connected, the connecting text
                                    // is shown and the flag armed; the first message after
                                    // connecting shows the connected text, with an extra hint when
                                    // the root config has no devices, and disarms the flag.
                                    // Connected with the flag clear keeps the default text.
                                    if (SystemConfigCollection.RootSystemConfig.ConnectionStatus != SCDBConnectionStatus.Connected)
                                    {
                                        buttonText = tr("Connecting to Remote Portal...");
                                        m_showCBSConnectedMessage = true;
                                    }
                                    else if (SystemConfigCollection.RootSystemConfig.ConnectionStatus == SCDBConnectionStatus.Connected && m_showCBSConnectedMessage)
                                    {
                                        m_showCBSConnectedMessage = false;
                                        if (SystemConfigCollection.RootSystemConfig.SCDeviceCollection.Count == 0)
                                            buttonText = tr("Connected to Remote Portal.") + "\n" + tr("Add devices to remote portal or select locally.");
                                        else 
                                            buttonText = tr("Connected to Remote Portal.") + "\n" + txt;
                                    }

                                }
                                else
                                {
                                    // Outside external devices mode the message offers a button
                                    // that opens the device allocation editor of the SystemDevices
                                    // resource view, if that view is found.
                                    if (!MainStartup.ExternalDevicesMode)
                                    {
                                        buttonText = tr("Please select a device from the tree to get started or\r\nadd devices using the Device Allocator...");

                                        actionText = tr("Open \"Device Allocator\"");
                                        actionButton = () =>
                                        {
                                            IFormsResourceView res = GlobalState.Instance.MainViewResource.GetFormsIResourceView(CM_Resource.SystemDevices);
                                            if (res != null)
                                                res.ShowDeviceAllocationEditor();
                                        };
                                    }
                                }
                            }

                            // Each of these overrides also removes any button set above, so only
                            // the allocator case keeps one at this point.
                            if (m_targets.SelectionMode == TargetMode.VideoInputs)
                            {
                                actionText = null;
                                actionButton = null;
                                buttonText = tr("No configured video lines selected.");
                            }
                            if (securityFailed)
                            {
                                actionText = null;
                                actionButton = null;
                                buttonText = GetErrorMessage();
                            }
                            if (onlyWarning)
                            {
                                actionText = null;
                                actionButton = null;
                                buttonText = GetWarningMessage();
                            }

                            string captionText = tr("Configuration Manager");
                            InfoMessageIcon icon = InfoMessageIcon.Wrench;
                            // A security error replaces the caption and icon and drops any button;
                            // a button may be added again below.
                            if (isSecurityError)
                            {
                                actionText = null;
                                actionButton = null;
                                captionText = tr("The connection is not secure");
                                icon = InfoMessageIcon.SecureConnection;
                            }

                            InfoMessageItem item = new InfoMessageItem(captionText, buttonText, icon);

                            // The trust button is offered only for a single selected device that
                            // presents at least one server certificate; after trusting it the
                            // layout is rebuilt so the device is checked again.
                            if (isSecurityError && m_targets.Devices.Count() == 1 && m_targets.Devices.First().TLS.ServerCertificate.Count() > 0)
                            {
                                actionText = tr("Add exception...");
                                actionButton = () =>
                                {
                                    m_targets.Devices.First().TLS.TrustCurrentCertificate();
                                    this.InitDynLayout();
                                };
                            }

                            // Set after the trust button, so when both errors occur the network
                            // settings button wins.
                            if (isDuplicateAddressError == true)
                            {
                                actionText = tr("Device Network Settings...");
                                actionButton = () =>
                                {
                                    DeviceTools.ShowNetworkSettingsDialog(new ArrayList(devices.ToArray()), m_resourceView.CurrentDatabaseID);
                                };
                            }

                            // The button is assigned after the item was constructed, so the
                            // actions chosen above, including those set after construction, take
                            // effect.
                            item.ButtonAction = actionButton;
                            item.ButtonText = actionText;

                            // An existing item is updated field by field instead of replaced, so
                            // the tab control keeps the same InfoMessageItem instance.
                            if (m_dynTabControl.InfoMessageItem != null)
                            {
                                m_dynTabControl.InfoMessageItem.ButtonAction = item.ButtonAction;
                                m_dynTabControl.InfoMessageItem.ButtonText = item.ButtonText;
                                m_dynTabControl.InfoMessageItem.Caption = item.Caption;
                                m_dynTabControl.InfoMessageItem.Icon = item.Icon;
                                m_dynTabControl.InfoMessageItem.Message = item.Message;
                            }
                            else
                            {
                                m_dynTabControl.InfoMessageItem = item;
                            }

                            // Records which layout id ("info_message" or "cert_message") the item
                            // belongs to.
                            m_dynTabControl.InfoMessageItem.ConfigXML = id;
                            SetConfigXml(m_configXml);
                            UpdateHeaderLayout();
                        }
                    }
                    else
                    {
                        // Cleared so a message from an earlier selection does not carry over into
                        // the layouts below, which either set their own item or show none.
                        m_dynTabControl.InfoMessageItem = null;

                        if (noDevice)
                        {
                            m_configXml =
                                ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("info_message");
                            if (m_configXml != null)
                            {
                                InfoMessageItem item =
                                    new InfoMessageItem(
                                        tr("Configuration Manager"),
                                        tr("Device not configured."),
                                        InfoMessageIcon.Wrench);

                                m_dynTabControl.InfoMessageItem = item;
                                SetConfigXml(m_configXml);
                            }
                        }
                        else
                        {
                            //show message requesting an authentication setting first 
                            if (Britetec.VidosLite.ConfigManager.Utility.GuardedConvert.ToBoolean(DynLayoutTools.GPV_IsInForcePwdMode(m_targets.Devices.ToArrayList(), null, "")) == true)
                            {
                                // Chosen when GPV_IsInForcePwdMode, converted by GuardedConvert,
                                // reports that the selected devices must have an initial password
                                // set before anything else can be configured.
                                m_configXml = ConfigXmlCollectionFactory.ConfigXmlCollection.GetConfigXml("set_initial_password");
                                if (m_configXml != null)
                                {
                                    SetConfigXml(m_configXml);
                                }
                            }
                            else
                            {
                                // Layout keys: an iSCSI target selected as a video input uses
                                // "SM_Target_Config", a pool selection uses "Pool", otherwise each
                                // device's hardware/software key. Example: two cameras of the same
                                // type under one parent give one key and, if the parent lists them
                                // as sub-devices, one parent key.
                                StringCollection keys = new StringCollection();
                                StringCollection parentKeys = new StringCollection();
                                if (m_targets.SelectionMode == TargetMode.VideoInputs &&
                                    m_targets.Cameras.Count() > 0 &&
                                    m_targets.Cameras.First() is IscsiTarget)
                                    keys.Add("SM_Target_Config");
                                else if (m_targets.Pools.Count > 0)
                                    keys.Add("Pool");
                                else
                                {
                                    foreach (IDevice device in m_targets.Devices)
                                    {
                                        string devKey = device.GetHwSwKey();
                                        // Empty keys and repeats are skipped, so a mixed selection
                                        // yields one key per distinct device type.
                                        if (devKey.Length > 0 && !keys.Contains(devKey))
                                        {
                                            keys.Add(devKey);
                                        }
                                        if (m_targets.Parents != null)
                                        {
                                            foreach (IDevice parent in m_targets.Parents.Devices)
                                            {
                                                string parentKey = parent.GetHwSwKey();
                                                // A parent key is added once, and only when that
                                                // parent lists the current device among its
                                                // SubDevices.
                                                if (!parentKeys.Contains(parentKey))
                                                {
                                                    foreach (var subDevice in parent.SubDevices)
                                                    {
                                                        if (subDevice.Value == device)
                                                        {
                                                            parentKeys.Add(parentKey);
                                                            break;
                                                        }
                                                    }

                                                }
                                            }
                                        }
                                    }
                                }

                                // Both flags start true and are cleared by the first device that
                                // breaks them; with no devices both stay true.
                                bool containsOnlyFirmware = true;
                                bool containsOnlyISCSI = true;
                                foreach (IDevice device in m_targets.Devices)
                                {
                                    if (!device.TypeInfo.IsFirmware && !device.TypeInfo.IsCPPxCamera)
                                        containsOnlyFirmware = false;

                                    if (device.TypeInfo.Platform != DTPlatform.ISCSI)
                                        containsOnlyISCSI = false;
                                }

                                DTPlatform platform = DeviceTools.CommonPlatform(m_targets.Devices);

                                var ccfc = ConfigXmlCollectionFactory.ConfigXmlCollection;
                                // Fallbacks when no layout matches the keys: "generic" if every
                                // device is firmware or a CPPx camera, then "other" for an
                                // all-iSCSI selection in the SystemDevices view.
                                m_configXml = ccfc.GetConfigXml(keys);
                                if (m_configXml == null && keys.Count > 0 && containsOnlyFirmware)
                                    m_configXml = ccfc.GetConfigXml("generic");
                                if (m_configXml == null && keys.Count > 0 && containsOnlyISCSI && m_resourceView.Resource == CM_Resource.SystemDevices)
                                    m_configXml = ccfc.GetConfigXml("other");


                                // A single device whose initial values failed to load is handled
                                // like a missing layout, even though a layout was found.
                                bool loadingError = m_configXml != null && m_targets.Devices.Count() == 1 && m_targets.Devices.First().InitialValuesState == InitialValuesState.LoadFailed;

                                if (m_configXml == null || loadingError == true)
                                {
                                    bool withAuthenticationRequest = false;
                                    // When an iSCSI driver reports failed authentication, no
                                    // message layout is chosen here and m_configXml is left as it
                                    // is.
                                    if (containsOnlyISCSI)
                                    {
                                        foreach (IDevice device in m_targets.Devices)
                                        {
                                            if (device.TypeInfo.Platform == DTPlatform.ISCSI)
                                            {
                                                var dev = device as IscsiDevice;
                                                if (dev != null && dev.Driver != null && dev.Driver.AuthenticationFailed())
                                                {
                                                    withAuthenticationRequest = true;
                                                }
                                            }
                                        }
                                    }
                                    if (withAuthenticationRequest == false)
                                    {
                                        // The Devices view and all-iSCSI selections get an error
                                        // message; the SystemDevices view prefers the "default"
                                        // layout with an added note about database restrictions,
                                        // and uses the plain error message when "default" is
                                        // missing.
                                        if (m_resourceView.Resource == CM_Resource.Devices || containsOnlyISCSI)
                                        {
                                            m_configXml = ccfc.GetConfigXml("info_message");
                                            if (m_configXml != null)
                                            {
                                                InfoMessageItem item =
                                                    new InfoMessageItem(
                                                        tr("Device configuration not supported."),
                                                        tr("Either device is offline or configuration of this device type is currently not supported."),
                                                        InfoMessageIcon.Error);
                                                m_dynTabControl.InfoMessageItem = item;
                                            }
                                        }
                                        else if (m_resourceView.Resource == CM_Resource.SystemDevices)
                                        {
                                            m_configXml = ccfc.GetConfigXml("default");
                                            if (m_configXml != null)
                                            {
                                                InfoMessageItem item =
                                                    new InfoMessageItem(
                                                        tr("Device configuration not supported."),
                                                        tr("Either device is offline or configuration of this device type is currently not supported.")
                                                        + "\n"
                                                        + tr("Configuration is restricted due to system database settings."),
                                                        InfoMessageIcon.Exclamation);
                                                m_dynTabControl.InfoMessageItem = item;
                                            }
                                            else
                                            {
                                                m_configXml = ccfc.GetConfigXml("info_message");
                                                if (m_configXml != null)
                                                {
                                                    InfoMessageItem item =
                                                        new InfoMessageItem(
                                                        tr("Device configuration not supported."),
                                                        tr("Either device is offline or configuration of this device type is currently not supported."),
                                                            InfoMessageIcon.Error);
                                                    m_dynTabControl.InfoMessageItem = item;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Only parent pages whose showForChildDevices attribute equals
                                    // "true", ignoring case, are added to the child layout.
                                    ConfigXml parentConfigXml = ccfc.GetConfigXml(parentKeys);
                                    if (parentConfigXml != null)
                                    {
                                        List<ConfigXmlPage> parentConfigXmlPages = new List<ConfigXmlPage>();
                                        foreach (var page in parentConfigXml.ConfigXmlPages)
                                        {
                                            string showForChildDevices = string.Empty;
                                            if (page.Attributes.TryGetValue("showForChildDevices", out showForChildDevices))
                                            {
                                                if (bool.TrueString.Equals(showForChildDevices, StringComparison.InvariantCultureIgnoreCase))
                                                {
                                                    parentConfigXmlPages.Add(page);
                                                }
                                            }
                                        }

                                        if (parentConfigXmlPages.Count > 0)
                                        {
                                            // The child layout is wrapped in a new ConfigXml
                                            // before parent pages are added to it.
                                            m_configXml = new ConfigXml(m_configXml);
                                            // Snapshot of the child's own groups taken before
                                            // merging, so groups added by parent pages do not
                                            // count as clashes. Example: a parent page in group
                                            // "Network" when the child already has "Network" goes
                                            // into a new group "Parent Network"; two parent pages
                                            // in a group the child lacks share that group.
                                            List<string> childPageGroups = new List<string>(m_configXml.ConfigXmlPageGroups);
                                            foreach (var page in parentConfigXmlPages)
                                            {
                                                // check if group already exists in the child layout
                                                if (childPageGroups.Contains(page.PageGroup))
                                                {
                                                    string parentPageGroup = String.Format(tr("Parent {0}"), page.PageGroup);
                                                    if (!m_configXml.ConfigXmlPageGroups.Contains(parentPageGroup))
                                                        m_configXml.ConfigXmlPageGroups.Add(parentPageGroup);
                                                    ConfigXmlPage newPage = new ConfigXmlPage(m_configXml, page);
                                                    // The "/Parent" prefix keeps a parent page's
                                                    // absolute ids apart from those of the child's
                                                    // pages.
                                                    newPage.AbsoluteCID = "/Parent" + newPage.AbsoluteCID;
                                                    newPage.PageGroup = parentPageGroup;
                                                    m_configXml.ConfigXmlPages.Add(newPage);
                                                }
                                                else
                                                {
                                                    if (!m_configXml.ConfigXmlPageGroups.Contains(page.PageGroup))
                                                        m_configXml.ConfigXmlPageGroups.Add(page.PageGroup);
                                                    ConfigXmlPage newPage = new ConfigXmlPage(m_configXml, page);
                                                    newPage.AbsoluteCID = "/Parent" + newPage.AbsoluteCID;
                                                    m_configXml.ConfigXmlPages.Add(newPage);
                                                }
                                            }
                                        }
                                    }
                                }

                                // restoreLastPage tells ResumeLayout to reopen the tab page that
                                // was selected before the rebuild.
                                SetConfigXml(m_configXml);
                                restoreLastPage = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Virtual so subclasses can intercept layout changes; the list returned comes from the tab
        /// control.
        /// </summary>
        protected virtual List<string> SetConfigXml(ConfigXml configXml)
        {
            return m_dynTabControl.SetConfigXml(configXml);
        }

        /// <summary>
        /// Joins the distinct non-empty Error texts of the selected devices with CRLF; the HashSet
        /// collapses repeats, so errors "A", "A", "B" give two lines.
        /// </summary>
        private string GetErrorMessage()
        {
            IIoTarget targets = m_targets;
            HashSet<string> messageList = new HashSet<string>();
            foreach (IDevice device in targets.Devices)
            {
                if (!string.IsNullOrEmpty(device.Error))
                {
                    messageList.Add(device.Error);
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (string message in messageList)
            {
                if (sb.Length > 0)
                {
                    sb.Append("\r\n");
                }
                sb.Append(message);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Unlike GetErrorMessage, repeats are kept: two devices both warning "W" give "W\r\nW",
        /// one line per device in selection order.
        /// </summary>
        private string GetWarningMessage()
        {
            IIoTarget targets = m_targets;
            StringBuilder sb = new StringBuilder();
            foreach (IDevice device in targets.Devices)
            {
                if (!string.IsNullOrEmpty(device.Warning))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append("\r\n");
                    }
                    sb.Append(device.Warning);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Yields only concrete Device instances from the target; a null target or device list
        /// yields nothing. As an iterator, the checks run when the result is enumerated, not when
        /// this is called.
        /// </summary>
        IEnumerable<Device> GetDevices( IIoTarget target)
        {
            if (target == null)
                yield break;
            if (target.Devices == null)
                yield break;
            foreach (var dev in target.Devices.Select(d => d as Device).Where(d => d != null))
            {
                yield return dev;
            }
        }

        /// <summary>
        /// Attached to each selected Device while a selection-based layout is shown. Calls arriving
        /// on other threads are re-queued onto the DeviceManager synchronizing thread and handled
        /// there.
        /// </summary>
        private void OnPropertiesChanged(IDeviceBase baseDevice, DBProperty[] properites)
        {
            if (DeviceManager.SynchronizingObject.InvokeRequired)
            {
                DeviceManager.SynchronizingObject.BeginInvoke((Action)(() =>
                {
                    OnPropertiesChanged(baseDevice, properites);
                }));
                return;
            }
            IDevice device = baseDevice as IDevice;
            if (m_resourceView == null || m_dynTabControl == null)
                return;
            if (m_shutdown || device == null || properites == null)
                return;

            // A name change only refreshes the header, and only when exactly one device is
            // selected.
            if (m_resourceView.Targets.Devices.Count() == 1 && properites.Contains(DBProperty.Name))
            {
                this.UpdateHeadControls(m_resourceView.Targets);
            }

            if (properites.Contains(DBProperty.Error) || properites.Contains(DBProperty.Warning))
            {
                if (m_configXml != null)
                {
                    // A config with exactly one page is taken to be the info-message layout; this
                    // is compared with whether the device now has an error or booting warning. If
                    // the two disagree, the layout shown no longer fits the device state, so the
                    // view is reloaded once the current change has ended: a reload empties the
                    // values of the selected devices until read again, and the upload's Start
                    // checks the next selected device after the first one is locked. If both are
                    // true, only the message text is refreshed in place.
                    bool itsWarning = m_configXml.ConfigXmlPages.Count == 1;
                    bool itsError = !string.IsNullOrEmpty(device.Error) ||
                        (device.Warning != null && device.Warning.Contains(Device.BootingWarning));

                    if (itsWarning != itsError)
                    {
                        // The reload is queued to run after the current change has finished and is
                        // skipped if the view has been shut down in the meantime.
                        DeviceManager.SynchronizingObject.BeginInvoke((Action)(() => { if (!m_shutdown) m_resourceView.Reload(); }));
                    }
                    else if (itsWarning)
                    {
                        if (m_dynTabControl.InfoMessageItem == null)
                        {
                            m_dynTabControl.InfoMessageItem = new InfoMessageItem();
                        }
                        InfoMessageItem infoMessageItem = m_dynTabControl.InfoMessageItem;
                        // A booting warning on any selected device takes precedence over errors
                        // for the refreshed text; the caption and Wrench icon stay the same.
                        bool anyBooting = m_targets.Devices.Any(d => (d.Warning != null) && d.Warning.Contains(Device.BootingWarning));
                        infoMessageItem.Update(ConfigurationManagerTranslated, anyBooting ? GetWarningMessage() : GetErrorMessage(), InfoMessageIcon.Wrench);
                    }
                }
            }
        }

        /// <summary>
        /// Translated once during type initialization and reused by every instance.
        /// </summary>
        private static readonly string ConfigurationManagerTranslated = tr("Configuration Manager");
    }
}
