/*
 * Delegate signatures for dynamic-layout notifications: node selection by id, state changes with
 * the old state, value changes, and cancellable indexed changes.
 */
namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class DynLayoutDefs
	{
		public delegate void NodeSelectedDelegate(string id);

		public delegate void ChangedDelegate(IDynControl idc, ControlState oldState);
		public delegate void ValueChangedDelegate(IDynControl idc);
		public delegate void IndexValueChangedDelegate(IDynControl idc, ValueChangedAction action,
			System.ComponentModel.CancelEventArgs args);
	}
}
