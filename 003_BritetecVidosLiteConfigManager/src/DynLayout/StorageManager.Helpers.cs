/*
 * Supports a storage-management settings page. A helper prompts the user to format or migrate a
 * local medium and records the choice on its descriptor. A dictionary keyed by target returns null
 * for missing entries, and a per-device record holds a recording span manager wired to
 * caller-supplied read and write handlers. TargetControlRow binds one row of dynamic controls for
 * a recording/target pair, found in shared lookup tables by key plus a computed index. It reports
 * every edit back to the parent StorageManager by setting IsValueChanged and asking it to redo the
 * layout.
 */
using Garnerex.DormeTra.ConfigManager;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement;
using static Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.StorageManagement.StorageList;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    internal class StorageManagerHelper
    {

        #region Format Handling

        /// <summary>
        /// Looks up the translation of text in the "StorageManagement:Main" context.
        /// </summary>
        public static string tr(string text)
        {
            return Translator.Translate("StorageManagement:Main", text);
        }
        /// <summary>
        /// Returns false only when the user cancels, leaving desc untouched; otherwise sets
        /// desc.spanManager so the caller can write the storage list.
        /// </summary>
        public static bool HandleFormatting(StorageDescriptor desc, bool silent, IWin32Window owner)
        {
            bool requiresMigration = desc.fsSpan.RequiresMigration();
            bool requiresFormatting = desc.fsSpan.RequiresFormatting();

            DialogResult result = DialogResult.None;

            // Both OK and No carry the caption "Format", so either button set shows Format and
            // Cancel, plus Migrate (the Yes result) when migration is possible.
            var texts = new Dictionary<DialogResult, string>() {
                {DialogResult.No, tr("Format")},
                {DialogResult.OK, tr("Format")},
                {DialogResult.Yes, tr("Migrate")}
            };

            // For example, a medium that needs migration shows three buttons (Migrate, Format,
            // Cancel); otherwise only Format and Cancel appear.
            MessageBoxButtons buttons = requiresMigration ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.OKCancel;

            {
                // show info weather to format or migrate

                string title = string.Empty;
                string text = string.Empty;

                // A missing file system changes the title and prepends an error line naming desc
                // through its string form; otherwise the prompt is a plain format confirmation.
                if (requiresFormatting)
                {
                    title = tr("File System Error");

                    text += string.Format(tr("No matching file system was found on the following target: {0}."), desc) + "\n\n";
                }
                else
                {
                    title = tr("Format medium");
                }

                if (requiresMigration)
                {
                    text += tr("Click 'Migrate' to migrate recordings that have been made with firmware versions older 4.0.") + "\n";
                }

                text += tr("Click 'Format' to delete the medium.") + "\n";
                text += tr("Click 'Cancel' to leave the medium unchanged.");

                result = TopMostMessageBox.Show(text, title, buttons, texts, MessageBoxIcon.Exclamation);
            }

            if (result == DialogResult.Cancel)
            {
                return false;
            }
            else if (result == DialogResult.OK || result == DialogResult.No) // OK means Format
            {
                desc.spanManager = StorageDescriptor.SpanManager.FORMAT_AND_START;
            }
            else if (result == DialogResult.Yes) // Migrate
            {
                desc.spanManager = StorageDescriptor.SpanManager.MIGRATE_AND_START;
            }

            return true;
        }
        #endregion
    }

    /// <summary>
    /// Hides the base indexer so that reading an absent target through this type yields null
    /// instead of throwing.
    /// </summary>
    public class StorageDescDict : Dictionary<StorageManager.Target, StorageDescriptor>
    {
        /// <summary>
        /// A target that is mapped to null counts as absent, the same as a missing key.
        /// </summary>
        public bool ContainsTarget(StorageManager.Target target)
        {
            StorageDescriptor desc;
            return TryGetValue(target, out desc) && desc != null;
        }

        /// <summary>
        /// Because this indexer is declared with new, it applies only when the object is typed as
        /// StorageDescDict; access through a base Dictionary reference still throws on a missing
        /// key.
        /// </summary>
        public new StorageDescriptor this[StorageManager.Target key]
        {
            get
            {
                StorageDescriptor result = null;
                TryGetValue(key, out result);
                return result;
            }
            set { base[key] = value; }
        }
    }

    /// <summary>
    /// Holds one device's storage state; each instance owns its own RecSpanManager, whose
    /// completion events go to the handlers passed to the constructor.
    /// </summary>
    class DeviceStorageInfo
    {
        public IDevice Device;
        public string LocalIpAddress;
        public UInt32 DevIP;
        public StorageDescriptor.StorageMap MediumAvailable;
        public ConfIscsiAuth Auth = null;
        public StorageDescDict StorageMap = new StorageDescDict();
        public StorageList StorageList;
        public ManagementMode RecMgnt;

        public RecSpanManager SpanMgr = null;

        /// <summary>
        /// The handlers are subscribed at construction, so every read or write the span manager
        /// finishes is reported to the caller.
        /// </summary>
        public DeviceStorageInfo(IDevice d, RecSpanManager.RecSpanReadDoneHandler readHandler, RecSpanManager.RecSpanWriteDoneHandler writeHandler)
        {
            Device = d;

            SpanMgr = new RecSpanManager(d);
            SpanMgr.RecSpanReadDone += readHandler;
            SpanMgr.RecSpanWriteDone += writeHandler;
        }
    }

    /// <summary>
    /// Controls for one target in one recording. Any control may be null if the layout did not
    /// register it, except addr, which the constructor always fills.
    /// </summary>
    class TargetControlRow
    {
        StorageManager m_parent;
        StorageManager.RecData m_recording;
        StorageManager.Target m_target;
        bool m_shared;
        private bool m_visible = true;

        protected AttributeInfo LunInfoURL;
        protected AttributeInfo LunInfoPassword;
        public bool formatISCSI;
        public IDynControl addr;
        public IDynControl pwd;
        public IDynControl lun;
        public IDynControl info;
        public IDynControl luninfo;
        public IDynControl checkBox;
        public IDynControl edit;
        public IDynControl delete;
        public StorageDescriptor storageDescriptor;

        /// <summary>
        /// Write-only. Recording locks delete and flags addr; lun, edit and pwd are locked only for
        /// non-shared rows, because IsShared already locks those on shared ones.
        /// </summary>
        public bool IsRecording
        {
            set
            {
                if (addr != null) { addr.SetStatus(StatusInfo.Recording, value); }
                if (!IsShared)
                {
                    if (lun != null) { lun.AlwaysDisabled = value; }
                    if (edit != null) { edit.AlwaysDisabled = value; }
                    if (pwd != null) { pwd.AlwaysDisabled = value; }
                }
                if (delete != null) { delete.AlwaysDisabled = value; }
                // The failover checkbox is locked only when recording is on and the target is in
                // NonVRMTargets.
                if (checkBox != null) { checkBox.AlwaysDisabled = value && StorageManager.NonVRMTargets.Contains<StorageManager.Target>(m_target); }
            }
        }

        /// <summary>
        /// The setter acts only when info exists and the value really changes, so a row without an
        /// info control keeps IsShared false.
        /// </summary>
        public bool IsShared
        {
            get => m_shared;
            set
            {
                if (info != null && value != m_shared)
                {
                    m_shared = value;
                    info.SetAttribute("icon", value ? "exclamation" : "none");
                    info.ValueString = value ? StorageManager.tr("Shared medium") : "";
                    // addr needs no null check here because the constructor replaces a missing
                    // addr with a new text box.
                    addr.AlwaysDisabled = value;
                    if (edit != null && edit.AlwaysDisabled != value) { edit.AlwaysDisabled = value; }
                    if (lun != null) { lun.AlwaysDisabled = value; }
                }
            }
        }

        /// <summary>
        /// The delete button, or else addr, identifies the table row the parent shows or hides.
        /// Each control is then toggled. Outside Loading the parent redoes the layout for indexes 0
        /// and 1, but in the Error state it is not marked as changed.
        /// </summary>
        public bool Visible
        {
            get => m_visible;
            set
            {
                IDynControl ctl = delete != null ? delete : addr;
                if (ctl != null)
                {
                    m_parent.SetControlRowVisible(ctl, value);
                    foreach (IDynControl ictl in Controls().Where<IDynControl>(c => c != null))
                    {
                        ictl.Visible = value;
                    }
                    if (m_parent.State != ControlState.Loading)
                    {
                        if (m_parent.State != ControlState.Error)
                        {
                            m_parent.IsValueChanged = true;
                        }
                        m_parent.UpdateLayout(0, StorageManager.RecordingTargetMode.Unchanged);
                        m_parent.UpdateLayout(1, StorageManager.RecordingTargetMode.Unchanged);
                    }
                }

                m_visible = value;
            }
        }
        /// <summary>
        /// Hiding the password field also locks it, so a hidden field cannot be edited.
        /// </summary>
        public bool PasswordEnabled
        {
            set
            {
                if (pwd != null)
                {
                    pwd.Visible = value;
                    pwd.AlwaysDisabled = !value;
                }
            }
        }

        /// <summary>
        /// Returns null when addr has no layout info, so callers must check before using the table.
        /// </summary>
        public IDynTableLayoutPanel Table => (addr != null && addr.Info != null) ? addr.Info.TableLayoutPanel : null;

        /// <summary>
        /// Yields all eight slots in a fixed order, null ones included; callers filter them, as
        /// Visible does.
        /// </summary>
        public IEnumerable<IDynControl> Controls()
        {
            yield return addr;
            yield return pwd;
            yield return lun;
            yield return info;
            yield return luninfo;
            yield return checkBox;
            yield return edit;
            yield return delete;
        }
        /// <summary>
        /// The index gives each pair distinct keys while target.Index stays below 10. For example,
        /// recording 0 and target 2 give 12, so the keys are "addr12", "pwd12" and so on, while
        /// recording 1 with target 2 gives 22.
        /// </summary>
        public TargetControlRow(StorageManager parent, ConcurrentDictionary<string, IDynControl> dict,
                ConcurrentDictionary<string, List<AttributeInfo>> attributesByKey, StorageManager.RecData recording, StorageManager.Target target, int deviceCount)
        {
            m_parent = parent;
            m_recording = recording;
            m_target = target;
            int ctlIndex = (recording.Index + 1) * 10 + target.Index;
            addr = attach(dict, "addr", ctlIndex);
            pwd = attach(dict, "pwd", ctlIndex);
            lun = attach(dict, "lun", ctlIndex);
            info = attach(dict, "info", ctlIndex);
            luninfo = attach(dict, "luninfo", ctlIndex);
            delete = attach(dict, "del", ctlIndex);
            checkBox = attach(dict, "fail", ctlIndex);
            // The edit control found by key is passed through the parent's getButton before use.
            edit = m_parent.getButton(attach(dict, "edit", ctlIndex));

            // With three arguments this resolves to the overload that returns the AttributeInfo
            // itself.
            this.LunInfoPassword = attach(attributesByKey, "password", ctlIndex);
            this.LunInfoURL = attach(attributesByKey, "addr", ctlIndex);

            // From here on addr is never null, which IsShared, ToString and the iSCSI edit path
            // depend on.
            if (addr == null) { addr = new WebDynTextBox(); }
            if (addr != null) { addr.valueChanged += addr_valueChanged; }
            if (lun != null) { lun.valueChanged += sendValueChanged; }
            if (pwd != null) { pwd.valueChanged += pwd_valueChanged; }
            if (edit != null) { edit.valueChanged += edit_click; }
            if (checkBox != null) { checkBox.valueChanged += OnCheckBoxChanged; }
            if (delete != null && delete.Control != null)
            {
                delete.valueChanged += delete_click;
                // The row is stored in the button's Tag so delete_click can get back to it from
                // the control alone.
                delete.Control.Tag = this;
            }
        }

        /// <summary>
        /// For non-VRM targets, checking one box unchecks the other rows of the same recording, so
        /// at most one is checked. Unchecking triggers nothing extra, and every change marks the
        /// page as changed.
        /// </summary>
        private void OnCheckBoxChanged(IDynControl idc)
        {
            if (StorageManager.NonVRMTargets.Contains<StorageManager.Target>(m_target) == true)
            {
                if (idc.ValueString == true.ToString())
                {
                    foreach (var itemKV in m_recording.rows)
                    {
                        var itemTargetRow = itemKV.Value;
                        // The object casts force a reference comparison, which skips the checkbox
                        // that raised the event.
                        if (itemTargetRow != null && itemTargetRow.checkBox != null && (object)itemTargetRow.checkBox != (object)idc)
                        {
                            itemTargetRow.checkBox.ValueString = false.ToString();
                        }
                    }

                }
            }
            sendValueChanged(idc);
        }

        /// <summary>
        /// Returns the common parent group only when every non-null control that has a parent sits
        /// under one AbsoluteCID; mixed parents or no parents give null. The checkbox is not part
        /// of this check.
        /// </summary>
        protected IDynControlGroup GetParentGroup()
        {
            IDynControlGroup group = null;
            var alist = new List<IDynControl>() { addr, pwd, lun, info, luninfo, edit, delete };
            var notNull = alist.Where(c => c != null);
            if (notNull.Any()) // only if any of the above != null
            {
                var notNullWithParent = notNull.Where(c => c != null && c.ParentControl != null);
                if (notNullWithParent.Count() != 0)
                {
                    var groupedAbsolutCids = notNullWithParent.GroupBy(c => c.ParentControl.Info.AbsoluteCID);

                    if (groupedAbsolutCids.Count() == 1) // if they are all inside the same group
                    {
                        group = groupedAbsolutCids.First().First().ParentControl as IDynControlGroup;
                    }
                }
            }
            return group;
        }

        /// <summary>
        /// A null address becomes an empty string and a negative LUN shows as empty. Status text is
        /// skipped on shared rows so the "Shared medium" label survives. Address and password are
        /// mirrored into the registered LUN-info attributes.
        /// </summary>
        public void Set(string address, int ilun, string status, string password = "", bool formatBeforeUse = false, bool failoverval = false)
        {
            string sAddr = (address == null ? "" : address);
            if (addr != null) { addr.AddValue(null, sAddr, null); }
            if (lun != null) { lun.AddValue(null, ilun >= 0 ? ilun.ToString() : "", null); }
            if (checkBox != null) { checkBox.AddValue(null, failoverval.ToString(), null); }
            if (info != null && !IsShared) { info.ValueString = status; }
            if (pwd != null) { pwd.ValueString = password; }
            if (LunInfoURL != null) { LunInfoURL.TargetIDynControl.SetAttribute(LunInfoURL.AttributeName, sAddr); }
            if (LunInfoPassword != null) { LunInfoPassword.TargetIDynControl.SetAttribute(LunInfoPassword.AttributeName, password); }
        }

        /// <summary>
        /// Returns null on a miss. On a hit the control is reset before it is handed out, so
        /// reattaching clears old values.
        /// </summary>
        public static IDynControl attach(ConcurrentDictionary<string, IDynControl> dict, string key, int index)
        {
            IDynControl ctl = null;
            if (dict.TryGetValue(key + index.ToString(), out ctl))
            {
                ctl.Reset();
            }
            return ctl;
        }

        /// <summary>
        /// Exactly one registered attribute is allowed per key, and any other count throws. The
        /// result is the control that owns the attribute.
        /// </summary>
        public static IDynControl attach(ConcurrentDictionary<string, List<AttributeInfo>> dict, string key, int index, int deviceCount)
        {
            List<AttributeInfo> ctl = null;
            if (dict.TryGetValue(key + index.ToString(), out ctl))
            {
                if (ctl.Count != 1)
                {
                    throw new Exception("Invalid registered attributes list");
                }
                return ctl[0].TargetIDynControl;
            }
            return null;
        }

        /// <summary>
        /// Same lookup, but returns the AttributeInfo, whose name and target control Set and the
        /// change handlers use to write attributes.
        /// </summary>
        public static AttributeInfo attach(ConcurrentDictionary<string, List<AttributeInfo>> dict, string key, int index)
        {
            List<AttributeInfo> ctl = null;
            if (dict.TryGetValue(key + index.ToString(), out ctl))
            {
                if (ctl.Count != 1)
                {
                    throw new Exception("Invalid registered attributes list");
                }
                return ctl[0];
            }
            return null;
        }

        private void sendValueChanged(IDynControl idc)
        {
            m_parent.IsValueChanged = true;
        }

        /// <summary>
        /// One password is shared by all iSCSI rows. The new value is copied into every other iSCSI
        /// row of every recording, along with that row's LUN-info attribute.
        /// </summary>
        private void pwd_valueChanged(IDynControl idc)
        {
            m_parent.m_passwordModified = true;
            m_parent.IsValueChanged = true;
            if (LunInfoPassword != null)
            {
                LunInfoPassword.TargetIDynControl.SetAttribute(LunInfoPassword.AttributeName, pwd.ValueString);
            }
            //Update all Passwordfields within the UI
            foreach (StorageManager.RecData itemR in m_parent.Recordings)
            {
                foreach (StorageManager.Target itemT in StorageManager.IscsiTargets)
                {
                    TargetControlRow tempRow;
                    if (itemR.rows.TryGetValue(itemT, out tempRow))
                    {
                        // The source field is skipped by reference so it is not assigned its own
                        // value.
                        if (tempRow.pwd != null && (object)tempRow.pwd != (object)idc)
                        {
                            tempRow.pwd.ValueString = idc.ValueString;
                            if (tempRow.LunInfoPassword != null) { tempRow.LunInfoPassword.TargetIDynControl.SetAttribute(tempRow.LunInfoPassword.AttributeName, tempRow.pwd.ValueString); }
                        }
                    }
                }
            }
        }

        private void addr_valueChanged(IDynControl idc)
        {
            m_parent.IsValueChanged = true;
            if (idc.ValueString.Split('.').Length == 4) // only enable lun/edit if a complete (valid) IP was entered
            {
                if (LunInfoURL != null)
                {
                    LunInfoURL.TargetIDynControl.SetAttribute(LunInfoURL.AttributeName, idc.ValueString);
                }
                if (lun != null)
                {
                    lun.AlwaysDisabled = false;
                }
                if (edit != null)
                {
                    edit.AlwaysDisabled = false;
                }
                    m_parent.UpdateLayout(m_recording, StorageManager.RecordingTargetMode.Unchanged);
            }
        }

        private void edit_click(IDynControl idc)
        {
            // Local targets open the format/migrate prompt, the VRM target detaches the recording,
            // and iSCSI targets open the LUN picker.
            if (m_target.IsLocal) // handle the format descriptor
            {
                // Each device is searched for the first local descriptor whose second-SD flag
                // matches this target's type. Cancel skips writing for that device only, so the
                // next device is still prompted.
                foreach (DeviceStorageInfo info in m_parent.m_storageInfo.Values)
                {
                    StorageDescriptor[] descList = info.StorageList.Storage;

                    foreach (StorageDescriptor desc in descList)
                    {
                        if (desc.IsLocal && desc.IsSecondSD == (m_target.StrageType == StorageDescriptor.StorageType.SECOND_SD))
                        {
                            if (!StorageManagerHelper.HandleFormatting(desc, false, idc.Control))
                                break;
                            info.StorageList.WriteManagedStorageList(descList);
                            idc.SendAuditEvent(StorageManager.tr("Format medium"));
                            break;
                        }
                    }
                }
            }
            else if (m_target == StorageManager.Target.VRM)
            {
                m_parent.detachFromVRM(idc, m_recording);
            }
            else if (m_target.IsIscsi) // show iscsi target selection dialog
            {
                // The LUN used by the other iSCSI target preselects the picker when both point at
                // the same address. The index stays -1 without a match, but a match with
                // non-numeric LUN text gives 0, because TryParse outputs 0 on failure.
                int index = -1;
                var other = StorageManager.Target.iSCSI1;
                if (m_target == StorageManager.Target.iSCSI1) 
                {
                    other = StorageManager.Target.iSCSI2;
                }
                if (addr.ValueString == m_parent.Primary.rows[other].addr.ValueString)
                {
                    int.TryParse(m_parent.Primary.rows[other].lun.ValueString, out index);
                }
                else if (m_parent.Secondary != null && addr.ValueString == m_parent.Secondary.rows[other].addr.ValueString)
                {
                    int.TryParse(m_parent.Secondary.rows[other].lun.ValueString, out index);
                }

                IscsiLunSelector lunNrSelector = new IscsiLunSelector(lun, addr.ValueString, pwd.ValueString, index);
                lunNrSelector.Format = formatISCSI;
                lunNrSelector.ShowDialog();

                // A negative index means the dialog was aborted, leaving the LUN, the format flag
                // and the change state unchanged.
                if (lunNrSelector.SelectedIndex >= 0) // means abort, lun# user selected in lunidx
                {
                    
                        int selectedIndex = lunNrSelector.SelectedIndex;
                        // update iscsi meida info  ui
                        lun.ValueString = selectedIndex.ToString();
                        m_parent.IsValueChanged = true;
                        // The format choice is kept on the row so the next opening of the picker
                        // starts from it.
                        formatISCSI = lunNrSelector.Format;

                    
                }
            }
        }

        /// <summary>
        /// Hiding the row already redoes the layout through Visible. The failover box is then
        /// cleared, and the recording's checkboxes and the full layout are refreshed.
        /// </summary>
        private void delete_click(IDynControl idc)
        {
            TargetControlRow tcr = idc.Control.Tag as TargetControlRow;
            if (tcr != null)
            {
                tcr.Visible = false; // triggers m_parent.UpdateLayout()
                if (tcr.checkBox != null) { tcr.checkBox.ValueString = false.ToString(); }
                m_parent.IsValueChanged = true;
                m_parent.UpdateCheckbox(m_recording, true);
                m_parent.UpdateLayout();
            }
        }

        public override string ToString()
        {
            if (!addr.MultipleValue)
            {
                if (m_target.IsIscsi)
                {
                    return string.Format("{0}: {1} Lun: {2}", m_target.ToString(), addr.GuiValue, lun.GuiValue);
                }
                else
                {
                    return string.Format("{0}: {1}", m_target.ToString(), addr.GuiValue);
                }
            }
            return m_target.ToString();
        }
    }

}
