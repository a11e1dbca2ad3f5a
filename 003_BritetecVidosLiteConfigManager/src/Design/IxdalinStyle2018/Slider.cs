/*
 * A composite control that shows one DynNumMapper value as a track bar and a spin box side by
 * side. Both children are built on the same mapper, the spin box is docked right at 5 rem, and the
 * track bar fills the rest. Key presses in either child are raised as the slider's own KeyDown.
 * ReadOnly is passed on to both children.
 */
using System;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.LayoutManagement;

namespace Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018
{
    /// <summary>
    /// A track bar with a spin box on its right, both showing the value of one DynNumMapper.
    /// </summary>
    public class Slider : UserControl
    {
        private readonly DynNumMapper m_mapper;
        private readonly TrackBar m_trackBar;
        private readonly SpinBox m_spinBox;
        private bool m_readOnly;

        public Slider(DynNumMapper mapper)
        {
            m_mapper = mapper;
            BackColor = ColorScheme.GroupBoxBackColor;
            // The spin box is given the same mapper as the track bar, so both show that single
            // value.
            m_spinBox = new SpinBox(null, IxdalinStyle.Size.Standard, false, TextBox.TextStyle.BottomBorder, mapper);
            m_trackBar = new TrackBar(mapper);

            m_spinBox.Dock = DockStyle.Right;
            m_spinBox.Width = WinUtil.REM(5);
            m_trackBar.Dock = DockStyle.Fill;
            // Forwarding lets handlers attached to the slider see keys typed into either child.
            m_spinBox.KeyDown += (s, e) => OnKeyDown(e);
            m_trackBar.KeyDown += (s, e) => OnKeyDown(e);

            // The Fill control is added first because docking lays out later-added controls first,
            // so the spin box takes its right strip before the track bar fills the rest.
            Controls.Add(m_trackBar);
            Controls.Add(m_spinBox);
            Width = IxdalinStyle.ControlWidth;
            // The height fits the taller of the two children.
            Height = Math.Max(m_spinBox.Height, m_trackBar.Height);
        }

        public DynNumMapper Mapper
        {
            get { return m_mapper; }
        }

        public SpinBox SpinBox
        {
            get { return m_spinBox; }
        }

        public TrackBar TrackBar
        {
            get { return m_trackBar; }
        }

        public bool ReadOnly
        {
            get { return m_readOnly; }
            set
            {
                // No event is raised, and the flag is passed on every time, even when the value is
                // unchanged.
                m_readOnly = value;
                m_trackBar.ReadOnly = value;
                m_spinBox.ReadOnly = value;
            }
        }
    }
}
