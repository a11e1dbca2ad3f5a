using System;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// RelationalExpressionException
	/// </summary>
	public class RelationalExpressionException : ApplicationException
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public RelationalExpressionException()
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Exception message</param>
		public RelationalExpressionException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="message">Exception message</param>
		/// <param name="inner">Wrapped exception</param>
		public RelationalExpressionException(string message, Exception inner)
			: base(message, inner)
		{
		}
	}
}
