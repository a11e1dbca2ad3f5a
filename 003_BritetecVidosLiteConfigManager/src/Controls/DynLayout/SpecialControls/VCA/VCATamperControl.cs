/*
 * Hosts a camera-tampering VCA editor from the video SDK inside a docked panel on a dynamic layout
 * page. Callers may set Configuration, VideoBackgroundImage and EditMode before
 * CreateVCAConfiguration. Values set before the editor exists are cached in fields and applied
 * once it is created. Changes made in the editor or its property panel are sent out through
 * vcaConfigurationChanged as the editor's raw configuration buffer. The control's height follows
 * its width divided by the aspect ratio, capped at 90% of a hosting tab page.
 */
using System.Windows.Forms;
using System;
using System.Drawing;
using System.ComponentModel;
using Britetec.VidosLite.ConfigManager.DynLayout;
using Britetec.VidosLite.ConfigManager.Utility;
using Ixdalin.VideoSDK.Live;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.VCA
{
	public class VCATamperControl : UserControl
	{
		/// <summary>
		/// Raised with the editor's current configuration buffer whenever the editor or the
		/// property panel reports a change.
		/// </summary>
		public event Action<byte[]> vcaConfigurationChanged;

		protected IDynControl m_parent = null;

		protected VcaConfig m_vcaConfig = null;
		bool m_editMode = false;

		byte[] m_configuration = null;

		int m_videoWidth = 0;
		int m_videoHeight = 0;

		bool m_editPossible = false;

		PropertyPanel m_propertyPanel = null;

		Image m_referenceImage = null;
		private System.ComponentModel.IContainer components = null;
		private Panel m_configurationPanel;
		public bool EditPossible
		{
			get
			{
				return m_editPossible;
			}
			set
			{
				m_editPossible = value;
			}
		}
		public Image VideoBackgroundImage
		{
			set
			{
				m_referenceImage = value;
				if (m_vcaConfig != null && value != null)
				{
					// m_lastSize starts as Size.Empty, so the first non-empty image always
					// recomputes the aspect ratio; a 1280x720 image gives about 1.78.
					bool sizeChanged = !m_lastSize.Equals(value.Size);
					
					m_lastSize = value.Size;

					var origImage = m_vcaConfig.BackgroundImage;
					m_vcaConfig.BackgroundImage = value;
					if (sizeChanged)
					{
						aspectRatio = (float)m_lastSize.Width / (float)m_lastSize.Height;
					}
					// The replaced image is disposed once the new one is assigned, so an image
					// passed in earlier must not be used again.
					origImage?.Dispose();
				}
				Invalidate();
			}
		}
		
		public bool EditMode
		{
			get
			{
				return m_editMode;
			}
			set
			{
				m_editMode = value;
				if (m_vcaConfig == null)
					return;
				// Unlike CreateVCAConfiguration, this ignores EditPossible: 0xffff is used
				// whenever EditMode is true, and 0xff otherwise.
				m_vcaConfig.DisplayMode = (VcaDisplayModes)(value == false ? 0xff : 0xffff);
			}
		}
		

		public byte[] Configuration
		{
			get
			{
				if (m_vcaConfig == null)
					return null;
				// Reads the editor's buffer rather than m_configuration, so it reflects edits; it
				// is null until the editor exists.
				return m_vcaConfig.Configuration.Buffer;
			}
			set
			{
				// Cached so CreateVCAConfiguration can apply it when the editor is created later.
				m_configuration = value;
				if (m_vcaConfig != null)
					m_vcaConfig.Configuration = new Ixdalin.VideoSDK.VcaConfigDataClass { Buffer = value };
			}
		}

		private float m_aspectRatio = 16f / 9f;
		private Size m_lastSize = Size.Empty;
		/// <summary>
		/// Write-only; each assignment queues an asynchronous resize.
		/// </summary>
		public float aspectRatio
		{
			set
			{
				m_aspectRatio = value;
				UpdateSize();
			}
		}
		public void Reset()
		{
			m_editPossible = false;
			// A clone of the shared placeholder is used because a later background swap disposes
			// the previous image; disposing s_loading itself would break every instance.
			m_referenceImage = (Image)s_loading.Clone();
			m_configuration = null;
			if (m_vcaConfig != null)
			{
				m_vcaConfig.Configuration = new Ixdalin.VideoSDK.VcaConfigDataClass { Buffer = new byte[0] };
			}
		}

		// calculate and update defined UserControl Size
		private void UpdateSize()
		{
			// The resize is queued on the UI thread with BeginInvoke, which needs the control's
			// window handle to exist.
			BeginInvoke(new Action(() =>
			{
				//Update Height
				int height = (int)((float)Width / m_aspectRatio);
				if (m_parent != null && m_parent.Info.IDynParentControl is FormsDynTabPage)
				{
					// Example: width 800 at 16/9 gives height 450; on a 400-pixel tab page the cap
					// is 360, so the width shrinks to 640 and the maximum size becomes 640x360.
					if (height > (int)((float)(m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Height * 0.9))
					{
						height = (int)((float)(m_parent.Info.IDynParentControl as FormsDynTabPage).TabPage.Height * 0.9);
						Width = (int)(height * m_aspectRatio);
						MaximumSize = new Size((int)(height * m_aspectRatio), height);
					}
				}
				Height = height;
			}));
		}

		public VCATamperControl(IDynControl parent)
		{
			InitializeComponent();
			m_parent = parent;
		}

		public void Cleanup()
		{
			if (m_propertyPanel != null)
				m_propertyPanel.Dispose();
			m_propertyPanel = null;
			if (m_vcaConfig != null)
				m_vcaConfig.Dispose();
		}

		private string tr(string text)
		{
			return Britetec.Translator.Translate("VCA", text);
		}


		public void CreateVCAConfiguration(uint id)
		{
			// Does nothing without a parent or while the parent is frozen.
			if (m_parent == null || m_parent.State == ControlState.Freeze)
			{
				return;
			}
			
			if (m_vcaConfig == null)
				CreateNewVCAConfig(id, Britetec.VidosLite.ConfigManager.Utility.Ut.GetLanguage());
			// The SDK factory can return null, and in that case nothing further is set up.
			if (m_vcaConfig == null)
				return;
			
			if(m_referenceImage != null)
				m_vcaConfig.BackgroundImage = m_referenceImage;
			m_vcaConfig.Configuration    = new Ixdalin.VideoSDK.VcaConfigDataClass { Buffer = m_configuration };
			m_vcaConfig.DetectorMode     = VcaConfig.DetectorModes.KIND_OF_CAMERA_TAMPERING;
            // Editing is enabled only when both EditMode and EditPossible are true.
            m_vcaConfig.DisplayMode      = (VcaDisplayModes)((m_editMode && m_editPossible) ? 0xffff : 0xff );
			if (m_videoHeight == 0 || m_videoWidth == 0)
				UpdateSize();
			// Guards against adding the editor twice when this is called repeatedly.
			if (!m_configurationPanel.Controls.Contains(m_vcaConfig))
				m_configurationPanel.Controls.Add(m_vcaConfig);
		}

		private void CreateNewVCAConfig(uint id, string language)
		{
			m_vcaConfig = VcaConfig.CreateVcaConfig(id, 0, language);

			if (m_vcaConfig != null)
			{
				
				m_vcaConfig.AllowDrop = true;

				if (m_videoHeight == 0 || m_videoWidth == 0)
					UpdateSize();

				

				m_vcaConfig.Dock = DockStyle.Fill;

				// register event for config data
				m_vcaConfig.ConfigTagChanged += OnConfigTagChanged;

				// Any exception while creating the property panel is swallowed, and the editor
				// stays in place without it.
				try
				{
					if (m_propertyPanel == null)
					{
						m_propertyPanel = new PropertyPanel();
						m_propertyPanel.BackColor = Color.FromArgb(0, 0, 0, 0);
						m_propertyPanel.Anchor = AnchorStyles.Left | AnchorStyles.Top;
						m_propertyPanel.Visible = false;
						m_propertyPanel.Size = new Size(1, 1);
						m_propertyPanel.Location = new Point(0, 20);
						m_propertyPanel.TabIndex = 3;
						m_propertyPanel.Enabled = true;
						m_propertyPanel.configurationChanged += new ConfigChanged(m_propertyPanel_configurationChanged);
						m_configurationPanel.Controls.Add(m_propertyPanel);
						// The panel's window handle is passed to the editor as the "propertyPanel"
						// option; the else branch uses the panel's Name as the option key instead.
						m_vcaConfig.SetOption(@"propertyPanel", m_propertyPanel.Handle.ToString());
					}
					else
					{
						m_propertyPanel.Visible = false;
						m_propertyPanel.Size = new Size(1, 1);
						m_vcaConfig.SetOption(m_propertyPanel.Name, m_propertyPanel.Handle.ToString());
					}
				}
				catch (Exception)
				{
				}
			}
		}

		void m_propertyPanel_configurationChanged(bool valueChanged)
		{
			if (vcaConfigurationChanged != null)
			{
				// The buffer is only read and cached when someone is subscribed.
				m_configuration = m_vcaConfig.Configuration.Buffer;
				vcaConfigurationChanged(m_configuration);
			}
		}


		private void OnVcaConfigurationChanged(Byte[] configuration)
		{
			m_configuration = configuration;
			vcaConfigurationChanged?.Invoke(m_configuration);
		}

        /// <summary>
        /// Returns an empty string when the editor is missing or the call throws.
        /// </summary>
        public virtual string GetOption(string option)
        {
			try
			{
				return m_vcaConfig.GetOption(option);
			}
			catch (Exception)
			{
			}
			return "";
		}

        public virtual void SetOption(string option, string value)
        {
            try
            {
                m_vcaConfig.SetOption(option, value);
            }
            catch (Exception)
            {
            }
        }

        // config data update
        private void OnConfigTagChanged(Byte[] data)
        {
            // The data argument is not used; subscribers receive the editor's full buffer instead.
            var vcaConfiguration = m_vcaConfig.Configuration.Buffer;
            vcaConfigurationChanged?.Invoke(vcaConfiguration);
        }

        protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.m_configurationPanel = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// m_configurationPanel
			// 
			this.m_configurationPanel.Name = "m_configurationPanel";
			this.m_configurationPanel.TabIndex = 1;
			this.m_configurationPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			// 
			// VCATamperControl
			// 
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(m_configurationPanel);
			this.Name = "VCATamperControl";
			this.Size = new System.Drawing.Size(500, 400);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Shared 800x600 placeholder that Reset clones for each instance.
		/// </summary>
		private static Image s_loading = VcaTamper.GetImage(800, 600, "Loading...");
	}
}
