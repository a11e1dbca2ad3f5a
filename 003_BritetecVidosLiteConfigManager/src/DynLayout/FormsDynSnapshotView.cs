/*
 * Wraps a snapshot or live-video view control `T` as a dynamic-layout control registered under
 * "snapshotview", with one variant for Forms and one for Web. The constructor creates `T` and
 * initializes it with the monitor encoder from settings. String attributes from the layout go
 * through `SetAttribute`, which parses them into properties of `T`. `Set` and `Get` carry runtime
 * commands and lookups. `Reset`, `LoadValues`, `Freeze` and `Dispose` pass each lifecycle step on
 * to `T`.
 */
using System;
using System.Drawing.Design;
using System.IO;

using Garnerex.DormeTra.ConfigManager.WebAppsHost.Abstractions;

using Ixdalin.VideoSDK.Live;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class FormsDynSnapshotView : DynSnapshotViewBase<DynSnapshotViewControl> { }
	public class WebDynSnapshotView : DynSnapshotViewBase<WebDynSnapshotViewControl> { }

	public class DynSnapshotViewBase<T> : DynControl<T> where T : class, IDynSnapshotViewControl, new()
	{
		public const string name = "snapshotview";
		/// <summary>
		/// Static in a generic class, so each constructed type (Forms and Web) builds and caches
		/// its own `ClassInfo` on first access.
		/// </summary>
		private static ClassInfo m_classInfo = null;

		public override ClassInfo ClassInfo
		{
			get
			{
				if (m_classInfo == null)
				{
					m_classInfo = new ClassInfo();
					m_classInfo.SetName(name);
					m_classInfo.SetProperties(DCProperties.UserPrivileges);
					// Both factories are registered whatever `T` is, so either variant's
					// `ClassInfo` can create the Forms or the Web control.
					m_classInfo.createControl = CreateDynControl;
					m_classInfo.createWebControl = CreateWebDynControl;
				}
				return m_classInfo;
			}
		}

		/// <summary>
		/// Hides the base static factory and ignores the attributes it is given.
		/// </summary>
		public static new IDynControl CreateDynControl(Attributes a)
		{
			return new FormsDynSnapshotView();
		}

		public static new IDynControl CreateWebDynControl(Attributes a)
		{
			return new WebDynSnapshotView();
		}

		/// <summary>
		/// The base class sees every key first. Each recognized key returns once its value parses.
		/// If parsing fails, the case breaks and the control property keeps its earlier value.
		/// </summary>
		public override void SetAttribute(string key, string val)
		{
			base.SetAttribute(key, val);

			switch (key)
			{
				case "width":
					if (Int32.TryParse(val, out int width))
					{
						DControl.MaxWidth = width;
						return;
					}
					break;

				case "heightMargin":
					if (Design.IxdalinStyle2018.WinUtil.TryGetSize(val, out int heightMargin))
					{
						DControl.HeightOffset = heightMargin;
						return;
					}
					break;

				case "height":
					// "page" is stored as the fixed value -1000 rather than as a number.
					if (val == "page")
					{
						DControl.MaxHeight = -1000;
						return;
					}
					if (Int32.TryParse(val, out int height))
					{
						DControl.MaxHeight = height;
						return;
					}
					break;

				case "pauseVCA":
					// Dropped when no live video exists yet.
					if (DControl.LiveVideo != null &&
						Boolean.TryParse(val, out bool pVCA))
					{
						DControl.LiveVideo.FreezeWithVCA = pVCA;
						return;
					}
					break;

				case "mode":
					// Parsed as hexadecimal, so "1F" becomes 31 before the cast. It is dropped if
					// the control has no `Vca` object.
					if (UInt32.TryParse(val, System.Globalization.NumberStyles.HexNumber,
						System.Globalization.CultureInfo.InvariantCulture, out uint mode) &&
						DControl.Vca != null)
					{
						DControl.Vca.VcaDisplayModes = (VcaDisplayModes)mode;
						return;
					}
					break;

				case "stream":
					if (Int32.TryParse(val, out int stream))
					{
						DControl.Stream = stream;
						return;
					}
					break;

				case "autoconnect":
					if (Boolean.TryParse(val, out bool autoc))
					{
						DControl.Autoconnect = autoc;
						return;
					}
					break;

				case "encoder":
					if (Int32.TryParse(val, out int enc))
					{
						// Initializes the control again with the parsed encoder.
						DControl.Initialize((MonitorEncoder)enc, this, true);
						return;
					}
					break;

				case "timeLine":
					if (Boolean.TryParse(val, out bool time))
					{
						DControl.TimeLine = time;
						return;
					}
					break;

				case "fileRecording":
					if (Boolean.TryParse(val, out bool filer))
					{
						DControl.Recording = filer;
						return;
					}
					break;

				case "streamSelector":
					if (Boolean.TryParse(val, out bool sselector))
					{
						DControl.StreamSelector = sselector;
						return;
					}
					break;

				case "ptzButtonVisible":
					if (Boolean.TryParse(val, out bool ptzvisible))
					{
						DControl.PtzButton = ptzvisible;
						return;
					}
					break;

				case "videoButtons":
					if (Boolean.TryParse(val, out bool vbenable))
					{
						DControl.VideoButtonsEnabled = vbenable;
						return;
					}
					break;

				case "refreshInterval":
					if (Int32.TryParse(val, out int refreshInterval))
					{
						// Returns after any valid integer, even when the live video is not a
						// `SnapshotView`.
						if (DControl.LiveVideo is Controls.SnapshotView)
							(DControl.LiveVideo as Controls.SnapshotView).RefreshInterval = refreshInterval;
						return;
					}
					break;

				case "overlay":
					// Always returns. The value is parsed only when the live video is a
					// `SnapshotView`.
					if (DControl.LiveVideo is Britetec.VidosLite.ConfigManager.Controls.SnapshotView)
						(DControl.LiveVideo as Britetec.VidosLite.ConfigManager.Controls.SnapshotView).OverlaySchema = Britetec.VidosLite.ConfigManager.Utility.OverlaySchema.Parse(val);
					return;
					
				case "RotateImageAngle":
					if (DControl.LiveVideo is Britetec.VidosLite.ConfigManager.Controls.SnapshotView)
						(DControl.LiveVideo as Britetec.VidosLite.ConfigManager.Controls.SnapshotView).RotateImageAngle = Utility.GuardedConvert.ToFloat(val);
					return;

				case "RotateOverlayAngle":
					// Takes effect only if an overlay schema already exists, so "overlay" must be
					// set before this key. Otherwise the angle is discarded.
					if (Int32.TryParse(val, out int angle))
					{
						if (DControl.LiveVideo is Britetec.VidosLite.ConfigManager.Controls.SnapshotView &&
							(DControl.LiveVideo as Britetec.VidosLite.ConfigManager.Controls.SnapshotView).OverlaySchema is  Britetec.VidosLite.ConfigManager.Utility.OverlaySchema)
							(DControl.LiveVideo as Britetec.VidosLite.ConfigManager.Controls.SnapshotView).OverlaySchema.Rotate = angle;
					}
					return;
			}
		}

		/// <summary>
		/// These three keys are answered by the control only when it exists. All other keys, or a
		/// null control, go to the base class.
		/// </summary>
		public override object Get(string key)
		{
			if (DControl != null)
			{
				if (key == "VCAConfig")
				{
					return DControl.VCAConfig;
				}
				if (key == "device")
				{
					return DControl.GetDevice();
				}
				if (key == "LiveVideo")
				{
					return DControl.LiveVideo;
				}
			}
			return base.Get(key);
		}

		public override void AddValue(string id, object val, Britetec.VidosLite.ConfigManager.Utility.ValueOptions vo = null)
		{
			// The value is handed to the control, and then the view is marked as loaded.
			DControl.SetValue(id, val, vo);
			SetState(ControlState.Loaded);
		}

		public override void Set(string key, object val)
		{
			// Unknown keys are ignored. "url" is applied only when the value is a `Url`.
			switch (key)
			{
				case "url":
					if (val is Britetec.VidosLite.ConfigManager.RcppTools.Url url)
						DControl.Url = url;
					break;

				case "connect":
					DControl.Connect();
					break;

				case "disconnect":
					DControl.Disconnect();
					break;

				case "config":
					DControl.SetValue(key, val);
					break;
			}
		}

		public override void Reset()
		{
			// If no stream is set (-1) and the settings give stream 1 or higher, for example 2,
			// the control uses stream 2 and shows the stream selector.
			int monstream = Britetec.VidosLite.ConfigManager.Settings.Settings.MonitorEncoderStream;
			if (DControl.Stream == -1 && monstream >= 1)
			{
				DControl.Stream = monstream;
				DControl.StreamSelector = true;
			}
			// Video buttons are configured before the control resets, and the base reset runs
			// last.
			DControl.ConfigureVideoButtons();
			DControl.Reset();
			base.Reset();

			if (!m_videoSizeInitialized)
			{
				m_videoSizeInitialized = true;
			}
		}

		public override void LoadValues()
		{
			// Connects only when "autoconnect" was set to true. Either way the view is marked as
			// loaded.
			if (DControl.Autoconnect)
			{
				DControl.Connect();
			}
			SetState(ControlState.Loaded);
		}

		public override void Freeze(bool on)
		{
			base.Freeze(on);
			DControl.Freeze(on);
		}

		bool m_videoSizeInitialized;
		
		/// <summary>
		/// Null if `m_control` is not a `T`.
		/// </summary>
		public T DControl { get { return m_control as T; } }

		public DynSnapshotViewBase()
		{
			// The control must exist before `Initialize` and `SetAttribute` run, because both go
			// through `DControl`.
			m_control = new T();
			DControl.Initialize(Britetec.VidosLite.ConfigManager.Settings.Settings.MonitorEncoder, this, true);
			SetAttribute("protectedenabled", "false");
		}

		public override void FinishControlCreation()
		{
			base.FinishControlCreation();
			// The parent link is set after the base class has finished creating the control.
			DControl.ParentDynControl = this;
		}

		public override void Dispose()
		{
			// Both the control cleanup and the base disposal run only when the control exists.
			if (DControl != null)
			{
				DControl.Cleanup();
				base.Dispose();
			}
		}

	}
}
