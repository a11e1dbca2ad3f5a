/*
 * Holds the application-wide theme as static state: named colors, a few layout values, and lookup
 * tables of per-state colors for controls, buttons, list views, track bars, check boxes and image
 * controls. The Set methods write into these properties, dictionaries and jagged arrays, and into
 * static members of FlatTabControl and BlueBarRenderer. The Get methods and the public array
 * accessors read the values back. Several setters take a flag enum, walk its defined members with
 * HasFlag and apply the color to each matching state, so one call can recolor several states. Init
 * records the active scheme and, for ReactPrime, runs that scheme's Apply. Color is a struct, so a
 * default copied from another property at type load does not follow later changes to that
 * property.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using FlatTabControl;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using static Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle;

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// Every member is static, and the private constructor keeps the class from being instantiated,
    /// so all callers share one set of colors.
    /// </summary>
    public class ColorScheme
    {
        /// <summary>
        /// Set by Init and CM until then. Init only records the new value and never resets a color
        /// when the scheme changes.
        /// </summary>
        public static ColorSchemeEn ActiveScheme = ColorSchemeEn.CM;

        // Active color scheme colors

        public static Color[] GroupBoxHeaderColors = new Color[]
            {
                IxdalinColors2.IxdalinFuchsia,
                IxdalinColors2.IxdalinViolet,
                IxdalinColors2.IxdalinDarkBlue,
                IxdalinColors2.IxdalinLightBlue,
                IxdalinColors2.IxdalinTurquoise,
                IxdalinColors2.IxdalinLightGreen,
                IxdalinColors2.IxdalinDarkGreen,
            };

        /// <summary>
        /// InfoMessagBackgroundColor has no Set method in this class and changes only by direct
        /// assignment. GroupBoxHeaderFontColor can also be set through SetGroupColor.
        /// </summary>
        public static Color InfoMessagBackgroundColor { get; set; } = IxdalinColors2.IxdalinBlue;
        public static Color GroupBoxHeaderFontColor { get; set; } = IxdalinColors2.IxdalinBlack;

        /// <summary>
        /// Static initializers run in textual order, so BackGroundColor must stay above the
        /// properties that copy it. They take the white value once, so SetColor with BackGround
        /// later changes only this property, not GroupBoxBackColor, GroupBoxHeaderColor,
        /// ControlBackgroundColor or DialogBackgroundColor.
        /// </summary>
        public static Color BackGroundColor { get; set; } = IxdalinColors2.IxdalinWhite;
        public static Color GroupBoxBackColor { get; set; } = BackGroundColor;
        public static Color GroupBoxHeaderColor { get; set; } = BackGroundColor;

        public static Color ControlBackgroundColor { get; set; } = BackGroundColor;
        /// <summary>
        /// ConfigViewHeaderColor, TreeHoverRowColor and TreeEvenRowsColor have no Set method in
        /// this class and change only by direct assignment.
        /// </summary>
        public static Color ConfigViewHeaderColor { get; set; } = IxdalinColors.IxdalinGray25;

        public static Color TreeHoverRowColor { get; set; } = IxdalinColors.IxdalinGray25;
        public static Color TreeEvenRowsColor { get; set; } = IxdalinColors.IxdalinGray5;

        public static Color TabPageBackgroundColor { get; set; } = IxdalinColors.IxdalinGray5;



        /// <summary>
        /// This is a plain field, not a property. The third list view table copies it when that
        /// table is built, so assigning it later leaves the table entries unchanged.
        /// </summary>
        public static Color BlueBarActive = IxdalinColors2.IxdalinDarkBlue;
        /// <summary>
        /// The text and focus ring colors have no Set method in this class. TextPrimary and
        /// TextSecondary start with the same color but are separate values.
        /// </summary>
        public static Color TextPrimary { get; set; } = IxdalinColors2.IxdalinBlack;
        public static Color TextSecondary { get; set; } = IxdalinColors2.IxdalinBlack;
        public static Color TextDisabled { get; set; } = IxdalinColors2.IxdalinDarkGrayW25;
        public static Color TextHint { get; set; } = IxdalinColors2.IxdalinDarkGrayW25;
        public static Color FocusRing { get; set; } = IxdalinColors2.IxdalinLightBlueW50;

        /// <summary>
        /// Copies the initial value of TabPageBackgroundColor. SetTabColor with
        /// CSTabItem.Background later sets both properties, while SetPageColor with
        /// CSPageItem.Background sets only TabPageBackgroundColor.
        /// </summary>
        public static Color DeviceConfigViewTabBackground { get; set; } = TabPageBackgroundColor;

        public static Color IconColorRed { get; set; } = IxdalinColors2.IxdalinRed_Error;
        public static Color IconColorGreen { get; set; } = IxdalinColors2.IxdalinLightGreen_OK;
        public static Color IconColorBlue { get; set; } = IxdalinColors2.IxdalinDarkBlue;
        public static Color IconColorYellow { get; set; } = IxdalinColors2.IxdalinYellow_Warning;
        public static Color IconColorOrange { get; set; } = Color.Orange;
        public static Color IconColorGray { get; set; } = IxdalinColors2.IxdalinLightGray;
        public static Color IconColorDefault { get; set; } = IxdalinColors2.IxdalinDarkBlue;

        public static Color LinkLabelDisabledReadonly { get; set; } = IxdalinColors2.IxdalinLightGray;
        public static Color LinkLabelFocusedHover { get; set; } = IxdalinColors2.IxdalinLightBlueW50;
        public static Color LinkLabelMouseDown { get; set; } = IxdalinColors2.IxdalinLightBlue;
        public static Color LinkLabelDefaultVisited { get; set; } = IxdalinColors2.IxdalinLightBlue;
        public static Color LinkLabelDefaultNotVisited { get; set; } = IxdalinColors2.IxdalinDarkBlue;

        public static Color DialogFontColor { get; set; } = IxdalinColors2.IxdalinBlack;
        public static Color DialogBackgroundColor { get; set; } = BackGroundColor;
        public static Color DialogDividerColor { get; set; } = IxdalinColors2.IxdalinLightGrayB25;
        public static Color DialogBorderColor { get; set; } = IxdalinColors2.IxdalinLightGray;

        public static Color DropDownListBackColorNotSelected { get; set; } = IxdalinColors2.IxdalinWhite;
        public static Color DropDownListBackColorSelected { get; set; } = IxdalinColors2.IxdalinDarkBlue;
        public static Color DropDownListBackColorHover { get; set; } = IxdalinColors2.IxdalinLightBlueW50;
        public static Color DropDownListBackColorDisabled { get; set; } = IxdalinColors2.IxdalinLightGray;
        public static Color DropDownListForeColorNotSelected { get; set; } = IxdalinColors2.IxdalinBlack;
        public static Color DropDownListForeColorSelected { get; set; } = IxdalinColors2.IxdalinWhite;
        public static Color DropDownListForeColorHover { get; set; } = IxdalinColors2.IxdalinWhite;
        public static Color DropDownListForeColorDisabled { get; set; } = IxdalinColors2.IxdalinLightGray;

        public static string DefaultFont { get; set; } = "Arial";

        /// <summary>
        /// Both start at zero and have no Set method, so callers assign them directly.
        /// </summary>
        public static int BorderRadius { get; set; } = 0;
        public static int FocusRingWidth { get; set; } = 0;

        // hard coded values
        public static bool TabControlTabsBorders => false;
        /// <summary>
        /// These are expression-bodied and read-only. Unlike the properties above, they always
        /// return false and zero and cannot be assigned.
        /// </summary>
        public static int TabControlTabsCornerRadius => 0;

        /// <summary>
        /// Maps a status to a color, read by GetControlStatusColor and rewritten by
        /// SetControlBorderColor. Its values are copied from the icon color properties at type
        /// load, so a later SetIconColor does not reach this table. Only these five statuses are
        /// keys.
        /// </summary>
        static Dictionary<ControlStatus, System.Drawing.Color> s_controlStatusColor = new Dictionary<ControlStatus, Color>()
        {
            {ControlStatus.Validated, IconColorGreen },
            {ControlStatus.Off, IconColorGray },
            {ControlStatus.Warning, IconColorYellow},
            {ControlStatus.DebugError, IconColorRed},
            {ControlStatus.Error, IconColorRed },
        };

        // default: 0 , hover: 1, active: 2, diasabled : 3, readonly: 4
        static Dictionary<IxdalinStyle.ControlStateFlags, int> s_mapControlStateFlagToIndex = new Dictionary<IxdalinStyle.ControlStateFlags, int>()
        {
            {IxdalinStyle.ControlStateFlags.Normal, 0 },
            {IxdalinStyle.ControlStateFlags.Hover, 1 },
            {IxdalinStyle.ControlStateFlags.Active,2 },
            {IxdalinStyle.ControlStateFlags.Disabled,3 },
            {IxdalinStyle.ControlStateFlags.ReadOnly,4 },
        };

        // Normal, Hover, Selected, Active
        static Dictionary<CSTabState, int> s_mapTabStateToIndex = new Dictionary<CSTabState, int>()
        {
            {CSTabState.Normal, 0 },
            {CSTabState.Hover, 1 },
            {CSTabState.Selected,2 },
            {CSTabState.Active,3 },
        };

        /// <summary>
        /// The key set is fixed here. SetTrackBarColor only replaces values, and GetTrackBarColor
        /// falls back to the Default entry for any item that is not a key.
        /// </summary>
        static Dictionary<TrackBarItem, Color> s_trackBarColor = new Dictionary<TrackBarItem, Color>()
        {
            { TrackBarItem.ReadOnly, IxdalinColors2.IxdalinDarkBlue },
            { TrackBarItem.Disabled, IxdalinColors2.IxdalinLightGray },
            { TrackBarItem.Hover, IxdalinColors2.IxdalinLightBlueW50 },
            { TrackBarItem.MouseDown, IxdalinColors2.IxdalinLightBlue },
            { TrackBarItem.Default, IxdalinColors2.IxdalinDarkBlue },
            { TrackBarItem.InactiveLineDisabled, IxdalinColors2.IxdalinLightGrayW50 },
            { TrackBarItem.InactiveLineEnabled, IxdalinColors2.IxdalinLightGray },
        };

        /// <summary>
        /// The key set is fixed at these thirteen entries. SetCheckBoxColor only replaces their
        /// values, and GetCheckBoxColor returns Color.Empty for any other item.
        /// </summary>
        static Dictionary<CSCheckBoxItem, Color> s_checkboxColor = new Dictionary<CSCheckBoxItem, Color>()
        {
            { CSCheckBoxItem.CheckBackgroundDefaultChecked, IxdalinColors2.IxdalinDarkBlue },
            { CSCheckBoxItem.CheckBackgroundDefaultUnchecked, IxdalinColors2.IxdalinLightGrayW50 },
            { CSCheckBoxItem.CheckBackgroundDisabled, IxdalinColors2.IxdalinLightGrayW75 },
            { CSCheckBoxItem.CheckBackgroundHover, IxdalinColors2.IxdalinLightBlueW50 },
            { CSCheckBoxItem.CheckForegroundEnabled, IxdalinColors2.IxdalinWhite },
            { CSCheckBoxItem.CheckForegroundDisabled, IxdalinColors2.IxdalinLightGray },
            { CSCheckBoxItem.TextForegroundEnabled, IxdalinColors2.IxdalinBlack },
            { CSCheckBoxItem.TextForegroundDisabled, IxdalinColors2.IxdalinLightGray },
            { CSCheckBoxItem.BorderDefault, IxdalinColors2.IxdalinLightGray },
            { CSCheckBoxItem.BorderHover, IxdalinColors2.IxdalinLightGrayB25 },
            { CSCheckBoxItem.BorderDisabled, IxdalinColors2.IxdalinLightGray  },
            { CSCheckBoxItem.BorderError, IxdalinColors2.IxdalinRed_Error },
            { CSCheckBoxItem.BackgroundHoverUnchecked, IxdalinColors.IxdalinGray10 }
        };

        /// <summary>
        /// Rows are the state indexes 0 to 4 given in s_mapControlStateFlagToIndex, and each row
        /// holds four colors chosen by a CSObjectItem or ControlColors value cast to int.
        /// SetControlColor reaches a row through that flag map, but GetControlColor casts
        /// ControlState directly, so that enum's values must follow the same row order for a write
        /// and a read to meet. The button table below has the same row and column layout under an
        /// outer index for the button type: Primary 0, Secundary 1, Tertiary 2 and Link 3.
        /// </summary>
        internal static Color[][] s_controlColors = new Color[][]
           {
                new Color[]{IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinDarkGray},  // 0 Default
                new Color[]{IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinLightBlue},  // 1 Hover
                new Color[]{IxdalinColors2.IxdalinLightGrayW75, IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinLightBlue},  // 2 Active
                new Color[]{IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinDarkGrayW25, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinLightGray},  // 3 Diasabled
                new Color[]{IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinWhite},  // 4 Readonly
           };

        // button type
        internal static Color[][][] s_buttonColors = new Color[][][]
        {
            // Primary
            new Color[][]
            {
                new Color[]{IxdalinColors2.IxdalinDarkBlue, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinDarkBlue,IxdalinColors2.Transparent},  // 0 Default
                new Color[]{IxdalinColors2.IxdalinLightBlueW50, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightBlueW50,IxdalinColors2.Transparent},  // 1 Hover
                new Color[]{IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightBlue,IxdalinColors2.Transparent},  // 2 Active
                new Color[]{IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightGray,IxdalinColors2.Transparent},  // 3 Diasabled
                new Color[]{IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightGray,IxdalinColors2.Transparent},  // 4 Readonly
            },
            // Secundary
            new Color[][]
            {
                new Color[]{IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinDarkBlue, IxdalinColors2.IxdalinWhite,IxdalinColors2.Transparent},  // 0 Default
                new Color[]{IxdalinColors2.IxdalinLightBlueW50, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightBlueW50,IxdalinColors2.Transparent},  // 1 Hover
                new Color[]{IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightBlue,IxdalinColors2.Transparent},  // 2 Active
                new Color[]{IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightGray,IxdalinColors2.Transparent},  // 3 Diasabled
                new Color[]{IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightGray,IxdalinColors2.Transparent},  // 4 Readonly
            },
            // Tertiary
            new Color[][]
            {
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinDarkBlue, IxdalinColors2.IxdalinDarkBlue,IxdalinColors2.Transparent},  // 0 Default
                new Color[]{IxdalinColors2.IxdalinLightBlueW50, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightBlueW50,IxdalinColors2.Transparent},  // 1 Hover
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinLightBlue,IxdalinColors2.Transparent},  // 2 Active
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinLightGray,IxdalinColors2.Transparent},  // 3 Diasabled
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinLightGray,IxdalinColors2.Transparent},  // 4 Readonly
            },
            // Link
            new Color[][]
            {
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinDarkBlue, IxdalinColors2.Transparent,IxdalinColors2.Transparent},  // 0 Default
                new Color[]{IxdalinColors2.IxdalinLightBlueW50, IxdalinColors2.IxdalinWhite, IxdalinColors2.IxdalinLightBlueW50,IxdalinColors2.Transparent},  // 1 Hover
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightBlue, IxdalinColors2.Transparent,IxdalinColors2.Transparent},  // 2 Active
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightGray, IxdalinColors2.Transparent,IxdalinColors2.Transparent},  // 3 Diasabled
                new Color[]{IxdalinColors2.Transparent, IxdalinColors2.IxdalinLightGray, IxdalinColors2.Transparent,IxdalinColors2.Transparent},  // 4 Readonly
            }
        };

        /// <summary>
        /// Three blocks with the same five-rows-by-four-colors layout. Only block 2 can be written,
        /// through SetVTabColor. Its Hover and Active rows hold BlueBarActive as it was at type
        /// load.
        /// </summary>
        internal static Color[][][] s_listViewDefaultColorTable = new Color[][][]
        {
            new Color[][]
            {
                new Color[]{IxdalinColors2.IxdalinLightGrayW75,IxdalinColors2.IxdalinBlack,IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.IxdalinBlack},// 0 Default
                new Color[]{IxdalinColors2.IxdalinLightGrayW75,IxdalinColors2.IxdalinBlack,IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.IxdalinLightBlue},// 1 Hover
                new Color[]{IxdalinColors2.IxdalinLightGrayW75,IxdalinColors2.IxdalinBlack,IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.IxdalinLightBlue},// 2 Active
                new Color[]{IxdalinColors2.IxdalinLightGrayW75,IxdalinColors2.IxdalinDarkGray,IxdalinColors2.IxdalinLightGrayW50,IxdalinColors2.Transparent},// 3 Diasabled
                new Color[]{IxdalinColors2.IxdalinLightGrayW75,IxdalinColors2.IxdalinDarkGray,IxdalinColors2.IxdalinLightGrayW50,IxdalinColors2.Transparent},// 4 Readonly
            },
            new Color[][]
            {
                new Color[]{IxdalinColors2.IxdalinWhite,IxdalinColors2.IxdalinBlack,IxdalinColors2.IxdalinLightGrayW50,IxdalinColors2.IxdalinBlack},// 0 Default
                new Color[]{IxdalinColors2.IxdalinWhite,IxdalinColors2.IxdalinLightBlueW50,IxdalinColors2.IxdalinLightGrayW50,IxdalinColors2.IxdalinLightBlue},// 1 Hover
                new Color[]{IxdalinColors2.IxdalinWhite,IxdalinColors2.IxdalinLightBlueW50,IxdalinColors2.IxdalinLightGrayW50,IxdalinColors2.IxdalinLightBlue},// 2 Active
                new Color[]{IxdalinColors2.IxdalinWhite,IxdalinColors2.IxdalinLightGray, IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.Transparent},// 3 Diasabled
                new Color[]{IxdalinColors2.IxdalinWhite,IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.Transparent },// 4 Readonly
            },
            new Color[][]
             {
                new Color[]{IxdalinColors.IxdalinGray2,IxdalinColors2.IxdalinBlack,IxdalinColors2.IxdalinLightGrayW50,IxdalinColors2.IxdalinBlack},// 0 Default
                new Color[]{IxdalinColors.IxdalinGray2,IxdalinColors2.IxdalinBlack, IxdalinColors2.IxdalinLightGrayW50, BlueBarActive},// 1 Hover
                new Color[]{IxdalinColors.IxdalinWhite,BlueBarActive,IxdalinColors2.IxdalinLightGrayW50,BlueBarActive},// 2 Active
                new Color[]{IxdalinColors.IxdalinGray10,IxdalinColors2.IxdalinDarkGray,IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.Transparent},// 3 Diasabled
                new Color[]{IxdalinColors.IxdalinGray2,IxdalinColors2.IxdalinDarkGray, IxdalinColors2.IxdalinLightGrayW50, IxdalinColors2.Transparent},// 4 Readonly
            }
        };


        /// <summary>
        /// Four colors indexed by CSImageControlColorState cast to int. SetImageControlColor
        /// ignores any value outside 0 to 3.
        /// </summary>
        private static Color[] s_imageControlColors = new Color[]
{
            IxdalinColors2.IxdalinDarkBlue, IxdalinColors2.IxdalinLightBlueW50, IxdalinColors2.IxdalinLightBlue, IxdalinColors2.IxdalinLightGray
};

        private ColorScheme()
        {
        }

        /// <summary>
        /// Applies one color to each property whose CSColorItem flag is set in item, so a combined
        /// value such as BackGround | DialogFont sets both in one call. Only five members have a
        /// case, and any other matching member is ignored.
        /// </summary>
        public static void SetColor(CSColorItem item, Color  color)
        {
            

            // Enum.GetValues returns every defined member, so each member is tested once against
            // item.
            foreach (CSColorItem csciItem in Enum.GetValues(typeof(CSColorItem)))
            {
                // HasFlag is true for any member whose bits are all present in item, and also for
                // a member whose value is zero. Several iterations can therefore reach the switch
                // for one call.
                if (item.HasFlag(csciItem))
                {
                    switch (csciItem)
                    {
                        case CSColorItem.BackGround:
                            ColorScheme.BackGroundColor = color;
                            break;
                        case CSColorItem.DialogBackground:
                            ColorScheme.DialogBackgroundColor = color;
                            break;
                        case CSColorItem.DialogFont:
                            ColorScheme.DialogFontColor = color;
                            break;
                        case CSColorItem.DialogDivider:
                            ColorScheme.DialogDividerColor = color;
                            break;
                        case CSColorItem.DilogBorderColor:
                            ColorScheme.DialogBorderColor = color;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the color of each ControlStatus member that is both set in status and already a
        /// key of s_controlStatusColor. Any other status is skipped and never added, so
        /// GetControlStatusColor keeps returning the caller's default for it.
        /// </summary>
        public static void SetControlBorderColor(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus status, Color color)
        {
            foreach (Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus stItem in Enum.GetValues(typeof(Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.ControlStatus)))
            {
                if (status.HasFlag(stItem))
                {
                    if ( s_controlStatusColor.ContainsKey(stItem))
                    {
                        s_controlStatusColor[stItem] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Writes color into column (int)oi of each row whose state flag is set. Example: state
        /// Hover | Active maps through s_mapControlStateFlagToIndex to rows 1 and 2, so both rows
        /// get the color in that column. TryGetValue skips flag members that have no map entry. An
        /// oi value of 4 or more lies outside the four-entry rows and throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static void SetControlColor(CSObjectItem oi, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.ControlStateFlags state, Color color)
        {
            foreach (IxdalinStyle.ControlStateFlags stItem in Enum.GetValues(typeof(IxdalinStyle.ControlStateFlags)))
            {
                if (state.HasFlag(stItem))
                {
                    int col = 0;
                    if (s_mapControlStateFlagToIndex.TryGetValue(stItem, out col))
                    {
                        s_controlColors[col][(int)oi] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same flag walk as SetControlColor, but writes into the rows of one button type.
        /// Example: bType cast to 0 (Primary), state Disabled and oi cast to 1 writes
        /// s_buttonColors[0][3][1], which starts as white. A bType outside 0 to 3 throws, because
        /// the table has only four button types.
        /// </summary>
        public static void SetButtonColor(CSButtonType bType, CSObjectItem oi, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.ControlStateFlags state, Color color)
        {
            foreach (IxdalinStyle.ControlStateFlags stItem in Enum.GetValues(typeof(IxdalinStyle.ControlStateFlags)))
            {
                if (state.HasFlag(stItem))
                {
                    int col = 0;
                    if (s_mapControlStateFlagToIndex.TryGetValue(stItem, out col))
                    {
                        s_buttonColors[(int)bType][col][(int)oi] = color;
                    }
                }
            }
        }

        
        /// <summary>
        /// Compares pi for equality, not with HasFlag, so it sets exactly one target or nothing.
        /// The header cases write static members of FlatTabControl, and Background sets
        /// TabPageBackgroundColor in this class.
        /// </summary>
        public static void SetPageColor(CSPageItem pi, Color color)
        {
            switch (pi)
            {
                case CSPageItem.HeaderBackground:
                    // The color is wrapped in a new SolidBrush because HeaderBG holds a brush, not
                    // a Color.
                    FlatTabControl.FlatTabControl.HeaderBG = new SolidBrush(color);
                    break;
                case CSPageItem.HeaderBackgroundDisabled:
                    // Entries 0 and 1 both receive the color, and the four header-state cases
                    // below do the same.
                    FlatTabControl.FlatTabControl.backgroundDisabled[0] = color;
                    FlatTabControl.FlatTabControl.backgroundDisabled[1] = color;
                    break;
                case CSPageItem.HeaderBackgroundNotSelected:
                    FlatTabControl.FlatTabControl.backgroundNotSelected[0] = color;
                    FlatTabControl.FlatTabControl.backgroundNotSelected[1] = color;
                    break;
                case CSPageItem.HeaderBackgroundSelected:
                    FlatTabControl.FlatTabControl.backgroundSelected[0] = color;
                    FlatTabControl.FlatTabControl.backgroundSelected[1] = color;
                    break;
                case CSPageItem.HeaderBackgroundMouseDown:
                    FlatTabControl.FlatTabControl.backgroundSelectedMouseDown[0] = color;
                    FlatTabControl.FlatTabControl.backgroundSelectedMouseDown[1] = color;
                    break;
                case CSPageItem.HeaderBackgroundMouseHover:
                    FlatTabControl.FlatTabControl.backgroundMouseHover[0] = color;
                    FlatTabControl.FlatTabControl.backgroundMouseHover[1] = color;
                    break;
                case CSPageItem.Background:
                    ColorScheme.TabPageBackgroundColor = color;
                    break;
            }
        }
   

        /// <summary>
        /// Compares gi for equality, so only a single listed member has any effect and any other
        /// value changes nothing.
        /// </summary>
        public static void SetGroupColor (CSGroupItem gi, Color color)
        {
            switch (gi)
            {
                case CSGroupItem.HeaderBackground:
                    ColorScheme.GroupBoxHeaderColor = color;
                    break;
                case CSGroupItem.HeaderFont:
                    ColorScheme.GroupBoxHeaderFontColor = color;
                    break;
                case CSGroupItem.Background:
                    ColorScheme.GroupBoxBackColor = color;
                    break;
            }
        }

        /// <summary>
        /// For each tab state set in state, finds its index 0 to 3 and applies the color to the
        /// part chosen by ti. Example: ti Text with state Hover sets BlueBarRenderer.Text[1] and
        /// FlatTabControl.tabTextHover. The ti switch sits inside the loop, so state also decides
        /// how often parts that ignore the index are written.
        /// </summary>
        public static void SetTabColor(CSTabItem ti, CSTabState state, Color color)
        {
            foreach (CSTabState stItem in Enum.GetValues(typeof(CSTabState)))
            {
                if (state.HasFlag(stItem))
                {
                    int col = 0;
                    if (s_mapTabStateToIndex.TryGetValue(stItem, out col))
                    {
                        switch (ti)
                        {
                            case CSTabItem.HeaderBackgroundStandard:
                                BlueBarRenderer.BackgroundStandard[col] = color;
                                break;
                            case CSTabItem.HeaderBackgroundOptional:
                                BlueBarRenderer.BackgroundOptional[col] = color;
                                break;
                            // Does not use the state index. Both background properties get the
                            // same color once for each matching state.
                            case CSTabItem.Background:
                                ColorScheme.DeviceConfigViewTabBackground = color;
                                ColorScheme.TabPageBackgroundColor = color;
                                break;
                            case CSTabItem.Text:
                                // Active has no FlatTabControl text field, so for Active only
                                // BlueBarRenderer.Text[3] changes.
                                BlueBarRenderer.Text[col] = color;

                                switch(stItem)
                                {
                                    case CSTabState.Hover:
                                        FlatTabControl.FlatTabControl.tabTextHover = color;
                                        break;
                                    case CSTabState.Selected:
                                        FlatTabControl.FlatTabControl.tabTextSelected = color;
                                        break;
                                    case CSTabState.Normal:
                                        FlatTabControl.FlatTabControl.tabTextNotSelected = color;
                                        break;
                                }

                                break;
                            // Only Normal and Selected have base-line targets. Normal also sets
                            // both BlueBarRenderer dividers, and Hover or Active change nothing
                            // here.
                            case CSTabItem.BaseLine:
                                switch (stItem)
                                {
                                    case CSTabState.Normal:
                                        FlatTabControl.FlatTabControl.baseLineNotSelectedColor = color;
                                        BlueBarRenderer.DividerStandard = color;
                                        BlueBarRenderer.DividerOptional = color;
                                        break;
                                    case CSTabState.Selected:
                                        FlatTabControl.FlatTabControl.baseLineSelectedColor = color;
                                        break;
                                }

                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same flag walk as SetControlColor, writing only into list view block 2. Blocks
        /// 0 and 1 have no setter in this class. Example: state Active with oi cast to 3 replaces
        /// BlueBarActive at s_listViewDefaultColorTable[2][2][3].
        /// </summary>
        public static void SetVTabColor(CSObjectItem oi, Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018.IxdalinStyle.ControlStateFlags state, Color color)
        {
            foreach (IxdalinStyle.ControlStateFlags stItem in Enum.GetValues(typeof(IxdalinStyle.ControlStateFlags)))
            {
                if (state.HasFlag(stItem))
                {
                    int col = 0;
                    if (s_mapControlStateFlagToIndex.TryGetValue(stItem, out col))
                    {
                        s_listViewDefaultColorTable[2][col][(int)oi] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the color of each track bar item whose flag is set in item and that is already
        /// a key. No keys are added, so the fallback in GetTrackBarColor stays in place for any
        /// other item.
        /// </summary>
        public static void SetTrackBarColor(IxdalinStyle.TrackBarItem item, Color color)
        {
            foreach (IxdalinStyle.TrackBarItem tbItem in Enum.GetValues(typeof(IxdalinStyle.TrackBarItem)))
            {
                if (item.HasFlag(tbItem))
                {
                    if (s_trackBarColor.ContainsKey(tbItem))
                    {
                        s_trackBarColor[tbItem] = color;
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern for check box items. Each set flag that is a key of
        /// s_checkboxColor gets the color, and the rest are skipped.
        /// </summary>
        public static void SetCheckBoxColor(CSCheckBoxItem item, Color color)
        {
            foreach (CSCheckBoxItem csItem in Enum.GetValues(typeof(CSCheckBoxItem)))
            {
                if (item.HasFlag(csItem))
                {
                    if (s_checkboxColor.ContainsKey(csItem))
                    {
                        s_checkboxColor[csItem] = color;
                    }
                }
            }
        }


        /// <summary>
        /// Indexes the four-entry array directly by the enum's integer value. Out-of-range values
        /// return without a change instead of throwing.
        /// </summary>
        public static void SetImageControlColor(CSImageControlColorState state, Color color)
        {
            int stateInt = (int)state;

            if (stateInt < 0 || stateInt >= s_imageControlColors.Length) return;

            s_imageControlColors[stateInt] = color;
        }

        /// <summary>
        /// Replaces one icon property by exact match and ignores any other value. The copies in
        /// s_controlStatusColor are not updated, so status colors keep their earlier values until
        /// SetControlBorderColor sets them.
        /// </summary>
        public static void SetIconColor(CSIconColor iconColor, Color color)
        {
            switch (iconColor)
            {
                case CSIconColor.Red:
                    IconColorRed = color;
                    break;
                case CSIconColor.Green:
                    IconColorGreen = color;
                    break;
                case CSIconColor.Blue:
                    IconColorBlue = color;
                    break;
                case CSIconColor.Yellow:
                    IconColorYellow = color;
                    break;
                case CSIconColor.Orange:
                    IconColorOrange = color;
                    break;
                case CSIconColor.Gray:
                    IconColorGray = color;
                    break;
                case CSIconColor.Default:
                    IconColorDefault = color;
                    break;
            }

        }

        /// <summary>
        /// Matches one link label state to its property. Any other value changes nothing.
        /// </summary>
        public static void SetLinkLabelColor(CSLinkLabelStateColor state, Color color)
        {
            switch (state)
            {
                case CSLinkLabelStateColor.DisabledReadonly:
                    LinkLabelDisabledReadonly = color;
                    break;
                case CSLinkLabelStateColor.FocusedHover:
                    LinkLabelFocusedHover = color;
                    break;
                case CSLinkLabelStateColor.MouseDown:
                    LinkLabelMouseDown = color;
                    break;
                case CSLinkLabelStateColor.DefaultVisited:
                    LinkLabelDefaultVisited = color;
                    break;
                case CSLinkLabelStateColor.DefaultNotVisited:
                    LinkLabelDefaultNotVisited = color;
                    break;
            }
        }

        /// <summary>
        /// Matches item to one of eight drop-down list colors. Any other value is ignored.
        /// </summary>
        public static void SetDropDownListColor(CSDropDownListColor item, Color color)
        {
            switch (item)
            {
                case CSDropDownListColor.BackColorNotSelected:
                    DropDownListBackColorNotSelected = color;
                    break;
                case CSDropDownListColor.BackColorSelected:
                    DropDownListBackColorSelected = color;
                    break;
                case CSDropDownListColor.BackColorHover:
                    DropDownListBackColorHover = color;
                    break;
                case CSDropDownListColor.BackColorDisabled:
                    DropDownListBackColorDisabled = color;
                    break;
                case CSDropDownListColor.ForeColorNotSelected:
                    DropDownListForeColorNotSelected = color;
                    break;
                case CSDropDownListColor.ForeColorSelected:
                    DropDownListForeColorSelected = color;
                    break;
                case CSDropDownListColor.ForeColorHover:
                    DropDownListForeColorHover = color;
                    break;
                case CSDropDownListColor.ForeColorDisabled:
                    DropDownListForeColorDisabled = color;
                    break;
            }
        }

        /// <summary>
        /// Looks status up as an exact key. A combined value, which SetControlBorderColor would
        /// split into its flags, or any unlisted value returns defaultColor.
        /// </summary>
        public static Color GetControlStatusColor(ControlStatus status, Color defaultColor)
        {
            if (s_controlStatusColor.ContainsKey(status))
            {
                return s_controlStatusColor[status];
            }
            return defaultColor;
        }


        /// <summary>
        /// An unknown item gets the current Default color, so it follows any change made to Default
        /// through SetTrackBarColor.
        /// </summary>
        public static Color GetTrackBarColor(IxdalinStyle.TrackBarItem item)
        {
            if (s_trackBarColor.ContainsKey(item))
            {
                return s_trackBarColor[item];
            }

            // Default is a key from the initializer, and no method removes keys, so this lookup
            // cannot miss.
            return s_trackBarColor[IxdalinStyle.TrackBarItem.Default];
        }

        /// <summary>
        /// Color.Empty is returned for any item outside the thirteen keys, marking it as having no
        /// entry.
        /// </summary>
        public static Color GetCheckBoxColor(CSCheckBoxItem item)
        {
            if (s_checkboxColor.ContainsKey(item))
            {
                return s_checkboxColor[item];
            }
            return System.Drawing.Color.Empty;
        }

        /// <summary>
        /// There is no bounds check. state selects the row and type the column, both cast straight
        /// to int, so values outside 0 to 4 and 0 to 3 throw IndexOutOfRangeException. The
        /// flag-based setters reach rows through s_mapControlStateFlagToIndex instead.
        /// </summary>
        public static Color GetControlColor(IxdalinStyle.ControlState state, IxdalinStyle.ControlColors type)
        {
            return s_controlColors[(int)state][(int)type];
        }

        /// <summary>
        /// Records the scheme, then runs ColorSchemeReactPrime.Apply only for ReactPrime. Any other
        /// scheme keeps the colors currently set, including those applied by an earlier Init.
        /// </summary>
        public static void Init(ColorSchemeEn scheme)
        {
            ActiveScheme = scheme;
            if (scheme == ColorSchemeEn.ReactPrime)
            {
                ColorSchemeReactPrime.Apply();
            }
        }

        /// <summary>
        /// These accessors return the live arrays, not copies. A caller that writes an element
        /// changes the colors seen by every other reader, without going through the Set methods.
        /// </summary>
        public static Color[][] ControlColors { get { return s_controlColors; } }
        public static Color[][][] ButtonColors { get { return s_buttonColors; } }
        public static Color[][][] ListViewDefaultColorTable { get { return s_listViewDefaultColorTable; } }
        public static Color[] ImageControlColors { get { return s_imageControlColors; } }


    }
}
