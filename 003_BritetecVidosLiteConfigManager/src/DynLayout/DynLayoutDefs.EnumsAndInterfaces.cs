using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Collections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Controls.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxControlNS;
using Britetec.VidosLite.ConfigManager.DynLayout.DynGroupBoxNS;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public enum ConfigType
    {
        Unknown,
        Forms,
        Web
    }

    /// <summary>
    /// Lowercase member names, so parsing type strings by name is case-sensitive unless the caller
    /// ignores case.
    /// </summary>
    public enum WebControlType
    {
        unknown = 0,
        text = 1,
        number = 2,
        choice = 3,
        boolean = 4,
        action = 5,
        collection = 6,
        resource = 7,
        video = 8,
        scheduler = 9,
        svg = 10,
        onoff = 11,
        group = 12
    }

    /// <summary>
    /// Every control in a .cfm file is able to show different message levels. This enum defines the importance of 
    /// those. 
    /// </summary>
    public enum ControlState
    {
        /// <summary>
        /// Freeze starts at 1, so a default (zero) ControlState matches no member.
        /// </summary>
        Freeze = 1,
        Idle = 2,
        Error = 3,
        Loading = 4,
        Loaded = 5,
        Changed = 6,
        Saving = 7,
        ReadOnly = 8,
        Locked = 9,
    }

    /// <summary>
    /// Bit flags; combine with | and test with HasFlag or a mask. oid is written in hex but
    /// continues the power-of-two sequence (0x4000 = 16384).
    /// </summary>
    [Flags]
    public enum ContentType
    {
        host = 1,
        ipv4 = 2,
        ipv6 = 4,
        email = 8,
        rgb = 16,
        cert = 32,
        xml = 64,
        userpwd = 128,
        numeric = 256,
        countrycode = 512,
        empty = 1024,
        topicprefix = 2048,
        wildcarditems = 4096,
        numberrange = 8192,
        oid = 0x4000
    }

    [Flags]
    public enum ControlFlags
    {
        /// <summary>
        /// Bit 0x2 is not assigned, so the flags are not contiguous.
        /// </summary>
        WriteOnly = 0x00000001,
        Highlight = 0x00000004,
        BackgroundSaving = 0x00000008
    };

    // Categories for DevCenter
    public enum DCCategoryID : uint
    {
        /// <summary>
        /// The underlying type is uint, so casts from signed values must not be negative.
        /// </summary>
        None = 0,
        VCA = 1,
        PrivacyMasks = 2,
        LiveVideo = 3,
    }

    [Flags]
    public enum DCProperties : uint
    {
        /// <summary>
        /// Bit flags whose values are not in ascending order; 4194304 is bit 22.
        /// </summary>
        SelfManagedAudit = 16,
        UserPrivileges = 8,
        CoverGroupOnError = 4194304,
        ValueString = 2,
        NeedsOwnTable = 1,
    }

    [Flags]
    public enum DCUserPrivileges : uint
    {
        /// <summary>
        /// Combinable privilege bits, e.g. ReadSettings | LiveVideo = 5.
        /// </summary>
        ReadSettings = 1U,
        EditSettings = 2U,
        LiveVideo = 4U,
        LiveVideoFreeze = 8U,
    }

    [Flags]
    public enum LoadXmlFilesParams
    {
        DeviceConfig = 1,
        StorageConfig = 2,
        SystemConfig = 4,
        /// <summary>
        /// All = 7, the union of the three single flags; new flags must be added to it by hand.
        /// </summary>
        All = DeviceConfig | StorageConfig | SystemConfig
    }

    /// <summary>
    /// Indicates the group of pages wich will be save or reset by a SaveOrResetPages method. 
    /// </summary>
    public enum PageGroupMode
    {
        SelectedPage,
        AllPages
    }

    // Used by Indicator control to define icon infos 
    public enum IndicatorTypeEn
    {
        Large,
        LargeWithIcons,
        Small,
    }

    [Flags]
    public enum TaskState
    {
        /// <summary>
        /// Flags, so a task may hold several states at once, e.g. Finished | OperationSuccess = 48;
        /// use AppendTaskState to add one and SetTaskState to replace them all.
        /// </summary>
        Created = 1,
        Inited = 2,
        SendingReq = 4,
        WaitingForResp = 8,
        Finished = 16,
        OperationSuccess = 32,
        OperationFailed = 64,
        Canceled = 128,
        Disposed = 256
    }

    public enum PageState
    {
        Idle,
        Loading,
        Loaded,
        Error,
        Saving
    }

    public enum TaskType
    {
        /// <summary>
        /// Value 1 is unused; numeric values may be compared or stored, so existing numbers must
        /// stay fixed.
        /// </summary>
        LoadValues = 0,
        SaveValues = 2,
        ResetValues = 3,
        Action = 4,
        SetValues = 5,
        SetValuesCc = 6,
        Unknown = 128
    }

    [Flags]
    public enum CharSetMask : byte
    {
        /// <summary>
        /// ALL = 0xFF sets every bit, including bits that have no named member.
        /// </summary>
        NONE = 0x00,
        LATIN = 0x01,
        SYMBOLS = 0x02,
        ALL = 0xFF
    }

    public enum TreeEn
    {
        Left,
        Right
    }

    public enum ValueChangedAction
    {
        Changed,
        Added,
        Removed,
        TextChanged,
        None
    }

    public enum InfoLineIcon
    {
        None,
        Asterix,
        Error,
        Exclamation,
        Information,
        Question,
        Stop,
        Warning,
        Help,
        Ok,
        Wrench,
    }

    /// <summary>
    /// The numeric values are explicit, so they must stay stable wherever they are stored or
    /// compared.
    /// </summary>
    public enum DynAlignStyles
    {
        None = 0,
        Left = 1,
        Right = 2,
        Center = 3,
        Fill = 4,
        HFill = 5,
        RightFromCenter = 6,
        Absolute = 7
    }

    #region event handlers
    public delegate void ValueChangedEvent(IDynControl idc);

    public delegate void ControlIDAssigned(string newID);

    public delegate void ButtonClickedEvent(IDynControl idc);

    public delegate void ButtonCheckedEvent(string id);

    public delegate void BeginLoadValuesEvent();

    public delegate void EndLoadValuesEvent();

    public delegate void ButtonSetEnabledChangedEvent(bool enabled);

    public delegate void RequireSaveEvent();

    public delegate void TabIndexChangedEvent(object sender);

    public delegate void InvalidCharsHandler(int errors, string txt);
    #endregion
    /// <summary>
    /// Holds all needed attributes which are set in .cfm xml file for the a control.
    /// </summary>
    public interface Attributes : IReadOnlyDictionary<string, string>
    {
        bool Get(string key, bool def);
    }

    public interface IAttributesGetter : Attributes
    {
        string Get(string key);
        bool Contains(string key);
    }

    public interface IAttributes
    {
        void SetAttribute(string key, string val);
        void SetAttributes(Attributes attributes);
    }

    public interface IDynControlFactory
    {
        /// <summary>
        /// Asks the control whether it can create a control with the provided xPath.
        /// </summary>
        /// <param name="xPath">XPath location where the possible control is expected.</param>
        bool CanCreate(string xPath);
        bool CanRemove(string id);
        /// <summary>
        /// Accepts a variable number of string parameters; an empty call passes an empty array, not
        /// null.
        /// </summary>
        int Factory(params string[] factoryParam);
        List<IDynControl> FactoryFromXML(params string[] xmlNodes);
        bool HasDynamicContent();
    }

    public interface IDynIndexControl : IDynControl, IAttributes
    {
        event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;
        int IdIndex { get; }
    }

    public interface IDynControl : IAttributes
    {
        event DynLayoutDefs.ChangedDelegate changed;
        event DynLayoutDefs.ValueChangedDelegate valueChanged;

        ClassInfo ClassInfo { get; }
        DynControlInstanceInfo Info { get; }

        /// <summary>
        /// The concrete control instance.
        /// </summary>
        Control Control { get; }

        /// <summary>
        /// The base control instance
        /// </summary>
        Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl IControl { get; }

        object ControlObject { get; }

        // Property is set if the control belongs to a DynList control or an IndexTab.
        /// if there is a parent control where this one is a member of
        /// </summary>
        IDynControl ParentControl { get; set; }

        /// <summary>
        /// this control is part of an index control e.g. ECC Panorama alarm settings
        /// </summary>
        IDynIndexControl IndexCtrl { get; set; }

        // state of the control
        ControlState State { get; }

        /// <summary>
        /// Every GetValue or SetValue call should pair an increment with a decrement, or the count
        /// never returns to zero.
        /// </summary>
        bool ReadWriteError { get; }

        bool MultipleValue { get; set; }

        bool IsValueChanged { get; set; }

        /// <summary>
        /// Returns the value of the ID_VALUE attribute.
        /// </summary>
        string ValueString { get; set; }
        string GuiValue { get; set; }

        string CsvValue { get; set; }

        StatusInfo Status { get; }

        IEnumerable<StatusInfo> StatusMessages { get; }

        /// <summary>
        /// Specifies the number of GetValue() or SetValue() methods which are called but have not returned yet.
        /// </summary>
        [Description("Specifies the number of GetValue() or SetValue() methods which are called but have not returned yet.")]
        int RequestCount { get; set; }

        /// <summary>
        /// Interface to cover buttons and groups of the control
        /// </summary>
        ICoverInfo CoverInfo { get; }

        string DefaultValue { get; }

        DisableConditionEnum DisableCondition { get; set; }

        bool AlwaysDisabled { get; set; }

        // Control Attributes
        bool ReadOnly { get; set; }
        bool Visible { get; set; }

        bool IsIndexControl { get; }

        uint sID { get; set; }

        [Obsolete]
        bool NeedReset { get; }

        DynAlignStyles AlignStyle { get; }

        /// <summary>
        /// attribute: ReadPriority
        /// conditional load control values: 0=low priority, 1=middle priority, 2=high priority on Firstshow, 3=high priority on FirstActivate
        /// </summary>
        int ReadPriority { get; }

        /// <summary>
        /// Defines the "TargetMode" attribute. Value can be UseHdValue, UseDeviceValue, LoadHdValue or LoadDeviceValue
        /// </summary>
        TargetMode TargetMode { get; set; }

        /// <summary>
        /// Instantiate and return a new IDynControl object, called in context menu actions
        /// </summary>
        /// <param name="type"></param>
        /// <param name="attributes"></param>
        /// <returns></returns>
        IDynControl Clone(ConfigType type, Attributes attributes = null);

        string ToolTipText { get; set; }

        Padding DefaultMargin { get; }

        bool IsCmSlave { get; }
        string CmCMD { get; set; }
        bool UnexpectedValueCheck { get; set; }
        bool SupportAutoSave { get; }

        /// <summary>
        /// Used by the configuration manager
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        void Set(string key, object val);

        /// <summary>
        /// Used by the configuration manager
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        object Get(string key);

        /// <summary>
        /// Called by parent control group to load one value, either directly 
        /// or via a GetValue event to the configuration manager.
        /// </summary>
        void LoadValues();

        /// <summary>
        /// Called by parent control group a new value should be written
        /// to the device, either directly or by a SetValue event to the
        /// configuration manager.
        /// </summary>
        void SaveValues();

        /// <summary>
        /// Resets the values of the control, even without a correct value
        /// as long as NeedReset is true.
        /// </summary>
        void Reset();

        /// <summary>
        /// Freezes or unfreezes the control. The control does only disable all
        /// the contained control but adjusts the current state of the control.
        /// </summary>
        /// <param name="on">True for freeze, false for unfreeze.</param>
        void Freeze(bool on);

        /// <summary>
        /// Used by the configuration manager indicates that the contructor is over and Сontrol values loading can begin.
        /// </summary>
        void FinishControlCreation();

        /// <summary>
        /// Used by the configuration manager
        /// </summary>
        /// <param name="id"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        void AddValue(string id, object val, ValueOptions vo = null);

        /// <summary>
        /// Uded by in the configuration manager
        /// </summary>
        /// <param name="id"></param>
        /// <param name="val"></param>
        /// <param name="vo"></param>
        void ValueResponse(string id, object val, ValueOptions vo);

        /// <summary>
        /// Does simple cleanup before GC
        /// </summary>
        void Dispose();

        // value checks

        /// <summary>
        /// Checks if the value is valid, at the moment only IP addresses are checked.
        /// </summary>
        /// <returns>. </returns>
        bool IsValidData();

        /// <summary>
        /// Locks control to be unchangeable because of misconfiguration e.g. MPEG over TCP has to be set
        /// but the preferred device doesn't support that. Status message contains reason for disabling the control(s)
        /// </summary>
        /// <param name="msg"></param>
        void LockControl(string msg);

        /// <summary>
        /// is called by a parent control for all those controls hold in XML tag CheckValidValues
        /// </summary>
        void AddErrorMessage(string msg);

        void AppendErrorStatusMessage(System.Text.StringBuilder sb, string ingroup);
        void SetStatus(ControlStatus category, string message, string longMessage = null);

        /// <summary>
        /// sets a status message for the control cat represents the category of the message
        /// t is the message to write 
        /// </summary>
        void SetStatus(StatusInfo message, bool enable = true);

        void SetStatus(IEnumerable<StatusInfo> statusMessages);

        void ClearStatus(StatusInfo message);

        void ClearStatus(ControlStatus cat = ControlStatus.Any);
        void SendEventValueReceived();
        void SendEventValueSaved();
        void SendAuditEvent(string guiValue, string deviceValue = null, IIoTarget target = null, string label = null);
        /// <summary>
        /// parameters defaults to null; implementations must handle null as well as an empty array.
        /// </summary>
        ExecuteGeneratedMethodResult ExecuteScript(Methods method, object[] parameters = null);
        ValueOptions GetValueOptions(object tag = null);
        ValueOptions GetValueOptions(Device.ValueResponseEvent ownResponse, object tag = null);
    }

    public interface IDynControlDeselecting
    {
        void OnDeselecting();
    }

    /// <summary>
    /// DynControls generally uses a base class TableLayoutPanel to allow adding more controls or even other dynamic ones.
    /// Because TableLayoutPanel is available on several places this interface can be used to catch incoming TableLayoutPanel events.
    /// </summary>
    public interface ITable
    {
        int RowCount { get; set; }
        int ColumnCount { get; set; }

        bool HeaderVisible { set; }

        void AddControl(int col, int row, IDynControl iDynControl, int columnSpan = 1, int rowSpan = 1);
        void SetAttribute(string key, string val);
        string GetHeaderText(IDynControl control);
    }

    public interface ITableControl : ITable
    {
        string HeaderVM { get; }

        /// <summary>
        /// Unfortunately the TableLayoutPanel events don't support the visible property.
        /// Hides the row if visible is false.
        /// </summary>
        /// <param name="visible"></param>
        /// <param name="row"></param>
        void SetRowVisible(bool visible, int row);

        /// <summary>
        /// Unfortunately the TableLayoutPanel events don't support the visible property.
        /// Hides the column if visible is false.
        /// </summary>
        /// <param name="visible"></param>
        /// <param name="column"></param>
        void SetColumnVisible(bool visible, int column);
    }

    /// <summary>
    /// A stateChanged handler receives the relay itself, so one handler can serve several relays.
    /// </summary>
    public delegate void StateChangedEvent(IRelay relay, bool _on);
    public interface IRelay
    {
        event StateChangedEvent stateChanged;
        int ID { get; set; }
        IImageButton ImageButton { get; set; }
        void ImageButton_checkedChanged(bool _checked);
        IControl Label { get; set; }
        int StateToReceive { get; set; }
        int NameToReceive { get; set; }
        bool State { get; set; }
        bool Error { set; }

        void SetOn(IDevice device, bool on);

        void SetName(string name);
        void SetError(bool err);

        void Reset();
        void SetID(int id);
    }

    public interface ICreateRelay
    {
        /// <summary>
        /// Creates count relays, numbered from startIndex onward.
        /// </summary>
        void CreateRelays(int startIndex, int count);
    }

    public interface ISetBox : IDynControl
    {
        bool SuppressEmpty { get; }
    }

    public interface IComboBox : IControl
    {
        bool ReadOnly { get; set; }
        int SelectedIndex { get; set; }
        object SelectedItem { get; set; }
        IList Items { get; }
        bool SendEventSelectedIndexChangedEnabled { get; set; }
        int MaxLength { get; set; }
        int FindStringExact(string s);
        void BeginUpdate();
        void EndUpdate();
        void SetTooltipMap(ValueMap map);
    }

    public interface IIPBoxControl : IControl
    {
        string Address { get; set; }
        void CreatePopUpListIcon();
        bool ReadOnly { get; set; }
    }

    public delegate void RenderableTextSet(String text);
    public partial interface IDynRenderableTextInputControl : ITextBox
    {
        RenderableTextInputLogic RenderableControlLogic { get; }
    }

    internal interface IDynBitMaskEditor : IDynControl
    {
        /// <summary>
        /// Takes the original value so that bits this editor does not own can be carried over into
        /// the result.
        /// </summary>
        uint GetValue(uint origValue);
        uint ValueUInt32 { get; set; }
    }

    public interface IDynCheckBoxControl
    {
        event EventHandler CheckedChanged;
        CheckState CheckState { get; set; }
        bool Checked { get; set; }
        bool ReadOnly { get; set; }
    }

    public interface IDynCheckBox : IDynControl
    {
        bool Checked { get; set; }
    }

    public interface IIoTarget
    {
        /// <summary>
        /// Used for devices which can have a subdevice, all subdevices are given here, in top down order
        /// </summary>
        IEnumerable<ISubDevice> Cameras { get; set; }

        /// <summary>
        /// Used forsurveillance manager pool wizard
        /// </summary>
        bool HdRecordingActive { get; }

        /// <summary>
        /// devices for writing
        /// </summary>
        IEnumerable<IDevice> Devices { get; set; }

        /// <summary>
        /// TargetMode for IO operation
        /// </summary>
        TargetMode SelectionMode { get; set; }

        /// <summary>
        /// Used by mulitple pool selection e.g. MovieAggregationsCleanupManualClick
        /// </summary>
        List<Pool> Pools { get; set; }

        /// <summary>
        /// Used by file selector window, which must provide its parents to check it
        /// </summary>
        IIoTarget Parents { get; set; }

        /// <summary>
        /// Tree nodes are used by security manager e.g. profile schedule APO
        /// </summary>
        List<SCTreeNode> TreeNodes { get; set; }

        /// <summary>
        /// Used in device networks
        /// </summary>
        string RemoteID { get; set; }

        /// <summary>
        /// Prints target details to debugging console log
        /// </summary>
        void DebugPrint();

        /// <summary>
        /// Disposes camera data and clears collection
        /// </summary>
        void Dispose();

        Camera FirstCamera();

        /// <summary>
        /// cameras and mode are optional; mode defaults to TargetMode.Unknown.
        /// </summary>
        void Set(IEnumerable<IDevice> devices, IEnumerable<ISubDevice> cameras = null, TargetMode mode = TargetMode.Unknown);

        void Update();

        void AddCamera(ISubDevice camera);
    }

    public delegate void TaskStateChangedDelegate(IIoTask task, TaskState state);

    /// <summary>
    /// Builds an ActionTask that wraps action; addSaveTask decides whether a save task is queued as
    /// well.
    /// </summary>
    public delegate ActionTask AddActionTask(Action action, bool addSaveTask, TaskStateChangedDelegate taskStateChanged);

    public interface IIoTask : IDisposable
    {
        event TaskStateChangedDelegate TaskStateChanged;
        TaskType TaskType { get; }
        IEnumerable<IDynControl> Controls { get; }
        int TaskID { get; }
        bool Canceled { get; }
        void StartTask();
        TaskState State { get; }
        string TaskInfo { get; }
        void SetTaskState(TaskState state);
        /// <summary>
        /// Adds flags to the current TaskState, whereas SetTaskState replaces the whole value.
        /// </summary>
        void AppendTaskState(TaskState state);
        void StartTimeoutProtection();
        void Cancel();
        List<string> GetErrorItems();
    }

    public interface IProtocolManager
    {
        string Protocol { get; }
        void LoadValue(IDynControl dynControl, IIoTarget ioTarget);
        void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget = null, IDynControl dynControl = null);
        void SaveValue(object val, IDynControl dynControl);
        void SaveValue(object val, IDynControl dynControl, IIoTarget ioTarget);
        void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget = null, IDynControl dynControl = null);
        void Flush();
        /// <summary>
        /// Timeout used for an IO task, chosen by the control's sID.
        /// </summary>
        int IoTaskTimeout(uint sid);
        string GetRawValue(string command, int StreamID, IIoTarget ioTarget, IDynControl dynControl);
    }

    /// <summary>
    /// Reflect properties of static FormsDynGroupBox.
    /// </summary>
    public interface IControlGroup
    {
        IEnumerable<IDynControl> ChildControls { get; }

        void AddControl(IDynControl control);

        void RemoveControl(IDynControl control);
    }

    public interface IGroup : IControlGroup
    {
        string Text { get; set; }
    }

    public interface IDynTextBox : IDynControl
    {
        int MaxLength { get; set; }
    }
    public interface IControlManager
    {
        void RegisterControl(IDynControl iDynControl, string attibuteName, string key);
        void DeregisterControl(IDynControl iDynControl, string attibuteName, string key);

        IDynControl GetSlave(string key);

        /// <summary>
        /// Returns master /slaves structure as plain list: master id , list of all slaves
        /// </summary>
        /// <returns></returns>
        IEnumerable<IDynControl> GetSlaves(string[] keys = null);

        void SetErrorMessageInGroup(IDynControl group);
        bool IsSlave(IDynControl c);
    }

    public interface IRangeBar
    {
        /// <summary>
        /// The range bounds are expected to stay within TotalMinimum and TotalMaximum.
        /// </summary>
        int RangeMinimum { get; set; }
        int RangeMaximum { get; set; }

        int TotalMinimum { get; set; }
        int TotalMaximum { get; set; }

        int Width { get; set; }

        event RangeChangedEventHandler RangeChanged;

        event RangeChangedEventHandler RangeChanging;
    }

    /// <summary>
    /// Both delegates have the same signature; RangeChanging is declared with
    /// RangeChangedEventHandler, so RangeChangingEventHandler is not used by IRangeBar.
    /// </summary>
    public delegate void RangeChangedEventHandler(object sender, EventArgs e);

    public delegate void RangeChangingEventHandler(object sender, EventArgs e);

    public interface IDynDoubleTree : Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces.IControl
    {
        event DynLayoutDefs.NodeSelectedDelegate nodeSelected;
        event DynLayoutDefs.ValueChangedDelegate valueChanged;

        DoubleTreeEditor Editor { get; }

        void AddColumnHeads(TreeEn tree, List<KeyValuePair<string, int>> columns);
        /// <summary>
        /// clear defaults to true, so by default the existing nodes are replaced rather than added
        /// to.
        /// </summary>
        void AddNodes(TreeEn tree, IEnumerable<CNode> nodes, bool clear = true);
        DBTreeListViewNode AddNode(TreeEn tree, CNode node);
        void RemoveNode(TreeEn tree, string id);
        void SetImages(String[] images);
        void SetNodeText(TreeEn tree, int indexNode, int indexCol, string text);
        void SetSelectedNodeID(TreeEn tree, String id);
        void Sort(TreeEn tree, int colIndex, DevComponents.AdvTree.eSortDirection sortDirection);
        List<string> GetNodesID(TreeEn tree);
        DBTreeListView GetTreeListView(TreeEn tree);
    }

    /// <summary>
    /// Reflect the properties of the Ccx FormsDynTree.
    /// </summary>
    public interface IDynTree : IControl
    {
        event DynLayoutDefs.NodeSelectedDelegate nodeSelected;
        event DynLayoutDefs.ValueChangedDelegate valueChanged;

        void AddColumnHeads(List<KeyValuePair<string, int>> columns);
        void AddNodes(IEnumerable<CNode> nodes, bool clear = true);
        DBTreeListViewNode AddNode(CNode node);
        void RemoveNode(string id);
        void SetImages(String[] images);
        void SetNodeText(int indexNode, int indexCol, string text);
        void Sort(int colIndex, DevComponents.AdvTree.eSortDirection sortDirection);
        List<string> GetNodesID();

        void CreateFilterControl();
        string SelectedNodeID { get; set; }
        bool DragDropEnabled { get; set; }
        bool NoDropToChildNodes { get; set; }
        bool ToolTipEnabled { set; }
        bool MultiSelect { set; }
        String GuiValue { get; }
    }

    public interface IDynColorBox
    {
        void SetColor(Color fore, Color back);
    }

    public interface IImageButton
    {
        event Controls.ImageButton.CheckedChangedEvent checkedChanged;

        int Width { get; set; }
        int Height { get; set; }
        bool Checked { get; set; }

        void Check(bool value);
        void SetImageState(string fileName, string ext, Controls.ImageButton.ButtonState state);

        [ReadOnly(true)]
        Dictionary<Controls.ImageButton.ButtonState, string> States { get; }
    }

    public interface IIndexTab
    {
        event Action<int, string, string> tabTextChanged;
        event Action<int, System.ComponentModel.CancelEventArgs> tabDeleteButtonPressed;
        event Action<int, System.ComponentModel.CancelEventArgs> Selecting;
        event Action<int> Selected;
        event Action<int> Deselecting;
        void SetTabPage(int index);
        int GetSelectedTabPageIndex();
        /// <summary>
        /// With indexes null, the selection of pages to remove is up to the implementation; returns
        /// an int count or index.
        /// </summary>
        int RemoveTabPages(IEnumerable<int> indexes = null);
        void AddTabPage(int index, string key, string displayString);
        void EditTabName(int index, string itemKey, string defaultName = null);
        bool TabsRemovable { get; set; }
        bool TabsAppendable { get; set; }
        bool TabNamesEditable { get; set; }
        bool Editable { get; set; }
    }

    public interface IDynIndex : IDynIndexControl
    {
        ValueMap ValueMap { get; }
        void SetValueMapItemValue(int value, String displayString);
        void DeleteTabPageByItemValue(int value);
    }

    public interface IDynToolStrip : IToolStrip
    {
        event ButtonCheckedEvent buttonChecked;

        String SelectedID { get; }
        void AddButtons(IEnumerable<String> values);
        void Clear();
        void CheckButton(String id);
        bool GroupExists(string groupID);
    }

    public interface IDynNumeric
    {
        int DecimalPlaces { get; }
        decimal Maximum { get; set; }
        decimal Minimum { get; set; }
        decimal Increment { get; set; }
        decimal Scale { get; }
        bool MultipleValue { get; set; }
        string ValueString { get; set; }
        string GuiValue { get; set; }
        decimal ValueDecimal { get; }
    }

    public interface IDynTextBoxControl : ITextBox
    {
        /// <summary>
        /// new hides the Status member inherited through ITextBox; which one is called depends on
        /// the static type of the reference.
        /// </summary>
        new ControlStatus Status { get; }
        ScrollBars ScrollBars { get; set; }
        ContextMenu ContextMenu { get; set; }
        string Watermark { get; set; }
        String[] Lines { get; set; }
        bool Multiline { get; set; }
        bool IsPassPreviewActive { get; }
    }

    public interface IDynDateTimePicker : IDynControl
    {
        DateTime Value { get; set; }
        DateTimePickerFormat Format { get; set; }
        string GetFormatedDateTime(DateTime dt);
    }

    public interface ILinkLabel
    {
        string HyperLink { get; set; }
        string Text { get; set; }
        bool LinkVisited { set; }
        bool TextPadding { set; }
        event EventHandler Click;
    }

    public interface IDynStepIndicator
    {
        IndicatorTypeEn IndicatorType { get; set; }
        int CurrentStep { get; set; }
        int MarginX { get; set; }
        int MarginY { get; set; }

        void AddSteps(List<Step> steps);
        void SetMessage(int stepIndex, String tooltip, string icon);
        void Freeze(bool on);
        void Clear();
    }

    public interface IDynTableLayoutPanel : ITable, IDynControl
    {
        void SetRowVisible(bool visible, IDynControl iDynControl);
        void SetColumnVisible(bool visible, IDynControl iDynControl);
        void RemoveControl(IDynControl c);
        void SuspendLayout();
        void ResumeLayout();
    }

    public interface IDynTabControl
    {
        event Action<string> pageActivated;

        bool Enabled { get; set; }
        ConfigXmlCollections.ConfigXml ConfigXml { get; }

        SpecialControls.InfoMessageItem InfoMessageItem { get; set; }

        Boolean ReloadAfterDeviceReset { get; set; }

        IResourceView ResourceView { get; }
        LogicDynTabPage SelectedPage { get; }
        string SelectedPageAbsoluteCID { get; set; }

        IConfigView IConfigView { get; }

        void CreateActivatePage(bool create = true, int index = 0);
        void CreateActivateLastSelectedTabPage();
        void RecreateTabPage(String[] aboslutePageCID, Action continueWith);
        void AddDynTabPage(ConfigXmlCollections.ConfigXmlPage configXmlPage);
        void SelectGroup(String id);
        void RemoveTabPages();
        void ResetTabPages();
        void ReloadLayout(params String[] skip);
        void EnableTabPage(String absoluteCID, bool enabled);
        void RemoveTabPage(String absoluteCID);
        void SaveButtonEnabled(bool enabled);
        bool CheckChangedValues();
        void ClearValuesChanged();
        void Freeze(bool on, bool checkChanges = true);
        void LockWindowUpdate();
        void SaveDeviceSettings(bool nopAfterSave, Action<LogicDynTabPage> continueWith = null);
        List<string> SetConfigXml(ConfigXmlCollections.ConfigXml configXml);
        void UnLockWindowUpdate();
        void Shutdown();
    }

    // for ECC management: message for alarm dependent cameras 
    namespace DynGroupBoxControlNS
    {
        /// <summary>
        /// These delegates share a name with HeadMouseDownDelegate in DynGroupBoxNS but take no
        /// parameters; importing both namespaces makes the name ambiguous.
        /// </summary>
        public delegate void HeadMouseDownDelegate();
        public delegate void MessageControlButtonOkClickedEvent();
    }

    public interface IDynSnapshotViewControl
    {
        IDynControl ParentDynControl { set; }
        int MaxWidth { set; }
        int MaxHeight { set; }
        int HeightOffset { set; }
        int Stream { get; set; }
        byte[] VCAConfig { get; }
        Url Url { get; set; }
        ILiveVideo LiveVideo { get; }
        ConfigHelper Vca { get; }
        TimeLineControl TimeLineControl { get; }
        bool VideoButtonsEnabled { get; set; }
        bool TimeLine { get; set; }
        bool Recording { get; set; }
        bool Delete { get; set; }
        bool Export { get; set; }
        bool PtzButton { set; }
        bool Autoconnect { get; set; }
        bool StreamSelector { set; }

        void Freeze(bool on);
        void Cleanup();

        void Connect();
        void Disconnect();
        void Hide();
        void Reset();
        void SetValue(String id, object val, ValueOptions vo = null);
        void Initialize(MonitorEncoder encoder, IDynControl parent, bool withContextMenu = true);
        void ConfigureVideoButtons();
        IDevice GetDevice();
    }

    public interface IFastExpressionProvider : IReflectionAware
    {
        String EvaluateConstant(String name);
        String EvaluateFunction(String name, String body);
    }

    public interface IDynControlLibLoader
    {
        ClassInfo GetClassInfo();
    }
}
