/*
 * Base class for configuration controls built from layout attributes; it wraps one UI object,
 * records its attribute values, and tracks a load, save and change state machine that reports to
 * the owning page. On a load, LoadValues resets the counters and asks a protocol manager for the
 * value, and each reply goes through ValueResponse and AddValue into CheckReceiveStatus until the
 * reply count matches RequestCount. SetState then moves the control to Loaded and calls
 * SendEventValueReceived, which runs scripts and notifies the parent page. Saving works the same
 * way through ValueWritten and CheckSaveStatus. Status messages are kept in a set, merged into a
 * cached Status, and shown through tooltips, an IStatus display or a cover. Immediate save, reload
 * and poll actions share one timer.
 */
using System.Collections.Generic;
using System.Linq;

using Britetec.VidosLite.ConfigManager.Controls.DynLayout;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.Util;
using Britetec.VidosLite.ConfigManager.Controls.Forms.Interfaces;
using Britetec.VidosLite.ConfigManager.Design;
using Britetec.VidosLite.ConfigManager.Design.IxdalinStyle2018;
using Britetec.VidosLite.ConfigManager.ConfigXmlCollections;
using Britetec.VidosLite.ConfigManager.ConfigXmlLib;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Dialogs;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Resources;
using Britetec.VidosLite.ConfigManager.RcppTools;
using Britetec.VidosLite.ConfigManager.Settings;
using Britetec.VidosLite.ConfigManager.Utility;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public abstract class DynControl<T> : IDynControl, IAttributes where T : class
	{
		/// <summary>
		/// Shared status with Default category, returned whenever no message of a higher category
		/// is present.
		/// </summary>
		private static readonly StatusInfo s_empty = new StatusInfo(ControlStatus.Default, null, null);
		/// <summary>
		/// Filled from the "cmcmd" attribute.
		/// </summary>
		public string CmCMD { get; set; } = "";

		public bool UnexpectedValueCheck { get; set; } = true;
		public abstract ClassInfo ClassInfo { get; }

		/// <summary>
		/// Null when the wrapped object is not a WinForms control, so callers check it before use.
		/// </summary>
		public virtual System.Windows.Forms.Control Control => m_control as System.Windows.Forms.Control;
        public object ControlObject => m_control;
        public IControl IControl => m_control as IControl;
		/// <summary>
		/// Typed view of the wrapped object; null when the object is not a T.
		/// </summary>
		public T DControl => m_control as T;
        public IDynControl ParentControl
		{
			get { return m_controlParent; }
			set { m_controlParent = value; }
		}
		public event DynLayoutDefs.ValueChangedDelegate valueChanged;
		public event DynLayoutDefs.ChangedDelegate changed;

		public DynControl()
		{
			// The instance info keeps a reference back to this control.
			m_info = new DynControlInstanceInfo(this);
		}

		/// <summary>
		/// Only fires in Loaded or Changed state, so values set during loading or saving raise
		/// nothing. Immediate actions are triggered before listeners run, so a delayed save or
		/// reload is already scheduled when they run.
		/// </summary>
		public void SendEventValueChanged()
		{
			if(m_state == ControlState.Loaded || m_state == ControlState.Changed)
			{
				m_immediateActions?.Trigger();
				if(valueChanged != null)
				{
					valueChanged(this);
				}
			}
		}

		protected void SetValueChanged()
		{
			// Values written into the UI while loading must not mark the control as edited.
			if(m_state == ControlState.Loading)
			{
				return;
			}
			IsValueChanged = true;
		}

		/// <summary>
		/// Runs on two paths: from SetState when Loading turns into Loaded, and from
		/// CheckReceiveStatus when the replies are complete outside Loading. In the Loading case it
		/// calls SetState(Loaded), which calls this method again with state Loaded, so the second
		/// call runs the script, callbacks and parent notification, and the first call returns.
		/// </summary>
		public void SendEventValueReceived()
		{
			// An Idle control is first moved to Loading so that the branch below sends it through
			// SetState to Loaded.
			if(m_state == ControlState.Idle)
			{
				m_state = ControlState.Loading;
			}

			if(!ReadWriteError)
			{
				if(m_state == ControlState.Loading)
				{
					SetState(ControlState.Loaded);
					return;
				}

				if(Info.CsSrc != null)
				{
					// The script runs before the slave check, so "cm:" slave controls still run
					// their OnValuesReceivedCtrl script.
					ExecuteScript(Britetec.VidosLite.ConfigManager.ConfigXmlLib.Methods.OnValuesReceivedCtrl, null);
				}
				// Slave controls (ID prefix "cm:") skip the loaded callbacks, the parent
				// notification and polling.
				if(IsCmSlave)
				{
					return;
				}

				OnValuesLoaded();

				Info.IDynParentControl?.OnLoadValuesCompleted(this);

				if (m_immediateActions != null && m_immediateActions.Actions != null)
				{
					// StartTimer is called once for each poll action; extra calls only restart the
					// same timer.
					foreach (var action in m_immediateActions.Actions)
					{
						if (action.Mode == ImmediateAction.ActionMode.Poll)
						{
							m_immediateActions.StartTimer();
						}
					}
				}
			}
			else if(!IsCmSlave)
			{
				// A read error is reported to the page only for non-slave controls.
				Info.IDynParentControl?.OnValueReadWriteError(this);
			}
		}

		public void SendEventValueSaved()
		{
			// On success IsValueChanged=false moves Changed to Loaded through SetState. Any other
			// state is then set to Loaded directly, which raises no changed event.
			if(!ReadWriteError)
			{
				IsValueChanged = false;
				m_state = ControlState.Loaded;
				OnValuesSaved();
				Info.IDynParentControl?.OnValueSaved(this);
			}
			else 
			{
				Info.IDynParentControl?.OnValueReadWriteError(this);
			}
		}

		public void SendAuditEvent(string guiValue, string deviceValue = null, IIoTarget target = null, string label = null)
		{
			Info.IDynParentControl?.OnAuditEvent(this, guiValue, deviceValue, target, label);
		}

		protected virtual void OnValuesSaved()
		{
		}

		protected virtual void OnValuesLoaded()
		{
		}

		/// <summary>
		/// Resolution order: controls indexed by video inputs have none, then an index set on this
		/// control, then the parent's. The parent's index is not returned when it is this control,
		/// so an index control never indexes itself.
		/// </summary>
		public virtual IDynIndexControl IndexCtrl
		{
			get
			{
				if(m_useVideoInputsAsIndex)
				{
					return null;
				}
				if(m_indexControl != null)
				{
					return m_indexControl;
				}
				if(ParentControl != null)
				{
					if(object.ReferenceEquals(ParentControl.IndexCtrl, this))
					{
						return null;
					}
					return ParentControl.IndexCtrl;
				}
				return null;
			}
			set => m_indexControl = value;
		}
		public  ControlState State
		{
			get
			{
				// After Dispose, every read of State latches the state to Freeze, which makes
				// ValueResponse drop late replies.
				if(m_disposed)
				{
					m_state = ControlState.Freeze;
				}
				return m_state;
			}
		}

		public TargetMode TargetMode
		{
			get { return m_targetMode; }
			set { m_targetMode = value; }
		}

		public DynControlInstanceInfo Info => m_info;

        public virtual string ValueString
		{
			get { return m_valueString; }
			set 
			{
				// A newly assigned single value clears the multiple flag. AddValue relies on this
				// when the first reply of a load arrives.
				m_valueString = value;
				m_multipleValue = false;
			}
		}

		/// <summary>
		/// Number of replies expected for the current load or save. InitRequestCount sets it to one
		/// per target device or camera.
		/// </summary>
		public int RequestCount
		{
			get { return m_requestCount; }
			set { m_requestCount = value; }
		}

		protected int ReceivedCount
		{
			get { return m_receivedCount; }
			set { m_receivedCount = value; }
		}

		protected int SavedCount
		{
			get { return m_savedCount; }
			set { m_savedCount = value; }
		}

		protected System.Windows.Forms.ToolTip ToolTip
		{
			get
			{
				// The tooltip is created on first use and shared by every SetToolTip call;
				// AutoPopDelay is in milliseconds.
				if(m_toolTipControl == null)
				{
					m_toolTipControl = new System.Windows.Forms.ToolTip();
					m_toolTipControl.ShowAlways = true;
					m_toolTipControl.AutoPopDelay = 10000;
				}
				return m_toolTipControl;
			}
		}

		private string m_toolTipText = null;

		public string ToolTipText
		{
			get { return m_toolTipText; }
			// Literal backslash-n sequences from layout text become real line breaks, and the text
			// is stored as the fallback for later empty tooltips.
			set { SetToolTip(value.Replace("\\n", "\n"), Control, true); }
		}

		protected void SetToolTip(string toolTip, System.Windows.Forms.Control control = null, bool store = false)
		{
			if(store)
			{
				m_toolTipText = toolTip;
			}
			if(control == null)
			{
				control = Control;
			}
			// Empty text falls back to the stored tooltip, so a status with no details restores
			// the layout tooltip.
			if (string.IsNullOrEmpty(toolTip))
			{
				toolTip = m_toolTipText;
			}
			if (control != null)
			{
				System.Windows.Forms.ToolTip tt = this.ToolTip;
				// Tooltips may be set from device reply threads, so the call is posted to the
				// control's UI thread when needed.
				if (control.InvokeRequired)
				{
					control.BeginInvoke(new System.Action<System.Windows.Forms.Control, string>(tt.SetToolTip), control, toolTip);
				}
				else
				{
					tt.SetToolTip(control, toolTip);
				}
			}
		}

		#region IStatus support

		/// <summary>
		/// Stays null until the first status is set. Equal StatusInfo entries collapse into one.
		/// </summary>
		private HashSet<StatusInfo> m_messages = null;
		public StatusInfo Status
		{
			get
			{
				// The cache is cleared by UpdateStatus and rebuilt on the next read.
				if(m_statusCache != null)
				{
					return m_statusCache;
				}

				if(m_messages == null)
				{
					m_statusCache = s_empty;
				}
				else
				{
					// Finds the highest category. If it is still Default, s_empty is returned
					// without filling the cache.
					var highestCategory = ControlStatus.Default;
					foreach(var category in m_messages)
					{
						if(category.Category > highestCategory)
						{
							highestCategory = category.Category;
						}
					}

					if(highestCategory == ControlStatus.Default)
					{
						return s_empty;
					}

					StatusInfo first = null;
					System.Text.StringBuilder _sb = null;
					// Among messages of the highest category, the first one enumerated gives
					// Category and Message, and the Details of the others are joined with
					// newlines. Example: two Error entries with details "a" and "b" give a status
					// with details "a\nb". HashSet order is not defined, so which entry counts as
					// first is not fixed.
					var _list = m_messages.Where(m => m.Category == highestCategory);
					foreach(var item in _list)
					{
						if(first == null)
						{
							first = item;
							continue;
						}
						if (item.Details != null)
						{
							if (_sb == null)
							{
								_sb = new System.Text.StringBuilder(first.Details);
							}
							_sb.Append("\n");
							_sb.Append(item.Details);
						}
					}
					m_statusCache = _sb == null ? first : new StatusInfo(first.Category, first.Message, _sb.ToString());
				}

				return m_statusCache;
			}
		}

		public IEnumerable<StatusInfo> StatusMessages
		{
			get 
			{
				if(m_messages != null)
				{
					// A copy is returned so that callers cannot change the internal set.
					return new HashSet<StatusInfo>(m_messages);
				}
				else
				{
					return new HashSet<StatusInfo>();
				}
			}
		}
		#endregion

		public virtual bool MultipleValue
		{
			get { return m_multipleValue; }
			set { m_multipleValue = value; }
		}

		public virtual bool IsValueChanged
		{
			// Changed state is the only thing that marks an edit.
			get { return State == ControlState.Changed; }
			set
			{
				if(value)
				{
					// Setting true while already Changed raises valueChanged again and retriggers
					// immediate actions. Setting false only affects Changed, which goes back to
					// Loaded.
					if(State == ControlState.Changed)
					{
						SendEventValueChanged();
					}
					else
					{
						SetState(ControlState.Changed);
					}
				}
				else if(m_state == ControlState.Changed)
				{
					SetState(ControlState.Loaded);
				}
			}
		}

		public virtual string DefaultValue
		{
			get { return m_defaultValue; }
			set { m_defaultValue = value; }
		}

		private uint m_sID = 0;
		public uint sID
		{
			get { return m_sID; }
			set { m_sID = value; }
		}

		public bool ReadWriteError
		{
			get 
			{
				// Setting false has no effect; the Error state only ends through another state
				// transition.
				return m_state == ControlState.Error; 
			}
			set 
			{
				if(value)
				{
					SetState(ControlState.Error);
					// The generic I/O error message is added only when no Error status is already
					// present, so a specific device message is not buried under it.
					if(Status.Category != ControlStatus.Error)
					{
						AddErrorMessage(DisableConditionManager.s_ioError);
					}
				}
			}
		}

		public DisableConditionEnum DisableCondition
		{
			get { return m_disableCondition; }
			set { m_disableCondition = value; }
		}

        public ICoverInfo CoverInfo => m_disabledControlCover;

		public virtual bool AlwaysDisabled
		{
			get { return m_alwaysDisabled; }
			set 
			{
				// Disabling applies at once. Re-enabling goes through UpdateStatus, so a status
				// that still disables the control keeps it disabled.
				if(m_alwaysDisabled != value)
				{
					m_alwaysDisabled = value;
					if(value)
					{
						SetControlEnabled(!value);
					}
					else
					{
						UpdateStatus();
					}
				}
			}
		}

		public bool ReadOnly
		{
			get { return m_readOnly; }
			set 
			{
				// Controls without IIxdalinControl get ReadOnly set through reflection if they have
				// that public property. Groups pass it on to their children.
				m_readOnly = value;
				if (DControl is IIxdalinControl bControl)
				{
					bControl.ReadOnly = value;
				}
				else if(Control != null)
				{
					// The property is looked up on the concrete type. Exceptions from its setter
					// are swallowed, and types without the property are left as they are.
					try
					{
						System.Reflection.BindingFlags flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public;
						System.Reflection.PropertyInfo pi = m_control.GetType().GetProperty("ReadOnly", flags);
						pi?.SetValue(m_control, value);
					}
					catch
					{
					}
				}

				if(this is IDynControlGroup group)
				{
					foreach(var ctrl in group.ChildControls)
					{
						// Recurses through nested groups, since each child's ReadOnly setter
						// repeats this step.
						ctrl.ReadOnly = value;
					}
				}
			}
		}

		public bool Visible
		{
			get { return m_visible; }
			set 
			{
				if(value != m_visible)
				{
					m_visible = value;
					if(Control != null)
					{
						Control.Visible = value;
					}
				}
				// UpdateStatus runs on every true assignment, even when nothing changed, so the
				// cover and enabled state are recomputed. Hiding only hides the cover.
				if(value)
				{
					UpdateStatus();
				}
				else
				{
					m_disabledControlCover?.HideCover();
				}
			}
		}

		/// <summary>
		/// Index control => Selection in ListBox 
		/// </summary>
		public virtual bool IsIndexControl
		{
			get {return false;}
		}

        protected IDynIndexControl m_indexControl;

        /// <summary>
        /// Set by the "needreset" attribute.
        /// </summary>
        public bool NeedReset => m_needReset;

        public DynAlignStyles AlignStyle
		{
			get { return m_alignStyle; }
			set { m_alignStyle = value; }
		}

		public int ReadPriority
		{
			get { return m_readPriority; }
			// Set by the "readpriority" attribute; defaults to 10.
			set { m_readPriority = value; }
		}

		public virtual System.Windows.Forms.Padding DefaultMargin
		{
			get
			{
				// Left and right margins are one REM, top and bottom 0.625 REM.
				return new System.Windows.Forms.Padding(
					WinUtil.REM_1,
					WinUtil.REM_0_625,
					WinUtil.REM_1,
					WinUtil.REM_0_625);
			}
		}

		/// <summary>
		/// Zero keeps the defaults of ValueOptions, because GetValueOptions copies only non-zero
		/// timeouts.
		/// </summary>
		public int ReadTimeout { get; set; }

		public int WriteTimeout { get; set; }

		public bool IsCmSlave
		{
			// Controls whose ID starts with "cm:" are slaves: they load and save nothing
			// themselves and skip parent notifications.
			get { return Info.ID.StartsWith("cm:"); }
		}

		public virtual void FinishControlCreation()
		{
		}

		public virtual void SetAttribute(string key, string val)
		{
			// Null values are ignored entirely. Every other value is recorded in RuntimeAttributes
			// before it is interpreted.
			if(val == null)
			{
				return;
			}
			else
			{
				Info.RuntimeAttributes[key] = val;
			}
			if(val.Length > 3)
			{
				// A "cm:" value (except for "cid") registers a reference with the page and returns
				// early, so the switch below never sees it. Only "id" also sets the ID, and sets
				// ControlID if that is still empty.
				if(val[0] == 'c' && val[1] == 'm' && val[2] == ':' && key != "cid")
				{
					Info.IDynParentControl?.AddReference(this, key, val);	
					if(key == "id")
					{
						m_info.ID = val;
						if(string.IsNullOrEmpty(m_info.ControlID))
						{
							m_info.ControlID = val;
						}
					}
					return;
				}
				if(val[0] == '$' && key != "allowonlychars")
				{
					// Strips "$" or "$(...)". Example: "$(Name)" has length 7, so Substring(2, 4)
					// gives "Name"; "$Name" gives Substring(1, 4) = "Name".
					var p = val.Substring(val[1] == '(' && val[val.Length-1] == ')' ? 2 : 1, val[1] == '(' && val[val.Length-1] == ')' ? val.Length - 3 : val.Length - 1);
					if (Info.IDynParentControl != null)
					{
						System.Collections.ArrayList targets = Info.IDynParentControl.IResourceView.Targets.Devices.ToArrayList();
						string result = null;
						// A resolved placeholder is recorded with the page and applied through a
						// recursive call. An unresolved one is evaluated as an expression, and the
						// page records "True" unless the result is "0". In both cases the switch
						// below still runs with the raw "$" text.
						if (DynLayoutTools.GetPlaceholderValue(targets, Info.IDynParentControl.IResourceView, p, ref result))
						{
							if (result == null)
							{
								result = string.Empty;
							}
							Info.IDynParentControl.AddAttribute(this, key, result.ToString());
							SetAttribute(key, result.ToString());
						}
						else
						{
							DynLayoutTools.FastExpressionProvider prov = new DynLayoutTools.FastExpressionProvider(targets, Info.IDynParentControl.IResourceView, ParentControl);
							FastExpression fe = new FastExpression(prov);
							bool res = fe.EvaluateSecure(p) != "0";
							Info.IDynParentControl.AddAttribute(this, key, res.ToString());
						}
					}
				}
			}
			switch(key)
			{
			// "cmd" and "id" both set the ID; only "id" also fills an empty ControlID, and "cid"
			// overrides it at any time.
			case "cmd":
				m_info.ID = val;
				break;
			case "cmcmd":
				this.CmCMD = val;
				break;
			case "id":
				m_info.ID = val;
				if(string.IsNullOrEmpty(m_info.ControlID))
				{
					m_info.ControlID = val;
				}
				break;
			case "cid":
				m_info.ControlID = val;
				break;
			case "alignstyle":
				switch(val)
				{
				case "left":
					AlignStyle = DynAlignStyles.Left;
					break;
				case "right":
					AlignStyle = DynAlignStyles.Right;
					break;
				case "center":
					AlignStyle = DynAlignStyles.Center;
					break;
				case "fill":
					AlignStyle = DynAlignStyles.Fill;
					break;
				case "hfill":
					AlignStyle = DynAlignStyles.HFill;
					break;
				case "rightfromcenter":
					AlignStyle = DynAlignStyles.RightFromCenter;
					break;
				// Any other value is tried as an absolute location with anchors; text that cannot
				// be parsed leaves the style unchanged.
				default:
					System.Windows.Forms.AnchorStyles a; System.Drawing.Point location;
					if(Control != null && DynLayoutTools.TryParseAbsoluteLocation(val, out a, out location))
					{
						AlignStyle = DynAlignStyles.Absolute;
						Control.Anchor = a;
						Control.Location = location;
					}
					break;
				}
				break;
			case "defval":
				DefaultValue = val;
				break;
			case "streamid":
				m_info.StreamID = DynLayoutTools.ToInt(val);
				break;
			case "writeonly":
				if(DynLayoutTools.ToBool(val))
				{
					// Write-only controls are skipped by LoadValues and CanBeLoaded.
					m_info.Flags |= ControlFlags.WriteOnly;
				}
				else
				{
					m_info.Flags &= ~ControlFlags.WriteOnly;
				}
				break;
			case "readonly":
				ReadOnly = DynLayoutTools.ToBool(val);
				break;
			case "disableif":
				DisableCondition = DisableConditionManager.ParseConditions(val);
				break;
			case "margin-bottom":
				{
					// Each single-side margin key replaces one side and keeps the other three.
					// Values that cannot be parsed are ignored.
					int v;
					if(Control != null && WinUtil.TryGetSize(val, out v))
					{
						Control.Margin = new System.Windows.Forms.Padding(Control.Margin.Left, Control.Margin.Top, Control.Margin.Right, v);
					}
				}
				break;
			case "margin-left":
				{
					int v;
					if(Control != null && WinUtil.TryGetSize(val, out v))
					{
						Control.Margin = new System.Windows.Forms.Padding(v, Control.Margin.Top, Control.Margin.Right, Control.Margin.Bottom);
					}
				}
				break;
			case "margin-right":
				{
					int v;
					if(Control != null && WinUtil.TryGetSize(val, out v))
					{
						Control.Margin = new System.Windows.Forms.Padding(Control.Margin.Left, Control.Margin.Top, v, Control.Margin.Bottom);
					}
				}
				break;
			case "margin-top":
				{
					int v;
					if(Control != null && WinUtil.TryGetSize(val, out v))
					{
						Control.Margin = new System.Windows.Forms.Padding(Control.Margin.Left, v, Control.Margin.Right, Control.Margin.Bottom);
					}
				}
				break;
			case "margin":
				{
					if(Control != null)
					{
						// Four comma-separated sizes map to left, top, right, bottom, and one size
						// applies to all sides. Example: "2,4,2,4" gives left 2, top 4, right 2,
						// bottom 4. Any other count is ignored.
						var fourVals = System.Array.ConvertAll(val.Split(','), WinUtil.GetSize);
						if(fourVals.Length == 4)
						{
							Control.Margin = new System.Windows.Forms.Padding(fourVals[0], fourVals[1], fourVals[2], fourVals[3]);
						}
						else if (fourVals.Length == 1)
						{
							Control.Margin = new System.Windows.Forms.Padding(fourVals[0]);
						}
					}
				}
				break;
			case "needreset":
				m_needReset = DynLayoutTools.ToBool(val);
				break;
			case "readpriority":
				ReadPriority = DynLayoutTools.ToInt(val);
				break;
			case "immediate":
				{
					int delay;
					int.TryParse(val, out delay);
					if(m_immediateActions == null)
					{
						m_immediateActions = new ImmediateActions();
					}
					// The save action is inserted at the front, so when actions are triggered
					// together it runs before any reload.
					m_immediateActions.Actions.Insert(0, new ImmediateAction(m_immediateActions, this, delay, ImmediateAction.ActionMode.Save));
				}
				break;
			case "reload":
				{
					int delay = 0;
					int.TryParse(val, out delay);
					if (m_immediateActions == null)
					{
						m_immediateActions = new ImmediateActions();
					}
					// An existing load action only gets the new delay. Otherwise a load action is
					// added, but only for a positive delay.
					foreach (var x in m_immediateActions.Actions)
					{
						if (x.Mode == ImmediateAction.ActionMode.Load)
						{
							x.Delay = delay;
							delay = 0;
							break;
						}
					}
					if (delay > 0)
					{
						m_immediateActions.Actions.Add(new ImmediateAction(m_immediateActions, this, delay, ImmediateAction.ActionMode.Load));
					}
				}
				break;
			case "poll":
				{
					int poll = 1000;
					int.TryParse(val, out poll);
					if (m_immediateActions == null)
					{
						m_immediateActions = new ImmediateActions();
					}
					// Poll actions keep the shared timer running and are started when values
					// arrive.
					m_immediateActions.Actions.Add(new ImmediateAction(m_immediateActions, this, poll, ImmediateAction.ActionMode.Poll));
				}
				break;
			case "reloadCID":
				if (m_immediateActions == null)
				{
					m_immediateActions = new ImmediateActions();
				}
				int timeout = 1;
				// The reload copies the current Timeout of the first save action, so an
				// "immediate" attribute applied before this one sets the wait. Otherwise the wait
				// is 1.
				var saveAction = m_immediateActions.Actions.FirstOrDefault(x => { return x.Mode == ImmediateAction.ActionMode.Save; });
				if (saveAction != null)
				{
					timeout = saveAction.Timeout;
				}
				m_immediateActions.Actions.Add(new ImmediateAction(m_immediateActions, this, timeout, ImmediateAction.ActionMode.Load, val));
				break;
			case "target":
				// Matching ignores case. Other values leave the current mode unchanged.
				if(val.Equals("videoinput", System.StringComparison.InvariantCultureIgnoreCase))
				{
					m_targetMode = TargetMode.VideoInputs;
				}
				if (val.Equals("device", System.StringComparison.InvariantCultureIgnoreCase))
				{
					m_targetMode = TargetMode.Devices;
				}
				break;
			case "numDescSource":
				// "VideoInputs" makes IndexCtrl return null. Any other source is registered with
				// the page as a reference.
				if (val != "VideoInputs")
				{
					Info.IDynParentControl?.AddReference(this, key, val);
				}
				else
				{
					m_useVideoInputsAsIndex = true;
				}
				break;
			case "backcolor":
				int n; 
				if(int.TryParse(val, out n) && Control != null)
				{
					// The number is taken as a packed ARGB value.
					Control.BackColor = System.Drawing.Color.FromArgb(n);
				}
				break;
			case "visible":
				Visible = GuardedConvert.ToBoolean(val);
				break;
			case "cursor":
				if(Control != null)
				{
					// Unknown cursor names are ignored.
					switch(val)
					{
					case "arrow":
						Control.Cursor = System.Windows.Forms.Cursors.Arrow;
						break;
					case "cross":
						Control.Cursor = System.Windows.Forms.Cursors.Cross;
						break;
					case "default":
						Control.Cursor = System.Windows.Forms.Cursors.Default;
						break;
					case "hand":
						Control.Cursor = HdpiCursor.SystemHandCursor;
						break;
					case "help":
						Control.Cursor = System.Windows.Forms.Cursors.Help;
						break;
					}
				}
				break;
			case "protectedenabled":
				if(GuardedConvert.ToBoolean(val))
				{
					// Protected is part of the default disable condition, so this key mainly
					// serves to turn it off.
					m_disableCondition |= DisableConditionEnum.Protected;
				}
				else
				{
					m_disableCondition &= ~DisableConditionEnum.Protected;
				}
				break;
			case "labelText":
				if(Info != null)
				{
					Info.Label = val;
				}
				break;
			case "tooltip":
				this.ToolTipText = val;
				break;
			case "tooltiptitle":
				this.ToolTip.ToolTipTitle = val;
				break;
			case "fixedIndex":
				// Pins the control to a fixed index instead of inheriting one from its parent.
				IndexCtrl = new FixedIndexControl(DynLayoutTools.ToInt(val), null, null);
				break;
			case "unit":
				updateUnit(val);
				break;
			case "ReadTimeout":
				this.ReadTimeout = DynLayoutTools.ToInt(val);
				break;
			case "WriteTimeout":
				this.WriteTimeout = DynLayoutTools.ToInt(val);
				break;
            case "SupportAutoSave":
                this.SupportAutoSave = DynLayoutTools.ToBool(val);
                break;
            }
		}

		/// <summary>
		/// Replaces a trailing bracketed unit or appends one. Example: "Bitrate [kbps]" with
		/// "Mbps": LastIndexOf('[') is 8, which leaves "Bitrate ", and the result is "Bitrate
		/// [Mbps]". A label without brackets, "Rate", becomes "Rate[Mbps]" without a space.
		/// </summary>
		private void updateUnit(string val)
		{
			string label = Info.Label ?? "";
			if (label.EndsWith("]") && label.IndexOf('[') >=0 )
			{
				label = label.Substring(0, label.LastIndexOf('['));
			}
			label += "[" + val + "]";
			Info.Label = label;
		}

		public void SetAttributes(Attributes attributes)
		{
			if(attributes != null)
			{
				// Attributes are applied in enumeration order, which matters for keys such as
				// "reloadCID" that read what "immediate" created.
				foreach(var attribute in attributes)
				{
					SetAttribute(attribute.Key, attribute.Value);
				}
			}
		}

		public virtual void Set(string key, object val)
		{
			switch(key)
			{
			case "Status":
				if (val == null)
					break;
				// Text starting "Error:" becomes an Error status with the rest as its details. Any
				// other text is added with the Any category and empty details.
				string status = val.ToString();
				ControlStatus category = ControlStatus.Any;
				string title = "Error";
				string message = "";
				if(status.StartsWith("Error:"))
				{
					category = ControlStatus.Error;
					message = (status.Length > 6) ? status.Substring(6) : "";
				}
				SetStatus(new StatusInfo(category, title, message));
				break;
			case "StateSilent":
				if (val == null)
					break;
				// Sets the state without SetState, so no events, no parent notification and no
				// immediate actions follow. Unknown names are ignored.
				string s = val.ToString();
				switch (s)
				{
				case "Idle":
					m_state = ControlState.Idle;
					break;
				case "Loading":
					m_state = ControlState.Loading;
					break;
				case "Loaded":
					m_state = ControlState.Loaded;
					break;
				case "Saving":
					m_state = ControlState.Saving;
					break;
				case "Error":
					m_state = ControlState.Error;
					break;
				case "Changed":
					m_state = ControlState.Changed;
					break;
				}
				break;
			}
		}

		public virtual object Get(string key)
		{
			// Base controls expose no keyed values.
			return null;
		}

		public virtual void LoadValues()
		{
			if (m_disposed)
			{
				return;
			}
			// No ID means no protocol manager, so such controls load nothing.
			IProtocolManager protocolManager = string.IsNullOrEmpty(Info.ID) ? null : Info.ProtocolManager(null);
			// Controls with a manager that are not write-only reset their counters and status,
			// then request their value.
			if(protocolManager != null && !Info.Flags.HasFlag(ControlFlags.WriteOnly))
			{
				Reset();
				protocolManager.LoadValue(this, null);
			}
			else
			{
				// Otherwise the Loading to Loaded step goes through SendEventValueReceived, so the
				// page is notified as if a load had finished.
				SetState(ControlState.Loading);
				SetState(ControlState.Loaded);
			}
		}

		protected void LoadValue(string id, ValueOptions vo = null)
		{
			// Loads a single ID with this control as the receiver. Nothing happens when no manager
			// handles the ID.
			if (vo == null)
			{
				vo = GetValueOptions();
			}
			var protocolManager = Info.ProtocolManager(id);
			if(protocolManager != null)
			{
				protocolManager.LoadValue(id, vo, null, this);
				return;
			}
		}

		public virtual void SaveValues()
		{
			var _id = Info.ID;
			// Only IDs with a scheme prefix (a colon after the first character) on non-slave
			// controls are written. Every other control finishes at once as saved.
			if(_id.IndexOf(':') > 0 && !this.IsCmSlave)
			{
				if(m_requestCount <= 0)
				{
					m_requestCount = InitRequestCount();
				}
				var _iop = Info.ProtocolManager(null);
				// Without a manager the control stays in its current state and no save event
				// follows.
				if(_iop != null)
				{
					SetState(ControlState.Saving);
					this.SavedCount = 0;
					_iop.SaveValue(ValueString, this);
				}
			}
			else
			{
				SendEventValueSaved();
			}
		}

		protected void SaveValue(string id, object val, ValueOptions vo = null)
		{
			if(vo == null)
			{
				// Replies to this write come back through ValueResponse as the callback.
				vo = GetValueOptions(ValueResponse);
			}
			var protocolManager = Info.ProtocolManager(id);
			if (protocolManager != null)
			{
				protocolManager.SaveValue(val, id, vo, null, this);
				return;
			}
		}

		public virtual void Reset()
		{
			// RequestCount is set only when it is zero, so a count set by a clone or by BeginLoad
			// is kept.
			if(m_requestCount == 0)
			{
				m_requestCount = InitRequestCount();
			}
			m_multipleValue = false;
			ReceivedCount = 0;		// number  of received repsonses
			SavedCount = 0;			// number of saved IDs
			SetState(ControlState.Loading);

			// All status messages are cleared before the load. The protected, multiple-devices and
			// recording statuses are then added again when their conditions still hold.
			ClearStatus();
			if(this.DisableCondition.HasFlag(DisableConditionEnum.Protected) && Info.IsDeviceProtected)
			{
				this.SetStatus(StatusInfo.Protected);
			}
			// The multiple-devices status is added only when more than one reply is expected.
			if (DisableCondition.HasFlag(DisableConditionEnum.MultipleDevices) && RequestCount > 1)
			{
				SetStatus(StatusInfo.MultipleDevices);
			}
            if ((DisableCondition & DisableConditionEnum.HdRecordingActive) != default(DisableConditionEnum) 
				&& Info.IDynParentControl.IResourceView.Targets.HdRecordingActive)
            {
                SetStatus(StatusInfo.Recording);
            }
		}

		/// <summary>
		/// Counts the targets once and caches the result, so later changes to the target set do not
		/// change it. Example: "bicom:" IDs in video-input mode skip virtual lines, so 3 cameras
		/// with 1 virtual line give 2. The result is at least 1, even without an ID or targets.
		/// </summary>
		private int InitRequestCount()
		{
			if(m_requestCountDefault > 0)
			{
				return m_requestCountDefault;
			}
			int c = 0;
			if(Info.ID != string.Empty)
			{
				switch(TargetMode)
				{
				case TargetMode.Unknown:
				case TargetMode.Devices:
					c = Info.IDynParentControl.IResourceView.Targets.Devices.Count();
					break;
				case TargetMode.VideoInputs:
					if (Info.ID.Contains("bicom:"))
					{
						foreach (var item in Info.IDynParentControl.IResourceView.Targets.Cameras)
						{
							if (!item.VirtualLine)
								c++;
						}
					}
					else
					{
						c = Info.IDynParentControl.IResourceView.Targets.Cameras.Count();
					}
					break;
				}
			}
			if(c < 1)
			{
				c = 1;
			}
			m_requestCountDefault = c;
			return c;
		}

		public virtual void Freeze(bool on)
		{
			// Unfreezing moves the state to Idle only when it is Freeze, so the next
			// SendEventValueReceived goes through Loading again.
			if(on)
			{
				SetState(ControlState.Freeze);
			}
			else if(m_state == ControlState.Freeze)
			{
				SetState(ControlState.Idle);
			}
		}

        private bool m_visible = true;
        private ControlState m_state = ControlState.Idle;
        protected object m_control;
        private string m_valueString = string.Empty;
        private IDynControl m_controlParent = null;
        private DisableConditionEnum m_disableCondition = DisableConditionEnum.Protected;
        private int m_readPriority = 10;
        internal ImmediateActions m_immediateActions = null;
        protected bool m_multipleValue = false;
        private string m_defaultValue = null;
        private bool m_alwaysDisabled = false;
        private bool m_readOnly = false;
        private bool m_useVideoInputsAsIndex = false;
        protected Britetec.VidosLite.ConfigManager.Controls.ICover m_disabledControlCover;
        protected DynControlInstanceInfo m_info;
        private int m_requestCountDefault = 0;
        protected int m_requestCount = 0;
        private int m_receivedCount = 0;
        protected int m_savedCount = 0;
        protected System.Windows.Forms.ToolTip m_toolTipControl = null;
        private StatusInfo m_statusCache = null;
        private DynAlignStyles m_alignStyle;
        private TargetMode m_targetMode = TargetMode.Unknown;
        protected bool m_needReset = false;
        private bool m_disposed = false;
        public bool SupportAutoSave { get; protected set; } = true;
        /// <summary>
        /// Setting the current state again still raises changed with that state, and re-entering
        /// Changed retriggers immediate actions. A real transition runs the side effects below,
        /// then raises changed with the old state.
        /// </summary>
        protected void SetState(ControlState state)
		{
			if(state == m_state)
			{
				if(changed != null)
				{
					changed(this, m_state);
				}
				if(state == ControlState.Changed)
				{
					m_immediateActions?.Trigger();
				}
				return;
			}
			var oldState = m_state;
			m_state = state;
			switch(state)
			{
			case ControlState.Loading:
				UpdateLoadStatus();
				break;
			case ControlState.Loaded:
				// Leaving Loading completes a load and leaving Saving completes a save. Either way
				// the page is notified through the matching event method.
				if(oldState == ControlState.Loading)
				{
					SendEventValueReceived();
				}
				if(oldState == ControlState.Saving)
				{
					SendEventValueSaved();
				}
				UpdateLoadStatus();
				break;
			case ControlState.Error:
				// Only errors that happen during a load or save are reported to the page here.
				if(oldState == ControlState.Loading || oldState == ControlState.Saving)
				{
					Info.IDynParentControl?.OnValueReadWriteError(this);
				}
				break;
			case ControlState.Changed:
				// A user edit after loading, or after an error, raises valueChanged. Changes from
				// other states only trigger immediate actions.
				if(oldState == ControlState.Loaded || oldState == ControlState.Error)
				{
					SendEventValueChanged();
				}
				else
				{
					m_immediateActions?.Trigger();
				}
				break;
			}
			if(changed != null)
			{
				changed(this, oldState);
			}
		}

		protected void BeginSave()
		{
			// Expects one completion, which EndSave consumes.
			m_requestCount = 1;
			m_savedCount = 0;
			SetState(ControlState.Saving);
		}

		protected void EndSave()
		{
			m_requestCount--;
			CheckSaveStatus();
		}

		/// <summary>
		/// Expects count replies per target plus one guard. Example: count 2 with 3 devices gives
		/// 7. The guard stays until EndLoad decrements it, so the load cannot complete before
		/// EndLoad. With count 0, EndLoad brings the expected count to 0 and the load completes.
		/// </summary>
		protected void BeginLoad(int count = 0)
		{
			if(count > 0)
			{
				if(m_requestCountDefault == 0)
				{
					InitRequestCount();
				}
			}
			m_requestCount = count*m_requestCountDefault + 1;
			m_receivedCount = 0;
			SetState(ControlState.Loading);
		}

		protected void EndLoad()
		{
			m_requestCount--;
			CheckReceiveStatus();
		}

		protected void CheckReceiveStatus()
		{
			// Extra replies are only logged. Completion needs the counts to match exactly.
			if(m_receivedCount > m_requestCount)
			{
				CmLog.Log(LoggingType.Error, string.Format("DynControl.CheckReceiveStatus: id:{0} ({1}), m_receivedCount ({2}) > m_requestCount ({3})", Info.ControlID, Info.Label, m_receivedCount, m_requestCount));
			}
			if(m_receivedCount == m_requestCount)
			{
				// A load in progress finishes through SetState. A control that is not loading and
				// not in Error gets SendEventValueReceived directly.
				if(m_state == ControlState.Loading)
				{
					SetState(ControlState.Loaded);
				}
				else if(m_state != ControlState.Error)
				{
					SendEventValueReceived();
				}
			}
		}

		protected virtual void CheckSaveStatus()
		{
			if(SavedCount > RequestCount)
			{
				CmLog.Log(LoggingType.Error, string.Format("DynControl.CheckSaveStatus: id:{0} ({1}), SavedCount ({2}) > RequestCount ({3})"
					, Info.ControlID, Info.Label, SavedCount, RequestCount));
			}
			if(SavedCount == RequestCount)
			{
				if(m_state == ControlState.Saving)
				{
					SetState(ControlState.Loaded);
				}
				else if(m_state != ControlState.Error)
				{
					SendEventValueSaved();
				}
				// The counter is reset after each completed save so that the next save starts from
				// zero.
				SavedCount = 0;
			}
		}

		private void CreateDisabledControlCover()
		{
			// Covers are created only for controls on a FormsDynTabPage; on other pages the cover
			// stays null and every cover call is skipped.
			if(Info.IDynParentControl is FormsDynTabPage)
			{
				m_disabledControlCover = new DisabledControlCover(this);
			}
		}

		protected virtual bool CanBeLoaded()
		{
			// Loadable controls need a colon-prefixed ID, must not be write-only, and must not be
			// "cm:" slaves.
			if(string.IsNullOrEmpty(Info.ID))
			{
				return false;
			}
			if(Info.Flags.HasFlag(ControlFlags.WriteOnly))
			{
				return false;
			}
			if(IsCmSlave)
			{
				return false;
			}
			return Info.ID.Contains(':');
		}

		public void LockControl(string msg)
		{
			// Adds a Locked status, which shows the cover.
			SetStatus(ControlStatus.Locked, "", msg);
		}

		private void UpdateStatus()
		{
			// Status can change on reply threads, so the update is posted to the UI thread.
			if(Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new System.Action(UpdateStatus), null);
				return;
			}
			// Clears the cache so that the Status reads below recompute it from the current
			// messages.
			m_statusCache = null;
			var _s = this.Status.Category;
			if(this.ClassInfo.Properties.HasFlag(DCProperties.CoverGroupOnError))
			{
				SetErrorMessageInGroup(ParentControl);
			}

			// Listeners get the current state, so they can repaint without a transition.
			changed?.Invoke(this, m_state);
			var _msg = this.Status.Message;
			SetToolTip(this.Status.Details);
			if(this.ControlObject is IStatus iStatus)
			{
			    // IStatus controls get the OR of all message categories. When both the Warning and
			    // Locked flags are present, the first Warning message is shown instead of the top
			    // status message.
			    if (this.m_messages != null)
                {
                    var _list = this.m_messages.Select(m => m.Category).ToList();
                    _list.ForEach(c => { _s |= c; });
                    if (_s.HasFlag(ControlStatus.Warning | ControlStatus.Locked))
                    {
                            _msg = this.m_messages.Where(m => m.Category == ControlStatus.Warning).FirstOrDefault().Message;
                    }                   
                }
			    iStatus.SetDisplayStatus(_s, _msg);
			}
			// A cover is needed for Locked or Multiple status, or for any non-default status when
			// the control cannot show status itself.
			var _needCover = (Status.Category & (ControlStatus.Locked | ControlStatus.Multiple)) != 0;
			if(Status.Category > ControlStatus.Default && (_needCover || !(this.IControl is IStatus)))
			{
				if(m_disabledControlCover == null && Info.Sync.InvokeRequired)
				{
					Info.Sync.BeginInvoke(new System.Action(() => { this.UpdateStatus(); }), null);
					return;
				}
				// Hidden controls get no cover. The Visible setter calls this method again when
				// they are shown.
				if(!this.Visible)
				{
					return;
				}
				if(m_disabledControlCover == null) { CreateDisabledControlCover(); }
				m_disabledControlCover?.Show(Status);
			}
			else
			{
				m_disabledControlCover?.HideCover();
				// Without a cover the control is enabled unless the status has the Disabled flag
				// or the control is always disabled.
				SetControlEnabled(!Status.Category.HasFlag(ControlStatus.Disabled) && !m_alwaysDisabled);
			}
		}

		public void SetErrorMessageInGroup(IDynControl group)
		{
			if(group != null)
			{
				group.SetStatus(Status);
			}
		}

		protected virtual void SetControlEnabled(bool enabled)
		{
			if(Control != null)
			{
				// Controls that are disposed or have no window handle are left alone.
				if(Control.IsDisposed || Control.Disposing || Control.Handle == System.IntPtr.Zero || !Control.IsHandleCreated)
				{
					return;
				}
			}

			// An always-disabled page forces every control on it to be disabled.
			if(Info.IDynParentControl != null && Info.IDynParentControl.AlwaysDisabled)
			{
				enabled = false;
			}

			// The IControl flag takes precedence over the WinForms one, and the property is set
			// only when it changes.
			if(IControl != null && IControl.Enabled != enabled)
			{
				IControl.Enabled = enabled;
			}
			else if(Control != null && Control.Enabled != enabled)
			{
				Control.Enabled = enabled;
			}
		}

		internal bool CoverVisible
		{
			get { return m_disabledControlCover != null && m_disabledControlCover.CoverVisible; }
		}

		#region ValueProvider
		/// <summary>
		/// Counts one write acknowledgement and checks whether the save is complete.
		/// </summary>
		public virtual void ValueWritten(string id, ValueOptions vo)
		{
			this.SavedCount++;
			CheckSaveStatus();
		}

		// receive value(s) from forwarder
		// override in subclass
		public virtual void AddValue(string id, object val, ValueOptions vo = null)
		{
			// Byte arrays are converted to text with ConvertArray.ToBinAscii, and null becomes
			// empty text. The first reply sets ValueString; any later reply with different text
			// sets MultipleValue. Example: three devices answering "5", "5", "7" leave ValueString
			// "5" with MultipleValue true.
			string _value;
			if(val != null)
			{
				if(val.GetType() == typeof(byte[]))
				{
					_value = ConvertArray.ToBinAscii((byte[])val);
				}
				else
				{
					_value = System.Convert.ToString(val);
				}
			}
			else
			{
				_value = string.Empty;
			}
			if(++m_receivedCount == 1)
			{
				ValueString = _value;
			}
			else if(_value != ValueString)
			{
				MultipleValue = true;
			}
			// Once Loaded, further replies update the value without rerunning completion.
			if(m_state != ControlState.Loaded)
			{
				CheckReceiveStatus();
			}
		}

		public virtual void RWError(string id, ValueOptions vo)
		{
			if(vo.IsReadOperation && DefaultValue != null)
			{
				// Read errors on xpath or winreg IDs with a default value take back the reply
				// already counted in ValueResponse and feed the default through AddValue, which
				// counts it again.
				if(Info.ID.StartsWith("xpath:") || Info.ID.StartsWith("winreg:"))
				{
					m_receivedCount--;
					// A "$" default is resolved as a placeholder. If it stays unresolved or gives
					// "_MULTIPLE_", the count is restored and no value is added.
					if(DefaultValue != string.Empty && DefaultValue[0] == '$')
					{
						var placeholder = DefaultValue.Substring(1);
						string value = null;
						DynLayoutTools.GetPlaceholderValue(null, null, placeholder, ref value);
						if(value != null && value.ToString() != "_MULTIPLE_")
						{
							AddValue(id, value, vo);
						}
						else
						{
							m_receivedCount++;
							CheckReceiveStatus();
						}
					}
					else
					{
						AddValue(id, DefaultValue, vo);
					}
					return;
				}
			}

			string message = vo.ErrorMessage;
			if(Settings.Settings.ExpertMode)
			{
				string shortID = id;
				// In expert mode rcpp IDs of at least 14 characters are shortened to the 8
				// characters after "rcpp:".
				if (id.StartsWith("rcpp:")
					&& id.Length >= 14)
				{
					shortID = id.Substring(5, 8);
				}
				message = string.Format("{0}: {1}", shortID, vo.ErrorMessage);
			}
			SetStatus(ControlStatus.Error, DisableConditionManager.s_ioError, message);

			// A failed reply still counts toward completion, so the control still leaves Loading
			// or Saving.
			if(vo.IsReadOperation)
			{
				CheckReceiveStatus();
			}
			else
			{
				CheckSaveStatus();
			}
		}

		public ValueOptions GetValueOptions(object tag = null)
		{
			ValueOptions vo = new ValueOptions(this, tag);
			// Only non-zero timeouts override the defaults of ValueOptions.
			if (this.ReadTimeout != 0)
				vo.ReadTimeout = this.ReadTimeout;

			if (this.WriteTimeout != 0)
				vo.WriteTimeout = this.WriteTimeout;

			return vo;
		}

		public ValueOptions GetValueOptions(Britetec.VidosLite.ConfigManager.Resources.Devices.Device.ValueResponseEvent response, object tag = null)
		{
			// This overload sets the reply callback but does not copy the control's timeouts.
			ValueOptions vo = new ValueOptions(this, tag);
			vo.Callback = response;
			return vo;
		}

		// receive response from GCA
		public void ValueResponse(string id, object val, ValueOptions vo)
		{
			// Replies are dropped when the control is frozen, when they carry a session ID other
			// than the page's current one, or when the page has no Sync object.
			if(State == ControlState.Freeze)
			{
				return;
			}
			if(vo.SessionID != 0 && vo.SessionID != m_info.IDynParentControl.SessionID)
			{
				return;
			}
			if (m_info.IDynParentControl.Sync == null)
			{
				return;
			}
			bool isProgress = vo is ValueProgress;
			if(!isProgress && m_disabledControlCover != null)
			{
				// Any reply other than a progress report resets the cover's progress display.
				m_disabledControlCover.SetProgress(-1);
			}
			if(vo.Error)
			{
				// check reply count
				if(vo.IsReadOperation)
				{
					// An error still counts as a reply before RWError handles it.
					ReceivedCount++;
				}
				else
				{
					SavedCount++;
				}
				RWError(id, vo);
				return;
			}
			// set status
			if(isProgress)
			{
				// update progress by GCA progress 
				if(!ReadWriteError)
				{
					try
					{
						// Progress values show the cover with the progress. Values that cannot be
						// converted are ignored.
						int progress = System.Convert.ToInt32(val);
						if(m_disabledControlCover == null) { CreateDisabledControlCover(); }
						m_disabledControlCover?.Show(Status);
						m_disabledControlCover?.SetProgress(progress);
					}
					catch
					{}
				}
			}
			else
			{
				if(vo.IsReadOperation)
				{
					// add  received value
					if(!string.IsNullOrEmpty(vo.ErrorMessage))
					{
						// A successful read can carry a warning text, which is added as an error
						// message before the value is stored.
						AddErrorMessage(vo.ErrorMessage);
					}
					AddValue(id, val, vo);
				}
				else
				{
					ValueWritten(id, vo);
				}
			}
		}

		#endregion

		public virtual void Dispose()
		{
			// Setting this flag makes State report Freeze from now on.
			m_disposed = true;
			if(m_immediateActions != null)
			{
				m_immediateActions.Dispose();
			}
			if(m_disabledControlCover != null)
			{
				m_disabledControlCover.Dispose();
				m_disabledControlCover = null;
			}
			if(Control != null)
			{
				try
				{
					// Exceptions from disposing the wrapped control are swallowed so that the
					// tooltip is still released.
					Control.Dispose();
				}
				catch
				{
				}
				m_control = null;
			}
			if(m_toolTipControl != null)
			{
				m_toolTipControl.Dispose();
				m_toolTipControl = null;
			}
		}

        public IDynControl Clone(ConfigType type, Attributes attributes = null)
		{
			// The factory builds a new control from the same layout node. Given attributes are
			// applied before the instance info and state are copied.
			IDynControl clone = DynControlFactory.Create(Info.ConfigXmlNode, Info.IDynParentControl, ParentControl as IDynControlGroup, type);
			if(attributes != null)
			{
				clone.SetAttributes(attributes);
			}
			
			clone.Info.IDynParentControl = Info.IDynParentControl;
			clone.Info.CsSrc = Info.CsSrc;
			clone.Info.TableLayoutPanel = Info.TableLayoutPanel;
			clone.Info.TranslationContext = Info.TranslationContext;
			clone.Info.StreamID = Info.StreamID;
			clone.Info.Flags = Info.Flags;

			clone.IndexCtrl = IndexCtrl;
			clone.ValueString = ValueString;
			// Copying false has no effect on the clone unless it is in Changed state.
			clone.IsValueChanged = IsValueChanged;
			clone.RequestCount = RequestCount;
			clone.DisableCondition = DisableCondition;
			clone.AlwaysDisabled = AlwaysDisabled;
			clone.Visible = Visible;
			clone.TargetMode = TargetMode;
			return clone;
		}

		public virtual string GuiValue
		{
			get
			{
				// Controls with differing replies show "<multiple>".
				if(MultipleValue)
				{
					return "<multiple>";
				}
				// A value starting with a NUL character is shown as empty. Line breaks become
				// spaces so that the value fits on one line.
				if (ValueString != null && ValueString.Length > 0 && ValueString[0] == 0)
				{
					return string.Empty;
				}
                else
                {
					return ValueString.Replace("\r\n", " ").Replace("\n", " ");
				}
			}
			set { ValueString = value; }
		}

		public virtual string CsvValue
		{
			get { return GuiValue; }
			set
			{
				// Compares displayed forms, so an import of "a b" over a stored "a\nb" does not
				// mark a change.
				string oldValue = GuiValue;
				GuiValue = value;
				if(oldValue != GuiValue)
				{
					SetState(ControlState.Changed);
				}
			}
		}

		public virtual bool IsValidData()
		{
			return true;
		}

		public virtual void AppendErrorStatusMessage(System.Text.StringBuilder sb, string ingroup)
		{
			// Walks up to the nearest ancestor with a label, so unlabelled layout groups are
			// skipped.
			IDynControl pcGroup = ParentControl;
			while(pcGroup != null && string.IsNullOrEmpty(pcGroup.Info.Label))
			{
				pcGroup = pcGroup.ParentControl;
			}
			string message = null;
			if(Status.Category == ControlStatus.Error)
			{
				// Error details are preferred over the short message.
				message = string.IsNullOrEmpty(Status.Details) ? Status.Message : Status.Details;
			}
			var gc = this.Info.Label;
			if(!string.IsNullOrEmpty(gc))
			{
				sb.Append(gc);
			}
			// Writes "Label <ingroup> GroupLabel" and ends the line, followed by the indented
			// message. Without a labelled group the label is not followed by a line break.
			if(pcGroup != null && !string.IsNullOrEmpty(pcGroup.Info.Label))
			{
				sb.AppendLine(" " + ingroup + " " + pcGroup.Info.Label);
			}
			if(!string.IsNullOrEmpty(message))
			{
				sb.AppendLine("    " + message);
			}
		}

		private void UpdateLoadStatus()
		{
		}

		public void SetStatus(ControlStatus cat, string message, string details = null)
		{
			// Passing neither text clears every message of that category.
			if(message == null && details == null)	// message & details = null => clear
			{
				ClearStatus(cat);
			}
			else
			{
				SetStatus(new StatusInfo(cat, message, details));
			}
		}

		public void SetStatus(StatusInfo message, bool enable = true)
		{
			// Messages can arrive from reply threads, so the call is posted to the UI thread.
			if(Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new System.Action(() => { SetStatus(message, enable); }), null);
				return;
			}
			// A Default message clears all status, and enable=false removes only the given
			// message.
			if(message.Category == ControlStatus.Default)
			{
				ClearStatus();
				return;
			}

			if(!enable)
			{
				ClearStatus(message);
				return;
			}

			if(m_messages == null)
			{
				m_messages = new HashSet<StatusInfo>();
			}

			// While a protected device is locked, new errors are stored as Locked, so the lock
			// display is kept.
			if(message.Category == ControlStatus.Error && Status.Category == ControlStatus.Locked && Info.IsDeviceProtected)
			{
				message = new StatusInfo(ControlStatus.Locked, message.Message, message.Details);
			}

			// UpdateStatus runs only when the set changed. The move to Error state runs even for a
			// duplicate message.
			bool changed = m_messages.Add(message);

			if(changed)
			{
				UpdateStatus();
			}
			if(message.Category == ControlStatus.Error && m_state != ControlState.Error)
			{
				SetState(ControlState.Error);
			}
		}

		public void SetStatus(IEnumerable<StatusInfo> statusMessages)
		{
			if(statusMessages != null)
			{
				// Adds each message in turn, each with its own update.
				foreach(var sm in statusMessages)
				{
					SetStatus(sm);
				}
			}
		}

		public void ClearStatus(StatusInfo message)
		{
			if(Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new System.Action(() => { ClearStatus(message); }), null);
				return;
			}
			bool changed = false;
			if(m_messages != null)
			{
				if(m_messages.Remove(message))
				{
					// The cache still holds the status from before the removal, so a removed
					// message of a lower category cannot change the shown status and causes no
					// update.
					changed = (message.Category >= Status.Category);
				}
			}
			if(changed)
			{
				UpdateStatus();
			}
		}

		public void ClearStatus(ControlStatus cat = ControlStatus.Any)
		{
			if(Info.Sync.InvokeRequired)
			{
				Info.Sync.BeginInvoke(new System.Action(() => { ClearStatus(cat); }), null);
				return;
			}
			if(m_messages != null && m_messages.Count > 0)
			{
				if(cat == ControlStatus.Any)
				{
					m_messages.Clear();
					UpdateStatus();
					return;
				}
				// Keeps messages whose category has bits outside cat. Example: clearing Error
				// removes plain Error entries but keeps one flagged Error|Warning.
				var nm = new HashSet<StatusInfo>(m_messages.Where(m => (((int)m.Category & (~(int)cat))) != 0));
				if(nm.Count < m_messages.Count)
				{
					m_messages = nm;
					UpdateStatus();
				}
			}
		}

		public void AddErrorMessage(string msg)
		{
			// Every error message uses the same heading, so messages differ only by their details.
			SetStatus(ControlStatus.Error, DeviceTools.s_Error, msg);
		}

		public void AddErrorMessages(ValueForwarderEventArgs args)
		{
			if(args == null || args.Values == null)
			{
				return;
			}
			foreach(var kvp in args.Values)
			{
				if(kvp.Value == null)
				{
					continue;
				}
				var rcpValueStatus = kvp.Value.RcpPlusValueStatus;
				// no error message and fragment ok
				if(rcpValueStatus != null && !string.IsNullOrEmpty(rcpValueStatus.ErrorMessage) && rcpValueStatus.OpCode != Britetec.RcpPlus.OpCode.DciBitstreamUpdateFragment)
				{
					if(Settings.Settings.ExpertMode)
					{
						AddErrorMessage(string.Format("{0}: {1}", RcppOpCodeTranslator.GetFromInt((int)kvp.Value.OpCode), rcpValueStatus.ErrorMessage));
					}
					else
					{
						AddErrorMessage(rcpValueStatus.ErrorMessage);
					}
				}
			}
		}

		public ExecuteGeneratedMethodResult ExecuteScript(Methods method, object[] parameters = null)
		{
			// Returns null when no script exists for the method, when there is no page, or for
			// OnGuiAction before the control is loaded (states ordered before Loaded).
			if(Info.CsSrc == null)
			{
				return null;
			}
			ConfigXmlCsSrc cs;
			if(!Info.CsSrc.TryGetValue(method, out cs))
			{
				return null;
			}
			if(Info.IDynParentControl == null)
			{
				return null;
			}
			if(method == Britetec.VidosLite.ConfigManager.ConfigXmlLib.Methods.OnGuiAction)
			{
				if(m_state < ControlState.Loaded)
				{
					return null;
				}
			}
			ConfigXmlCollection cxc = ConfigXmlCollectionFactory.ConfigXmlCollection;
			// Preferences pages run scripts from the preferences collection. A missing script
			// library gives a Failed result.
			if(Info.IDynParentControl.IResourceView.Resource == Britetec.VidosLite.ConfigManager.Resources.CM_Resource.Preferences)
			{
				cxc = ConfigXmlCollectionFactory.ConfigXmlCollectionPreferences;
			}
			if(cxc.ConfigXmlLib != null)
			{
				return cxc.ConfigXmlLib.ExecuteGeneratedMethod(Info.IDynParentControl, cs.MethodNameHK, parameters, new ExecParams(this));
			}
			return new ExecuteGeneratedMethodResult(ExecuteGeneratedMethodResult.StatusEn.Failed);
		}

		protected void CheckControlKey(System.Windows.Forms.Keys keyCode, object parent)
		{
			// F12, F11 and F7 work only in expert mode. F9 and F11 use the first target device,
			// and F8 always opens the info dialog.
			switch(keyCode)
			{
			case System.Windows.Forms.Keys.F12:
				{
					if(!Settings.Settings.ExpertMode)
					{
						return;
					}
					ObjectBrowserDialogLoader.Load(parent);
				}
				break;
			case System.Windows.Forms.Keys.F11:
				if(Settings.Settings.ExpertMode && Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 0)
				{
					new DeviceValueViewer(Info.IDynParentControl.IResourceView.Targets.Devices.First()).Show();
				}
				break;
			case System.Windows.Forms.Keys.F9:
				if(Info.IDynParentControl.IResourceView.Targets.Devices.Count() > 0)
				{
					DeviceInfoDialogLoader.Load(Info.IDynParentControl.IResourceView.Targets.Devices.First(), null);
				}
				break;
			case System.Windows.Forms.Keys.F8:
				InfoDialog info = new InfoDialog();
				info.ShowDialog();
				info.Dispose();
				break;
			case System.Windows.Forms.Keys.F7:
			{
				if(!Settings.Settings.ExpertMode)
				{
					return;
				}
				var cem = new ConfigEditor();
				cem.ShowDialog();
				cem.Dispose();
			}
			break;
			}
		}

		/// <summary>
		/// Runs a control's save, reload and poll actions one at a time. Active is true while the
		/// page handles an action, and Next clears it and starts the next pending action. Delays
		/// count down in 50 ms timer ticks.
		/// </summary>
		internal class ImmediateActions
		{
			internal System.Timers.Timer Timer;
			internal bool Active;
			internal List<ImmediateAction> Actions = new List<ImmediateAction>();

			/// <summary>
			/// Each action is rescheduled from its delay. Actions with delay 0 run at once unless
			/// another is active; the first Execute sets Active, so later ones wait for Next.
			/// Example: an immediate save with delay 0 and a reload with delay 500 make the save
			/// run at once; after Next, the reload waits 10 ticks.
			/// </summary>
			internal void Trigger()
			{
				foreach(var action in Actions)
				{
					action.Timeout = action.Delay;
					action.Pending = true;
					if(!Active)
					{
						if(action.Timeout == 0)
						{
							action.Execute();
						}
						else
						{
							StartTimer();
						}
					}
				}
			}

			internal void Next(bool success)
			{
				// The success flag is not read; a failed action still lets the next one run.
				Active = false;
				foreach(var action in Actions)
				{
					if(action.Pending)
					{
						if(action.Timeout == 0)
						{
							action.Execute();
						}
						else
						{
							// The timer counts down the action's remaining Timeout.
							StartTimer();
						}
						return;
					}
				}
			}

			internal void StartTimer()
			{
				if(Timer == null)
				{
					Timer = new System.Timers.Timer();
					// Elapsed is raised through the device manager's synchronizing object, so
					// actions run on that object's thread.
					Timer.SynchronizingObject = DeviceManager.SynchronizingObject;
					Timer.Interval = 50;
					Timer.Elapsed += OnImmediateTimer;
				}
				Timer.Start();
			}

			private void OnImmediateTimer(object sender, System.Timers.ElapsedEventArgs e)
			{
				// Countdowns pause while an action is running, so delays are measured after the
				// previous action finishes.
				if(Active)
				{
					return;
				}
				if(Timer == null || Actions == null)
				{
					return;
				}
				bool keepRunning = false;
				foreach(var action in Actions)
				{
					if(action.Timeout > 0)
					{
						action.Timeout -= (int)Timer.Interval;
						if(action.Timeout <= 0)
						{
							// When an earlier action in this same tick has started, an action that
							// becomes due waits with Timeout 0 until Next runs it.
							if(Active)
							{
								action.Timeout = 0;
								action.Pending = true;
							}
							else
							{
								action.Execute();
							}
						}
					}
					// Poll actions keep the timer running, so the timer stops only when all
					// actions are idle.
					if(action.Pending || action.Timeout > 0 || action.Mode == ImmediateAction.ActionMode.Poll)
					{
						keepRunning = true;
					}
				}
				if(!keepRunning)
				{
					Timer.Stop();
				}
			}

			public void Dispose()
			{
				if(Timer != null)
				{
					// The handler is detached and the timer disabled before both lists are
					// dropped.
					Timer.Elapsed -= OnImmediateTimer;
					Timer.Enabled = false;
					Timer = null;
				}
				if(Actions != null)
				{
					Actions.Clear();
					Actions = null;
				}
			}
		}

		internal class ImmediateAction
		{
			public enum ActionMode
			{
				Load = 0,
				Save = 1,
				Poll = 2,
			}

			protected IDynControl m_control;
			private ImmediateActions Parent;
			public ActionMode Mode;
			public int Timeout;
			public int Delay;
			public string[] CID;
			public bool Pending;

			/// <summary>
			/// Timeout starts equal to Delay, and Trigger resets it to Delay each time. A given CID
			/// text is split on spaces and commas into absolute CIDs; otherwise the action targets
			/// the control's own CID.
			/// </summary>
			public ImmediateAction(ImmediateActions parent, IDynControl control, int delay, ActionMode mode, string cid = null)
			{
				Parent = parent;
				m_control = control;
				Delay = delay;
				Timeout = delay;
				Mode = mode;
				if(cid != null)
				{
					CID = cid.Split(" ,".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries)
						.Select(c => control.Info.ToAbsoluteCID(c))
						.ToArray();
				}
				else
				{
					CID = new string[] { control.Info.AbsoluteCID };
				}
			}

			public void Execute()
			{
				// Active is set before the page call so that the timer and Trigger do not start
				// another action in the meantime.
				Parent.Active = true;
				Pending = false;
				if(m_control != null && m_control.Info != null && m_control.Info.IDynParentControl != null)
				{
					LogicDynTabPage page = m_control.Info.IDynParentControl;
					// Poll actions take the load path. Next is handed to the page as the
					// completion callback.
					if(Mode == ActionMode.Save)
					{
						page.SaveValueByCID(CID, Parent.Next);
					}
					else
					{
						page.LoadValueByCID(CID, Parent.Next);
					}
					if(Mode == ActionMode.Poll)
					{
						// Poll actions are rescheduled for their next interval each time they run.
						Timeout = Delay;
					}
				}
			}
		}
	}
}
