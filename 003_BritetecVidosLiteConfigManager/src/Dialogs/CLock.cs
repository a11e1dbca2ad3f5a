/*
 * Holds a single public boolean field, with no logic of its own.
 */
namespace Britetec.VidosLite.ConfigManager.Dialogs
{
	public class CLock
	{
		public bool Tag;
	}
}
