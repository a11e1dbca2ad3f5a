/*
 * Wraps a renderable text-input control as a layout control whose value is text in a device
 * character encoding. The constructor creates the control and hooks TextChanged, plus KeyDown when
 * the control is a TextBox. The counter m_init is raised while ValueString or MultipleValue write
 * to the control, so only edits made outside those setters set IsValueChanged. ValueString holds
 * device-coded text, loading a symbol map from the first target device first when symbol mode is
 * supported, and GuiValue converts that text to and from Unicode. SetAttribute applies size,
 * length limit, read-only state and the allowed character sets.
 */
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using System;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public partial interface IDynRenderableTextInputControl : IControl, IMultipleValueFlag, IRenderableControl
    {
    }

    public class DynRenderableTextInputBase<T> : DynControl<T>
        where T : class, IDynRenderableTextInputControl, new()
    {
        /// <summary>
        /// Last value written through ValueString, stored as given before it is rendered.
        /// </summary>
        protected string m_svcValue = "";
        public DynRenderableTextInputBase()
        {
            // The control must exist before any DControl event can be hooked below.
            m_control = new T();

            DControl.TextChanged += this_TextChanged;

            // Key handling is wired only for TextBox-based controls; other control types get no
            // KeyDown handler here.
            if (Control is TextBox)
            {
                Control.KeyDown += this_KeyDown;
            }
        }

        protected void this_TextChanged(object sender, EventArgs e)
        {
            // Writes made by ValueString and MultipleValue raise m_init first, so the TextChanged
            // they cause is not counted as a change.
            if (m_init > 0) return;

            // An edit replaces the multiple-values placeholder with a real single value.
            if (m_multipleValue) m_multipleValue = false;
            IsValueChanged = true;
        }

        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            CheckControlKey(e.KeyCode, this);
        }

        /// <summary>
        /// Static in a generic class, so each closed type T gets its own instance, built lazily by
        /// GetClassInfo.
        /// </summary>
        private static ClassInfo m_classInfo;
        public override ClassInfo ClassInfo { get { return GetClassInfo(); } }

        /// <summary>
        /// Nesting counter: above zero while the control's text is being set programmatically.
        /// </summary>
        int m_init = 0;

        public override string ValueString
        {
            get { return DControl.RenderableControlLogic.RenderableText; }

            set
            {
                m_svcValue = value;

                // Raised around the text assignment so the TextChanged it fires is ignored by
                // this_TextChanged.
                m_init++;
                // The symbol map is loaded only when symbol mode is supported and at least one
                // target device exists, and it comes from the first device.
                if (DControl.RenderableControlLogic.IsModeSupported(CharSetMask.SYMBOLS) && Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 0)
                    DControl.RenderableControlLogic.LoadMapFromDevice(Info.IDynParentControl.IResourceView.Targets.Devices.First());
                DControl.RenderableControlLogic.RenderableText = m_svcValue;
                m_multipleValue = false;
                m_init--;
                // Marks the control as loaded once a value has been applied.
                SetState(ControlState.Loaded);
            }

        }

        public override bool MultipleValue
        {
            get { return m_multipleValue; }

            set
            {
                // The assigned value is not read: any assignment shows the placeholder text and
                // sets the flag, which ValueString or an edit clears again.
                m_init++; m_multipleValue = true; DControl.Text = DynLayoutTools.MultipleText_tr;
                m_init--;
                SetState(ControlState.Loaded);
            }
        }

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("renderabletextbox");
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createControl = DynRenderableTextInput.CreateDynControl;
                m_classInfo.createWebControl = WebDynRenderableTextInput.CreateDynControl;
            }
            return m_classInfo;
        }

        public override string GuiValue
        {
            // Converts device codes to Unicode and flattens line breaks into spaces. "\r\n" is
            // replaced before "\n", so "a\r\nb" becomes "a b" with one space, not two.
            get { return DControl.RenderableControlLogic.DeviceCodeToUnicode(ValueString).Replace("\r\n", " ").Replace("\n", " "); }
            // Goes through ValueString so map loading, flag reset and the Loaded state apply as
            // for service values.
            set { ValueString = DControl.RenderableControlLogic.UnicodeToDeviceCode(value); }
        }

        public override void SetAttribute(string key, string val)
        {
            // Base attributes are applied first; the cases below add control-specific ones.
            base.SetAttribute(key, val);
            switch (key)
            {
                case "width":
                    DynSizeTools.SetWidth(val, Control);
                    break;
                case "height":
                    DynSizeTools.SetHeight(val, Control);
                    break;
                case "maxval":
                    DControl.MaxLength = DynLayoutTools.ToInt(val);
                    break;
                case "readonly":
                    DControl.ReadOnly = DynLayoutTools.ToBool(val);
                    break;
                case "charset":
                    // The set is reset to NONE, then each '|'-separated name is ORed in,
                    // case-insensitively. For example "Latin|symbol" gives LATIN | SYMBOLS,
                    // unknown names are ignored, and a value with no known name leaves NONE.
                    DControl.RenderableControlLogic.CharSet = CharSetMask.NONE;
                    foreach (var c in val.Split('|'))
                    {
                        if (c.Equals("latin", StringComparison.InvariantCultureIgnoreCase))
                            DControl.RenderableControlLogic.CharSet |= CharSetMask.LATIN;
                        if (c.Equals("symbol", StringComparison.InvariantCultureIgnoreCase))
                            DControl.RenderableControlLogic.CharSet |= CharSetMask.SYMBOLS;
                    }
                    break;
                case "allowcmdchars":
                    DControl.RenderableControlLogic.AllowCmdChars = DynLayoutTools.ToBool(val, false);
                    break;
            }
        }
    }
}
