/*
 * Adds header click and drag detection and extra layout attributes to the Windows Forms group box.
 * A press on the header starts a 200 ms timer: releasing before it fires raises headMouseDown as a
 * click, while letting it fire raises headMouseDragStart and turns the later release into a no-op.
 * SetAttribute maps keys such as collapsed, hideHeader, visible and min-height onto the inner
 * control, and Dispose stops the timer and unhooks the header events.
 */
#region imports

using System;
using System.Windows.Forms;

using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Resources.Devices;

#endregion imports

namespace Britetec.VidosLite.ConfigManager.DynLayout {
    public class FormsDynGroupBox : DynGroupBoxBase<FormsDynGroupBoxControl> {
        #region variables

        /// <summary>
        /// Its Elapsed event is marshaled through the device manager's synchronizing object, which
        /// Construct assigns.
        /// </summary>
        protected System.Timers.Timer m_mouseDownTimer = new System.Timers.Timer();
        /// <summary>
        /// Stays true from a header press to its release unless the timer fires first.
        /// </summary>
        protected bool m_isClick = true;
        protected int m_column;

        #endregion variables



        #region properties

        public int Column {
            get => m_column;
            set => m_column = value;
        }

        /// <summary>
        /// Only a bottom margin is set.
        /// </summary>
        public override Padding DefaultMargin => new Padding (0, 0, 0, WinUtil.REM_0_75);

        #endregion properties



        #region constructors

        public FormsDynGroupBox(Func<IDynControl, FormsDynGroupBoxControl> creator) : base(creator) => Construct();
        public FormsDynGroupBox() => Construct();

        /// <summary>
        /// Shared by both constructors; it sets up the timer and hooks the inner control's header
        /// press and release.
        /// </summary>
        private void Construct() {
            m_mouseDownTimer.SynchronizingObject = DeviceManager.SynchronizingObject;
            m_mouseDownTimer.Interval = 200;
            m_mouseDownTimer.Elapsed += ElapsedEventHandler;
            DControl!.headMouseDown += this.DControl_headMouseDown;
            DControl.headMouseUp += this.DControl_headMouseUp;
        }
        #endregion constructors



        #region functions

        public override void SetAttribute(string key, string val) {
            base.SetAttribute (key, val);

            // Boolean keys whose value does not parse leave the control unchanged.
            var b = false;
            switch (key) {
                case "collapsed":
                    if (!bool.TryParse (val, out b)) {
                        return;
                    }

                    DControl!.Collapsed = b;
                    break;


                case "column":
                    this.Column = DynLayoutTools.ToInt (val);
                    break;


                // The value is inverted: true hides the header.
                case "hideHeader":
                    b = false;
                    if (!bool.TryParse (val, out b)) {
                        return;
                    }
                    DControl!.ShowHeader = !b;
                    break;


                case "controlsInRow":
                    if (!bool.TryParse (val, out b)) {
                        return;
                    }
                    DControl!.ControlsInRow = b;
                    break;


                // Visibility is applied to both the inner control and this wrapper.
                case "visible":
                    if (!bool.TryParse (val, out b)) {
                        return;
                    }
                    if (DControl != null)
                        DControl.Visible = b;
                    this.Visible = b;
                    break;


                // The size string is converted by WinUtil and truncated to whole pixels, and the
                // existing minimum width is kept.
                case "min-height":
                    float height = 0;
                    if (!WinUtil.TryGetSizeFloat (val, out height)) {
                        return;
                    }
                    DControl!.MinimumSize = new System.Drawing.Size(DControl.MinimumSize.Width, (int)height);
                    break;

                case "no_padding":
                    if (bool.TryParse (val, out b)) {
                        DControl!.m_noPadding = b;
                    }
                    break;
            }
        }

        public override void Dispose() {
            if (m_mouseDownTimer != null) {
                m_mouseDownTimer.Stop();
                m_mouseDownTimer.Elapsed -= ElapsedEventHandler;
            }

            if (DControl != null) {
                DControl.headMouseDown -= this.DControl_headMouseDown;
                DControl.headMouseUp -= this.DControl_headMouseUp;
            }
            m_headerText = null;
            base.Dispose();
        }

        /// <summary>
        /// After the base reset, a group box with no header name also hides its header.
        /// </summary>
        public override void Reset() {
            base.Reset();

            if (String.IsNullOrEmpty (this.HeaderName)) {
                this.DControl!.ShowHeader = false;
            }
        }
        #endregion functions

        #region events

        public event DynGroupBoxNS.HeadMouseDownDelegate? headMouseDown;
        public event DynGroupBoxNS.HeadMouseDownDelegate? headMouseDragStart;

        /// <summary>
        /// A release after the timer has fired is not a click, so nothing is raised.
        /// </summary>
        private void DControl_headMouseUp () {
            m_mouseDownTimer.Stop();
            if (m_isClick && this.headMouseDown != null) {
                this.headMouseDown (this);
            }
        }

        private void ElapsedEventHandler (object? sender, System.Timers.ElapsedEventArgs e) {
            m_isClick = false;
            m_mouseDownTimer.Stop();
            if (this.headMouseDragStart != null) {
                this.headMouseDragStart (this);
            }
        }

        /// <summary>
        /// Each press restarts the full 200 ms window, so a leftover earlier press does not shorten
        /// it.
        /// </summary>
        private void DControl_headMouseDown () {
            m_isClick = true;
            m_mouseDownTimer.Stop();
            m_mouseDownTimer.Start();
        }
        #endregion events

    }
}
