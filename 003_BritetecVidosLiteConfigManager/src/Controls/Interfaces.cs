/*
 * Defines view and widget contracts for the configuration GUI, with the delegates and enums they
 * share. A resource view owns the device tree selection, its events and save, reload and shutdown
 * requests, and exposes an IConfigView that holds the tab control, the selected page and a
 * page-saved event. Forms variants extend both with WinForms controls and filtering, and
 * IMainViewResource hands out resource views per CM_Resource. Smaller contracts cover
 * disabled-control covers, grid boxes, profile editors, live video and sortable list items.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DBControls;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.SystemConfig;
using Ixdalin.VideoSDK.CameoLib;


namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Passed to ICover.SetMode together with an isError flag.
    /// </summary>
    public enum DisabledControlCoverMode
    {
        Overlay,
        IconOnlyRight
    }

    /// <summary>
    /// Redeclares CoverVisible from ICoverInfo; since both are get-only bools, one property in an
    /// implementing class satisfies both.
    /// </summary>
    public interface ICover : ICoverInfo
    {
        bool CoverVisible { get; }
        void HideCover ();
        void Show();
        /// <summary>
        /// Overload of Show that also takes a StatusInfo.
        /// </summary>
        void Show(StatusInfo status);
        void Dispose ();
        void RequestUnlock();
        void SetProgress(int value);
        void SetMode(bool isError, DisabledControlCoverMode mode);
    }

    public interface ICoverInfo
    {
        event Action unlockRequested;
        bool CoverVisible { get; }
    }

    public interface IGridBox
    {
        GridBoxEditorLogic Logic { get; }
        Image Image { get; set; }
        void Refresh();
        int Width { get; set; }
        int Height { get; set; }
    }


    /// <summary>
    /// selectionChanged carries the new int selection, which SelectedItem also reads back;
    /// SetSelected sets the selection for one id.
    /// </summary>
    public interface IProfileEditor
    {
        event Action valueChanged;
        event Action<int> selectionChanged;
        int SelectedItem { get; }

        void SetSelected(int id, bool selected);
        void Clear();

        Color GetColor(int value);

        void ActiveProfileUsed();
    }

    public interface ISortableListViewItem
    {
        /// <summary>
        /// Returns object, so a comparer has to handle whatever value type each column index
        /// yields.
        /// </summary>
        object GetSortValue(int column);
    }

    public interface ILiveVideo
    {
        event LiveVideo.VideoStatusChanged  videoStatusChanged;
        event Action                        doubleClicked;
        event Action<bool>                  playbackChanged;
        ConfigHelper                        Vca               { get; }        // last used Vca configuration helper
        bool                                ContextMenuEnabled { get; set; }
        /// <summary>
        /// OverlayMode and FreezeWithVCA are write-only, so callers cannot read the current setting
        /// back through this interface.
        /// </summary>
        OverlayModeEnum                     OverlayMode { set; }  
        bool                                FreezeFrame       { get; set; }
        bool                                FreezeWithVCA     { set; }
        Size                                VideoResolution { get; }

        Control                             Control           { get; }        // used to get access to basic methods
        int                                 Stream            { get; }
        Url                                 Url               { get; }        //last used camera rtsp URL, changes over stream!

        /// <summary>
        /// Returns a Task, so the success bool is known only once the task completes.
        /// </summary>
        Task<bool>                          SaveSnapshot(string path);  // saving a snapshot of the current picture
        /// <summary>
        /// Three Connect overloads: by sub-device and stream number, by sub-device and URL with an
        /// optional ONVIF profile token, or by device and URL.
        /// </summary>
        void                                Connect(ISubDevice camera, int stream = -1);  //-1 for last used stream
        void                                Connect(ISubDevice camera, Url url, string OnvifMediaProfileToken = null);
        void                                Connect(IDevice device, Url url);
        void                                Disconnect();
        void                                SetPictureAsError(string text);
    }

    // ------------------- video system tree ---------

    public delegate void SelectedTargetChangedEvent(IIoTarget targets);
    /// <summary>
    /// Status message with an int index; IMainViewResource.onSendStatusMsg has the same parameters.
    /// </summary>
    public delegate void SendStatusMsgEvent(int index, string msg);

    public interface IResourceView
    {
        /// <summary>
        /// Both events use SelectedTargetChangedEvent and pass the IIoTarget involved.
        /// </summary>
        event SelectedTargetChangedEvent selectedTargetChanged;
        event SelectedTargetChangedEvent selectionStarted;
        CM_Resource             Resource                    { get; }        // returns the content of this resource view
        IConfigView             IConfigView                 { get; }
        ISystemConfig           CurrentISystemConfig        { get; }
        /// <summary>
        /// Collapsed and TreeUnplugged are write-only.
        /// </summary>
        bool                    Collapsed                   { set; }
        bool                    ActiveView                  { get; set; }
        IIoTarget               Targets                     { get; }
        LogicDynTabPage         SelectedPage                { get; }
        bool                    ShutdownDone                { get; }        // true showes that "Shutdown" has been called already
        ProtocolManagerCollection ProtocolManagerCollection { get; }
        bool                    TreeUnplugged               { set; }

        /// <summary>
        /// The force flag is optional and defaults to false.
        /// </summary>
        void                    Select                      (IIoTarget targets, string databaseID, bool force = false); // request a subscription to some device targets and databaseID
        void                    Save                        (bool nopAfterSave);     // request saving
        void                    SaveSettings                ();
        void                    Reload                      ();
        void                    Shutdown                    ();
        bool                    Protected                   { get; }        // true showes that the current system is protected
    }

    /// <summary>
    /// Adds status messages, the WinForms control, tree and filter control, and filter and
    /// allocation-editor actions to IResourceView.
    /// </summary>
    public interface IFormsResourceView: IResourceView
    {
        event SendStatusMsgEvent sendStatusMsg;

        IFormsConfigView        FormsConfigView             { get; }
        UserControl             FormsControl                { get; }
        DBTreeListView          Tree                        { get; }
        FilterControl           FilterControl               { get; }
        bool                    FilterOverTree              { set; }

        void                    ShowDeviceAllocationEditor  ();
        void                    Filter                      ();
    }

    // ----------------- for usage in gui logic (simplifies unit tests cross-dependencies) --------------
    public delegate void FreezeEvent (bool on);

    public interface IConfigView
    {
        /// <summary>
        /// The handler receives the sending view followed by the same page, success flag and
        /// message that SendPageValuesSaved takes.
        /// </summary>
        event Action<IConfigView,LogicDynTabPage,bool,string> pageValuesSaved;

        IDynTabControl              DynTabControl       { get; }
        bool                        ActiveView          { get; set; }
        DevSysMonitorControl        DevSysMonitorControl{ get; }
        LogicDynTabPage             SelectedPage        { get; }
        void                        SendPageValuesSaved(LogicDynTabPage page, bool success, string message);
        void                        SaveButtonEnabled(bool enabled);
        void                        Shutdown            ();                     // called when the GUI shuts down
        void                        Clear               ();                     // removes tab controls and everything else in GUI
        bool                        CheckChangedValues  ();
        void                        SetInfoMessage      (global::Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls.InfoMessageItem im); // display tab specific messages
        void                        SetWebApp           (System.Collections.Generic.IDictionary<string,string> attributes);
        void                        InitDynLayout       (); 
        void                        ReloadValues        ();
        /// <summary>
        /// Takes one bool, the same parameter list as FreezeEvent, so it can be attached as a
        /// FreezeEvent handler.
        /// </summary>
        void                        OnFreeze            (bool on);
    }

    /// <summary>
    /// Values start at 1, so default(HighlightMode) is 0 and has no name.
    /// </summary>
    public enum HighlightMode
    {
        ConfigDifferences = 1,
        Translations = 2
    }

    public interface IFormsConfigView : IConfigView
    {
        Panel                       FormsControl        { get; }        // used to get access to basic methods
        /// <summary>
        /// controls defaults to null when a caller leaves it out.
        /// </summary>
        void                        Highlight           (  HighlightMode mode
                                                         , System.Collections.Generic.IEnumerable<string> controls = null);  // highlight controls that are referenced by string
    }

    public delegate void WebGridBoxChanged(WebGridBoxEditor grid);
    internal delegate void GridChangedByLogic();

    /// <summary>
    /// Hands out resource views, selected devices and tab pages per CM_Resource, and relays tree,
    /// index and status events.
    /// </summary>
    public interface IMainViewResource
    {
        FormsDeviceResourceView       DeviceResourceView       { get; }
        FormsSystemDeviceResourceView SystemDeviceResourceView { get; }
        global::Britetec.VidosLite.ConfigManager.Resources.SystemConfig.FormsSystemResourceView SystemResourceView { get; }
        bool                          CameraSelectionPossbile  { get; set; }

        event MainViewResource.AfterTreeNodesCollapseExpandByUserEvent AfterTreeNodesCollapseExpandByUser;
        event MainViewResource.ResourceIndexChangedEvent ResourceIndexChanged;
        event SendStatusMsgEvent SendStatusMsg;
        event MainViewResource.TreeReloadedEvent TreeReloaded;

        void                          EnableResource(CM_Resource resources, bool enabled);
        IFormsResourceView            GetFormsIResourceView();
        /// <summary>
        /// Overload that takes a specific resource, versus the parameterless one.
        /// </summary>
        IFormsResourceView            GetFormsIResourceView(CM_Resource resource);
        IResourceView                 GetIResourceView(CM_Resource resource);
        IDevice                       GetSelectedDevice(CM_Resource resource);
        /// <summary>
        /// Returns a non-generic ArrayList, so elements come back as object and need casting.
        /// </summary>
        System.Collections.ArrayList  GetSelectedDevices(CM_Resource resource);
        IResourceView                 GetSelectedIResourceView();
        CM_Resource                   GetSelectedResource();
        LogicDynTabPage               GetSelectedResourceTabPage();
        void                          InitResource(CM_Resource resource);
        void                          LoadResource();
        void                          onSendStatusMsg(int index, string msg);
        void                          SaveSettings();
        /// <summary>
        /// forceEvent is optional and defaults to false.
        /// </summary>
        void                          SetActiveView(CM_Resource resource, bool forceEvent = false);
        void                          SetGuiControl(IFormsResourceView resourceView);
    }

    /// <summary>
    /// AreaModyfication and PrivacyMaskValChanged share the same (Area, bool) parameter list.
    /// </summary>
    public delegate void AreaModyfication(Area area, bool color);
    internal delegate void AreasAdded(Area[] areas);
    internal delegate void BeforeAreasAdded();
    public delegate void PrivacyMaskValChanged(Area area, bool color);
    public delegate void ResourceViewChanged();
    public delegate void SaveDoneEvent(IResourceView source);

    public enum Position
    {
        Bottom,
        Right
    }

    public enum SheetModeEnum
    {
        Weekdays,
        Holidays
    }

    /// <summary>
    /// Unknown sits at 2, not 0, so an unset TargetMode reads as Devices.
    /// </summary>
    public enum TargetMode
    {
        Devices,
        VideoInputs,
        Unknown,
        Streams
    }
}
