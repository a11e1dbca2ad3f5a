using System;

namespace Britetec.VidosLite.ConfigManager.Net
{
	/// <summary>Enum for communication protocol.</summary>

	public enum ProtocolEn
	{
		None,
		HTTP,
		HTTPS,
		Rcpp,
		ONVIF
	}
}
