/*
 * These are combinable connection flags: Connected and Transferring can be set together, and
 * Disconnected, being zero, means neither bit is set.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.DynLayout.ESeries
{
	[Flags]
	public enum ConnectionState
	{
		Disconnected	= 0,
		Connected		= 1,
		Transferring	= 2
	}
}
