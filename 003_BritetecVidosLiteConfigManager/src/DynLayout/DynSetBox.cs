/*
 * Desktop set box: the ISetBoxControl contract, a SetBox-based control, and the DynSetBox layout
 * wrapper. DynSetBoxControl keeps parsed value-map items and a key-to-position dictionary.
 * SelectedValue turns '|'-separated keys into positions for the base SelectedItems, and
 * SelectedItemsVM maps the positions back to items. The requested selection is remembered and
 * re-applied after SetValueMap, so a value that arrives before its map takes effect once the map
 * is loaded. The dictionary is emptied only by Clear, so Clear must run before each new map;
 * DynSetBoxBase.SetValueMap calls them in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators;
using Britetec;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    public interface ISetBoxControl : IControl, IMultipleValueFlag
    {
        bool SuppressEmpty { set; }
        List<ValueMapItem> Items { get; }
        List<ValueMapItem> SelectedItemsVM { get; }
        bool SendEventSelectedIndexChangedEnabled { get; set; }
        string SelectedValue { set; }
        void Clear();
        void SetValueMap(string valueMap);
        string GetValueMapKeys();
        void Reset();
    }

    public class DynSetBoxControl : SetBox, ISetBoxControl
    {
        protected bool m_suppressEmpty;
        /// <summary>
        /// Last requested selection, kept so SetValueMap can apply it again to the new positions.
        /// </summary>
        protected string m_selectedValue;


        /// <summary>
        /// When false, OnTextChanged returns early, so neither the base handler nor the changed
        /// event runs.
        /// </summary>
        private bool m_sendEventSelectedIndexChangedEnabled = true;
        private List<ValueMapItem> m_valuemap = new List<ValueMapItem>();
        /// <summary>
        /// Maps an item's Value to its index in m_valuemap, which is the position handed to
        /// SelectedItems.
        /// </summary>
        private Dictionary<string, int> m_posByKey = new Dictionary<string, int>();

        public DynSetBoxControl() : base()
        {
            BackColor = BackColor = Britetec.VidosLite.ConfigManager.LayoutManagement.ColorScheme.GroupBoxBackColor;

        }
                

        protected ValueMapItem GetItem(int index)
        {
            // Out-of-range positions give null, so SelectedItemsVM can contain null entries for
            // positions outside the map.
            if (index < 0 || index >= m_valuemap.Count) return null;
            return m_valuemap[index];
        }

        public override void Clear()
        {
            base.Clear();
            m_valuemap.Clear();
            m_posByKey.Clear();
        }

        public bool SuppressEmpty
        {
            set { m_suppressEmpty = value; }
        }

        public bool SendEventSelectedIndexChangedEnabled
        {
            get { return m_sendEventSelectedIndexChangedEnabled; }
            set { m_sendEventSelectedIndexChangedEnabled = value; }
        }

        public string SelectedValue
        {
            set
            {
                m_selectedValue = value;
                var l = new List<int>();
                // Null selects nothing.
                if (m_selectedValue != null)
                {
                    var vec = m_selectedValue.Split('|');
                    foreach (var c in vec)
                    {
                        // Unknown keys are skipped. With keys "a", "b", "c" loaded, "c|x|a"
                        // selects positions [2, 0].
                        if (m_posByKey.TryGetValue(c, out var i))
                        {
                            l.Add(i);
                        }
                    }
                }

                // Assigning the list replaces the whole selection.
                SelectedItems = l;
            }
        }

        public void Reset()
        {
            // Also clears the remembered value, so a later map reload selects nothing.
            SelectedValue = null;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the stored map through it.
        /// </summary>
        public List<ValueMapItem> Items => new List<ValueMapItem>(m_valuemap);

        public List<ValueMapItem> SelectedItemsVM
        {
            get
            {
                var l = new List<ValueMapItem>();
                foreach (var i in SelectedItems)
                {
                    l.Add(GetItem(i));
                }
                return l;
            }
        }

        public void SetValueMap(string valueMap)
        {
            // An empty map leaves the previous items in place.
            if (valueMap.Length == 0) return;

            var vec = valueMap.Split("|".ToCharArray());

            try
            {
                m_valuemap.Clear();
                var sc = new List<string>();
                foreach (var s in vec)
                {
                    var vmi = new ValueMapItem(s);
                    if (!m_suppressEmpty || vmi.DisplayString.Length != 0)
                    {
                        // A Value seen earlier in this map, or left from before a missing Clear,
                        // makes Add throw. The catch below then reports it; entries before it stay
                        // stored, and no column is added.
                        m_posByKey.Add(vmi.Value, m_valuemap.Count);
                        m_valuemap.Add(vmi);
                        sc.Add(vmi.DisplayString);
                    }
                }
                // One column of display strings is added, and only when at least one entry
                // survived.
                if (sc.Count > 0)
                    AddColumn(sc);
                // Re-applies the remembered selection against the new positions.
                SelectedValue = m_selectedValue;
            }
            catch (Exception ex)
            {
                // Failures are shown in a message box and are not rethrown.
                TopMostMessageBox.Show("Error set value map. Value: '" + valueMap + "'\n" + ex.Message, "Error",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        public string GetValueMapKeys()
        {
            var sb = new StringBuilder();
            foreach (var item in m_valuemap)
            {
                // Keys are joined with '|' in map order, the same separator SetValueMap splits on.
                if (sb.Length > 0) sb.Append("|");
                sb.Append(item.Value);
            }
            return sb.ToString();
        }

        protected override void OnTextChanged(EventArgs e)
        {
            if (!m_sendEventSelectedIndexChangedEnabled) return;
            base.OnTextChanged(e);
            changed?.Invoke();
        }

        public event Action changed;

    }

    public class DynSetBox : DynSetBoxBase<DynSetBoxControl>, IDynControl, IAttributes
    {
        public DynSetBox()
        {
            DControl.KeyDown += this_KeyDown;
        }

        private void this_KeyDown(object sender, KeyEventArgs e)
        {
            CheckControlKey(e.KeyCode, this);
        }

        public static IDynControl CreateDynControl(Attributes a)
        {
            return new DynSetBox();
        }

        public override bool MultipleValue
        {
            get { return m_multipleValue; }
            set
            {
                m_init++;
                // The assigned value is not read; both the wrapper flag and the control flag are
                // turned on under the m_init guard.
                m_multipleValue = DControl.MultipleValue = true;
                m_init--;
                SetState(ControlState.Loaded);
            }
        }

        public override void Reset()
        {
            // Both flags are cleared before the base reset clears the selection.
            m_multipleValue = DControl.MultipleValue = false;
            base.Reset();
        }
    }
}
