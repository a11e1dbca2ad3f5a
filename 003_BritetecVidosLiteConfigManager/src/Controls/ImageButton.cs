/*
 * Draws a toggle button as one of six images, picked by whether it is checked and where the mouse
 * is. Each image is stored per state, and each change of state repaints the control. Releasing a
 * mouse button over it flips the checked flag, settles on the plain pressed or released state and
 * raises checkedChanged. Setting Checked in code changes the look but raises no event.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Icons;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    public class ImageButton : Control
    {
        public enum ButtonState { Released,
							      ReleasedMouseOver,
							      ReleasedMouseDown,
							      Pressed,
							      PressedMouseOver,
							      PressedMouseDown };

        public delegate void CheckedChangedEvent(bool _checked);
  		/// <summary>
  		/// Raised only from OnMouseUp, with the new checked value; it is null until a handler is
  		/// attached.
  		/// </summary>
  		public event CheckedChangedEvent checkedChanged;

	    public bool Checked
        {
            get { return m_checked; }
            set 
            {
                m_checked = value;
                UpdateButtonStatus();
            }  
        }

       

        /// <summary>
        /// Each assignment repaints at once, so callers compare with the current state first to
        /// avoid redundant repaints.
        /// </summary>
        private ButtonState State
        {
            get { return m_buttonState;  }
            set 
            {
                m_buttonState = value; 
                Refresh();
            }
        
        }

        /// <summary>
        /// Holds the name-plus-extension strings passed to SetImageState, keyed by state; images
        /// given straight to SetImage have no entry here.
        /// </summary>
        public Dictionary<ButtonState, string> GetImages
        {
            get { return m_pathByButtonState; }
        }

        private Dictionary<ButtonState, Image> m_imageByButtonState = new Dictionary<ButtonState, Image>();
        private Dictionary<ButtonState, string> m_pathByButtonState = new Dictionary<ButtonState, string>(); 
        private ButtonState m_buttonState;

        private bool m_checked;

        public ImageButton()
        {
            Width = 16;
            Height = 16;
        }

        /// <summary>
        /// For example, ("play", ".png", Pressed) stores the loaded image and the string "play.png"
        /// under Pressed, replacing any earlier entry for that state.
        /// </summary>
        public virtual void SetImageState(string image, string ext, ButtonState buttonState)
        {
            SetImage(IconManager.GetImage(image, ext),buttonState);
            if (m_pathByButtonState.ContainsKey(buttonState))
            {
                m_pathByButtonState[buttonState] = image + ext;
            }
            else
            {
                m_pathByButtonState.Add(buttonState, image + ext);    
            }
            
        }


        public void SetImage(Image image, ButtonState buttonState)
        {

            if( !m_imageByButtonState.ContainsKey(buttonState) )
            {
                m_imageByButtonState.Add(buttonState, image );
            }
            else
            {
                m_imageByButtonState[buttonState] = image;
            }
        }

        /// <summary>
        /// Resolves to the resting state (Pressed or Released), dropping any hover or mouse-down
        /// variant.
        /// </summary>
        private void UpdateButtonStatus()
        {
            if (m_checked)
            {
                if( m_buttonState != ButtonState.Pressed )
                    State = ButtonState.Pressed; 
            }
            else
            {
                if (m_buttonState != ButtonState.Released)
                    State = ButtonState.Released; 
            }
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // A state with no image draws nothing, so a button with only Released set shows no
            // image while hovered.
            if (m_imageByButtonState.ContainsKey(m_buttonState))
            {
                // The image is stretched to the control's full size and drawn one pixel lower.
                g.DrawImage(m_imageByButtonState[m_buttonState], 0, 1, Width, Height);
            }
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            if (m_checked)
            {
                if (m_buttonState != ButtonState.PressedMouseOver)
                    State = ButtonState.PressedMouseOver;
            }
            else
            {
                if( m_buttonState != ButtonState.ReleasedMouseOver )
                    State = ButtonState.ReleasedMouseOver;
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            UpdateButtonStatus();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (m_checked)
            {
                if (m_buttonState != ButtonState.PressedMouseDown)
                    State = ButtonState.PressedMouseDown;
            }
            else
            {
                if (m_buttonState != ButtonState.ReleasedMouseDown)
                    State = ButtonState.ReleasedMouseDown;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Any mouse button toggles. The state then falls back to plain Pressed or Released
            // even though the pointer is still over the control.
            m_checked = !m_checked;
            UpdateButtonStatus();

            if (checkedChanged != null) checkedChanged(m_checked);
        }


    }
}
