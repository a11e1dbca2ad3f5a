using Britetec.RcpPlus;

namespace Britetec.VidosLite.ConfigManager
{
	/// <summary>
	/// Settings shared by the program's parts, and the device values the user interface reads when it sets
	/// itself up.
	/// </summary>
	public partial class Configuration
	{
		public static Configuration Instance { get; } = new Configuration();

		/// <summary>
		/// Seconds between the live checks of an RCP+ connection; the interval a device connection starts with
		/// (RcppDevice.CreateRcpClient).
		/// </summary>
		public int LiveCheckingIntervalTime { get; set; } = 10;

		public static class DEF_InitialUI
		{
			/// <summary>
			/// Video aspect ratio (octet data: 16-bit width at offset 2, height at offset 4). Its code did not
			/// come with the program: a free tag in the RCP+ layout (tag &lt;&lt; 16 | data type &lt;&lt; 8 | 0x30 read).
			/// </summary>
			public const OpCode VID_AspectRatio = (OpCode)0xF1A00C30;
		}
	}
}
