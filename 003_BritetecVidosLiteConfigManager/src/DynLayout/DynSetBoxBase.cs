/*
 * Generic base shared by the desktop and web set boxes; it translates between the service value
 * string and the selection of an ISetBoxControl. In the default format the value is the selected
 * keys joined with '|'. In bitfield format it is a decimal number where bit n-1 stands for key n,
 * and FromBitfield converts it to the '|' form before it reaches the control. AddValue collects
 * values from several sources, marks the box as multiple when they differ, and applies the value
 * once all requested values have arrived. GuiValue exposes display strings joined with ", ".
 * m_init suppresses change tracking while the selection is set programmatically.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using static Britetec.VidosLite.ConfigManager.DynLayout.DynLayoutDefs;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public class DynSetBoxBase<T> : DynControl<T> where T : class, ISetBoxControl, new()
    {
        /// <summary>
        /// Bitfield is chosen by the attribute format="bitfield"; None keeps '|'-separated keys.
        /// </summary>
        protected enum Format { None, Bitfield }
        protected bool m_disableIfProtected = false;
        protected Format m_format = Format.None;

        protected string m_svcValue = "";
        protected List<Tuple<int, int>> m_range = new List<Tuple<int, int>>();

        public DynSetBoxBase()
        {
            m_control = new T();
            // Selection changes go through OnSelectionChanged, which ignores them while m_init is
            // above zero.
            DControl.TextChanged += OnSelectionChanged;
        }

        public override ClassInfo ClassInfo => GetClassInfo();

        protected int m_init = 0;
        /// <summary>
        /// Separator used by GuiValue in both directions.
        /// </summary>
        const char delimiter = ',';
        public override string ValueString
        {
            get
            {
                if (m_format == Format.None)
                {
                    StringBuilder sb = new StringBuilder();
                    var first = true;
                    // Keys are joined in the order SelectedItemsVM returns them.
                    foreach (var item in DControl.SelectedItemsVM)
                    {
                        if (!first)
                            sb.Append('|');
                        first = false;
                        sb.Append(item.Value);
                    }
                    return sb.ToString();
                }
                else if (m_format == Format.Bitfield)
                {
                    ulong val = 0;
                    foreach (var item in DControl.SelectedItemsVM)
                    {
                        int i = -1;
                        // Only integer keys from 1 to 64 set a bit; any other key is dropped. Keys
                        // "1" and "3" give 1 | 4 = 5, returned as "5", and an empty selection
                        // gives "0".
                        if (int.TryParse(item.Value, out i) && i > 0 && i <= 64)
                            val |= 1ul << (i - 1);
                    }
                    return Convert.ToString(val);
                }
                return "";
            }
            set
            {
                // Converted first, so m_svcValue and the control always receive the '|' form; "5"
                // becomes "1|3".
                if (m_format == Format.Bitfield)
                {
                    value = FromBitfield(value);
                }

                String[] comp = value.Split('|');
                m_multipleValue = false;
                m_svcValue = value;
                // Guards the control's TextChanged so a loaded value does not count as a change.
                m_init++;
                DControl.SelectedValue = m_svcValue;
                m_init--;
                SetState(ControlState.Loaded);
            }
        }
        string FromBitfield(string val)
        {
            ulong bits = 0;
            // An empty string gives 0 bits and therefore an empty result.
            if (val.Length > 0)
            {
                try
                {
                    bits = Convert.ToUInt64(val);
                }
                catch (Exception ex)
                {
                    // Non-numeric, negative or too-large text is logged here; bits stays 0, so the
                    // result is empty.
                    CmLog.Log(LoggingType.Error, "DynSetBox: cannot parse bitfield " + ex);
                }
            }
            var sb = new StringBuilder();
            ulong v = 1;
            var first = true;
            // Bits are read from lowest to highest and bit i becomes key i+1, in ascending order.
            // 5 gives "1|3", and 2^63 gives "64".
            for (int i = 0; i < 64; ++i)
            {
                if ((bits & v) != 0)
                {
                    if (!first)
                        sb.Append('|');
                    first = false;
                    sb.Append(i + 1);
                }
                v <<= 1;
            }
            return sb.ToString();
        }

        public override void AddValue(string id, object val, Utility.ValueOptions vo = null)
        {
            string str;
            if (m_format == Format.Bitfield)
            {
                str = FromBitfield(Convert.ToString(val));
            }
            else
            {
                str = Convert.ToString(val);
            }
            // The first value received becomes the reference. Later ones are compared as text
            // after the same conversion, so "5" and "5" match and "5" and "4" do not.
            if (++ReceivedCount == 1)
            {
                m_svcValue = str;
            }
            else if (m_svcValue != str)
            {
                // Once a mismatch is found, later matching values do not clear the flag in this
                // method.
                MultipleValue = true;
            }

            // The value is applied only after the count of received values reaches RequestCount
            // and no mismatch was seen.
            if (!MultipleValue && ReceivedCount == RequestCount)
            {
                m_init++;
                DControl.SelectedValue = m_svcValue;
                m_init--;
                SetState(ControlState.Loaded);
            }
        }
        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                m_classInfo = new ClassInfo();
                m_classInfo.SetName("setbox");
                m_classInfo.SetProperties(DCProperties.ValueString);
                m_classInfo.createControl = DynSetBox.CreateDynControl;
                m_classInfo.createWebControl = WebDynSetBox.CreateDynControl;
            }
            return m_classInfo;
        }
        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            switch (key)
            {
                case "disableifprotected":
                    {
                        Boolean.TryParse(val, out m_disableIfProtected);
                        break;
                    }
                case "width":
                    {

                        var factor = DynLayoutTools.ToInt(val);
                        // Width is first reset to 150. With a factor above 1 it becomes font size
                        // × factor, so a 9 pt font and factor 20 give 180, while a factor of 0 or
                        // 1 keeps 150.
                        DControl.Width = 150;
                        if (factor > 1 && Control != null)
                        {
                            Control.Width = (int)(Control.Font.Size * factor);
                        }
                        break;
                    }
                case "height":
                    DControl.Height = DynLayoutTools.ToInt(val);
                    break;

                case "valuemap":
                    // Values starting with "cm:" are handed to the parent as a reference instead
                    // of being parsed here.
                    if (val.StartsWith("cm:"))
                        Info.IDynParentControl.AddReference(this, key, val);
                    else
                    {
                        SetValueMap(val);
                    }
                    break;
                case "suppress":
                    // Only the exact text "empty" enables suppression. It takes effect on the next
                    // map parse, so it must come before "valuemap" to affect that map.
                    DControl.SuppressEmpty = val == "empty";
                    break;
                case "format":
                    // Any value other than "bitfield" leaves the current format unchanged.
                    if (val == "bitfield")
                        m_format = Format.Bitfield;
                    break;
                case "readonly":
                    var b = DynLayoutTools.ToBool(val);
                    if (b)
                    {
                        // Only true changes anything; false does not re-enable a control that was
                        // already disabled.
                        AlwaysDisabled = true;
                    }
                    break;
            }
        }
        string tr(string text) { return Translator.Translate("DynComboBox", text); }
       
        public virtual void SetValueMap(string valueMap)
        {
            // Clear must come first: the desktop control empties its key-to-position dictionary
            // only there, and keys left from an earlier map would make SetValueMap throw.
            DControl.Clear();
            DControl.SetValueMap(valueMap);
        }

        public override object Get(string key)
        {
            if (key == "valuemapkeys")
                return DControl.GetValueMapKeys();
            return base.Get(key); ;
        }
        public event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged;

        public void SendEventIndexValueChanged(IDynControl idc)
        {
            // Without subscribers the call does nothing.
            if (indexValueChanged == null) return;
            indexValueChanged(idc, ValueChangedAction.Changed, new System.ComponentModel.CancelEventArgs());
        }
        public override void Reset()
        {
            base.Reset();
            // The base is reset first, then the control's selection.
            DControl.Reset();
        }

        protected virtual void OnSelectionChanged(object sender, EventArgs e)
        {
            if (m_init > 0) return;
            IsValueChanged = true;
        }

        static ClassInfo m_classInfo = null;

        public override string GuiValue
        {
            get
            {
                StringBuilder sb = new StringBuilder();

                var first = true;
                foreach (var item in DControl.SelectedItemsVM)
                {
                    if (!first)
                    {
                        sb.Append(delimiter);
                        sb.Append(" ");
                    }
                    first = false;
                    sb.Append(item.DisplayString);
                }
                return sb.ToString();
            }
            set
            {
                // Splits on ',' and trims spaces, so "Red, Blue " becomes ["Red", "Blue"].
                var input = new List<string>(value.Split(delimiter));
                // trim whitespace before and behind inner list values
                input = input.Select(i => i.TrimStart(trim).TrimEnd(trim)).ToList();

                var selectedValues = new List<string>();
                // Matching uses exact display strings and follows map order; names with no
                // matching item are ignored.
                foreach (var item in DControl.Items)
                {
                    if (input.Contains(item.DisplayString))
                    {
                        selectedValues.Add(item.Value);
                    }
                }
                // In bitfield format the keys are packed back into a number, because the
                // ValueString setter expects the number in that format. Keys "1" and "3" give "5".
                if (selectedValues.Count > 0 && m_format == Format.Bitfield)
                {
                    ulong bits = 0;
                    foreach (var s in selectedValues)
                    {
                        int i;
                        if (int.TryParse(s, out i) && i > 0 && i <= 64)
                            bits |= 1ul << (i - 1);
                    }
                    ValueString = Convert.ToString(bits);
                }
                else if (selectedValues.Count > 0)
                {
                    ValueString = string.Join("|", selectedValues);

                }
                else
                {
                    // No match clears the selection; in bitfield format FromBitfield turns "" into
                    // "" as well.
                    ValueString = String.Empty;
                }
            }
        }

        /// <summary>
        /// Only spaces are trimmed, not tabs or other whitespace.
        /// </summary>
        private static char[] trim = " ".ToCharArray();
    }

}
