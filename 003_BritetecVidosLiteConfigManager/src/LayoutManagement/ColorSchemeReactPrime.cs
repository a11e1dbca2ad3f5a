using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Reflection;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.LayoutManagement
{
    /// <summary>
    /// Defines the React Prime color scheme with PrimeFlex colors extracted from CSS/garnerex.css.
    /// </summary>
    public static class ColorSchemeReactPrime
    {
        /// <summary>
        /// The parser is filled lazily on first use by any getter, by Apply, or by a static
        /// initialiser below. It stays null until LoadCssTheme has read the embedded stylesheet.
        /// Static fields such as ListViewDefaultColorTable and ImageControlColors call colour
        /// getters during type initialisation. So a missing resource surfaces there, wrapped in a
        /// TypeInitializationException, before any member can be used.
        /// </summary>
        private static CssThemeParser? s_cssParser;
        /// <summary>
        /// This flag is set only after LoadCssContent returns. If reading or parsing throws, it
        /// stays false and the next colour request tries the whole load again.
        /// </summary>
        private static bool s_loaded = false;

        #region React Prime Primary Colors

        /// <summary>
        /// Primary color (Garnerex theme)
        /// Extracted from --primary-color: #23223F
        /// </summary>
        public static Color Primary => GetCssVariableColor("primary-color", Color.FromArgb(35, 34, 63));

        /// <summary>
        /// Primary color hover (Garnerex theme)
        /// Extracted from --primary-color-dark: #15142A
        /// </summary>
        public static Color PrimaryHover => GetCssVariableColor("primary-color-dark", Color.FromArgb(21, 20, 38));

        /// <summary>
        /// Primary color pressed/active (Garnerex theme)
        /// Extracted from --primary-color-darker: #0D0D18
        /// </summary>
        public static Color PrimaryActive => GetCssVariableColor("primary-color-darker", Color.FromArgb(13, 13, 24));

        /// <summary>
        /// Primary color light variant (Garnerex theme)
        /// Extracted from --primary-color-light: #E4E3FF
        /// </summary>
        public static Color PrimaryLight => GetCssVariableColor("primary-color-light", Color.FromArgb(228, 227, 255));

        /// <summary>
        /// Secondary color (Garnerex theme)
        /// Extracted from --secondary-color: #64748B
        /// </summary>
        public static Color Secondary => GetCssVariableColor("secondary-color", Color.FromArgb(100, 116, 139));

        /// <summary>
        /// Secondary dark variant (Garnerex theme)
        /// Extracted from --secondary-color-dark: #58576E
        /// </summary>
        public static Color SecondaryDark => GetCssVariableColor("secondary-color-dark", Color.FromArgb(88, 87, 110));

        /// <summary>
        /// Secondary darker variant (Garnerex theme)
        /// Extracted from --secondary-color-darker: #111111
        /// </summary>
        public static Color SecondaryDarker => GetCssVariableColor("secondary-color-darker", Color.FromArgb(17, 17, 17));

        /// <summary>
        /// Success color (Garnerex theme)
        /// Extracted from --success-color: #20B3AA
        /// </summary>
        public static Color Success => GetCssVariableColor("success-color", Color.FromArgb(32, 179, 170));

        /// <summary>
        /// Success light variant (Garnerex theme)
        /// Extracted from --success-color-light: #B1F1E4
        /// </summary>
        public static Color SuccessLight => GetCssVariableColor("success-color-light", Color.FromArgb(177, 241, 228));

        /// <summary>
        /// Warning color (Garnerex theme)
        /// Extracted from --warning-color: #FFA200
        /// </summary>
        public static Color Warning => GetCssVariableColor("warning-color", Color.FromArgb(255, 162, 0));

        /// <summary>
        /// Warning light variant (Garnerex theme)
        /// Extracted from --warning-color-light: #FFEEAA
        /// </summary>
        public static Color WarningLight => GetCssVariableColor("warning-color-light", Color.FromArgb(255, 238, 170));

        /// <summary>
        /// Error/Danger color (Garnerex theme)
        /// Extracted from --danger-color: #EF4461
        /// </summary>
        public static Color Error => GetCssVariableColor("danger-color", Color.FromArgb(239, 68, 97));

        /// <summary>
        /// Error light variant (Garnerex theme)
        /// Extracted from --danger-color-light: #FFCED6
        /// </summary>
        public static Color ErrorLight => GetCssVariableColor("danger-color-light", Color.FromArgb(255, 206, 214));

        /// <summary>
        /// Info color (Garnerex theme - primary variation)
        /// Extracted from --primary-color-havelock: #1789EE
        /// </summary>
        public static Color Info => GetCssVariableColor("primary-color-havelock", Color.FromArgb(23, 137, 238));

        /// <summary>
        /// Info light variant (Garnerex theme)
        /// Extracted from --primary-color-havelock-light: #ADD9FF
        /// </summary>
        public static Color InfoLight => GetCssVariableColor("primary-color-havelock-light", Color.FromArgb(173, 217, 255));

        /// <summary>
        /// Text color for primary backgrounds
        /// Default to white (maintained from original)
        /// </summary>
        public static Color TextOnPrimary => GetCssVariableColor("text-color-primary", Color.White);

        #endregion

        #region PrimeFlex Surface Colors (Garnerex Theme)

        /// <summary>
        /// Surface 0 - White background (maintained from original)
        /// </summary>
        public static Color Surface0 => Color.White;

        /// <summary>
        /// Surface 50 (Garnerex theme)
        /// Extracted from --surface-color-light: #F6F9FC
        /// </summary>
        public static Color Surface50 => GetCssVariableColor("surface-color-light", Color.FromArgb(246, 249, 252));

        /// <summary>
        /// Surface 100 (Garnerex theme)
        /// Extracted from --surface-color: #EFF3F8
        /// </summary>
        public static Color Surface100 => GetCssVariableColor("surface-color", Color.FromArgb(239, 243, 248));

        /// <summary>
        /// Surface 200 (Garnerex theme)
        /// Extracted from --surface-border: #E5E7EB
        /// </summary>
        public static Color Surface200 => GetCssVariableColor("surface-border", Color.FromArgb(229, 231, 235));

        /// <summary>
        /// Surface 300 (Garnerex theme)
        /// Extracted from .p-inputtext border-color: #D1D5DB
        /// </summary>
        public static Color Surface300 => GetComponentColor(".p-inputtext", "border-color", Color.FromArgb(209, 213, 219));

        /// <summary>
        /// Surface 400 - Medium gray (maintained from original)
        /// </summary>
        public static Color Surface400 => Color.FromArgb(156, 163, 175);

        /// <summary>
        /// Surface 600 - Dark gray (maintained from original)
        /// </summary>
        public static Color Surface600 => Color.FromArgb(75, 85, 99);

        #endregion

        #region React Prime Button States

        /// <summary>
        /// Hover state background for buttons
        /// Extracted from --surface-hover: #F3F4F6
        /// </summary>
        public static Color HoverBackground => GetCssVariableColor("surface-hover", Color.FromArgb(243, 244, 246));

        /// <summary>
        /// Active/Highlighted state background
        /// Uses primary-light color from PrimaryLight property
        /// </summary>
        public static Color ActiveBackground => PrimaryLight;

        /// <summary>
        /// Disabled state background
        /// Extracted from .p-disabled { background-color: #EFF3F8 }
        /// </summary>
        public static Color DisabledBackground => GetComponentColor(".p-disabled", "background-color", Surface100);

        /// <summary>
        /// Disabled state border and text
        /// Uses Surface200 color (Garnerex theme)
        /// </summary>
        public static Color DisabledBorder => Surface200;

        #endregion

        #region React Prime Border Colors

        /// <summary>
        /// Default input border color (1px solid)
        /// Extracted from .p-inputtext border: 1px solid #D1D5DB
        /// </summary>
        public static Color BorderDefault => GetComponentColor(".p-inputtext", "border-color", Color.FromArgb(209, 213, 219));

        /// <summary>
        /// Input border on hover
        /// Extracted from .p-inputtext:enabled:hover { border-color: #9CA3AF }
        /// </summary>
        public static Color BorderHover => GetComponentColor(".p-inputtext:enabled:hover", "border-color", Color.FromArgb(156, 163, 175));

        #endregion

        #region Button Colors

        /// <summary>
        /// Button background color
        /// Extracted from .p-button background: #23223F
        /// </summary>
        public static Color ButtonBackground => GetComponentColor(".p-button", "background", Primary);

        /// <summary>
        /// Button background hover state
        /// Extracted from .p-button:not(:disabled):hover { background: #15142A }
        /// </summary>
        public static Color ButtonBackgroundHover => GetComponentColor(".p-button:not(:disabled):hover", "background", PrimaryHover);

        /// <summary>
        /// Button background active/pressed state
        /// Extracted from .p-button:not(:disabled):active { background: #0D0D18 }
        /// </summary>
        public static Color ButtonBackgroundActive => GetComponentColor(".p-button:not(:disabled):active", "background", PrimaryActive);

        /// <summary>
        /// Button text color
        /// Extracted from .p-button color: #FFFFFF
        /// </summary>
        public static Color ButtonColor => GetComponentColor(".p-button", "color", TextOnPrimary);

        /// <summary>
        /// Button border color
        /// Extracted from .p-button border: #23223F
        /// </summary>
        public static Color ButtonBorder => GetComponentColor(".p-button", "border-color", Primary);

        #endregion

        #region Dropdown Colors

        /// <summary>
        /// Dropdown item background (transparent/surface card)
        /// </summary>
        public static Color DropDownItemBackground => GetComponentColor(".p-dropdown-panel .p-dropdown-items .p-dropdown-item", "background", Color.Transparent);

        /// <summary>
        /// Dropdown item hover state
        /// Extracted from .p-dropdown-item:not(.p-highlight):not(.p-disabled):focus { background: #F3F4F6 }
        /// </summary>
        public static Color DropDownItemHover => GetComponentColor(".p-dropdown-panel .p-dropdown-items .p-dropdown-item:not(.p-highlight):not(.p-disabled).p-focus", "background", Color.FromArgb(243, 244, 246));

        /// <summary>
        /// Dropdown item selected state background
        /// Extracted from .p-dropdown-item.p-highlight { background: #E4E3FF }
        /// </summary>
        public static Color DropDownItemSelected => GetComponentColor(".p-dropdown-panel .p-dropdown-items .p-dropdown-item.p-highlight", "background", PrimaryLight);

        /// <summary>
        /// Dropdown item selected state text color
        /// Extracted from .p-dropdown-item.p-highlight { color: #0D0D18 }
        /// </summary>
        public static Color DropDownItemColorSelected => GetComponentColor(".p-dropdown-panel .p-dropdown-items .p-dropdown-item.p-highlight", "color", PrimaryActive);

        #endregion

        #region Checkbox Colors

        /// <summary>
        /// Checkbox border color (1px solid)
        /// Extracted from .p-checkbox .p-checkbox-box border: 1px solid #d1d5db
        /// </summary>
        public static Color CheckBoxBorder => GetComponentColor(".p-checkbox .p-checkbox-box", "border-color", Color.FromArgb(209, 213, 219));

        /// <summary>
        /// Checkbox background (unchecked)
        /// Extracted from .p-checkbox .p-checkbox-box background: #FFFFFF
        /// </summary>
        public static Color CheckBoxBackground => GetComponentColor(".p-checkbox .p-checkbox-box", "background", Color.White);

        /// <summary>
        /// Checkbox background (checked)
        /// Extracted from .p-checkbox.p-highlight .p-checkbox-box { background: #23223F }
        /// </summary>
        public static Color CheckBoxCheckedBackground => GetComponentColor(".p-checkbox.p-highlight .p-checkbox-box", "background", Primary);

        /// <summary>
        /// Checkbox border (checked)
        /// Extracted from .p-checkbox.p-highlight .p-checkbox-box { border-color: #23223F }
        /// </summary>
        public static Color CheckBoxCheckedBorder => GetComponentColor(".p-checkbox.p-highlight .p-checkbox-box", "border-color", Primary);

        /// <summary>
        /// Checkbox border (hover)
        /// Extracted from .p-checkbox:not(.p-disabled):has(.p-checkbox-input:hover) .p-checkbox-box { border-color: #23223F }
        /// </summary>
        public static Color CheckBoxHoverBorder => GetComponentColor(".p-checkbox:not(.p-disabled):has(.p-checkbox-input:hover) .p-checkbox-box", "border-color", Primary);

        /// <summary>
        /// Checkbox icon color (pi-check)
        /// Extracted from .p-checkbox .p-checkbox-box .p-checkbox-icon { color: #FFFFFF }
        /// </summary>
        public static Color CheckBoxIconColor => GetComponentColor(".p-checkbox .p-checkbox-box .p-checkbox-icon", "color", Color.White);

        #endregion

        #region Input Text Colors

        /// <summary>
        /// Input field background
        /// Extracted from .p-inputtext background: #FFFFFF
        /// </summary>
        public static Color InputTextBackground => GetComponentColor(".p-inputtext", "background", Color.White);

        /// <summary>
        /// Input field border (1px solid)
        /// Extracted from .p-inputtext border: 1px solid #D1D5DB
        /// </summary>
        public static Color InputTextBorder => GetComponentColor(".p-inputtext", "border-color", Color.FromArgb(209, 213, 219));

        /// <summary>
        /// Input field hover border
        /// Extracted from .p-inputtext:enabled:hover { border-color: #9CA3AF }
        /// </summary>
        public static Color InputTextHoverBorder => GetComponentColor(".p-inputtext:enabled:hover", "border-color", Color.FromArgb(156, 163, 175));

        /// <summary>
        /// Input field focus border
        /// Extracted from .p-inputtext:enabled:focus { border-color: #23223F }
        /// </summary>
        public static Color InputTextFocusBorder => GetComponentColor(".p-inputtext:enabled:focus", "border-color", Primary);

        /// <summary>
        /// Input field disabled background
        /// Extracted from .p-inputtext:disabled { background: #EFF3F8 }
        /// </summary>
        public static Color InputTextDisabledBackground => GetComponentColor(".p-inputtext:disabled", "background", Surface100);

        /// <summary>
        /// Input field placeholder color
        /// Uses text-secondary color
        /// </summary>
        public static Color InputTextPlaceholder => TextSecondary;

        #endregion

        #region Group Box Colors

        /// <summary>
        /// Group box header background
        /// Uses surface0 color (React Prime Garnerex theme)
        /// </summary>
        public static Color GroupBoxHeaderBackground => Surface0;

        /// <summary>
        /// Group box header text color
        /// Uses text-primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color GroupBoxHeaderFont => TextPrimary;

        /// <summary>
        /// Group box background
        /// Uses surface0 color (React Prime Garnerex theme)
        /// </summary>
        public static Color GroupBoxBackground => Surface0;

        #endregion

        #region Control/View Colors

        /// <summary>
        /// General control background color
        /// Uses surface0 color (React Prime Garnerex theme)
        /// </summary>
        public static Color ControlBackgroundColor => Surface0;

        /// <summary>
        /// Main form background color
        /// Uses surface0 color (React Prime Garnerex theme)
        /// </summary>
        public static Color BackGround => Surface0;

        /// <summary>
        /// Config view header background
        /// Uses surface100 color (React Prime Garnerex theme)
        /// </summary>
        public static Color ConfigViewHeader => Surface100;

        /// <summary>
        /// Tree view hover row background
        /// Uses surface100 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TreeHoverRow => Surface100;

        /// <summary>
        /// Tree view even row background
        /// Uses surface50 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TreeEvenRows => Surface50;

        /// <summary>
        /// Tab page background color
        /// Uses surface50 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TabPageBackground => Surface50;

        /// <summary>
        /// Active blue bar color
        /// Uses primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color BlueBarActive => Primary;

        #endregion

        #region Icon Colors

        /// <summary>
        /// Icon red color
        /// Uses error color (React Prime Garnerex theme)
        /// </summary>
        public static Color IconRed => Error;

        /// <summary>
        /// Icon green color
        /// Uses success color (React Prime Garnerex theme)
        /// </summary>
        public static Color IconGreen => Success;

        /// <summary>
        /// Icon blue color
        /// Uses info color (React Prime Garnerex theme)
        /// </summary>
        public static Color IconBlue => Info;

        /// <summary>
        /// Icon yellow color
        /// Uses warning color (React Prime Garnerex theme)
        /// </summary>
        public static Color IconYellow => Warning;

        /// <summary>
        /// Icon orange color
        /// Uses PrimeFlex orange-500
        /// </summary>
        public static Color IconOrange => Color.FromArgb(249, 115, 22);

        /// <summary>
        /// Icon gray color
        /// Uses surface400 color (React Prime Garnerex theme)
        /// </summary>
        public static Color IconGray => Surface400;

        /// <summary>
        /// Icon default color
        /// Uses primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color IconDefault => Primary;

        #endregion

        #region LinkLabel Colors

        /// <summary>
        /// LinkLabel disabled or readonly state
        /// Uses text-disabled color (React Prime Garnerex theme)
        /// </summary>
        public static Color LinkLabelDisabledReadonly => TextDisabled;

        /// <summary>
        /// LinkLabel focused or hover state
        /// Uses primary-dark color (React Prime Garnerex theme)
        /// </summary>
        public static Color LinkLabelFocusedHover => PrimaryHover;

        /// <summary>
        /// LinkLabel mouse down state
        /// Uses primary-darker color (React Prime Garnerex theme)
        /// </summary>
        public static Color LinkLabelMouseDown => PrimaryActive;

        /// <summary>
        /// LinkLabel visited state
        /// Uses primary-grape color (React Prime Garnerex theme)
        /// </summary>
        public static Color LinkLabelDefaultVisited => GetCssVariableColor("primary-color-grape", Color.FromArgb(164, 55, 218));

        /// <summary>
        /// LinkLabel not visited state
        /// Uses primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color LinkLabelDefaultNotVisited => Primary;

        #endregion

        #region Dialog Colors

        /// <summary>
        /// Dialog font color
        /// Uses text-primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color DialogFont => TextPrimary;

        /// <summary>
        /// Dialog background color
        /// Uses surface0 color (React Prime Garnerex theme)
        /// </summary>
        public static Color DialogBackground => Surface0;

        /// <summary>
        /// Dialog divider color
        /// Uses surface200 color (React Prime Garnerex theme)
        /// </summary>
        public static Color DialogDivider => Surface200;

        /// <summary>
        /// Dialog border color
        /// Uses surface300 color (React Prime Garnerex theme)
        /// </summary>
        public static Color DialogBorder => Surface300;

        #endregion

        #region DropDownList Colors

        /// <summary>
        /// Dropdown item background for non-selected items
        /// Uses dropdown item background color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListBackNotSelected => DropDownItemBackground;

        /// <summary>
        /// Dropdown item background for selected items
        /// Uses primary-light color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListBackSelected => DropDownItemSelected;

        /// <summary>
        /// Dropdown item background on hover
        /// Uses surface-hover color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListBackHover => DropDownItemHover;

        /// <summary>
        /// Dropdown item background when disabled
        /// Uses surface100 color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListBackDisabled => DisabledBackground;

        /// <summary>
        /// Dropdown item foreground for non-selected items
        /// Uses text-primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListForeNotSelected => TextPrimary;

        /// <summary>
        /// Dropdown item foreground for selected items
        /// Uses primary-darker color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListForeSelected => DropDownItemColorSelected;

        /// <summary>
        /// Dropdown item foreground on hover
        /// Uses text-primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListForeHover => TextPrimary;

        /// <summary>
        /// Dropdown item foreground when disabled
        /// Uses text-disabled color (React Prime Garnerex theme)
        /// </summary>
        public static Color DropDownListForeDisabled => TextDisabled;

        #endregion

        #region TrackBar Colors

        /// <summary>
        /// TrackBar default color
        /// Uses primary color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarDefault => Primary;

        /// <summary>
        /// TrackBar hover color
        /// Uses primary-dark color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarHover => PrimaryHover;

        /// <summary>
        /// TrackBar mouse down color
        /// Uses primary-darker color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarMouseDown => PrimaryActive;

        /// <summary>
        /// TrackBar disabled color
        /// Uses surface400 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarDisabled => Surface400;

        /// <summary>
        /// TrackBar read-only color
        /// Uses surface400 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarReadOnly => Surface400;

        /// <summary>
        /// TrackBar inactive line color when enabled
        /// Uses surface300 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarInactiveLineEnabled => Surface300;

        /// <summary>
        /// TrackBar inactive line color when disabled
        /// Uses surface200 color (React Prime Garnerex theme)
        /// </summary>
        public static Color TrackBarInactiveLineDisabled => Surface200;

        #endregion

        #region CheckBox Colors

        /// <summary>
        /// CheckBox background when checked (shared with button default)
        /// </summary>
        public static Color CheckBoxBackgroundChecked => CheckBoxCheckedBackground;

        /// <summary>
        /// CheckBox background when unchecked
        /// </summary>
        public static Color CheckBoxBackgroundUnchecked => CheckBoxBackground;

        /// <summary>
        /// CheckBox background when disabled
        /// </summary>
        public static Color CheckBoxBackgroundDisabled => DisabledBackground;

        /// <summary>
        /// CheckBox background on hover
        /// </summary>
        public static Color CheckBoxBackgroundHover => PrimaryLight;

        /// <summary>
        /// CheckBox foreground when enabled
        /// </summary>
        public static Color CheckBoxForegroundEnabled => CheckBoxIconColor;

        /// <summary>
        /// CheckBox foreground when disabled
        /// </summary>
        public static Color CheckBoxForegroundDisabled => TextDisabled;

        /// <summary>
        /// CheckBox text when enabled
        /// </summary>
        public static Color CheckBoxTextEnabled => TextPrimary;

        /// <summary>
        /// CheckBox text when disabled
        /// </summary>
        public static Color CheckBoxTextDisabled => TextDisabled;

        #endregion

        #region Typography (React Prime Garnerex Theme)

        /// <summary>
        /// Primary text color (Garnerex theme - black)
        /// </summary>
        public static Color TextPrimary { get; set; } = IxdalinColors2.IxdalinBlack;

        /// <summary>
        /// Secondary text color (Garnerex theme - black, same as TextPrimary, no distinct secondary)
        /// </summary>
        public static Color TextSecondary { get; set; } = IxdalinColors2.IxdalinBlack;

        /// <summary>
        /// Disabled text color (Garnerex theme)
        /// </summary>
        public static Color TextDisabled { get; set; } = IxdalinColors2.IxdalinDarkGrayW25;

        /// <summary>
        /// Default font family (Garnerex theme - Segoe UI)
        /// </summary>
        public static string DefaultFont = "Segoe UI";

        #endregion

        #region Border Radius & Focus Ring (Garnerex Theme)

        /// <summary>
        /// Border radius in pixels (Garnerex theme)
        /// Extracted from --border-radius: 0.375rem (converted to ~6px in Windows Forms context)
        /// Using WinUtil.REM(0.375) to convert 0.375rem to pixels
        /// </summary>
        public static int BorderRadius { get; set; } = WinUtil.REM(0.375);

        /// <summary>
        /// Focus ring width in pixels (Garnerex theme)
        /// Extracted from --focus-ring width in *:focus-visible { outline: 2px solid }
        /// </summary>
        public static int FocusRingWidth { get; set; } = 2;

        #endregion

        /// <summary>
        /// List view color tables for the normal, selected and highlighted states
        /// </summary>
        public static readonly Color[][][] ListViewDefaultColorTable = new[] {
            // Default (normal) state
            new[] {
                new[] { Surface100, TextPrimary, Surface200, TextPrimary },           // Default -> Background, Text, Border, Mark
                new[] { Surface100, TextPrimary, Surface200, Primary }, // Hover
                new[] { Surface100, TextPrimary, Surface200, Primary  }, // Pressed
                new[] { Surface100, TextDisabled, Surface200, Color.Transparent }, // Disabled
                new[] { Surface100, TextDisabled, Surface200, Color.Transparent }  // DisabledWithCheckBox
            },
            // Selected (sunken) state
            new[] {
                new[] { Surface0, TextPrimary, Surface200, TextPrimary },      // Default
                new[] { HoverBackground, TextPrimary, Surface200, Primary }, // Hover
                new[] { ActiveBackground, Primary, Surface200, Primary }, // Pressed -> Active colors
                new[] { Surface0, TextDisabled, Surface200, Color.Transparent }, // Disabled
                new[] { Surface0, TextPrimary, Surface200, Color.Transparent } // DisabledWithCheckBox
            },
            // Highlighted (hover) state
            new[] {
                new[] { Surface50, TextPrimary, Surface200, TextPrimary },    // Default
                new[] { Surface50, TextPrimary, Surface200, Primary }, // Hover
                new[] { Surface0, Primary, Surface200, Primary },   // Pressed
                new[] { DisabledBackground, TextDisabled, Surface200, Color.Transparent }, // Disabled
                new[] { Surface50, TextDisabled, Surface200, Color.Transparent }  // DisabledWithCheckBox
            }
        };

        /// <summary>
        /// Group box header colors (inherited from original)
        /// </summary>
        public static Color[] GroupBoxHeaderColors = new[]
        {
            Color.FromArgb(38, 38, 156),  // Bluish
            Color.FromArgb(0, 210, 255),  // Sky
            Color.FromArgb(128, 156, 19), // Green
            Color.FromArgb(252, 119, 83), // Orange
            Color.FromArgb(32, 179, 170), // Success color from prime theme
            Color.FromArgb(0, 148, 240)   // Ocean
        };

        /// <summary>
        /// Image control colors for different states
        /// </summary>
        public static readonly Color[] ImageControlColors = new[] {
            Primary, PrimaryHover, PrimaryActive, TextDisabled
        };
        /// <summary>
        /// This is expression-bodied, so every read builds new arrays from the current property
        /// values, including any later assignment to TextPrimary or TextDisabled.
        /// ListViewDefaultColorTable and ImageControlColors, by contrast, are fixed once at type
        /// initialisation. Row order (Default, Hover, Focus, Disabled, ReadOnly) and column order
        /// (BackColor, ForeColor, BorderColor, SideBarDragColor) are what ColorScheme indexes by.
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static Color[][] ControlColors => new[] {
            // BackColor, ForeColor, BorderColor, SideBarDragColor
            new[] { Surface0, TextPrimary, BorderDefault, Surface600 },   // Default
            new[] { Surface0, TextPrimary, BorderHover, Primary },   // Hover
            new[] { Surface0, TextPrimary, Primary, Primary },        // Focus
            new[] { DisabledBackground, TextDisabled, DisabledBorder, Surface400 }, // Disabled
            new[] { Surface50, TextPrimary, BorderDefault, Surface0 }   // ReadOnly
        };
        /// <summary>
        /// Button color schemes based on React Prime theme
        /// </summary>
        [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "<Pending>")]
        public static Color[][][] ButtonColors => new[] {
            // Primary style
            new[] {
                new[] { Success, TextOnPrimary, Success, Color.Transparent },         // Default
                new[] { Color.FromArgb(26, 144, 136), TextOnPrimary, Color.FromArgb(26, 144, 136), Color.Transparent }, // Hover
                new[] { Color.FromArgb(20, 115, 109), TextOnPrimary, Color.FromArgb(20, 115, 109), Color.Transparent }, // Active
                new[] { Surface200, TextDisabled, Surface200, Color.Transparent },     // Disabled
                new[] { Surface200, TextDisabled, Surface200, Color.Transparent }      // ReadOnly
            },
            // Secondary style
            new[] {
                new[] { Surface0, Success, Success, Color.Transparent },          // Default
                new[] { Color.FromArgb(230, 248, 246), Success, Success, Color.Transparent }, // Hover
                new[] { Color.FromArgb(204, 241, 237), Color.FromArgb(26, 144, 136), Color.FromArgb(26, 144, 136), Color.Transparent }, // Active
                new[] { DisabledBackground, TextDisabled, Surface200, Color.Transparent },          // Disabled
                new[] { DisabledBackground, TextDisabled, Surface200, Color.Transparent }           // ReadOnly
            },
            // Tertiary style
            new[] {
                new[] { Secondary, TextOnPrimary, Secondary, Color.Transparent },        // Default
                new[] { SecondaryDark, TextOnPrimary, SecondaryDark, Color.Transparent },    // Hover
                new[] { SecondaryDarker, TextOnPrimary, SecondaryDarker, Color.Transparent },   // Active
                new[] { Surface200, TextDisabled, Surface200, Color.Transparent },          // Disabled
                new[] { Surface200, TextDisabled, Surface200, Color.Transparent }               // ReadOnly
            },
            // Link style (all borders transparent, only text/bg change)
            new[] {
                new[] { Color.Transparent, Success, Color.Transparent, Color.Transparent },         // Default
                new[] { HoverBackground, Success, Color.Transparent, Color.Transparent },      // Hover
                new[] { Surface200, Color.FromArgb(26, 144, 136), Color.Transparent, Color.Transparent }, // Active
                new[] { Color.Transparent, TextDisabled, Color.Transparent, Color.Transparent },         // Disabled
                new[] { Color.Transparent, TextDisabled, Color.Transparent, Color.Transparent }          // ReadOnly
            }
        };
        /// <summary>
        /// Initializes color definitions using React Prime color constants
        /// </summary>
        public static void Apply()
        {
            // Each colour getter also loads on demand. This check only makes sure the stylesheet
            // is read once, up front, before the long run of getter calls below.
            if (!s_loaded)
                LoadCssTheme();

            // Info message background color (React Prime Garnerex theme)
            // Uses info color extracted from --primary-color-havelock: #1789EE
            ColorScheme.InfoMessagBackgroundColor = Info;
            // Group Box Header Colors
            ColorScheme.GroupBoxHeaderColors = GroupBoxHeaderColors;

            // Typography - React Prime Garnerex theme
            ColorScheme.DefaultFont = DefaultFont;  // Segoe UI
            // BorderRadius was computed once, from WinUtil.REM(0.375), when the type initialised.
            // Assigning the property before Apply is the only way to override it.
            ColorScheme.BorderRadius = BorderRadius;  // 0.375rem → ~6px
            ColorScheme.FocusRingWidth = FocusRingWidth;  // 2px

            // Background colors - Garnerex theme
            ColorScheme.BackGroundColor = BackGround;  // → surface0
            // Every right-hand side here is a property getter that queries the parser again.
            // Values reflect the stylesheet as loaded at the time Apply runs.
            ColorScheme.GroupBoxBackColor = GroupBoxBackground;  // → surface0
            ColorScheme.GroupBoxHeaderColor = GroupBoxHeaderBackground;  // → surface0
            ColorScheme.ControlBackgroundColor = ControlBackgroundColor;  // → surface0
            ColorScheme.ConfigViewHeaderColor = ConfigViewHeader;  // → surface100 (#EFF3F8)
            ColorScheme.TreeHoverRowColor = TreeHoverRow;  // → surface100
            ColorScheme.TreeEvenRowsColor = TreeEvenRows;  // → surface50 (#F6F9FC)
            ColorScheme.TabPageBackgroundColor = TabPageBackground;  // → surface50
            ColorScheme.BlueBarActive = BlueBarActive;  // → primary (#23223F)

            // Text colors - React Prime Garnerex theme
            ColorScheme.TextPrimary = TextPrimary;  // #000000 (semantic: primary text)
            // TextSecondary defaults to the same black as TextPrimary, so secondary and hint text
            // look like primary text unless it is reassigned first.
            ColorScheme.TextSecondary = TextSecondary;  // #000000 (semantic: secondary text)
            ColorScheme.TextDisabled = TextDisabled;  // (semantic: disabled text)
            // Hint text has no property of its own and always follows TextSecondary.
            ColorScheme.TextHint = TextSecondary;  // #000000 (semantic: hint text)
            // The focus ring takes the light primary tint, not Primary itself, while
            // FocusRingWidth sets its thickness.
            ColorScheme.FocusRing = PrimaryLight;  // #E4E3FF (semantic: focus ring)

            // Legacy mappings for backward compatibility
            ColorScheme.GroupBoxHeaderFontColor = GroupBoxHeaderFont;  // → GroupBoxHeaderFont (text-primary #000000)

            // Icon colors - React Prime Garnerex theme
            ColorScheme.IconColorRed = IconRed;      // → error (#EF4461)
            ColorScheme.IconColorGreen = IconGreen;    // → success (#20B3AA)
            ColorScheme.IconColorBlue = IconBlue;     // → info (#1789EE)
            ColorScheme.IconColorYellow = IconYellow;   // → warning (#FFA200)
            ColorScheme.IconColorOrange = IconOrange;   // → PrimeFlex orange-500 (#f97316)
            ColorScheme.IconColorGray = IconGray;     // → surface400 (#9CA3AF)
            ColorScheme.IconColorDefault = IconDefault;  // → primary (#23223F)

            // LinkLabel colors - React Prime Garnerex theme
            ColorScheme.LinkLabelDisabledReadonly = LinkLabelDisabledReadonly;  // → text-disabled
            ColorScheme.LinkLabelFocusedHover = LinkLabelFocusedHover;       //→ primary-dark (#15142A)
            ColorScheme.LinkLabelMouseDown = LinkLabelMouseDown;           // → primary-darker (#0D0D18)
            ColorScheme.LinkLabelDefaultVisited = LinkLabelDefaultVisited;     // → primary-grape (#A437DA)
            ColorScheme.LinkLabelDefaultNotVisited = LinkLabelDefaultNotVisited;  // → primary (#23223F)

            // Dialog colors - React Prime Garnerex theme
            ColorScheme.DialogFontColor = DialogFont;           // → text-primary (#000000)
            ColorScheme.DialogBackgroundColor = DialogBackground;     // → surface0 (#FFFFFF)
            ColorScheme.DialogDividerColor = DialogDivider;        // → surface200 (#E5E7EB)
            ColorScheme.DialogBorderColor = DialogBorder;         // → surface300 (#D1D5DB)

            // DropDownList colors - React Prime Garnerex theme
            ColorScheme.DropDownListBackColorNotSelected = DropDownListBackNotSelected;  // → dropdown item background (transparent)
            ColorScheme.DropDownListBackColorSelected = DropDownListBackSelected;     // → primary-light (#E4E3FF)
            ColorScheme.DropDownListBackColorHover = DropDownListBackHover;       // → surface-hover (#F3F4F6)
            ColorScheme.DropDownListBackColorDisabled = DropDownListBackDisabled;   // → surface100 (#EFF3F8)
            ColorScheme.DropDownListForeColorNotSelected = DropDownListForeNotSelected;  // → text-primary (#000000)
            ColorScheme.DropDownListForeColorSelected = DropDownListForeSelected;     // → primary-darker (#0D0D18)
            ColorScheme.DropDownListForeColorHover = DropDownListForeHover;       // → text-primary (#000000)
            ColorScheme.DropDownListForeColorDisabled = DropDownListForeDisabled;   // → text-disabled

            // Control border colors - React Prime status indicators
            ColorScheme.SetControlBorderColor(ControlStatus.Validated, Success);  // success (#20B3AA)
            // The Off status shares the warning colour with Warning, so the two cannot be told
            // apart by border colour alone.
            ColorScheme.SetControlBorderColor(ControlStatus.Off, Warning);       // warning (#FFA200) - inactive states
            ColorScheme.SetControlBorderColor(ControlStatus.Warning, Warning);   // warning (#FFA200)
            ColorScheme.SetControlBorderColor(ControlStatus.Error, Error);     // danger (#EF4461)
            // DebugError is drawn the same as Error.
            ColorScheme.SetControlBorderColor(ControlStatus.DebugError, Error);  // danger (#EF4461)

            // TrackBar/ComboBox colors - React Prime primary color scale
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.Default, TrackBarDefault);  // primary (#23223F)
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.Hover, TrackBarHover);    // primary-dark (#15142A)
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.MouseDown, TrackBarMouseDown); // primary-darker (#0D0D18)
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.Disabled, TrackBarDisabled);  // surface400 (#9CA3AF)
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.ReadOnly, TrackBarReadOnly);  // surface400 (#9CA3AF)
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.InactiveLineEnabled, TrackBarInactiveLineEnabled);  // surface300 (#D1D5DB)
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.InactiveLineDisabled, TrackBarInactiveLineDisabled);  // surface200 (#E5E7EB)

            // CheckBox colors - React Prime primary color scale
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.CheckBackgroundDefaultChecked, CheckBoxBackgroundChecked);      // → CheckBoxCheckedBackground (#23223F)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.CheckBackgroundDefaultUnchecked, CheckBoxBackgroundUnchecked);   // → CheckBoxBackground (#FFFFFF)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.CheckBackgroundDisabled, CheckBoxBackgroundDisabled);      // → DisabledBackground (#EFF3F8)
            // Hover on a checkbox uses PrimaryLight directly, while hover on an unchecked box
            // further down uses HoverBackground. The two can differ if the stylesheet changes only
            // one of them.
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.CheckBackgroundHover, CheckBoxBackgroundHover);      // → primary-light (#E4E3FF)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.CheckForegroundEnabled, CheckBoxForegroundEnabled);      // → CheckBoxIconColor (#FFFFFF)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.CheckForegroundDisabled, CheckBoxForegroundDisabled);      // → text-disabled
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.TextForegroundEnabled, CheckBoxTextEnabled);      // → text-primary (#000000)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.TextForegroundDisabled, CheckBoxTextDisabled);      // → text-disabled
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.BorderDefault, CheckBoxBorder);  // checkbox border (#D1D5DB)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.BorderHover, CheckBoxHoverBorder);    // primary (#23223F)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.BorderDisabled, DisabledBorder);   // surface200/disabled-border (#E5E7EB)
            // A checkbox in error takes the same danger colour as the control border for
            // ControlStatus.Error.
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.BorderError, Error);     // danger (#EF4461)
            ColorScheme.SetCheckBoxColor(CSCheckBoxItem.BackgroundHoverUnchecked, HoverBackground); // → surface-hover (#F3F4F6)

            // Image control colors (inherited)
            ColorScheme.SetImageControlColor(CSImageControlColorState.Normal, ImageControlColors[0]);
            ColorScheme.SetImageControlColor(CSImageControlColorState.Hover, ImageControlColors[1]);
            ColorScheme.SetImageControlColor(CSImageControlColorState.Pressed, ImageControlColors[2]);
            ColorScheme.SetImageControlColor(CSImageControlColorState.Disabled, ImageControlColors[3]);

            // Track bar colors
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.Default, Primary);
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.Hover, PrimaryHover);
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.MouseDown, PrimaryActive);
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.Disabled, Surface400);
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.ReadOnly, Surface400);
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.InactiveLineEnabled, Surface300);
            ColorScheme.SetTrackBarColor(IxdalinStyle.TrackBarItem.InactiveLineDisabled, Surface200);

            // Control and button color tables
            ColorScheme.s_controlColors = ControlColors;
            ColorScheme.s_buttonColors = ButtonColors;

            // List view color table
            ColorScheme.s_listViewDefaultColorTable = ListViewDefaultColorTable;

            // Tab colors
            ColorScheme.SetTabColor(CSTabItem.BaseLine, CSTabState.Hover, Primary);
            // On tabs, hover uses Primary while active and selected use Info. The hovered tab
            // therefore looks different from the chosen one.
            ColorScheme.SetTabColor(CSTabItem.BaseLine, CSTabState.Active, Info);
            ColorScheme.SetTabColor(CSTabItem.BaseLine, CSTabState.Selected, Info);
            ColorScheme.SetTabColor(CSTabItem.Text, CSTabState.Hover, Primary);
            ColorScheme.SetTabColor(CSTabItem.Text, CSTabState.Active, Info);
            ColorScheme.SetTabColor(CSTabItem.Text, CSTabState.Selected, Info);

            // Analysis canvas tab background color
            ColorScheme.TabPageBackgroundColor = Surface50;

            // Tab control color in device config view
            ColorScheme.DeviceConfigViewTabBackground = Surface50;

            // Group colors
            ColorScheme.SetGroupColor(CSGroupItem.HeaderBackground, GroupBoxHeaderBackground);
            ColorScheme.SetGroupColor(CSGroupItem.HeaderFont, GroupBoxHeaderFont);
            ColorScheme.SetGroupColor(CSGroupItem.Background, GroupBoxBackground);
        }

        /// <summary>
        /// Looks for and loads the garnerex.css, parsing it and extracting color variables. 
        /// If unable to find a resource it will cause an exception.
        /// </summary>
        /// <exception cref="InvalidOperationException"></exception>
        public static void LoadCssTheme()
        {
            // GetExecutingAssembly returns the assembly holding this class, so the stylesheet must
            // be embedded in this same project.
            Assembly assembly = Assembly.GetExecutingAssembly();
            // A manifest resource name is the default namespace plus the folder path plus the file
            // name, joined with dots. Moving or renaming garnerex.css, or changing the project
            // namespace, makes the lookup return null.
            string resourceName = "Britetec.VidosLite.ConfigManager.Design.Garnerex.garnerex.css";

            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                // GetManifestResourceStream returns null rather than throwing when no resource has
                // this exact, case-sensitive name.
                if (stream == null)
                {
                    throw new InvalidOperationException(
                        "Embedded CSS resource 'garnerex.css' not found.");
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    string cssContent = reader.ReadToEnd();
                    // A fresh parser replaces any previous one, so calling LoadCssTheme again
                    // rereads the stylesheet instead of merging into earlier results.
                    s_cssParser = new CssThemeParser();
                    s_cssParser.LoadCssContent(cssContent);
                    // This is set last, so the flag is true only when the content was fully read
                    // and handed to the parser.
                    s_loaded = true;
                }
            }
        }

        /// <summary>
        /// Retrieves a color from the loaded theme via a variable name.
        /// </summary>
        /// <param name="variableName">The name of the variable.</param>
        /// <param name="fallback">The color to be used in case the variable is not found.</param>
        /// <returns>The color from the theme, or the fallback.</returns>
        private static Color GetCssVariableColor(string variableName, Color fallback)
        {
            if (!s_loaded)
                LoadCssTheme();

            // The null-forgiving operator rests on LoadCssTheme either assigning the parser or
            // throwing. Keys are looked up without the leading "--" of the CSS custom property,
            // for example "primary-color" for --primary-color.
            if (s_cssParser!.CssVariables.TryGetValue(variableName, out string? value))
            {
                // A variable can be present yet hold text the parser cannot turn into a colour.
                // The fallback is passed along so the parser has the built-in value for that case
                // as well.
                return s_cssParser.GetColor(value, fallback);
            }
            // If the variable is absent from the stylesheet, the built-in value is used. A trimmed
            // stylesheet therefore still yields the hard-coded theme.
            return fallback;
        }

        /// <summary>
        /// Retrieves a color from a CSS selector definition.
        /// </summary>
        /// <param name="selector">The CSS selector to pull from.</param>
        /// <param name="propertyName">The property having a color to extract.</param>
        /// <param name="fallback">The color to use should the property have no color.</param>
        /// <returns>The new color.</returns>
        private static Color GetComponentColor(string selector, string propertyName, Color fallback)
        {
            // Component colours can be the first thing touched, for example by Surface300 in a
            // static initialiser, so they load on demand too.
            if (!s_loaded)
                LoadCssTheme();

            // The selector is passed exactly as written, pseudo-classes and all. Several
            // properties here share one selector string, and changing it in one place does not
            // change it in the others.
            return s_cssParser!.GetComponentColor(selector, propertyName, fallback);
        }
    }
}
