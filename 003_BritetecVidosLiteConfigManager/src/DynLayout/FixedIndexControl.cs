/*
 * Wraps a placeholder object as a dynamic-layout control that reports one index fixed at
 * construction. The class info for each class is created lazily on first access and then shared.
 * Its factory delegates build a DummyDynControl. FixedIndexControl accepts subscriptions to its
 * index-changed event but discards them, so subscribers are never called.
 */
using System.Windows.Forms;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class FixedIndexControl : DynControl<object>, IDynIndexControl
	{
		private static ClassInfo classInfo = null;
		public override ClassInfo ClassInfo
		{
			get {
				if (classInfo == null) {
					classInfo = new ClassInfo();
					classInfo.SetName("fixedIndexControl");
					// Both factory delegates return a DummyDynControl, so creating through this
					// class info never yields a FixedIndexControl.
					classInfo.createControl = classInfo.createWebControl = delegate(Attributes a) {
						return new DummyDynControl();
					};
				}
				return classInfo;
			}
		}

		#region IDynIndexControl Members

		private int m_index = -1;
		public FixedIndexControl(int index, IDynControl parent = null, string cid = null)
		{
			m_control = new object();
			this.m_index = index;
			// The path is set only when both cid and parent are given; for example, parent path
			// "a" and cid "b" give "a/b".
			if (cid != null && parent != null) {
				Info.AbsoluteCID = string.Format("{0}/{1}", parent.Info.AbsoluteCID, cid);
				Info.ControlID = cid;
			}
		}

		public int IdIndex
		{
			get { return m_index; }
		}

		public event DynLayoutDefs.IndexValueChangedDelegate indexValueChanged
		{
			// Handlers are dropped, so no subscriber is ever notified.
			add { }
			remove { }
		}

		#endregion
	}

	public class DummyDynControl : DynControl<object>
	{
		private static ClassInfo classInfo = null;
		public static ClassInfo GetClassInfo()
		{
			if (classInfo == null) {
				classInfo = new ClassInfo();
				classInfo.SetName("dummydyncontrol");
				classInfo.createControl = classInfo.createWebControl = delegate(Attributes a) {
					return new DummyDynControl();
				};
			}
			return classInfo;
		}

		public override ClassInfo ClassInfo => GetClassInfo();

		public DummyDynControl() : this(null)
		{

		}

		public DummyDynControl(DynControlInstanceInfo info) 
		{
			// A null info, as passed by the parameterless constructor, leaves the parent unset.
			if (info != null) {
				Info.IDynParentControl = info.IDynParentControl;
			}
		}
	}
}
