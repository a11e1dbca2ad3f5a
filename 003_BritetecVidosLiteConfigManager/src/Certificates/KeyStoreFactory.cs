/*
 * Picks the control for a layout attribute set: VrmBackupKey when an attribute mode equals
 * vrmBackupKey, otherwise KeyStoreCM.
 */
using Britetec.VidosLite.ConfigManager.DynLayout;
using System.Linq;

namespace Britetec.VidosLite.ConfigManager.Certificates {
    internal class KeyStoreFactory {
        public static IDynControl CreateDynControl(Attributes a)
		{
            if (a.Any(x => x.Key == "mode" && x.Value == "vrmBackupKey"))
            {
                return new VrmBackupKey();
            }

            return new KeyStoreCM();
        }
    }
}
