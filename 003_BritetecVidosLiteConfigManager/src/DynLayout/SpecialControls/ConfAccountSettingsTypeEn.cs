/*
 * Account settings type codes; 3 and 4 have no member, so casting a raw number can give an unnamed
 * value.
 */
using Britetec.VidosLite.ConfigManager.RcppTools;

namespace Britetec.VidosLite.ConfigManager.DynLayout.SpecialControls
{
	public enum ConfAccountSettingsTypeEn
	{
		None        = 0,
		FTP         = 1,
		Dropbox     = 2,
		AmazonS3    = 5,
		AmazonKinesis = 6
	}
}
