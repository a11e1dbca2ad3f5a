/*
 * Binds a numeric device value to a panel of check boxes, one per configured bit. SetAttribute
 * with "valuemap" builds the boxes and the mask of editable bits. Setting ValueString stores the
 * loaded number and ticks the matching boxes, and reading the value merges the ticked bits back
 * into that number. The m_init counter marks updates made from code, so only user clicks report a
 * change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Edits single bits of a numeric value: one check box per bit named in the "valuemap"
    /// attribute ("bit=label|..."). Bits without a check box keep the value they had.
    /// </summary>
    public class DynBitMaskEditorBase<T> : DynControl<T>, IDynBitMaskEditor where T : DynBitMaskEditorControl, new()
    {
        private static ClassInfo m_classInfo;
        /// <summary>
        /// Above zero while a value is being loaded, so the CheckedChanged events of the boxes are
        /// not taken as user edits.
        /// </summary>
        private int m_init;

        public DynBitMaskEditorBase()
        {
            m_control = new T();
            DControl.BitsChanged += (s, e) =>
            {
                if (m_init > 0)
                {
                    return;
                }
                // A user edit replaces a value that differed across devices with this one.
                m_multipleValue = false;
                IsValueChanged = true;
                SendEventValueChanged();
            };
        }

        public T DControl => m_control as T;

        public override ClassInfo ClassInfo => GetClassInfo();

        public static ClassInfo GetClassInfo()
        {
            if (m_classInfo == null)
            {
                // Created once and shared by all instances; the factory always builds the plain
                // editor control.
                m_classInfo = new ClassInfo("bitmaskeditor", a => new DynBitMaskEditorBase<DynBitMaskEditorControl>(), null);
            }
            return m_classInfo;
        }

        public uint ValueUInt32
        {
            get { return GetValue(m_loaded); }
            set { ValueString = value.ToString(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// The last loaded number; bits outside the mask are taken from it on every read.
        /// </summary>
        private uint m_loaded;

        public uint GetValue(uint origValue)
        {
            // Clears the editable bits, then sets the ticked ones. Example: loaded 11 (1011), mask
            // 6 (0110), only bit 2 ticked (0100): 11 & ~6 = 9 (1001), then 9 | 4 = 13.
            return (origValue & ~DControl.Mask) | DControl.CheckedBits;
        }

        public override string ValueString
        {
            get { return GetValue(m_loaded).ToString(CultureInfo.InvariantCulture); }
            set
            {
                base.ValueString = value;
                // A value that does not parse leaves m_loaded at 0, so every box is cleared.
                uint.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out m_loaded);
                m_init++;
                DControl.CheckedBits = m_loaded;
                m_init--;
                SetState(ControlState.Loaded);
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key == "valuemap")
            {
                var bits = new List<KeyValuePair<int, string>>();
                foreach (string item in val.Split('|'))
                {
                    // Splitting only at the first '=' lets a label contain '='.
                    // "0=Motion|3=Tamper" gives bits 0 and 3, mask 9.
                    string[] kv = item.Split(new[] { '=' }, 2);
                    // Entries without '=', with a non-number, or with a bit outside 0..31 are
                    // skipped, so every shift by a bit number stays within a uint.
                    if (kv.Length == 2 && int.TryParse(kv[0], out int bit) && bit >= 0 && bit < 32)
                    {
                        bits.Add(new KeyValuePair<int, string>(bit, DynLayoutTools.tr(Info.TranslationContext, kv[1])));
                    }
                }
                DControl.SetBits(bits);
            }
        }
    }

    public class DynBitMaskEditorControl : FlowLayoutPanel, IControl
    {
        private readonly Dictionary<int, Design.IxdalinStyle2018.CheckBox> m_boxes = new Dictionary<int, Design.IxdalinStyle2018.CheckBox>();

        public event EventHandler BitsChanged;

        public DynBitMaskEditorControl()
        {
            AutoSize = true;
            FlowDirection = FlowDirection.TopDown;
        }

        public uint Mask { get; private set; }

        public uint CheckedBits
        {
            get
            {
                uint bits = 0;
                foreach (var box in m_boxes)
                {
                    if (box.Value.Checked)
                    {
                        bits |= 1u << box.Key;
                    }
                }
                return bits;
            }
            set
            {
                foreach (var box in m_boxes)
                {
                    // Bits that have no box are not read, so they cannot change here.
                    box.Value.Checked = (value & (1u << box.Key)) != 0;
                }
            }
        }

        public void SetBits(IEnumerable<KeyValuePair<int, string>> bits)
        {
            // Rebuilding from scratch means a later valuemap replaces the earlier boxes and mask.
            Controls.Clear();
            m_boxes.Clear();
            Mask = 0;
            foreach (var bit in bits)
            {
                var box = new Design.IxdalinStyle2018.CheckBox { Text = bit.Value, AutoSize = true };
                // Every tick change raises BitsChanged, including those made by the CheckedBits
                // setter.
                box.CheckedChanged += (s, e) => BitsChanged?.Invoke(this, EventArgs.Empty);
                m_boxes[bit.Key] = box;
                Mask |= 1u << bit.Key;
                Controls.Add(box);
            }
        }
    }
}
