/*
 * Builds a process-wide registry that maps the control names used in layout data to ClassInfo
 * objects, which create the desktop and web variant of each control. LoadControls fills the static
 * Control dictionary through Add, which keys each entry by the ClassInfo's own Name. A few entries
 * are chosen when LoadControls runs, based on Settings checks for the WebView2 runtime and the
 * media feature. When a check fails, the same name is registered with a placeholder that shows a
 * translated error line. Callers then look up a name and call CreateControl or CreateWebControl on
 * the result.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynControlCollection
    {
        #region Public Fields

        /// <summary>
        /// Filled by LoadControls and never cleared, so its entries last for the rest of the
        /// process. The key is the name that layout data uses to pick a control.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, ClassInfo> Control = new System.Collections.Generic.Dictionary<string, ClassInfo>();

        /// <summary>
        /// A static initializer runs tr once, when the type is first used. The text is therefore
        /// translated into the language active at that moment and does not follow later language
        /// changes. CreateNotSupportedControlDelegate uses it as the message of its placeholder.
        /// </summary>
        public static string MsgFuncNotSupportedOnOS = tr("The functionality is not supported on your operating system.\r\n Please follow the link to enable it: https://support.microsoft.com/en-en/kb/3145500");

        /// <summary>
        /// Message for the webview2 placeholder, translated once at type initialization like the
        /// field above.
        /// </summary>
        public static string MsgWebView2NotInstalled = tr("Microsoft Edge WebView2 Runtime is not installed. Please install it from https://go.microsoft.com/fwlink/p/?LinkId=2124703");

        #endregion

        #region Public Methods

        /// <summary>
        /// Must run before any lookup in Control, and only once, because adding a name that is
        /// already present throws ArgumentException. Registration order does not affect lookup. The
        /// conditional entries below, however, reflect the Settings state at the moment of the
        /// call.
        /// </summary>
        public static void LoadControls()
        {
            //use the same dyncontrols in ConfigurationManager and InstallationManager
            Add(DynValueContainer.GetClassInfo());
            Add(DynValueCollection.GetClassInfo());
            Add(DynGroupBoxBase<FormsDynGroupBoxControl>.GetClassInfo());
            Add(DynTextBoxBase<DynTextBoxControl>.GetClassInfo());
            Add(DynRenderableTextInputBase<DynRenderableTextInputControl>.GetClassInfo());
            Add(DynLabelBase<DynLabelControl>.GetClassInfo());
            Add(DynLinkLabelBase<DynLinkLabelControl>.GetClassInfo());
            Add(DynComboBoxBase<Design.IxdalinStyle2018.DropDownList>.GetClassInfo());
            Add(DynSetBoxBase<DynSetBoxControl>.GetClassInfo());
            // so muss es sein, da diese Funktionalität an diversen Stellen genutzt wird und es sonst models.xml Änderungen gibt !
            Control.Add("comboboxnumselect", DynComboBoxBase<Design.IxdalinStyle2018.DropDownList>.GetClassInfo());
            Add(Controls.DynLayout.AllPurposeControls.ProfileComboBox.GetClassInfo());
            Add(DynSpinBox.GetClassInfo());
            Add(DynCheckBoxBase<Design.IxdalinStyle2018.CheckBox>.GetClassInfo());
            Add(DynSlider.GetClassInfo());
            Add(DynButtonBase<Design.IxdalinStyle2018.StandardButton>.GetClassInfo());
            Add(DynImageButton.GetClassInfo());
            Add(DynIPBoxBase<DynIPBoxControl>.GetClassInfo());
            Add(DynPasswordEdit.GetClassInfo());
            Add(DynBitMaskEditorBase<DynBitMaskEditorControl>.GetClassInfo());
            // Two different factories: the desktop layout gets DynOpenFileTextBox, while the web
            // layout gets a plain WebDynTextBox.
            Add(new ClassInfo("openfiletextbox", a => new DynOpenFileTextBox(),
                                                a => new WebDynTextBox()));
            Add(SpecialControls.InfoMessageBase<SpecialControls.FormsInfoMessageControl>.GetClassInfo());
            Add(DynInfoLine.GetClassInfo());
            Add(DynDateTimePickerBase<Design.IxdalinStyle2018.DateTimePicker>.GetClassInfo());
            Add(TableLayoutPanel<DynTableLayoutPanelControl>.GetClassInfo());
            Add(DynStructControl.GetClassInfo());
            Add(DynWebBrowser.GetClassInfo());
            Add(DynRangeBarBase<ProgressBarControl>.GetClassInfo());
            Add(DynIndexTabBase<DynIndexTabControl>.GetClassInfo());
            Add(DynPictureBoxBase<DynPictureBoxControl>.GetClassInfo());
            Add(DynTreeBase<DynTreeControl>.GetClassInfo());
            Add(DynDoubleTreeBase<DynDoubleTreeControl>.GetClassInfo());
            Add(DynColorBoxBase<DynColorBoxControl>.GetClassInfo());
            Add(DummyDynControl.GetClassInfo());
            Add(DynPasswordPolicy.GetClassInfo());
            Add(DynDialog.GetClassInfo());
            Add(Controls.DynLayout.AllPurposeControls.DynCheckboxList.GetClassInfo());
            Add(DynStepIndicatorBase<DynStepIndicatorControl>.GetClassInfo());

            // If the runtime is installed, the desktop factory builds DynWebView2 and the explicit
            // null web factory makes CreateWebControl return null. If it is not installed, the
            // two-argument constructor uses the error placeholder for both desktop and web.
            Add(Settings.Settings.WebView2RuntimeInstalled()
                ? new ClassInfo("webview2", a => new DynWebView2(), null)
                : new ClassInfo("webview2", a => CreateNotSupportedWebView2ControlDelegate(a)));
            Add(new ClassInfo("alarmStatus", a => new DynTwoStateIcon(), a => new WebDynCheckBox()));
            // With the two-argument constructor, the same factory serves CreateControl and
            // CreateWebControl. Entries given an explicit null web factory instead return null
            // from CreateWebControl.
            Add(new ClassInfo("subscribingstructcontrol", a => new DynSubscribingStructControl()));
            Add(new ClassInfo("profilestructcontrol", a => new DynProfileStructControl()));

            Add(new ClassInfo("vcaprofiles", a => new SpecialControls.VcaProfiles()));
            Add(new ClassInfo("vcaprofile", a => new SpecialControls.VcaProfile()));
            Add(new ClassInfo("vcaxmlprovider", a => new SpecialControls.VcaXmlProvider()));
            Add(new ClassInfo("sampleview", a => new DynLayout.SpecialControls.SampleView(), null));
            Add(new ClassInfo("relaystates", a => new DynLayout.FormsDynRelayStates(), null));
            Add(SpecialControls.DeviceAccess.GetClassInfo());
            Add(SpecialControls.DynDateTime.GetClassInfo());
            Add(SpecialControls.DateTime2.GetClassInfo());
            Add(SpecialControls.TimeServerBase.GetClassInfo());

            Add(new ClassInfo("snapshotview", 
                a => new FormsDynSnapshotView(),
                a => new WebDynSnapshotView()));

            Add(new ClassInfo("positioning", a => new Controls.DynLayout.SpecialControls.Positioning()));
            // Both branches register these names, so layouts that reference them always resolve;
            // without the media feature they render an error info line. In the installed branch,
            // entries with an explicit null have no web control, while vcaSod and vcaPlugin reuse
            // their desktop factory for web.
            if (Settings.Settings.MediaFeatureInstaled())
            {
                Add(new ClassInfo("mpegdecoder", a => new SpecialControls.MpegDecoder(), null));
                Add(new ClassInfo("vca", a => new SpecialControls.VCA(), null));
                Add(new ClassInfo("vcaTamper", a => new Controls.DynLayout.SpecialControls.VCA.VcaTamper(), null));
                Add(new ClassInfo("vcaSod", a => new Controls.DynLayout.SpecialControls.VCA.VcaSod()));
                Add(new ClassInfo("vcaPlugin", a => new Controls.DynLayout.SpecialControls.VCA.VcaPlugin()));
                Add(new ClassInfo("vcaReferenceImage", a => new Controls.DynLayout.SpecialControls.VCA.VCAReferenceImage(), null));

                // The name for this entry comes from GetClassInfo; the other branch registers
                // cameracalibration by hand.
                Add(Controls.DynLayout.SpecialControls.VCA.CameraCalibration.GetClassInfo());

            }
            else
            {
                // Two-argument form, so desktop and web creation both produce the not-supported
                // info line.
                Add(new ClassInfo("mpegdecoder", a => CreateNotSupportedControlDelegate(a)));
                Add(new ClassInfo("vca", a => CreateNotSupportedControlDelegate(a)));
                Add(new ClassInfo("vcaTamper", a => CreateNotSupportedControlDelegate(a)));
                Add(new ClassInfo("vcaSod", a => CreateNotSupportedControlDelegate(a)));
                Add(new ClassInfo("vcaPlugin", a => CreateNotSupportedControlDelegate(a)));
                Add(new ClassInfo("vcaReferenceImage", a => CreateNotSupportedControlDelegate(a)));
                Add(new ClassInfo("cameracalibration", a => CreateNotSupportedControlDelegate(a)));
            }
            Add(new ClassInfo("displaystamping", a => new SpecialControls.DisplayStamping()));
            Add(new ClassInfo("cmdisplaystamping", a => new SpecialControls.CmDisplayStamping()));
            Add(new ClassInfo("boolenginescript", a => new DynBoolEngineScript()));
            Add(new ClassInfo("switchconfiguration", a => new SpecialControls.SwitchConfiguration(), null));
            // The factory passes the layout attributes on to AudioAlarm.CreateDynControl; web
            // creation returns null.
            Add(new ClassInfo("audioalarm", a => AudioAlarm.CreateDynControl(a), null));

            Add(new ClassInfo("kbdconfigsalvo", a => new SpecialControls.KbdConfigSalvo(), null));
            Add(new ClassInfo("privacymasks", a => new SpecialControls.PrivacyMasks<SpecialControls.FormsPrivacyMasksControl>(), null));
            
            // Both factories forward the layout attributes to the editor manager, one building the
            // desktop control and one the web control.
            Add(new ClassInfo("polygonEditor", 
                a => SpecialControls.PolygonEditorControlManager<SpecialControls.PolygonEditor>.CreateDynControl(a), 
                a => SpecialControls.PolygonEditorControlManager<SpecialControls.PolygonEditor>.CreateWebControl(a)));
            
            Add(new ClassInfo("prepositionsandtours", a => new SpecialControls.PrepositionsAndTours(), null));
            Add(new ClassInfo("prepositionsandtourscm", a => new SpecialControls.PrepositionsAndToursCM(), null));
            Add(new ClassInfo("wlan", a => new WLAN(), null));
            
            //more general IDynControls
            Add(SpecialControls.RegionEditor.GetClassInfo ());
            
            //Setting ids under each main Folder
            Add(new ClassInfo("onvif", a => new SpecialControls.OnvifBase()));
            Add(new ClassInfo("recordingjobs", a => new SpecialControls.OnvifRecordingJobs()));
            Add(new ClassInfo("onvifusers", a => new SpecialControls.OnvifSettingsDeviceUsers()));
            Add(new ClassInfo("uplink", a => new SpecialControls.OnvifSettingsUplink()));
            Add(new ClassInfo("eventbroker", a => new SpecialControls.OnvifSettingsEventsEventBroker()));
            Add(new ClassInfo("oauth", a => new SpecialControls.OnvifSettingsOAuth()));
            Add(new ClassInfo("webrtc", a => new SpecialControls.OnvifSettingsWebRTC()));
           
            Add(SpecialControls.VirtualMasks.GetClassInfo());
            Add(SpecialControls.SoftVariantControl.GetClassInfo());
            
            Add(SpecialControls.DynCameraLocation.GetClassInfo());
            Add(SpecialControls.DynUrlAcl.GetClassInfo());
            Add(new ClassInfo("certificates", a => new Certificates.Certificates()));
            Add(Certificates.MicroCA.GetClassInfo());
            Add(new ClassInfo("keystorecm", a => Certificates.KeyStoreFactory.CreateDynControl(a)));

            //KMS
            Add(Certificates.VrmEncryption.GetClassInfo());
            Add(SpecialControls.VrmAlarmAction.GetClassInfo());
            Add(SpecialControls.SnmpTraps.GetClassInfo());
            Add(SpecialControls.VideoInputFormat.GetClassInfo());
            Add(new ClassInfo("passwordinitializer", a => new SpecialControls.PasswordInitializer(), null));
            Add(new ClassInfo("confadvusermanagement2", a => new SpecialControls.ConfAdvUserManagement2()));
            //camera management
            Add(SpecialControls.CmConfNetworkServices.GetClassInfo());
            // The same class serves both targets; its constructor flag is true for the desktop
            // factory and false for the web factory.
            Add(new ClassInfo("devicerankingcm", attr => new SpecialControls.DeviceRating.DeviceRankingCM(true), attr => new SpecialControls.DeviceRating.DeviceRankingCM(false)));
            Add(SpecialControls.CmPrePositionMapping.GetClassInfo());
            Add(SpecialControls.CmPrePositionSettings.GetClassInfo());
            Add(SpecialControls.CmLogging.GetClassInfo());
            Add(SpecialControls.CmSNMP.GetClassInfo());
            Add(SpecialControls.CmIpMatrixDecoder.GetClassInfo());
            Add(SpecialControls.CmIpMatrixCamera.GetClassInfo());
            Add(SpecialControls.CmIpMatrixSalvo.GetClassInfo());
            Add(SpecialControls.CmIpMatrixInitialization.GetClassInfo());
            Add(SpecialControls.CmNetworkSettings.GetClassInfo());
            Add(SpecialControls.CmNetworkAccess.GetClassInfo());
            Add(SpecialControls.CmCBS.GetClassInfo());
            Add(SpecialControls.CmSDCardStatus.GetClassInfo());
            Add(SpecialControls.CmCloudWatch.GetClassInfo());
            Add(SpecialControls.CmMulticast.GetClassInfo());
            Add(SpecialControls.CmVSGDeviceAssignmentDigitalInputs.GetClassInfo());
            Add(SpecialControls.CmVSGDeviceAssignmentRelays.GetClassInfo());
            Add(SpecialControls.CmAddDeviceToSystem.GetClassInfo());
            Add(SpecialControls.CmHumanTemperatureDetection.GetClassInfo());
            Add(SpecialControls.CmGenericBiCom.GetClassInfo());
            Add(SpecialControls.CmDeviceMessages.GetClassInfo());
            Add(SpecialControls.CmCBSLicenses.GetClassInfo());
            Add(SpecialControls.CmLicenses.GetClassInfo());
            Add(SpecialControls.CmBannerBanners.GetClassInfo());
            Add(SpecialControls.CmBannerSalvo.GetClassInfo());
            Add(SpecialControls.CmBannerSalvoAssignment.GetClassInfo());
            Add(SpecialControls.CmVOCS.GetClassInfo());
            Add(SpecialControls.CmGenericTable.GetClassInfo());
            Add(SpecialControls.CmCgiDrh.GetClassInfo());
            Add(SpecialControls.CmDrhAccounts.GetClassInfo());
            Add(SpecialControls.CmDrhSNMP.GetClassInfo());
            Add(SpecialControls.CmAudio.GetClassInfo());
            Add(SpecialControls.CmLldpTlvs.GetClassInfo());
            Add(SpecialControls.CmLinkedDevice.GetClassInfo());
            Add(SpecialControls.CmOpenApi.GetClassInfo());
            Add(SpecialControls.CmAudioAnalytics.GetClassInfo());

            //recordings
            Add(new ClassInfo("recordingprofiles3", attr => new SpecialControls.RecordingProfiles3()));
            // The method group is converted to CreateControlDelegate, so
            // Scheduler.CreateDynControl must take Attributes and return IDynControl. The
            // two-argument form uses it for both desktop and web.
            Add(new ClassInfo("recordingscheduler", SpecialControls.Scheduler.CreateDynControl));
            Add(SpecialControls.RecTargetPreference.GetClassInfo());

            //storage
            Add(SpecialControls.CameraList.GetClassInfo());
            Add(SpecialControls.CameraLinesCM.GetClassInfo());
            Add(new ClassInfo("storagemanagement", a => new StorageManagement(), null));
            Add(new ClassInfo("storagemanager", a => new StorageManager()));
            Add(RemoteVideoDevice3.GetClassInfo());
            Add(new ClassInfo("TranscoderSetup", a => new TranscoderSetup(), null));
            Add(SpecialControls.DynRecStatus.GetClassInfo());
            Add(new ClassInfo("storageaccounts", a => new StorageAccounts()));
            Add(StorageAccountsContainer.GetClassInfo());

            //encoder / streams
            Add(new ClassInfo("EncoderStreamsControlManager", attr => new SpecialControls.EncoderStreamsControlManager()));
            Add(SpecialControls.EncoderProfile.GetClassInfo());
            Add(new ClassInfo("dynvideoinputformat", a => Controls.DynLayout.SpecialControls.EncoderStreams.DynVideoInputFormat.CreateDynControl(a)));
            Add(Controls.DynLayout.SpecialControls.EncoderStreams.DynJPEGOptions.GetClassInfo());
            Add(Controls.DynLayout.SpecialControls.StorageManagement.WebDynLunInfo.GetClassInfo());
            Add(SpecialControls.DynChapPassword.GetClassInfo());
            Add(SpecialControls.SdbVdbPath.GetClassInfo());
            Add(SpecialControls.VRMUserManagement.GetClassInfo());
            Add(SpecialControls.SysLicence.GetClassInfo());
            //G4 CameraDriverParameter
            Add(new ClassInfo("g4adalarmrules", a => new SpecialControls.G4adAlarmRules(), null));
            Add(new ClassInfo("g4adalarminputs", a => new SpecialControls.G4adAlarmInputs(), null));
            Add(new ClassInfo("g4adalarmoutputs", a => new SpecialControls.G4adAlarmOutputs(), null));
            Add(new ClassInfo("g4adpreposition", a => new SpecialControls.G4adPrePosition(), null));
            Add(new ClassInfo("g4adsector", a => new SpecialControls.G4adSector(), null));
            Add(new ClassInfo("g4adcustomtour", a => new SpecialControls.G4adCustomTour(), null));
            Add(new ClassInfo("g4adlog", a => new SpecialControls.G4adLog(), null));

            //Target Editor
            Add(SpecialControls.DynTargetEditorBase<SpecialControls.TargetEditorCtrl>.GetClassInfo());

            //storage
            Add(VRMC_Files.StorageConfiguration.DynStorageLayoutManager.GetClassInfo());


            Add(SpecialControls.CmMWExtConf.GetClassInfo());

            Add(SpecialControls.CmMonitorSwapping.GetClassInfo());

            // Called at the end of the fill, once every entry above is in Control.
            SpecialControls.OnvifSettingsCollection.LoadControls();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Keys each entry by info.Name. Dictionary.Add throws ArgumentException for a name that is
        /// already registered and ArgumentNullException for a null Name.
        /// </summary>
        private static void Add(ClassInfo info)
        {
            Control.Add(info.Name, info);
        }

        /// <summary>
        /// Translates with the fixed context DynControlCollection; both message fields go through
        /// here.
        /// </summary>
        private static string tr(string text)
        {
            return Translator.Translate("DynControlCollection", text);
        }

        private static IDynControl CreateNotSupportedControlDelegate(Attributes attributes)
        {
            var attributesOut = new AttributesClass(attributes);
            attributesOut.Add("icon", "error");
            attributesOut.Add("msg", MsgFuncNotSupportedOnOS);
            return DynInfoLine.CreateDynControl(attributesOut);
        }

        /// <summary>
        /// Works like CreateNotSupportedControlDelegate but sets the WebView2 message.
        /// </summary>
        private static IDynControl CreateNotSupportedWebView2ControlDelegate(Attributes attributes)
        {
            var attributesOut = new AttributesClass(attributes);
            attributesOut.Add("icon", "error");
            attributesOut.Add("msg", MsgWebView2NotInstalled);
            return DynInfoLine.CreateDynControl(attributesOut);
        }
        #endregion
    }
}
