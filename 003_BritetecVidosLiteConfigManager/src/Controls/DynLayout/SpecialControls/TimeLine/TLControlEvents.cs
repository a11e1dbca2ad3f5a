/*
 * Types passed with timeline control events: a delegate signature, an argument object naming which
 * control fired and how, and a status snapshot of mode, play state and back/forward state. Also
 * holds a helper that converts a DateTime to the SDK's Time64 type.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.TimeLine
{
	public class TimeLineTools
	{
		public TimeLineTools()
		{
		}

		public delegate void ControlEventDelegate(TLControlEventArgs controlEventArgs);

		/// <summary>
		/// Converts a time into a Time64 timestamp
		/// </summary>
		/// <param name="t">The time to convert</param>
		/// <returns>an ITime64 inteface representing the time</returns>
		public static Ixdalin.VideoSDK.MediaDatabase.Time64 toTime64(DateTime t)
		{
            Ixdalin.VideoSDK.MediaDatabase.Time64 result = new Ixdalin.VideoSDK.MediaDatabase.Time64Class();
			result.UTC = t;
			return result;
		}
	}	

	public class TLControlEventArgs
	{
		/// <summary>
		/// The Play default is always replaced by the constructor argument.
		/// </summary>
		public ControlEn Control = ControlEn.Play;
		public ControlActionEn Action;
		public TLStatus Status;

		public TLControlEventArgs(ControlEn control, ControlActionEn action, TLStatus status)
		{
			Control = control;
			Action = action;
			Status = status;
		}
	}

	public class TLStatus
	{
		public TLModeEn Mode;
		public bool Play;
		public TLBackFwStatusEn BackFwStatus = TLBackFwStatusEn.None;	
		/// <summary>
		/// All three fields come from the arguments, which replaces the None default for
		/// BackFwStatus.
		/// </summary>
		public TLStatus(TLModeEn mode, bool play , TLBackFwStatusEn backFwStatus)
		{
			Mode		  = mode;
			Play		  = play;
			BackFwStatus  = backFwStatus;
		}
	
	}
}
