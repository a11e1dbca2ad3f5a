/*
 * Answers per-input capability queries from a raw byte array kept as given: the flags for input n
 * are at byte 4n + 7, so input 0 uses byte 7 and input 2 uses byte 15.
 */
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class ConfAlarmInputCapabilities
	{
		private byte[] m_capabilities;

        public ConfAlarmInputCapabilities(byte[] arr)
		{
			m_capabilities = arr;
		}

		/// <summary>
		/// Bit 0 of that byte means supervised mode; a null array or an offset past the end yields
		/// false.
		/// </summary>
		public bool SupervisedModePossible (int input)
		{
			if (m_capabilities == null)
			{
				return false;
            } 

            int offset = 4 * input + 7;
            if (offset >= m_capabilities.Length)
            {
                return false;
            }

            byte capability = m_capabilities[offset];
            
            return  (capability & 1) != 0;
		}	// SupervisedModePossible
	}	// ConfAlarmInputCapabilities
}
