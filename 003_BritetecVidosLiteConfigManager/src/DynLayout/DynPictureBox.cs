/*
 * Provides the dynamic-layout picture box and a progress bar. DynPictureBoxControl is a PictureBox
 * that paints either a glyph from the icon font or centred text, and DynPictureBox maps layout
 * attributes onto it. DynPictureBoxBase<T> supplies the shared "picturebox" ClassInfo and a
 * ValueString that routes through the image attribute. An image value is resolved first as a named
 * icon-font glyph, then as an appearance image (names with a dot) or IconManager image, and
 * finally through ImageLoader for png paths. ProgressBarControl paints its own percentage text and
 * exposes a single value as an IRangeBar for DynProgressBar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.Icons;
using Britetec.VidosLite.ConfigManager.Utility;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.VdnAppearance;

namespace Britetec.VidosLite.ConfigManager.DynLayout
	{
	/// <summary>
	/// Implements IControl members explicitly, each forwarding to the PictureBox base member of the
	/// same name.
	/// </summary>
	public class DynPictureBoxControl : PictureBox, IControl
		{
		private float m_iconSize = WinUtil.ICON_SIZE;
		private String m_icon;

		public float IconSize
			{
			get { return m_iconSize; }
			// Rebuilds the font only when the icon font is already active; otherwise the size is
			// stored until Icon switches fonts.
			set
				{
				m_iconSize = value;
				if (Font.FontFamily == IxdalinFonts.Icons)
					{
					Font = new Font (IxdalinFonts.Icons, m_iconSize, FontStyle.Regular, GraphicsUnit.Pixel);
					// A square minimum size equal to the font height keeps the glyph from being
					// clipped.
					MinimumSize = new Size (Font.Height, Font.Height);
					}
				}
			}
		public String Icon
			{
			get { return m_icon; }
			set
				{
				m_icon = value;
				// The first non-empty icon assignment switches to the icon font; later ones keep it.
				if (!string.IsNullOrEmpty (value) && Font.FontFamily != IxdalinFonts.Icons)
					{
					Font = new Font (IxdalinFonts.Icons, m_iconSize, FontStyle.Regular, GraphicsUnit.Pixel);
					MinimumSize = new Size (Font.Height, Font.Height);
					}
				}
			}


		public DynPictureBoxControl ()
			{
			Size = new Size (16, 16);
			}

		/// <summary>
		/// A set icon takes precedence and skips base painting, so any Image is not drawn.
		/// Otherwise the base draws the image and any Text is centred on top: text 20 px wide in a
		/// 40 px box starts at x = 10.
		/// </summary>
		protected override void OnPaint (PaintEventArgs pe)
			{
			if (!string.IsNullOrEmpty(m_icon))
				{
				using (var fb = new SolidBrush (this.ForeColor))
					{
					pe.Graphics.DrawString (m_icon, Font, fb, Britetec.Forms.ImageControl.IconPos (this.ClientRectangle, pe.Graphics, m_icon, Font));
					}
				}
			else
				{
				base.OnPaint (pe);
				if (!string.IsNullOrEmpty (Text))
					{
					SizeF sf = pe.Graphics.MeasureString (Text, Font);

					using (var fb = new SolidBrush (this.ForeColor))
						{
						pe.Graphics.DrawString (Text, Font, fb, (this.Width - sf.Width) / 2.0f, (this.Height - sf.Height) / 2.0f);
						}
					}
				}
			}

		event EventHandler IControl.TextChanged
			{
			add
				{
				base.TextChanged += value;
				}
			remove
				{
				base.TextChanged -= value;
				}
			}

		event EventHandler IControl.Click
			{
			add
				{
				base.Click += value;
				}
			remove
				{
				base.Click -= value;
				}
			}

		bool IControl.Enabled
			{
			get
				{
				return base.Enabled;
				}
			set
				{
				base.Enabled = value;
				}
			}

		int IControl.Height
			{
			get
				{
				return base.Height;
				}
			set
				{
				base.Height = value;
				}
			}

		int IControl.Left
			{
			get
				{
				return base.Left;
				}
			set
				{
				base.Left = value;
				}
			}

		String IControl.Name
			{
			get
				{
				return base.Name;
				}
			set
				{
				base.Name = value;
				}
			}


		int IControl.Top
			{
			get
				{
				return base.Top;
				}
			set
				{
				base.Top = value;
				}
			}

		int IControl.Width
			{
			get
				{
				return base.Width;
				}
			set
				{
				base.Width = value;
				}
			}
		}
	public class DynPictureBox : DynPictureBoxBase<DynPictureBoxControl>
		{
		/// <summary>
		/// Attribute keys shared with DynPictureBoxBase, which routes ValueString through the image
		/// key.
		/// </summary>
		public const string tooltip = "tooltip";
		public const string image = "image";
		public const string clickable = "clickable";

		public override Padding DefaultMargin
			{
			get
				{
				// No outer margin, so the picture sits flush against its neighbours.
				return Padding.Empty;
				}
			}

		public override void SetAttribute (string key, string val)
			{
			base.SetAttribute (key, val);
			switch (key)
				{
				case clickable:
					// Lower-casing lets "True" work, and the handler is removed first so repeated
					// clickable attributes never stack subscriptions.
					val = val.ToLower ();
					DControl.MouseDown -= DControl_MouseDown;
					if (val == "true")
						{
						DControl.Cursor = HdpiCursor.SystemHandCursor;
						DControl.MouseDown += DControl_MouseDown;
						}
					else
						DControl.Cursor = Cursors.Default;
					break;
				case image:
					// Skips repeats of the same value; since m_lastImage starts empty, an empty
					// first value also returns here.
					if (m_lastImage.CompareTo (val) == 0)
						return;
					m_lastImage = val;
					m_image = val;
					// Both are cleared first so a value that resolves to nothing leaves the box
					// blank.
					DControl.Icon = null;
					DControl.Image = null;
					DynImageButton.Icon icon;
					// An icon-font glyph wins over image lookup and takes its first color, if any,
					// as the foreground.
					if (DynImageButton.TryGetIxdalinIcon (val, out icon))
						{
						DControl.Icon = icon.IconText;
						DControl.MinimumSize = new Size (WinUtil.REM_3_0, WinUtil.REM_3_0);
						if (icon.Colors != null && icon.Colors.Length > 0)
							DControl.ForeColor = icon.Colors [0];
						DControl.Invalidate ();
						break;
						}
					Image img = null;
					if (!string.IsNullOrEmpty (val))
						{
						// Names containing a dot go to the appearance images; others go to
						// IconManager, whose exceptions are swallowed and treated as no image.
						if (val.Contains ("."))
							img = VdnAppearance.Appearance.GetImage (val);
						else
							try
								{
								img = IconManager.GetImage (val);
								}
							catch { }
						// "icons/cam.png" contains a dot, so the appearance lookup runs first and
						// ImageLoader only when that returns null.
						if (img == null && val.Contains ("/") && val.EndsWith (".png"))
							img = ImageLoader.Get (val);
						}
					DControl.Image = img;
					DControl.Invalidate ();
					break;
				case "width":
					int w = 0;
					// Non-integer sizes are ignored and the current size stays.
					if (!int.TryParse (val, out w))
						break;
					DControl.Width = w;
					break;
				case "height":
					int h = 0;
					if (!int.TryParse (val, out h))
						break;
					DControl.Height = h;
					break;
				case "value":
					if (Control == null)
						break;
					// The text is drawn by OnPaint only when no icon is set.
					Control.Text = val;
					break;
				case "fontsize":
					float fs;
					if (!WinUtil.TryGetSizeFloat (val, out fs))
						break;
					// Sets both the icon size (pixel units) and the text font, which this Font
					// constructor measures in points.
					DControl.IconSize = fs;
					if (Control != null)
						Control.Font = new Font (Control.Font.FontFamily, fs);
					break;
				case "forecolor":
					if (DControl != null)
						DControl.ForeColor = Color.FromArgb (DynLayoutTools.ToIntFromHex (val));
					break;
				}
			}
		public DynPictureBox ()
			{ }

		public event Action<IDynControl, Keys> clicked;

		private void DControl_MouseDown (object sender, MouseEventArgs e)
			{
			// Passes the modifier keys held at the moment of the press, then raises the
			// value-changed event.
			clicked?.Invoke (this, System.Windows.Forms.Control.ModifierKeys);
			SendEventValueChanged ();
			}

		public override void Dispose ()
			{
			// Unsubscribing and base disposal happen only when a control exists.
			if (DControl != null)
				{
				DControl.MouseDown -= DControl_MouseDown;
				base.Dispose ();
				}
			}
		}

	/// <summary>
	/// Holds its control as Object and exposes it typed through DControl; the static ClassInfo is
	/// separate for each closed type T.
	/// </summary>
	public class DynPictureBoxBase<T> : DynControl<Object> where T : class, IControl, new()
		{
		public T DControl { get { return m_control as T; } }

		#region Data Members
		protected string m_image = string.Empty;
		protected string m_lastImage = string.Empty;
		private static ClassInfo m_classInfo;

		#endregion

		#region Properties/Methods

		public override ClassInfo ClassInfo
			{
			get { return DynPictureBoxBase<T>.GetClassInfo (); }
			}

		public static IDynControl CreateDynControl (Attributes a)
			{
			// Always returns a DynPictureBox, whatever T is.
			return new DynPictureBox ();
			}

		public static IDynControl CreateWebDynControl (Attributes a)
			{
			// The web side is represented by a WebDynLabel.
			return new WebDynLabel();
			}

		public static ClassInfo GetClassInfo ()
			{
			if (m_classInfo == null)
				{
				m_classInfo = new ClassInfo ();
				m_classInfo.SetName ("picturebox");
				m_classInfo.createControl = new ClassInfo.CreateControlDelegate (DynPictureBoxBase<T>.CreateDynControl);
				m_classInfo.createWebControl = new ClassInfo.CreateControlDelegate (DynPictureBoxBase<T>.CreateWebDynControl);
				}

			return m_classInfo;
			}

		public DynPictureBoxBase ()
			{
			m_control = new T ();
			}
		#endregion

		public override string ValueString
			{
			get { return m_image; }
			set
				{
				// Setting routes through SetAttribute, which updates m_image and reloads the
				// picture; an unchanged value is skipped.
				if (value != m_image)
					SetAttribute (DynPictureBox.image, value);
				}
			}
		}

	/// <summary>
	/// RangeMinimum and RangeMaximum both map to the single Value, so the range collapses to one
	/// position.
	/// </summary>
	public class ProgressBarControl : ProgressBar, IRangeBar
		{
		const TextFormatFlags textFormat = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.WordEllipsis;

		public int RangeMaximum
			{
			get { return Value; }
			set
				{
				Value = value;
				Invalidate ();
				}
			}

		public int RangeMinimum
			{
			get { return Value; }
			set
				{
				Value = value;
				Invalidate ();
				}
			}

		public int TotalMaximum
			{
			get { return Maximum; }
			set { Maximum = value; }
			}

		public int TotalMinimum
			{
			get { return Minimum; }
			set { Minimum = value; }
			}

		protected override void WndProc (ref Message m)
			{
			base.WndProc (ref m);

			// 0x000F is WM_PAINT; the percentage is painted after the native bar has drawn itself.
			if (m.Msg != 0x000F)
				return;

			using (Graphics g = Graphics.FromHwnd (this.Handle))
				{
				TextRenderer.DrawText (
					g,
					string.Format ("{0}%", Value * 100 / Maximum),
					Font,
					new Rectangle (0, 0, Width, Height),
					ForeColor,
					textFormat);
				}
			}

		// not supported
		public event RangeChangedEventHandler RangeChanged
			{
			add { }
			remove { }
			}
		public event RangeChangedEventHandler RangeChanging
			{
			add { }
			remove { }
			}

		#region Implementation of IRangeBar



		int IRangeBar.Width
			{
			get
				{
				return Width;
				}
			set
				{
				Width = value;
				}
			}

		#endregion
		}
	public class DynProgressBar : DynRangeBarBase<ProgressBarControl>
		{
		public DynProgressBar ()
			{ }
		}
	}
