using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Britetec.Controls;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
    /// <summary>
    /// Profile list of the recording scheduler. Each row is a group of one recording profile, one
    /// VCA profile and one scene mode; its value is TabPageRecScheduler.GetIndex of the three, and
    /// the time editor paints its units with the group's colour. Changing a profile of a group
    /// moves all units of the group to the new value (updateProfile).
    /// </summary>
    public class MultiProfile : UserControl, IProfileEditor
    {
        /// <summary>One row of the list: colour swatch and the three profile selectors.</summary>
        private class ProfileGroup : FlowLayoutPanel
        {
            public int Value;
            public bool Used;
            public System.Windows.Forms.Label Swatch = new System.Windows.Forms.Label();
            public ComboBox Recording = new ComboBox();
            public ComboBox VCA = new ComboBox();
            public ComboBox Scene = new ComboBox();
        }

        public event Action valueChanged;
        public event Action<int> selectionChanged;
        /// <summary>Old and new value of a group whose profiles were changed.</summary>
        public event Action<int, int> updateProfile;

        private static int s_rowHeight = WinUtil.REM(2);

        private readonly List<ProfileGroup> m_groups = new List<ProfileGroup>();
        /// <summary>Colours given to group values, in the order the values were first asked for.</summary>
        private readonly Dictionary<int, Color> m_colorCache = new Dictionary<int, Color>();
        private IDictionary<int, string> m_recordingNames = new SortedDictionary<int, string>();
        private IDictionary<int, string> m_vcaNames = new SortedDictionary<int, string>();
        private IDictionary<int, string> m_sceneNames = new SortedDictionary<int, string>();
        private ProfileGroup m_selected;
        private FlowLayoutPanel m_panel;
        private bool m_useSceneMode;
        private bool m_vcaDisabled;
        private bool m_sceneModeDisabled;

        /// <summary>Set while rows are filled from code, so their selectors raise no change.</summary>
        private bool m_init;

        public MultiProfile()
        {
            m_panel = new FlowLayoutPanel();
            m_panel.FlowDirection = FlowDirection.TopDown;
            m_panel.WrapContents = false;
            m_panel.AutoScroll = true;
            m_panel.Dock = DockStyle.Fill;
            m_panel.Margin = m_panel.Padding = new Padding(0);
            Controls.Add(m_panel);
            Height = s_rowHeight;
        }

        public IDictionary<int, string> RecordingProfileNames
        {
            get { return m_recordingNames; }
            set { m_recordingNames = new SortedDictionary<int, string>(value); }
        }

        public IDictionary<int, string> VCAProfileNames
        {
            get { return m_vcaNames; }
            set { m_vcaNames = new SortedDictionary<int, string>(value); }
        }

        public IDictionary<int, string> SceneModeNames
        {
            set { m_sceneNames = new SortedDictionary<int, string>(value); }
        }

        public bool UseSceneMode
        {
            set { m_useSceneMode = value; }
        }

        public bool VcaDisabled
        {
            get { return m_vcaDisabled; }
            set { m_vcaDisabled = value; }
        }

        public bool SceneModeDisabled
        {
            set { m_sceneModeDisabled = value; }
        }

        /// <summary>
        /// Value of the selected group; 0 when none is selected.
        /// </summary>
        public int SelectedItem
        {
            get { return m_selected != null ? m_selected.Value : 0; }
        }

        /// <summary>Values of all groups in the list.</summary>
        public List<int> CurrentIndexes
        {
            get { return m_groups.Select(g => g.Value).ToList(); }
        }

        public void UpdateRecordingValueMap(int key, string name)
        {
            m_recordingNames[key] = name;
        }

        public void UpdateVCAValueMap(int key, string name)
        {
            m_vcaNames[key] = name;
        }

        /// <summary>
        /// Colour of a group value. A value met for the first time takes the next colour of the
        /// table, so groups keep their colour until ClearCache.
        /// </summary>
        public Color GetColor(int value)
        {
            Color color;
            if (!m_colorCache.TryGetValue(value, out color))
            {
                color = ValueListEditor.Colors[m_colorCache.Count % ValueListEditor.Colors.Length];
                m_colorCache.Add(value, color);
            }
            return color;
        }

        /// <summary>
        /// Forgets the colours given so far; values take new colours when next asked for.
        /// </summary>
        public void ClearCache()
        {
            m_colorCache.Clear();
        }

        /// <summary>
        /// Returns the row of the group with the given profiles, or null when there is none and
        /// create is false; with create, the group is added as used.
        /// </summary>
        public Control GetProfileControl(byte recording, byte vca, byte scene, bool create)
        {
            var value = TabPageRecScheduler.GetIndex(recording, vca, scene);
            var group = m_groups.FirstOrDefault(g => g.Value == value);
            if (group == null && create)
            {
                group = AddGroup(value);
                group.Used = true;
            }
            return group;
        }

        public void RemoveGroup(int value)
        {
            var group = m_groups.FirstOrDefault(g => g.Value == value);
            if (group == null)
                return;

            m_groups.Remove(group);
            m_panel.Controls.Remove(group);
            group.Dispose();
            if (m_selected == group)
                m_selected = null;
            UpdateHeight();
        }

        public void Clear()
        {
            m_selected = null;
            m_groups.Clear();
            while (m_panel.Controls.Count > 0)
                m_panel.Controls[0].Dispose();
            UpdateHeight();
        }

        /// <summary>
        /// Orders the groups by recording profile, then VCA profile, then scene mode.
        /// </summary>
        public void Sort()
        {
            byte recording, vca, scene;
            var sorted = m_groups.OrderBy(g =>
            {
                TabPageRecScheduler.DecomposeProfile(g.Value, out recording, out vca, out scene);
                return (recording << 16) | (vca << 8) | scene;
            }).ToList();

            m_groups.Clear();
            m_groups.AddRange(sorted);
            for (int i = 0; i < sorted.Count; i++)
                m_panel.Controls.SetChildIndex(sorted[i], i);
        }

        public void SetSelected(int id, bool selected)
        {
            var group = m_groups.FirstOrDefault(g => g.Value == id);
            if (group == null)
                return;

            if (selected)
                m_selected = group;
            else if (m_selected == group)
                m_selected = null;
            UpdateSelection();
        }

        /// <summary>
        /// Refills every row from the name maps and the current modes, and selects the first group
        /// when none is selected.
        /// </summary>
        public void UpdateGUI()
        {
            m_init = true;
            foreach (var group in m_groups)
                FillGroup(group);
            m_init = false;

            UpdateHeight();
            if (m_selected == null && m_groups.Count > 0)
                Select(m_groups[0]);
            else
                UpdateSelection();
        }

        /// <summary>
        /// Marks the selected group as used by the time editor. When all groups are used, a spare
        /// group with a recording profile not yet combined with the selected VCA profile and scene
        /// mode is added, so another combination can be painted.
        /// </summary>
        public void ActiveProfileUsed()
        {
            if (m_selected == null)
                return;

            m_selected.Used = true;
            if (m_groups.Any(g => !g.Used))
                return;

            byte recording, vca, scene;
            TabPageRecScheduler.DecomposeProfile(m_selected.Value, out recording, out vca, out scene);
            foreach (var key in m_recordingNames.Keys)
            {
                var value = TabPageRecScheduler.GetIndex((byte)key, vca, scene);
                if (m_groups.All(g => g.Value != value))
                {
                    m_init = true;
                    FillGroup(AddGroup(value));
                    m_init = false;
                    UpdateHeight();
                    break;
                }
            }
        }

        private ProfileGroup AddGroup(int value)
        {
            var group = new ProfileGroup();
            group.Value = value;
            group.FlowDirection = FlowDirection.LeftToRight;
            group.WrapContents = false;
            group.Height = s_rowHeight;
            group.Width = WinUtil.REM(60);
            group.Margin = new Padding(0);
            group.Padding = new Padding(1);

            group.Swatch.Size = new Size(s_rowHeight - 4, s_rowHeight - 4);
            group.Swatch.Margin = new Padding(1);
            group.Swatch.Click += (s, e) => Select(group);
            group.Click += (s, e) => Select(group);
            group.Controls.Add(group.Swatch);

            foreach (var combo in new[] { group.Recording, group.VCA, group.Scene })
            {
                combo.DropDownStyle = ComboBoxStyle.DropDownList;
                combo.Width = WinUtil.REM(15);
                combo.Margin = new Padding(WinUtil.REM_0_5, 1, 0, 1);
                combo.Enter += (s, e) => Select(group);
                combo.SelectedIndexChanged += (s, e) => OnGroupChanged(group);
                group.Controls.Add(combo);
            }

            m_groups.Add(group);
            m_panel.Controls.Add(group);
            return group;
        }

        /// <summary>
        /// Puts the names into the three selectors of a row and selects the group's profiles. A
        /// profile without a name is listed under its default name.
        /// </summary>
        private void FillGroup(ProfileGroup group)
        {
            byte recording, vca, scene;
            TabPageRecScheduler.DecomposeProfile(group.Value, out recording, out vca, out scene);

            FillCombo(group.Recording, m_recordingNames, recording);
            FillCombo(group.VCA, m_vcaNames, vca);
            FillCombo(group.Scene, m_sceneNames, scene);

            group.Swatch.BackColor = GetColor(group.Value);
            group.VCA.Enabled = !m_vcaDisabled;
            group.Scene.Visible = m_useSceneMode;
            group.Scene.Enabled = !m_sceneModeDisabled;
        }

        private void FillCombo(ComboBox combo, IDictionary<int, string> names, byte value)
        {
            combo.Items.Clear();
            foreach (var name in names)
                combo.Items.Add(new ComboBoxItem(name.Value, name.Key));
            if (!names.ContainsKey(value))
                combo.Items.Add(new ComboBoxItem(RecordingProfiles3.GetProfileName(value, false), value));
            combo.SelectedItem = combo.Items.Cast<ComboBoxItem>().First(item => item.ID == value);
        }

        /// <summary>
        /// A selector of a row was changed by the user: the units of the group take the new value.
        /// When another group already has that value, both are one group from now on.
        /// </summary>
        private void OnGroupChanged(ProfileGroup group)
        {
            if (m_init)
                return;

            var recording = (byte)((ComboBoxItem)group.Recording.SelectedItem).ID;
            var vca = (byte)((ComboBoxItem)group.VCA.SelectedItem).ID;
            var scene = (byte)((ComboBoxItem)group.Scene.SelectedItem).ID;
            var oldValue = group.Value;
            var newValue = TabPageRecScheduler.GetIndex(recording, vca, scene);
            if (oldValue == newValue)
                return;

            updateProfile?.Invoke(oldValue, newValue);

            var other = m_groups.FirstOrDefault(g => g != group && g.Value == newValue);
            if (other != null)
            {
                other.Used |= group.Used;
                // The row is removed after its selector's event has run; the focus that its selector holds goes to
                // the row it joined first, so that row stays selected and the window keeps its keys (F5).
                BeginInvoke(new MethodInvoker(() => { other.Recording.Focus(); RemoveGroup(oldValue); }));
                Select(other);
            }
            else
            {
                group.Value = newValue;
                group.Swatch.BackColor = GetColor(newValue);
                // Selected anew, so the time editor paints the group's new value.
                m_selected = null;
                Select(group);
            }

            valueChanged?.Invoke();
        }

        private void Select(ProfileGroup group)
        {
            if (m_selected == group)
                return;

            m_selected = group;
            UpdateSelection();
            selectionChanged?.Invoke(group.Value);
        }

        private void UpdateSelection()
        {
            foreach (var group in m_groups)
                group.BackColor = group == m_selected ? SystemColors.Highlight : BackColor;
        }

        /// <summary>
        /// Makes the list as tall as its rows, at least one row; the schedule page lays itself out
        /// from this height.
        /// </summary>
        private void UpdateHeight()
        {
            Height = Math.Max(1, m_groups.Count) * s_rowHeight + Padding.Vertical;
        }
    }
}
