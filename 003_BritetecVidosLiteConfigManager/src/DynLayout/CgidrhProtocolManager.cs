/*
 * Routes reads and writes for ids under the "cgidrh:" protocol to devices. Each call goes out to
 * every device of the given target, or to every device of the manager's Targets when no target is
 * given. Each device gets its own ValueOptions built from vo, with Tag set to the id.
 */
using Britetec.VidosLite.ConfigManager.Controls;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
	public class CgidrhProtocolManager : ProtocolManager
	{
		public override string Protocol { get { return "cgidrh:"; } }

		public CgidrhProtocolManager(IResourceView resourceView) : base(resourceView) { }

		public override void LoadValue(string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
		{
			foreach (var dev in (ioTarget==null) ? Targets.Devices : ioTarget.Devices)
			{
				dev.ReadDeviceValue(id, new ValueOptions(vo){Tag = id});
			}
		}

		public override void SaveValue(object val, string id, ValueOptions vo, IIoTarget ioTarget, IDynControl dynControl = null)
		{
			if (ioTarget == null)
			{
				// A null target means the call reaches every device the manager knows.
				ioTarget = Targets;
			}
			foreach (var dev in ioTarget.Devices)
			{
				var valopt = new ValueOptions(vo) { Tag = id };
				dev.WriteDeviceValue(id, val, valopt);
			}
		}
	}
}
