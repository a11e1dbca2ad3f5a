/*
 * Implements IGridBox without a drawing surface of its own: it holds a GridBoxEditorLogic and a
 * stored width and height, and passes changes on through events. Grid changes from the logic, and
 * width and height changes, raise gridChanged. When the logic adds areas, each area gets this
 * object as its grid box, is announced once through areaModyfied with false, and has its
 * valueChanged forwarded as areaModyfied. Before new areas arrive, the forwarding is removed from
 * the old ones.
 */
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.DynLayout;



namespace Britetec.VidosLite.ConfigManager.Controls
{
	public class WebGridBoxEditor : IGridBox
	{

        /// <summary>
        /// The snapshot view is used only by the Height setter.
        /// </summary>
        private WebDynSnapshotView m_video;
        private string m_id = "";
        private GridBoxEditorLogic m_logic;
        private int m_width;
        private int m_height;

		public event AreaModyfication areaModyfied;
		public event WebGridBoxChanged gridChanged;

        public string ID
        {
            get{return m_id; }
            set{m_id =  value; } 
        }

        public WebDynSnapshotView Video
        {
            set
            {
                m_video = value;
            }
        }

        public Image Image
        {
            // No image is held: the getter always returns null and the setter discards its value.
            get { return null; }
            set { }
        }

        public GridBoxEditorLogic Logic
        {
            get { return m_logic; }
        }

        public int Width
        {
            get { return m_width; }
            set 
            {
                // Width only stores the value and notifies, whereas Height also resizes the video
                // control.
                m_width = value;
                if (gridChanged != null)
                    gridChanged(this);
            }
        }

        public int Height
        {
            get { return m_height; }
            set 
            {
                m_height = value;
                if (this.m_video != null && this.m_video.Control != null)
                    this.m_video.Control.Height = value;
                if (gridChanged != null)
                    gridChanged(this);
            }
        }
        void OnAreaChanged(Area area, bool color)
        {
            if (areaModyfied != null)
                areaModyfied(area, color);
        }

        public WebGridBoxEditor(string id)
        {
            m_id = id;
            m_logic = new GridBoxEditorLogic();
            // All three logic events are wired here, so areas added at any later time get their
            // grid box and forwarding.
            m_logic.gridChanged += new GridChangedByLogic(OnGridChanged);
            m_logic.areasAdded += new AreasAdded(OnGridAreasAdded);
            m_logic.beforeAreasAdded += new BeforeAreasAdded(OnBeforeAreasAdded);
        }

        void OnGridChanged()
        {
            if (gridChanged != null)
                this.gridChanged(this);
        }

        void OnGridAreasAdded(Area[] areas) 
        {
            // Iterates the logic's current array, not the areas parameter.
            foreach (Area area in m_logic.Area)
            {
                area.GridBox = this;
                area.valueChanged += new PrivacyMaskValChanged(OnAreaChanged);
                // Each area is reported once with false as soon as it is added, so listeners see
                // it before any change to it.
                if (
                    this.areaModyfied != null)
                    this.areaModyfied(area, false);
            }
        }

        /// <summary>
        /// Removes the forwarding from the old areas before the logic replaces them; removal with a
        /// new delegate works because delegates compare by target and method.
        /// </summary>
        void OnBeforeAreasAdded()
        {
            if (m_logic.Area != null)
            {
                foreach (Area area in m_logic.Area)
                {
                    // Null entries in the old array are skipped.
                    if (area != null)
                        area.valueChanged -= new PrivacyMaskValChanged(OnAreaChanged);

                }
            }
        }

        /// <summary>
        /// Has nothing to repaint itself; it only raises gridChanged so listeners redraw.
        /// </summary>
        public void Refresh()
        {
            if (gridChanged != null)
                this.gridChanged(this);
        }
    }
}
