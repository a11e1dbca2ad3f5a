/*
 * Stamp region ids run consecutively from 0 to 10, with All at 0, leaving ten specific regions.
 */
namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	/// <summary>Stamp regions.</summary>

    public enum ConfStampRegionIDEn : int 
	{
		All								= 0,
		Time							= 1,
		Name							= 2,
		Alarm							= 3,
		Info							= 4,
		Spinner							= 5,
		Title							= 6,
		Telemetry						= 7,
		Feedback						= 8,
		SeperateLogo					= 9,
		CustomStamp						= 10,
	}
}
