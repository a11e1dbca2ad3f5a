/*
 * Provides a single shared dialog for picking device types from the static DeviceTypes table and
 * for exporting listings of that table. The constructor fills a checkable list view with each
 * entry whose ID is above zero. It also builds static lookups by ID and by enum name, which
 * outlive any one dialog instance. The IDs box, the enums box and the row check marks mirror one
 * another: editing either box checks the matching rows and rewrites the other box, and checking a
 * row rewrites both boxes. The m_init flag is raised around every change the code makes itself, so
 * the change events it causes do not start another round of updates. Buttons copy and paste
 * through the clipboard, send a semicolon-separated device list or a run of unused IDs to the
 * output dialog, and fill the lower text box from the id.json reader or from the table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Devices;
using Britetec.VidosLite.ConfigManager.LayoutManagement;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Dialogs;

public class DeviceTypeListEditor : Form
{
    /// <summary>
    /// Created lazily by Instance and reset to null by CloseDeviceTypeListEditor, so the next
    /// Instance call builds a fresh form.
    /// </summary>
    private static          DeviceTypeListEditor                                                                    m_instance        = null;
    /// <summary>
    /// Set while CloseDeviceTypeListEditor runs, because Close raises FormClosed, whose handler
    /// calls CloseDeviceTypeListEditor again; the flag makes that nested call return at once.
    /// </summary>
    private static          bool                                                                                    m_closeDialogRunning = false;
    /// <summary>
    /// Static lookups filled by the first constructor and kept across instances; the two ID maps
    /// hold only IDs above zero, and for a repeated ID the first entry met is kept.
    /// </summary>
    private static readonly Dictionary<ushort, DeviceType>                                                          m_deviceTypeByID     = new Dictionary<ushort, DeviceType>();
    private static readonly Dictionary<ushort, DeviceTypeInfo>                                                      m_deviceTypeInfoByID = new Dictionary<ushort, DeviceTypeInfo>();
    /// <summary>
    /// Maps the enum name, exactly as ToString gives it, back to the DeviceType; the match is
    /// case-sensitive, so the enums box must use the names verbatim.
    /// </summary>
    private static readonly Dictionary<string, DeviceType>                                                        m_deviceTypeByEnumName = new Dictionary<string, DeviceType>();
    /// <summary>
    /// Per-instance map from a table entry to its list row, used to check the rows found by ID or
    /// by enum name.
    /// </summary>
    private readonly        Dictionary<DeviceTypeInfo, ListViewItem>                                              m_listViewItemByDevTypeInfo = new Dictionary<DeviceTypeInfo, ListViewItem>();
    private readonly IdJsonReader m_idJsonReader = new IdJsonReader();

    /// <summary>
    /// True while the code itself changes the boxes or the check marks; the TextChanged and
    /// ItemChecked handlers do nothing while it is set, which keeps the three views from updating
    /// each other in a loop.
    /// </summary>
    private bool m_init;

    private IContainer     components;
    private Label          m_labelIdList;
    private TextBox        m_textBoxIDs;
    private Button         m_buttonCopyIDs;
    private Button         m_buttonPasteIDs;
    private Button         m_buttonClose;
    private ListView       m_listViewDeviceTypes;
    private ColumnHeader   m_columnHeaderUIName;
    private ColumnHeader   m_columnHeaderEnum;
    private ColumnHeader   m_columnHeaderID;
    private Button         m_buttonFreeIDs;
    private Label          m_labelEnum;
    private TextBox        m_textBoxEnums;
    private Button         m_buttonClear;
    private Button         m_buttonPasteEnums;
    private Button         m_buttonCopyEnums;
    private CheckBox       m_checkBoxIDsHex;
    private Button         m_buttonCreateDeviceList;
    private Button         m_buttonAppendFromClipboard;
    private RichTextBox    m_richTextBoxSourceCode;
    private Button         m_ButtonCreateDeviceSummary;
    private Button         m_buttonShowDeviceTypes;
    private Label          m_labelIdJson;

    public static DeviceTypeListEditor Instance
    {
        get
        {
            if (m_instance == null)
            {
                m_instance = new DeviceTypeListEditor();
            }
            return m_instance;
        }
    }

    public DeviceTypeListEditor()
    {
        InitializeComponent();
        BackColor = ColorScheme.DialogBackgroundColor;
        m_init      = true;

        // Only entries with an ID above zero get a row. The row's Tag holds the entry, which
        // UpdateIDs and UpdateEnums read back, and the third column shows the ID as four hex
        // digits, so ID 26 appears as 0x001A.
        foreach (KeyValuePair<DeviceType, DeviceTypeInfo> item in DeviceTypes.DeviceTypeInfo)
        {
            if (item.Value.ID > 0u)
            {
                var listViewItem = new ListViewItem(item.Value.Name);
                listViewItem.Tag = item.Value;
                listViewItem.SubItems.Add(item.Key.ToString());
                listViewItem.SubItems.Add($"0x{item.Value.ID:X4}");
                m_listViewDeviceTypes.Items.Add(listViewItem);

                m_listViewItemByDevTypeInfo.Add(item.Value, listViewItem);
            }
        }

        // The static maps are filled only while the ID map is empty, so later instances reuse
        // them. A repeated ID is reported in an error box and that entry is left out of both ID
        // maps, although it still has a list row.
        if (m_deviceTypeByID.Count == 0)
        {
            foreach (KeyValuePair<DeviceType, DeviceTypeInfo> typeEntry in DeviceTypes.DeviceTypeInfo)
            {
                if (typeEntry.Value.ID > 0u)
                {
                    if (m_deviceTypeByID.ContainsKey(typeEntry.Value.ID))
                    {
                        TopMostMessageBox.Show($"DeviceType '{typeEntry.Value.Name}' contains id '{typeEntry.Value.ID}' that is already in use!",
                                               "Error",
                                               MessageBoxButtons.OK,
                                               MessageBoxIcon.Hand,
                                               null);
                    }
                    else
                    {
                        m_deviceTypeByID.Add(typeEntry.Value.ID, typeEntry.Key);
                        m_deviceTypeInfoByID.Add(typeEntry.Value.ID, typeEntry.Value);
                    }
                }
                // Enum names are added for every entry, including those with ID zero, so name
                // lookup can find entries that have no row; ContainsKey keeps a repeated name from
                // throwing.
                if (!m_deviceTypeByEnumName.ContainsKey(typeEntry.Key.ToString()))
                {
                    m_deviceTypeByEnumName.Add(typeEntry.Key.ToString(), typeEntry.Key);
                }
            }
        }

        m_init = false;
    }

    /// <summary>
    /// Reuses the open dialog if there is one and brings it to the front, rather than opening a
    /// second copy.
    /// </summary>
    public static void ShowDeviceTypeListEditor()
    {
        Instance.Show();
        Instance.Focus();
    }

    public static void CloseDeviceTypeListEditor()
    {
        if (m_closeDialogRunning)
        {
            return;
        }
        if (m_instance == null)
        {
            return;
        }
        // Dispose after Close releases the form's controls, and clearing m_instance afterwards
        // lets Instance create a new dialog.
        m_closeDialogRunning = true;
        m_instance.Close();
        m_instance.Dispose();
        m_instance           = null;
        m_closeDialogRunning = false;
    }

    /// <summary>
    /// Rebuilds the check marks from the IDs box. All rows are cleared first, then each
    /// comma-separated entry is trimmed, converted and its row checked and selected. Empty entries,
    /// such as those left by a trailing comma, are skipped. A zero result or an ID missing from the
    /// map shows an error box, and the loop moves on to the next entry. The method runs under
    /// m_init, so the ItemChecked events these changes raise are ignored.
    /// </summary>
    private void SelectDeviceTypesFromIDs()
    {
        m_init = true;
        foreach (ListViewItem item in m_listViewDeviceTypes.Items)
        {
            item.Checked  = false;
            item.Selected = false;
        }
        string[] entries = m_textBoxIDs.Text.Split([',']);
        if (entries.Length == 0)
        {
            m_init = false;
            return;
        }
        foreach (string entry in entries)
        {
            if (string.IsNullOrEmpty(entry))
            {
                continue;
            }
            // The 16 passed here matches the hex digits UpdateIDs writes; a result of 0 is treated
            // as an invalid entry.
            ushort id = GuardedConvert.ToUInt16(entry.Trim(), 16);
            if (id == 0)
            {
                TopMostMessageBox.Show($"Invalid ID: '{entry}'",
                                       "Error",
                                       MessageBoxButtons.OK,
                                       MessageBoxIcon.Hand,
                                       null);
                continue;
            }
            DeviceTypeInfo deviceTypeInfoByID = GetDeviceTypeInfoByID(id);
            if (deviceTypeInfoByID == null)
            {
                TopMostMessageBox.Show($"Unknown type: '{id}'",
                                       "Error",
                                       MessageBoxButtons.OK,
                                       MessageBoxIcon.Hand,
                                       null);
                continue;
            }
            ListViewItem value = null;
            if (m_listViewItemByDevTypeInfo.TryGetValue(deviceTypeInfoByID, out value) &&
                value != null)
            {
                value.Checked  = true;
                value.Selected = true;
            }
        }
        m_init = false;
    }

    private DeviceTypeInfo GetDeviceTypeInfoByID(ushort id)
    {
        DeviceTypeInfo value = null;
        if (m_deviceTypeInfoByID.TryGetValue(id, out value))
        {
            return value;
        }
        return null;
    }

    /// <summary>
    /// Works like SelectDeviceTypesFromIDs, but each trimmed entry is looked up as an enum name;
    /// unknown names show an error box and are skipped.
    /// </summary>
    private void SelectDeviceTypesFromEnums()
    {
        m_init = true;
        foreach (ListViewItem item in m_listViewDeviceTypes.Items)
        {
            item.Checked  = false;
            item.Selected = false;
        }
        string[] entries = m_textBoxEnums.Text.Split([',']);
        if (entries.Length == 0)
        {
            m_init = false;
            return;
        }
        foreach (string entry in entries)
        {
            if (string.IsNullOrEmpty(entry))
            {
                continue;
            }
            DeviceTypeInfo deviceTypeInfoByEnum = GetDeviceTypeInfoByEnum(entry.Trim());
            if (deviceTypeInfoByEnum == null)
            {
                TopMostMessageBox.Show($"Invalid Enum: '{entry}'",
                                       "Error",
                                       MessageBoxButtons.OK,
                                       MessageBoxIcon.Hand,
                                       null);
                continue;
            }
            ListViewItem value = null;
            if (m_listViewItemByDevTypeInfo.TryGetValue(deviceTypeInfoByEnum, out value) &&
                value != null)
            {
                value.Checked  = true;
                value.Selected = true;
            }
        }
        m_init = false;
    }

    /// <summary>
    /// Looks up in two steps: the name gives a DeviceType through the static name map, then that
    /// DeviceType gives its entry from DeviceTypes.DeviceTypeInfo. It returns null if either step
    /// finds nothing.
    /// </summary>
    private static DeviceTypeInfo GetDeviceTypeInfoByEnum(string enumString)
    {
        DeviceType value                              = default;
        if (!m_deviceTypeByEnumName.TryGetValue(enumString, out value))
        {
            return null;
        }
        if (DeviceTypes.DeviceTypeInfo.TryGetValue(value, out DeviceTypeInfo value2))
        {
            return value2;
        }
        return null;
    }

    /// <summary>
    /// Closing by the title bar and by the Close button both end here, so in either case the shared
    /// instance is disposed and cleared.
    /// </summary>
    private void DeviceTypeListEditor_FormClosed(object sender, FormClosedEventArgs e)
    {
        CloseDeviceTypeListEditor();
    }

    /// <summary>
    /// Typing in the IDs box checks the matching rows and then rewrites the enums box from them;
    /// the IDs box itself is left as typed.
    /// </summary>
    private void m_textBoxIDs_TextChanged(object sender, EventArgs e)
    {
        if (!m_init)
        {
            SelectDeviceTypesFromIDs();
            UpdateEnums();
        }
    }

    /// <summary>
    /// Mirrors the IDs handler: the rows follow the enums box, then the IDs box is rewritten.
    /// </summary>
    private void m_textBoxEnums_TextChanged(object sender, EventArgs e)
    {
        if (!m_init)
        {
            SelectDeviceTypesFromEnums();
            UpdateIDs();
        }
    }

    /// <summary>
    /// Checking or unchecking a row by hand rebuilds both boxes from the full set of checked rows.
    /// </summary>
    private void m_listViewDeviceTypes_ItemChecked(object sender, ItemCheckedEventArgs e)
    {
        if (!m_init)
        {
            UpdateIDs();
            UpdateEnums();
        }
    }

    /// <summary>
    /// Joins the IDs of the checked rows, in list order, with commas and no spaces. Each ID is
    /// written as four hex digits, with a 0x prefix when HEX is ticked, so IDs 26 and 416 give
    /// '001A,01A0' or '0x001A,0x01A0'. The HEX box has no change handler, so toggling it shows only
    /// at the next rebuild. m_init is raised around the assignment so that TextChanged does not
    /// parse the new text again.
    /// </summary>
    private void UpdateIDs()
    {
        var sb    = new StringBuilder();
        bool isHex = m_checkBoxIDsHex.Checked;

        foreach (ListViewItem item in m_listViewDeviceTypes.Items)
        {
            if (item.Checked)
            {
                var deviceTypeInfo = (DeviceTypeInfo)item.Tag;
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                if (isHex)
                {
                    sb.Append("0x");
                }
                sb.Append($"{deviceTypeInfo.ID:X4}");
            }
        }
        m_init          = true;
        m_textBoxIDs.Text = sb.ToString();
        m_init          = false;
    }

    /// <summary>
    /// Builds the comma-joined enum names of the checked rows in the same way and writes them under
    /// m_init, so TextChanged does not run.
    /// </summary>
    private void UpdateEnums()
    {
        var sb = new StringBuilder();
        foreach (ListViewItem item in m_listViewDeviceTypes.Items)
        {
            if (item.Checked)
            {
                var deviceTypeInfo = (DeviceTypeInfo)item.Tag;
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append(deviceTypeInfo.DeviceType.ToString());
            }
        }
        m_init             = true;
        m_textBoxEnums.Text = sb.ToString();
        m_init             = false;
    }

    private void m_buttonCopyIDs_Click(object sender, EventArgs e)
    {
        if (m_textBoxIDs.Text.Length != 0)
        {
            Clipboard.SetText(m_textBoxIDs.Text);
        }
    }

    /// <summary>
    /// Assigning the text fires TextChanged, which checks the pasted IDs and rewrites the enums
    /// box.
    /// </summary>
    private void m_buttonPasteIDs_Click(object sender, EventArgs e)
    {
        m_textBoxIDs.Text = Clipboard.GetText();
    }

    /// <summary>
    /// Adds the clipboard text to the IDs box after a comma. Nothing happens when the clipboard has
    /// no text or when the box already contains that text anywhere as a substring; for example,
    /// '1A' is refused when the box holds '001A'.
    /// </summary>
    private void m_buttonAppendFromClipboard_Click(object sender, EventArgs e)
    {
        string text = Clipboard.GetText();
        if (string.IsNullOrEmpty(text) || m_textBoxIDs.Text.Contains(text))
        {
            return;
        }
        if (m_textBoxIDs.Text.Length > 0)
        {
            var textBoxIDs = m_textBoxIDs;
            textBoxIDs.Text += "," + text;
        }
        else
        {
            m_textBoxIDs.Text = text;
        }
    }

    private void m_buttonPasteEnums_Click(object sender, EventArgs e)
    {
        m_textBoxEnums.Text = Clipboard.GetText();
    }

    private void m_buttonCopyEnums_Click(object sender, EventArgs e)
    {
        if (m_textBoxEnums.Text.Length != 0)
        {
            Clipboard.SetText(m_textBoxEnums.Text);
        }
    }

    /// <summary>
    /// Clears the check marks and both boxes under m_init, so none of the handlers refill what is
    /// being emptied.
    /// </summary>
    private void m_buttonClear_Click(object sender, EventArgs e)
    {
        m_init = true;
        foreach (ListViewItem item in m_listViewDeviceTypes.Items)
        {
            item.Checked = false;
        }
        m_textBoxIDs.Text   = "";
        m_textBoxEnums.Text = "";
        m_init              = false;
    }

    private void m_buttonCreateDeviceList_Click(object sender, EventArgs e)
    {
        CreateDeviceList();
    }

    /// <summary>
    /// Writes one semicolon-separated line per table entry, including entries with ID zero that
    /// have no row. The name fills both name columns, the enum value is also given as eight hex
    /// digits, and protocol flags are separated by spaces. For RcpPlus entries the hardware ID is
    /// written as two hex digits. The variant column lists, as 16-digit hex, every key under that
    /// hardware ID in DeviceTypeByHidPidVid whose value is this entry's type. The text goes to the
    /// cleared Output tab through CmLog.Log and is also copied to the clipboard.
    /// </summary>
    private void CreateDeviceList()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.AppendLine("ID;GUI name;Database name;Enum;Enum hex;Protocol;RCPP HW ID;RCPP variant IDs");
        foreach (KeyValuePair<DeviceType, DeviceTypeInfo> item in DeviceTypes.DeviceTypeInfo)
        {
            string protocols = EnumTools.GetStringSetFlagsFromIntEnumValue<DTProtocol>(item.Value.Protocol, ' ');
            string hwId = "";
            string variantIds = "";
            if ((item.Value.Protocol & DTProtocol.RcpPlus) == DTProtocol.RcpPlus)
            {
                Dictionary<ulong, DeviceType> value = null;
                hwId = $"0x{item.Value.RcppHwId:X2}";
                if (DeviceTypes.DeviceTypeByHidPidVid.TryGetValue(item.Value.RcppHwId, out value))
                {
                    var stringBuilder2 = new StringBuilder();
                    foreach (KeyValuePair<ulong, DeviceType> variantEntry in value)
                    {
                        if (variantEntry.Value == item.Key)
                        {
                            if (stringBuilder2.Length > 0)
                            {
                                stringBuilder2.Append(" ");
                            }
                            stringBuilder2.Append($"0x{variantEntry.Key:X16}");
                        }
                    }
                    variantIds = stringBuilder2.ToString();
                }
            }
            stringBuilder.AppendLine($"{item.Value.ID};{item.Value.Name};{item.Value.Name};{item.Key};0x{(uint)item.Key:X8};{protocols};{hwId};{variantIds}");
        }
        OutputDialog.ShowOutputDialog();
        OutputDialog.SelectTab(OutputDialog.DestinationEn.Output);
        OutputDialog.ClearText(OutputDialog.DestinationEn.Output);
        CmLog.Log(stringBuilder.ToString());
        Clipboard.SetText(stringBuilder.ToString());
    }

    /// <summary>
    /// Walks IDs upward from 1 and lists, in decimal, the first ten that are not in the static ID
    /// map. With 1, 2 and 4 taken, it prints 'Free IDs: 3, 5, 6, 7, 8, 9, 10, 11, 12, 13'.
    /// </summary>
    private void m_buttonFreeIDs_Click(object sender, EventArgs e)
    {
        var    stringBuilder = new StringBuilder();
        int    count           = 0;
        ushort id          = 1;
        while (true)
        {
            if (!m_deviceTypeByID.ContainsKey(id))
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(id.ToString());
                count++;
                if (count >= 10)
                {
                    break;
                }
            }
            id++;
        }
        OutputDialog.ShowOutputDialog();
        OutputDialog.SelectTab(OutputDialog.DestinationEn.Output);
        OutputDialog.ClearText(OutputDialog.DestinationEn.Output);
        CmLog.Log("Free IDs: " + stringBuilder.ToString());
    }

    /// <summary>
    /// When the reader did not open, the error text from OpenIdJsonReder is left in place.
    /// </summary>
    private void m_ButtonCreateDeviceSummary_Click(object sender, EventArgs e)
    {
        if (!OpenIdJsonReder())
        {
            return;
        }
        m_richTextBoxSourceCode.Text = m_idJsonReader.CreateDeviceSummary();
    }

    /// <summary>
    /// Opens the id.json reader on every call and reports failure in the lower text box; it returns
    /// the reader's IsDbOpen after the attempt.
    /// </summary>
    private bool OpenIdJsonReder()
    {
        m_idJsonReader.Open();
        if (!m_idJsonReader.IsDbOpen)
        {
            m_richTextBoxSourceCode.Text = "Error open file";
        }
        return m_idJsonReader.IsDbOpen;
    }

    private void m_buttonShowDeviceTypes_Click(object sender, EventArgs e)
    {
        ShowDeviceTypes();
    }

    /// <summary>
    /// Lists only entries whose type scheme is RcppDeviceIDjson, in fixed-width columns padded to
    /// 15, 20, 20, 38, 7 and 20 characters. The variant ID is the low eight bits of the enum value,
    /// so a value of 0x00012305 shows 5.
    /// </summary>
    private void ShowDeviceTypes()
    {
        var stringBuilder = new StringBuilder();
        stringBuilder.Append($"{"Platform",-15}{"DeviceClass",-20}{"Project",-20}{"Name",-38}{"P-ID",-7}{"V-ID\n",-20}\n");
        foreach (KeyValuePair<DeviceType, DeviceTypeInfo> item in DeviceTypes.DeviceTypeInfo)
        {
            if (item.Value.TypeScheme == TypeSchemeEn.RcppDeviceIDjson)
            {
                int variantId = (int)item.Key & 0xFF;
                stringBuilder.Append($"{item.Value.Platform,-15}{item.Value.DeviceClass,-20}{item.Value.ProjectCodeName,-20}{item.Value.Name,-38}{item.Value.ProductID,-7}{variantId,-20}\n");
            }
        }
        m_richTextBoxSourceCode.Text = stringBuilder.ToString();
    }

    private void m_buttonClose_Click(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Disposes the designer components before the base form.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Builds and places the controls and wires every handler; FormClosed is wired here, which
    /// routes every close through CloseDeviceTypeListEditor.
    /// </summary>
    private void InitializeComponent()
    {
        var resources = new ComponentResourceManager(typeof(DeviceTypeListEditor));
        m_labelIdList               = new Label();
        m_textBoxIDs                = new TextBox();
        m_buttonCopyIDs             = new Button();
        m_buttonPasteIDs            = new Button();
        m_buttonClose               = new Button();
        m_listViewDeviceTypes       = new ListView();
        m_columnHeaderUIName        = new ColumnHeader();
        m_columnHeaderEnum          = new ColumnHeader();
        m_columnHeaderID            = new ColumnHeader();
        m_buttonFreeIDs             = new Button();
        m_labelEnum                 = new Label();
        m_textBoxEnums              = new TextBox();
        m_buttonClear               = new Button();
        m_buttonPasteEnums          = new Button();
        m_buttonCopyEnums           = new Button();
        m_checkBoxIDsHex            = new CheckBox();
        m_buttonCreateDeviceList    = new Button();
        m_buttonAppendFromClipboard = new Button();
        m_richTextBoxSourceCode     = new RichTextBox();
        m_ButtonCreateDeviceSummary = new Button();
        m_buttonShowDeviceTypes     = new Button();
        m_labelIdJson               = new Label();
        SuspendLayout();

        m_labelIdList.AutoSize = true;
        m_labelIdList.Location = new Point(18, 29);
        m_labelIdList.Margin   = new Padding(4, 0, 4, 0);
        m_labelIdList.Name     = "m_labelIdList";
        m_labelIdList.Size     = new Size(34, 20);
        m_labelIdList.TabIndex = 0;
        m_labelIdList.Text     = "IDs";

        m_textBoxIDs.Location     = new Point(94, 25);
        m_textBoxIDs.Margin       = new Padding(4, 5, 4, 5);
        m_textBoxIDs.Name         = "m_textBoxIDs";
        m_textBoxIDs.Size         = new Size(1123, 26);
        m_textBoxIDs.TabIndex     = 1;
        m_textBoxIDs.TextChanged += m_textBoxIDs_TextChanged;

        m_buttonCopyIDs.Location                = new Point(1446, 22);
        m_buttonCopyIDs.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonCopyIDs.Name                    = "m_buttonCopyIDs";
        m_buttonCopyIDs.Size                    = new Size(112, 35);
        m_buttonCopyIDs.TabIndex                = 3;
        m_buttonCopyIDs.Text                    = "Copy";
        m_buttonCopyIDs.UseVisualStyleBackColor = true;
        m_buttonCopyIDs.Click                  += m_buttonCopyIDs_Click;

        m_buttonPasteIDs.Location                = new Point(1324, 22);
        m_buttonPasteIDs.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonPasteIDs.Name                    = "m_buttonPasteIDs";
        m_buttonPasteIDs.Size                    = new Size(112, 35);
        m_buttonPasteIDs.TabIndex                = 4;
        m_buttonPasteIDs.Text                    = "Paste";
        m_buttonPasteIDs.UseVisualStyleBackColor = true;
        m_buttonPasteIDs.Click                  += m_buttonPasteIDs_Click;

        m_buttonClose.Location                = new Point(1634, 1111);
        m_buttonClose.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonClose.Name                    = "m_buttonClose";
        m_buttonClose.Size                    = new Size(112, 35);
        m_buttonClose.TabIndex                = 5;
        m_buttonClose.Text                    = "Close";
        m_buttonClose.UseVisualStyleBackColor = true;
        m_buttonClose.Click                  += m_buttonClose_Click;

        m_listViewDeviceTypes.CheckBoxes = true;
        m_listViewDeviceTypes.Columns.AddRange(new ColumnHeader[] { m_columnHeaderUIName, m_columnHeaderEnum, m_columnHeaderID });
        m_listViewDeviceTypes.FullRowSelect                    = true;
        m_listViewDeviceTypes.HideSelection                    = false;
        m_listViewDeviceTypes.Location                         = new Point(94, 134);
        m_listViewDeviceTypes.Margin                           = new Padding(4, 5, 4, 5);
        m_listViewDeviceTypes.Name                             = "m_listViewDeviceTypes";
        m_listViewDeviceTypes.Size                             = new Size(1123, 416);
        m_listViewDeviceTypes.TabIndex                         = 6;
        m_listViewDeviceTypes.UseCompatibleStateImageBehavior = false;
        m_listViewDeviceTypes.View                             = View.Details;
        m_listViewDeviceTypes.ItemChecked                     += m_listViewDeviceTypes_ItemChecked;

        m_columnHeaderUIName.Text  = "GUI Name";
        m_columnHeaderUIName.Width = 484;

        m_columnHeaderEnum.Text  = "Enum";
        m_columnHeaderEnum.Width = 507;

        m_columnHeaderID.Text  = "ID";
        m_columnHeaderID.Width = 79;

        m_buttonFreeIDs.Location                = new Point(1568, 220);
        m_buttonFreeIDs.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonFreeIDs.Name                    = "m_buttonFreeIDs";
        m_buttonFreeIDs.Size                    = new Size(178, 35);
        m_buttonFreeIDs.TabIndex                = 7;
        m_buttonFreeIDs.Text                    = "Get free ID's";
        m_buttonFreeIDs.UseVisualStyleBackColor = true;
        m_buttonFreeIDs.Click                  += m_buttonFreeIDs_Click;

        m_labelEnum.AutoSize = true;
        m_labelEnum.Location = new Point(18, 82);
        m_labelEnum.Margin   = new Padding(4, 0, 4, 0);
        m_labelEnum.Name     = "m_labelEnum";
        m_labelEnum.Size     = new Size(59, 20);
        m_labelEnum.TabIndex = 8;
        m_labelEnum.Text     = "Enums";

        m_textBoxEnums.Location     = new Point(94, 77);
        m_textBoxEnums.Margin       = new Padding(4, 5, 4, 5);
        m_textBoxEnums.Name         = "m_textBoxEnums";
        m_textBoxEnums.Size         = new Size(1123, 26);
        m_textBoxEnums.TabIndex     = 9;
        m_textBoxEnums.TextChanged += m_textBoxEnums_TextChanged;

        m_buttonClear.Location                = new Point(1568, 131);
        m_buttonClear.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonClear.Name                    = "m_buttonClear";
        m_buttonClear.Size                    = new Size(178, 35);
        m_buttonClear.TabIndex                = 10;
        m_buttonClear.Text                    = "Clear";
        m_buttonClear.UseVisualStyleBackColor = true;
        m_buttonClear.Click                  += m_buttonClear_Click;

        m_buttonPasteEnums.Location                = new Point(1324, 74);
        m_buttonPasteEnums.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonPasteEnums.Name                    = "m_buttonPasteEnums";
        m_buttonPasteEnums.Size                    = new Size(112, 35);
        m_buttonPasteEnums.TabIndex                = 11;
        m_buttonPasteEnums.Text                    = "Paste";
        m_buttonPasteEnums.UseVisualStyleBackColor = true;
        m_buttonPasteEnums.Click                  += m_buttonPasteEnums_Click;

        m_buttonCopyEnums.Location                = new Point(1446, 72);
        m_buttonCopyEnums.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonCopyEnums.Name                    = "m_buttonCopyEnums";
        m_buttonCopyEnums.Size                    = new Size(112, 35);
        m_buttonCopyEnums.TabIndex                = 12;
        m_buttonCopyEnums.Text                    = "Copy";
        m_buttonCopyEnums.UseVisualStyleBackColor = true;
        m_buttonCopyEnums.Click                  += m_buttonCopyEnums_Click;

        m_checkBoxIDsHex.AutoSize                = true;
        m_checkBoxIDsHex.Location                = new Point(1228, 28);
        m_checkBoxIDsHex.Margin                  = new Padding(4, 5, 4, 5);
        m_checkBoxIDsHex.Name                    = "m_checkBoxIDsHex";
        m_checkBoxIDsHex.Size                    = new Size(69, 24);
        m_checkBoxIDsHex.TabIndex                = 13;
        m_checkBoxIDsHex.Text                    = "HEX";
        m_checkBoxIDsHex.UseVisualStyleBackColor = true;

        m_buttonCreateDeviceList.Location                = new Point(1568, 175);
        m_buttonCreateDeviceList.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonCreateDeviceList.Name                    = "m_buttonCreateDeviceList";
        m_buttonCreateDeviceList.Size                    = new Size(178, 35);
        m_buttonCreateDeviceList.TabIndex                = 14;
        m_buttonCreateDeviceList.Text                    = "Create device list...";
        m_buttonCreateDeviceList.UseVisualStyleBackColor = true;
        m_buttonCreateDeviceList.Click                  += m_buttonCreateDeviceList_Click;

        m_buttonAppendFromClipboard.Location                = new Point(1568, 22);
        m_buttonAppendFromClipboard.Margin                  = new Padding(4, 5, 4, 5);
        m_buttonAppendFromClipboard.Name                    = "m_buttonAppendFromClipboard";
        m_buttonAppendFromClipboard.Size                    = new Size(178, 35);
        m_buttonAppendFromClipboard.TabIndex                = 15;
        m_buttonAppendFromClipboard.Text                    = "Append";
        m_buttonAppendFromClipboard.UseVisualStyleBackColor = true;
        m_buttonAppendFromClipboard.Click                  += m_buttonAppendFromClipboard_Click;

        m_richTextBoxSourceCode.Font     = new Font("Consolas", 8F, FontStyle.Regular, GraphicsUnit.Point, 0);
        m_richTextBoxSourceCode.Location = new Point(94, 639);
        m_richTextBoxSourceCode.Name     = "m_richTextBoxSourceCode";
        m_richTextBoxSourceCode.Size     = new Size(1504, 507);
        m_richTextBoxSourceCode.TabIndex = 16;
        m_richTextBoxSourceCode.Text     = "";
        m_richTextBoxSourceCode.WordWrap = false;

        m_ButtonCreateDeviceSummary.Location                = new Point(172, 587);
        m_ButtonCreateDeviceSummary.Name                    = "m_ButtonCreateDeviceSummary";
        m_ButtonCreateDeviceSummary.Size                    = new Size(217, 35);
        m_ButtonCreateDeviceSummary.TabIndex                = 21;
        m_ButtonCreateDeviceSummary.Text                    = "Create device summary";
        m_ButtonCreateDeviceSummary.UseVisualStyleBackColor = true;
        m_ButtonCreateDeviceSummary.Click                  += m_ButtonCreateDeviceSummary_Click;

        m_buttonShowDeviceTypes.Location                = new Point(395, 587);
        m_buttonShowDeviceTypes.Name                    = "m_buttonShowDeviceTypes";
        m_buttonShowDeviceTypes.Size                    = new Size(251, 35);
        m_buttonShowDeviceTypes.TabIndex                = 22;
        m_buttonShowDeviceTypes.Text                    = "Show device types";
        m_buttonShowDeviceTypes.UseVisualStyleBackColor = true;
        m_buttonShowDeviceTypes.Click                  += m_buttonShowDeviceTypes_Click;

        m_labelIdJson.AutoSize = true;
        m_labelIdJson.Location = new Point(90, 594);
        m_labelIdJson.Name     = "m_labelIdJson";
        m_labelIdJson.Size     = new Size(54, 20);
        m_labelIdJson.TabIndex = 23;
        m_labelIdJson.Text     = "id.json";

        AutoScaleDimensions = new SizeF(9F, 20F);
        AutoScaleMode       = AutoScaleMode.Font;
        ClientSize          = new Size(1764, 1160);
        Controls.Add(m_labelIdJson);
        Controls.Add(m_buttonShowDeviceTypes);
        Controls.Add(m_ButtonCreateDeviceSummary);
        Controls.Add(m_richTextBoxSourceCode);
        Controls.Add(m_buttonAppendFromClipboard);
        Controls.Add(m_buttonCreateDeviceList);
        Controls.Add(m_checkBoxIDsHex);
        Controls.Add(m_buttonCopyEnums);
        Controls.Add(m_buttonPasteEnums);
        Controls.Add(m_buttonClear);
        Controls.Add(m_textBoxEnums);
        Controls.Add(m_labelEnum);
        Controls.Add(m_buttonFreeIDs);
        Controls.Add(m_listViewDeviceTypes);
        Controls.Add(m_buttonClose);
        Controls.Add(m_buttonPasteIDs);
        Controls.Add(m_buttonCopyIDs);
        Controls.Add(m_textBoxIDs);
        Controls.Add(m_labelIdList);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        Icon            = (Icon)resources.GetObject("$this.Icon");
        Margin          = new Padding(4, 5, 4, 5);
        MaximizeBox     = false;
        Name            = "DeviceTypeListEditor";
        StartPosition   = FormStartPosition.CenterScreen;
        Text            = "Device Type List Editor";
        FormClosed     += DeviceTypeListEditor_FormClosed;
        ResumeLayout(false);
        PerformLayout();
    }
}
