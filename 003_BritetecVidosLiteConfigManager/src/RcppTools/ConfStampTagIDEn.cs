namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>Tag definition in the configuration message tags.</summary>

    public enum ConfStampTagIDEn : int 
	{
		/// <summary>
		/// Visbility keeps its spelling, since it is a name used in code.
		/// </summary>
		Visbility						= 1,	
		Position						= 2,
		Text							= 3,	
		FontSize						= 4,	
		TransparentBackground			= 5,		
		Color							= 6,
	};
}
