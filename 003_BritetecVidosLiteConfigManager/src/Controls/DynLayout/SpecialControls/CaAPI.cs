using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls
{
    /// <summary>
    /// P/Invoke bindings to the native camera calibration DLL. The path is relative, so the DLL is
    /// resolved against the process search path. Every call must run on the UI thread.
    /// </summary>
    public static class CaAPI
    {
        // Desc.flags
        public const UInt64 FLAG_USE_CJK_SYSTEM_FONTS_VIA_LOCALE = 0x00000001;

        public const int WM_DESTROY = 0x0002;


        // At the moment all functions must be called from the UI thread.
        private const String CaAPI_LibraryPath = @"Ixdalin.CameraCalibration\bin64\CameraCalibration.dll";


        /// <summary>
        /// Returns a native instance handle that all other calls take. Release it with Destroy.
        /// desc is passed by reference and marshalled for the call only.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPICreate")]
        public static extern IntPtr Create(IntPtr parent_window_hwnd, ref Desc desc);

        /// <summary>
        /// After this call the handle is invalid. Do not use it again or destroy it twice.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIDestroy")]
        public static extern void Destroy(IntPtr inst);

        /// <summary>
        /// Pass width and height in pixels together with the dpi they refer to.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISetWindowSize")]
        public static extern void SetWindowSize(IntPtr ca_inst, int w, int h, int dpi);

        /// <summary>
        /// Pass both the previous and the new dpi so the native side can rescale.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPINotifyDPIChanged")]
        public static extern void NotifyDPIChanged(IntPtr ca_inst, int old_dpi, int new_dpi);

        /// <summary>
        /// Attaches the native view to a parent window handle. DetachWindow undoes it.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIAttachWindow")]
        public static extern void AttachWindow(IntPtr ca_inst, IntPtr parent_window_hwnd);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIDetachWindow")]
        public static extern void DetachWindow(IntPtr ca_inst);


        /// <summary>
        /// Returns an int status. Fill ProjectDesc as described on its fields.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPILoadOrCreateProject")]
        public static extern int LoadOrCreateProject(IntPtr ca_inst, ref ProjectDesc desc);

        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIUnloadProject")]
        public static extern void UnloadProject(IntPtr ca_inst);

        /// <summary>
        /// Strings are marshalled as UTF-8. A null string is passed as a null pointer.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISaveProject")]
        public static extern int SaveProject(IntPtr ca_inst, [MarshalAs(UnmanagedType.LPUTF8Str)] String file_path, [MarshalAs(UnmanagedType.LPUTF8Str)] String password);


        // return 0 if successful or an error number if not:
        //            1  user cancelled the dialog
        //           -5  timeout on getting the project file of the current device
        //           -6  could not sign in to remote camera (login/password, RCPP+ CHAP protocol or HTTP digest authentication problem)
        //           -7  not supported, e.g. because the device didn't meet requirements
        //           -9  some network-related problem
        //          -10  HTTP proxy settings seem to be wrong
        //          -11  general communication problem relating to remote/cloud service
        //       -20001  procedure failed during execution of transport action.
        //       -20002  procedure failed during transporting the project file to camera.
        //       -20003  projectDesc.uri_utf8 and projectDesc.uri_username_utf8 must not be 0.
        //       -20006  This project is not a remote/cloud project and the calling function hasn't provided a project file so we don't know the data to log into the remote device.
        //       -20007  When getting project file from remote camera: Wrong credentials/password (authentication error).
        //       -20008  When getting project file from remote camera: Failed to retrieve project file(communication error / other reasons).
        //       -78001  This inner function of CaAPIShowCalibrationSaveToDeviceDialog should never be called directly!
        //       -78002  Incomplete remote communication parameters: needed members in ProjectDesc: uri_utf8, uri_username_utf8.
        //       -78003  Failed to connect to remote camera
        //       -78004  Failed to connect to camera.
        //       -78005  This function should never be called in this project working state - code internal error
        //       -78006  This case is invalid and should not happen.
        //       -78007  An unknown internal error - use other code result numbers for this functions!
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIShowCalibrationSaveToDeviceDialog")]
        public static extern int ShowCalibrationSaveToDeviceDialog(IntPtr ca_inst);

        /// <summary>
        /// The int result is used as a boolean, nonzero meaning true.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIIsShowingCalibrationSaveToDeviceDialog")]
        public static extern int IsShowingCalibrationSaveToDeviceDialog(IntPtr ca_inst);

        /// <summary>
        /// The int result is used as a boolean, nonzero meaning true.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIHasUnsavedChanges")]
        public static extern int HasUnsavedChanges(IntPtr ca_inst);

        /// <summary>
        /// Values match the int returned by GetProjectWorkingState. Cast that result to this enum.
        /// </summary>
        public enum ProjectWorkingState
        {
            Unknown = -1,
            Incomplete = 0,  // user will need to do something to save a project file to the device and activate it
            Available = 1,  // single-device calibration project; might need to be activated by user
            ActiveOnDevice = 2,  // can be used by dynamic privacy mask
        };
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPIGetProjectWorkingState")]
        public static extern int GetProjectWorkingState(IntPtr ca_inst);


        /// <summary>
        /// Static check that needs no instance. The int result reports whether requirements are
        /// met.
        /// </summary>
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPICheckSystemRequirements")]
        public static extern int CheckSystemRequirements();


        /// <summary>
        /// Values are sent as int to native code and must keep these numbers.
        /// </summary>
        public enum ProxyMode
        {
            Off = 0,
            Manual = 1,
            System = 2,
            PAC = 3,
        };
        /// <summary>
        /// Field order and marshalling must match the native struct. Strings go as UTF-8 pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ProxyConfig
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String hostname;
            public int port; /* Default value 0 is OK if hostname is set. Values for ProxyMode.Manual setting that do not belong to the proxy server connection are not allowed. */
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String pac;
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String exceptions; // this is a ';'-separated list of regular expressions describing hostnames that should not use the provided proxy connection.  Default is empty/0.
            /// <summary>
            /// The last field. The enum is marshalled as a 4-byte int.
            /// </summary>
            public ProxyMode mode;
        };

        // Set Proxy Configuration
        // ProxyMode.Off or ProxyMode.System is OK for default settings. These settings are the default for new caAPI Instances too. 
        [DllImport(CaAPI_LibraryPath, EntryPoint = "CaAPISetProxyConfig")]
        public static extern void SetProxyConfig(IntPtr ca_inst, ProxyConfig proxy_config);


        /// <summary>
        /// Creation parameters for Create. Field order is the native layout, so insert nothing
        /// between fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct Desc
        {
            // You can use values like "dormetra-tool/3.0.0.0 (customer)"
            [MarshalAs(UnmanagedType.LPStr)] public String host_application_id;

            // "String paths" with an UTF-8 encoding
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String storage_user_cache_path;
            /// <summary>
            /// Both storage paths are UTF-8. LPStr fields use the ANSI code page instead.
            /// </summary>
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String storage_user_app_data_path;

            // NULL for system default, or a string like: "en", "de"
            [MarshalAs(UnmanagedType.LPStr)] public String language;

            /// <summary>
            /// Each font entry is embedded inline: name, path and scaling.
            /// </summary>
            public FontFamilyDesc fonts_family_light;
            public FontFamilyDesc fonts_family_regular;
            public FontFamilyDesc fonts_family_regular_italic;
            public FontFamilyDesc fonts_family_medium;
            public FontFamilyDesc fonts_family_bold;
            public FontFamilyDesc fonts_family_regular_cjk;
            public FontFamilyDesc fonts_family_bold_cjk;

            /// <summary>
            /// Bit set using the FLAG_ constants above, for example
            /// FLAG_USE_CJK_SYSTEM_FONTS_VIA_LOCALE = 1.
            /// </summary>
            public UInt64 flags;
        };

        /// <summary>
        /// One font family: an ANSI name, a UTF-8 file path and a scale factor.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct FontFamilyDesc
        {
            [MarshalAs(UnmanagedType.LPStr)] public String name;
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String path;
            public float scaling;
        }

        /// <summary>
        /// Project to load or create. Field order is the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct ProjectDesc
        {
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String project_name_utf8;

            [MarshalAs(UnmanagedType.LPUTF8Str)] public String file_path_abs_utf8;   // if uri_utf8 is valid, this is a folder (camera ID as folder name), otherwise a project file or project file backup (BIN) if the device has multiple projects
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String password_utf8; // required for camera projects

            [MarshalAs(UnmanagedType.LPUTF8Str)] public String uri_utf8; // can be 0 if we are only working offline
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String uri_username_utf8;
            [MarshalAs(UnmanagedType.LPUTF8Str)] public String uri_password_utf8;
            [MarshalAs(UnmanagedType.LPStr)] public String mac_address; // optional: C++ will add delimiters, if missing (for XD devices)

            /// <summary>
            /// -1 marks the line as unused.
            /// </summary>
            public Int32 video_line; // optional: set to -1 if unused
        }
    }
}
