using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.AllPurposeControls
{
    /// <summary>
    /// A list of check boxes, one per entry of the "valuemap" attribute ("key=text|..."). The
    /// value is the keys of the checked entries, separated by '|'.
    /// </summary>
    public class DynCheckboxList : DynControl<CheckedListBox>
    {
        private static ClassInfo s_classInfo;
        private readonly List<string> m_keys = new List<string>();
        private int m_init;

        public DynCheckboxList()
        {
            var list = new CheckedListBox { CheckOnClick = true, IntegralHeight = false };
            // ItemCheck comes before the item's state changes; the value is read when it is saved.
            list.ItemCheck += (s, e) =>
            {
                if (m_init > 0)
                    return;
                m_multipleValue = false;
                IsValueChanged = true;
                SendEventValueChanged();
            };
            m_control = list;
        }

        private CheckedListBox List => (CheckedListBox)m_control;

        public static ClassInfo GetClassInfo()
        {
            return s_classInfo ?? (s_classInfo = new ClassInfo("checkboxlist", a => new DynCheckboxList(), null));
        }

        public override ClassInfo ClassInfo => GetClassInfo();

        public override string ValueString
        {
            get { return string.Join("|", List.CheckedIndices.Cast<int>().Select(i => m_keys[i])); }
            set
            {
                base.ValueString = value;
                var selected = new HashSet<string>((value ?? "").Split('|'));
                m_init++;
                for (int i = 0; i < m_keys.Count; i++)
                {
                    List.SetItemChecked(i, selected.Contains(m_keys[i]));
                }
                m_init--;
                SetState(ControlState.Loaded);
            }
        }

        public override void SetAttribute(string key, string val)
        {
            base.SetAttribute(key, val);
            if (key != "valuemap")
                return;
            m_keys.Clear();
            List.Items.Clear();
            foreach (string item in val.Split('|'))
            {
                string[] kv = item.Split(new[] { '=' }, 2);
                if (kv.Length == 2)
                {
                    m_keys.Add(kv[0]);
                    List.Items.Add(DynLayoutTools.tr(Info.TranslationContext, kv[1]));
                }
            }
        }
    }
}
