/*
 * DynControlManager keeps a registry of child controls, keyed by the target part of their "cm:"
 * ids. A control registered under an id-style attribute becomes the single main control for its
 * key and is subscribed to valueChanged. Controls registered under any other attribute name are
 * collected in a list per key. The manager combines change flags, validation, error messages,
 * reset and read/write errors over its main controls. GetSlave gives callers a registered control
 * or a cached placeholder. AttributeInfo pairs a control with an attribute name and compares by
 * value.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Britetec.VidosLite.ConfigManager.Controls.DynLayout.BaseComponents;
using Britetec.VidosLite.ConfigManager.Resources.Devices;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class DynControlManager<T> : DynControl<T>, IControlManager where T : class
	{
		/// <summary>
		/// Main controls, one per key. A later registration for the same key replaces the earlier
		/// one.
		/// </summary>
		protected ConcurrentDictionary<string, IDynControl> m_registeredControlsByKey = new ConcurrentDictionary<string, IDynControl>();
		/// <summary>
		/// Non-id attribute registrations per key. Each list is modified in place, and it is
		/// dropped once deregistration empties it.
		/// </summary>
		protected ConcurrentDictionary<string, List<AttributeInfo>> m_registredAttibutesByKey = new ConcurrentDictionary<string, List<AttributeInfo>>();
		/// <summary>
		/// Placeholder controls returned by GetSlave for keys with no registered control, so
		/// repeated lookups of one missing key return the same object.
		/// </summary>
		private Dictionary<string, DummyDynControl> Cache = new Dictionary<string, DummyDynControl>();
		/// <summary>
		/// Set from the "readonly" attribute. While true, IsValueChanged reports false.
		/// </summary>
		private bool m_readOnly = false;

		/// <summary>
		/// Uses the same key derivation and branch choice as RegisterControl, so a control is
		/// removed from the store it was added to. "depends" attributes and the "Ignore" key are
		/// skipped in both, but only here does a "cid" attribute raise an exception.
		/// </summary>
		public virtual void DeregisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			if (attibuteName == "depends" || key == "Ignore")
				return;
			if (attibuteName == "cid")
			{
				throw new Exception("CID should not be used for control registration");
			}

			string maincontrol = string.Empty;
			// An empty key falls back to the text after the second colon of the control's "cm:"
			// id, e.g. "cm:grp:2.port" gives "2.port".
			if (string.IsNullOrEmpty(key))
			{
				key = GetKey(iDynControl);
			}

			// A null attribute, or one starting with "id", counts as the control's main
			// registration.
			if (attibuteName == null || attibuteName.StartsWith("id"))
			{
				IDynControl dynControl;
				// The handler is detached from iDynControl whenever some control was stored under
				// key, whichever control that was.
				if (m_registeredControlsByKey.TryRemove(key, out dynControl))
				{
					iDynControl.valueChanged -= OnValueChanged;
				}
			}
			else
			{
				List<AttributeInfo> attributes;
				if (m_registredAttibutesByKey.TryGetValue(key, out attributes))
				{
					// Removal relies on AttributeInfo equality, so a fresh instance with the same
					// control and name matches the stored entry.
					attributes.Remove(new AttributeInfo(iDynControl, attibuteName));
					if (attributes.Count == 0)
					{
						m_registredAttibutesByKey.TryRemove(key, out attributes);
					}
				}
			}
		}

		public virtual void RegisterControl(IDynControl iDynControl, string attibuteName, string key)
		{
			if (attibuteName == "depends" || key == "Ignore")
				return;
			string maincontrol = string.Empty;
			if (string.IsNullOrEmpty(key))
			{
				key = GetKey(iDynControl);
			}

			if (attibuteName == null || attibuteName.StartsWith("id"))
			{
				// Any control already stored under key is replaced by this one.
				m_registeredControlsByKey.AddOrUpdate( key, iDynControl,
					(string oldKey, IDynControl oldVal) => { return iDynControl; });
				// Detaching before attaching keeps a repeated registration from subscribing
				// OnValueChanged twice.
				iDynControl.valueChanged -= OnValueChanged;
				iDynControl.valueChanged += OnValueChanged;

			}
			else
			{
				var ai = new AttributeInfo(iDynControl, attibuteName);
				// The update delegate appends ai only when no equal entry is present, so a control
				// registered twice under one attribute name appears once.
				m_registredAttibutesByKey.AddOrUpdate(key, new List<AttributeInfo>() {ai},
					(string oldKey, List<AttributeInfo> oldValue) =>
					{
						if (!oldValue.Contains(ai))
						{
							oldValue.Add(ai);
						}

						return oldValue;
					}
				);
			}
		}

		/// <summary>
		/// Called when a main control raises valueChanged. It does nothing here, for subclasses to
		/// override.
		/// </summary>
		protected virtual void OnValueChanged(IDynControl iDynControl)
		{

		}

		public override ClassInfo ClassInfo
		{
			get
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Reports true when any main control reports a change, otherwise the base flag. A
		/// read-only manager reports false. Setting false also clears every main control, while
		/// setting true sets only the base flag.
		/// </summary>
		public override bool IsValueChanged
		{
			get
			{
				if (m_readOnly)
				{
					return false;
				}

				foreach (var ic in m_registeredControlsByKey.Values)
				{
					if (ic.IsValueChanged)
					{
						return true;
					}
				}
				return base.IsValueChanged;
			}
			set
			{
				if (!value)
				{
					foreach (var ic in m_registeredControlsByKey.Values)
					{
						ic.IsValueChanged = value;
					}
				}
				base.IsValueChanged = value;
			}
		}

		/// <summary>
		/// Only visible main controls are checked, so hidden ones never make the data invalid. With
		/// none registered, the result is true.
		/// </summary>
		public override bool IsValidData()
		{
			foreach (var ic in m_registeredControlsByKey.Values)
			{
				if (ic.Visible && !ic.IsValidData())
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Messages come from visible main controls in the Error state. The manager's own base
		/// message is added only when none of them wrote anything, which is detected by comparing
		/// sb's length before and after.
		/// </summary>
		public override void AppendErrorStatusMessage(StringBuilder sb, string ingroup)
		{
			var lastIndex = sb.Length;
			foreach (var ic in m_registeredControlsByKey.Values)
			{
				if (ic.Visible && ic.State == ControlState.Error)
				{
					ic.AppendErrorStatusMessage(sb, ingroup);
				}
			}
			if (sb.Length == lastIndex)
			{
				base.AppendErrorStatusMessage(sb, ingroup);
			}
		}

		/// <summary>
		/// Splits "index.name" into its parts, e.g. "3.port" gives index "3" and name "port". A key
		/// with no dot, or with more than one dot, returns false with both outputs empty.
		/// </summary>
		protected bool TryGetIndex(string key, out string index, out string name)
		{
			index = string.Empty;
			name = string.Empty;
			if (key.Contains("."))
			{
				var parts = key.Split(new char[] { '.' });
				if (parts.Length == 2)
				{
					index = parts[0];
					name = parts[1];
					return true;
				}
			}
			return false;
		}

		protected string GetKey(IDynControl dc)
		{
			return ControlManagerTools.GetTarget(dc.Info.ID);
		}

		/// <summary>
		/// Never returns null. For an unregistered key, a cached dummy is reused if there is one.
		/// Otherwise a new dummy is created as a child of the nearest ancestor group, with id
		/// "cm:&lt;ControlID&gt;:&lt;key&gt;". When no group is found, or that group is frozen, a
		/// bare dummy sharing this manager's Info is used instead.
		/// </summary>
		public IDynControl GetSlave(string key)
		{
			IDynControl result;
			if (!m_registeredControlsByKey.TryGetValue(key, out result))
			{
				IDynControlGroup parentGroup = null;
				var pc = ParentControl;
				while (pc != null && parentGroup == null)
				{
					parentGroup = pc as IDynControlGroup;
					pc = pc.ParentControl;
				}
				DummyDynControl tmpResult;
				if (Cache.TryGetValue(key, out tmpResult))
				{
					return tmpResult;
				}

				if (parentGroup != null && parentGroup.State != ControlState.Freeze)
				{
					tmpResult = DynControlFactory.CreateDynControl<DummyDynControl>(string.Format("cm:{0}:{1}", Info.ControlID, key), string.Format("Dummy_{0}", key), parentGroup);
				}
				else
				{
					tmpResult = new DummyDynControl(Info);
				}
				Cache.Add(key, tmpResult);
				return tmpResult;
			}
			return result;
		}

		/// <summary>
		/// Checks the main controls, then asks any main control that is itself a manager, then
		/// compares attribute entries with ==.
		/// </summary>
		public bool IsSlave(IDynControl c)
		{
			if (m_registeredControlsByKey.Values.Contains(c))
			{
				return true;
			}
			foreach (IDynControl ic in m_registeredControlsByKey.Values)
			{
				if (ic is IControlManager)
				{
					if ((ic as IControlManager).IsSlave(c))
					{
						return true;
					}
				}
			}
			foreach (var kvp in m_registredAttibutesByKey)
			{
				foreach (var a in kvp.Value)
				{
					if (a.TargetIDynControl == c)
					{
						return true;
					}
				}
			}
			return false;
		}

		public IEnumerable<IDynControl> GetSlaves2(params string[] keys)
		{
			return GetSlaves(new List<string>(keys).ToArray());
		}

		/// <summary>
		/// A null array returns the live Values collection of all main controls. Otherwise, found
		/// keys are returned in the given order and unknown keys are skipped.
		/// </summary>
		public IEnumerable<IDynControl> GetSlaves(string[] keys = null)
		{
			if (keys == null)
			{
				return m_registeredControlsByKey.Values;
			}
			else
			{
				List<IDynControl> result = new List<IDynControl>();
				foreach (var key in keys)
				{
					IDynControl ctrl = null;
					if (m_registeredControlsByKey.TryGetValue(key, out ctrl))
					{
						result.Add(ctrl);
					}
				}
				return result;
			}
		}

		/// <summary>
		/// Writes ValueString into val only when the slave holds a single changed value. Otherwise
		/// val keeps its incoming value and false is returned. Unknown keys resolve to a dummy
		/// through GetSlave.
		/// </summary>
		protected bool GetControlChangedValueByKey(string key, ref string val)
		{
			var ctrl = GetSlave(key);
			if (ctrl.MultipleValue || !ctrl.IsValueChanged)
			{
				return false;
			}
			val = ctrl.ValueString;
			return true;
		}

		public List<AttributeInfo> GetRegistredAttibutes(string key)
		{
			List<AttributeInfo> result = null;
			if (!m_registredAttibutesByKey.TryGetValue(key, out result))
			{
				return null;
			}
			return result;
		}

		/// <summary>
		/// Looks the control up on the currently selected page of the parent's tab control. Returns
		/// null when the tab control or the selected page is missing.
		/// </summary>
		public IDynControl GetControl(string cid, string control)
		{
			if (this.ParentControl.Info.IDynParentControl == null || this.ParentControl.Info.IDynParentControl.DynTabControl == null ||
				this.ParentControl.Info.IDynParentControl.DynTabControl.SelectedPage == null)
			{
				return null;
			}
			return ParentControl.Info.IDynParentControl.DynTabControl.SelectedPage.DynControls.Get(cid, control);
		}

		public void AddControlValueByKey(string key, string value)
		{
			// Goes through GetSlave, so an unknown key adds the value to a placeholder.
			GetSlave(key).AddValue(null, value, null);
		}

		/// <summary>
		/// Both layout helpers do nothing while this manager is in the Freeze state.
		/// </summary>
		protected void SuspendLayout()
		{
			if (this.State == ControlState.Freeze)
			{
				return;
			}
			Info.IDynParentControl.SuspendDrawing();
		}

		protected void ResumeLayout()
		{
			if (this.State == ControlState.Freeze)
			{
				return;
			}
			Info.IDynParentControl.ResumeDrawing();
		}

		/// <summary>
		/// Inside a table layout, the whole row is shown or hidden. Otherwise only the control's
		/// Visible flag changes.
		/// </summary>
		public void SetControlRowVisible(IDynControl iDynControl, bool visible)
		{
			if (iDynControl == null)
			{
				return;
			}
			if (iDynControl.Info != null && iDynControl.Info.TableLayoutPanel != null)
			{
				iDynControl.Info.TableLayoutPanel?.SetRowVisible(visible, iDynControl);
				return;
			}
			iDynControl.Visible = visible;
		}

		/// <summary>
		/// Unlike SetControlRowVisible, this sets Visible directly, and unknown keys reach
		/// placeholders.
		/// </summary>
		protected void SetControlVisibleByKey(string[] keys, bool visible)
		{
			if (keys == null || keys.Length == 0)
			{
				return;
			}
			foreach (string key in keys)
			{
				IDynControl dcSlave = GetSlave(key);
				dcSlave.Visible = visible;
			}
		}

		/// <summary>
		/// An unparsable "readonly" value leaves the flag unchanged. Every attribute is still
		/// passed to the base.
		/// </summary>
		public override void SetAttribute(string key, string val)
		{
			switch (key)
			{
				case "readonly":
					bool readOnly = false;
					if (Boolean.TryParse(val, out readOnly))
					{
						this.m_readOnly = readOnly;
					}
					break;
			}
			base.SetAttribute(key, val);
		}

		protected bool SlaveExists(String key)
		{
			return m_registeredControlsByKey.ContainsKey(key);
		}

		/// <summary>
		/// Resets every main control except this manager itself and controls whose exact type is
		/// DynButton, then resets the base. Subclasses of DynButton are still reset.
		/// </summary>
		public override void Reset()
		{
			foreach (var control in m_registeredControlsByKey)
			{
				if (control.Value != this) // if we are not our own resetter
				{
					if (control.Value.GetType() != typeof(DynButton))
					{
						control.Value.Reset();
					}
				}
			}
			base.Reset();
		}

		/// <summary>
		/// When the base handling leaves this manager in Error, its status messages are pushed to
		/// every main control.
		/// </summary>
		public override void RWError(string id, ValueOptions vo)
		{
			base.RWError(id, vo);
			if (State == ControlState.Error)
			{
				foreach (var ic in m_registeredControlsByKey.Values)
				{
					ic.SetStatus(StatusMessages);
				}
			}
		}
	}

	/// <summary>
	/// Equality and hash use both the control and the attribute name, so the registry's
	/// List.Contains and Remove match by value.
	/// </summary>
	public class AttributeInfo
	{
		public IDynControl TargetIDynControl;
		public string AttributeName = "";

		public AttributeInfo(IDynControl targetIDynControl, string attrName)
		{
			this.TargetIDynControl = targetIDynControl;
			this.AttributeName = attrName;
		}
		public override bool Equals(object obj)
		{
			return obj is AttributeInfo && (obj as AttributeInfo).AttributeName == AttributeName && (obj as AttributeInfo).TargetIDynControl.Equals(TargetIDynControl);
		}
		public override int GetHashCode()
		{
			return TargetIDynControl.GetHashCode() + AttributeName.GetHashCode();
		}
	}
}
