/*
 * Maps check-box states of dynamic layouts to and from device value strings. DynCheckBoxMap turns
 * a string into a bool when reading and gives the canonical text when writing. DynCheckBoxBase
 * wraps any check-box control type: DynCheckBox serves the desktop layout, and WebDynCheckBox,
 * over WebCheckBoxControl, serves the web layout and only holds state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Controls.Web;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Value strings of a check box: the first of each list is the one written (bool text, which the
    /// device value converters (CheckBoolString) and the managers (Convert.ToBoolean) take), all are
    /// accepted when read.
    /// </summary>
    public static class DynCheckBoxMap
    {
        public static readonly Dictionary<bool, string[]> map = new Dictionary<bool, string[]>
        {
            { true, new[] { "True", "1", "true", "on", "yes" } },
            { false, new[] { "False", "0", "false", "off", "no" } },
        };

        public static bool ToBool(string value)
        {
            // The text is trimmed and lower-cased before matching, so " Yes " is true; null and
            // any unlisted text such as "2" are false. The mixed-case "True" entry matches only
            // through its lower-case form.
            return value != null && map[true].Contains(value.Trim().ToLowerInvariant());
        }
    }

    /// <summary>
    /// Check box of a dynamic layout: a flag value ("True"/"False") of the selected devices. Devices
    /// that differ show the indeterminate state.
    /// </summary>
    public class DynCheckBoxBase<T> : DynControl<T>, IDynCheckBox where T : class, IControl, IDynCheckBoxControl, new()
    {
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Above zero while the state is set from code, so this_CheckedChanged ignores those
        /// changes.
        /// </summary>
        private int m_init;

        public DynCheckBoxBase()
        {
            m_control = new T();
            DControl.CheckedChanged += this_CheckedChanged;
        }

        public T DControl => m_control as T;

        public override ClassInfo ClassInfo => GetClassInfo();

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                // Created once; the desktop factory builds DynCheckBox and the web factory
                // WebDynCheckBox.
                m_classInfo = new ClassInfo("checkbox", a => new DynCheckBox(), a => new WebDynCheckBox());
            }
            return m_classInfo;
        }

        public bool Checked
        {
            get { return DControl.Checked; }
            set { DControl.Checked = value; }
        }

        public override string ValueString
        {
            // Always writes the first entry of the list, "True" or "False".
            get { return DynCheckBoxMap.map[DControl.Checked][0]; }
            set
            {
                base.ValueString = value;
                m_init++;
                // Unrecognized values load as unchecked.
                DControl.CheckState = DynCheckBoxMap.ToBool(value) ? CheckState.Checked : CheckState.Unchecked;
                m_init--;
                SetState(ControlState.Loaded);
            }
        }

        public override bool MultipleValue
        {
            get { return m_multipleValue; }
            set
            {
                m_multipleValue = value;
                // Only true changes the display; setting false keeps the current state until a
                // value is loaded.
                if (value)
                {
                    m_init++;
                    DControl.CheckState = CheckState.Indeterminate;
                    m_init--;
                }
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "name")
            {
                DControl.Text = DynLayoutTools.tr(Info.TranslationContext, val);
            }
        }

        private void this_CheckedChanged(object sender, EventArgs e)
        {
            if (m_init > 0)
            {
                return;
            }
            // A user click ends the mixed state and marks the value as edited.
            m_multipleValue = false;
            IsValueChanged = true;
        }
    }

    public class DynCheckBox : DynCheckBoxBase<Design.IxdalinStyle2018.CheckBox>
    {
    }

    public class WebDynCheckBox : DynCheckBoxBase<WebCheckBoxControl>
    {
    }

    /// <summary>
    /// Check box state of the web layout; nothing is drawn.
    /// </summary>
    public class WebCheckBoxControl : WebUserControl, IDynCheckBoxControl
    {
        private CheckState m_checkState;

        public event EventHandler CheckedChanged;

        public CheckState CheckState
        {
            get { return m_checkState; }
            set
            {
                // The new checked state is compared with the old one before it is stored, so
                // CheckedChanged fires only when Checked flips: Checked to Indeterminate fires,
                // Unchecked to Indeterminate does not.
                bool changed = (value == CheckState.Checked) != Checked;
                m_checkState = value;
                if (changed)
                {
                    CheckedChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public bool Checked
        {
            get { return m_checkState == CheckState.Checked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        public bool ReadOnly { get; set; }
    }
}
