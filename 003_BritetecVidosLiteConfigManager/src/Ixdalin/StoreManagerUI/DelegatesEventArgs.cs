using System;
namespace Ixdalin.StoreManagerUI
{
	/// <summary>
	/// Arguments are passed positionally; active tells whether the activity starts or ends.
	/// </summary>
	public delegate void
		CcActivityChangedEvent(string type,
			string device,
			string info,
			bool active);

	public delegate void
		CcAuditTrailEvent(object sender,
			AuditTrailEventArgs args);

	public delegate void
		CcConnectionStatusChangedEvent(
			ConnectionStatus status,
			ErrorType type,
			string message,
			string srvID);

	public delegate void
		CcLongActivityChangedEvent(
			string name,
			bool active);
	public delegate void
		CcNameChangedEvent(
			string device,
			ushort id,
			string newName);

	public delegate void
		CcRequireSaveEvent();

	public delegate void
		CcSettingsReceivedEvent();

	public delegate void
		CcUnitIPAddressChangedEvent(
			string device,
			string value);

	public delegate void
		CcUnitNameChangedEvent(
			string device,
			string value);

	public delegate void
		CcUnitPasswordChangedEvent(
			string device,
			ushort level,
			string value);

	/// <summary>
	/// Raised per value id of a device; val carries the new value without conversion.
	/// </summary>
	public delegate void
		CcValueChangedEvent(
			string device,
   string id,
			object val);

	/// <summary>
	/// Defines the status of the client interface
	/// </summary>
	public enum ConnectionStatus
	{
		ConnectPending,
		Connected,
		ConnectionLost,
		ConnectionError,
		Disconnected
	}

	/// <summary>
	/// The type parameter is System.ValueType here, because no enum with that name is declared in
	/// this namespace.
	/// </summary>
	public delegate void DataChangedHandler(object sender, ValueType type, object dataSet);

	/// <summary>
	/// Both None and NoError are defined, so handlers checking for success should account for both.
	/// </summary>
	public enum ErrorType
	{
		None,
		NoPrivilege,
		VServer,
		OpenError,
		UnknownError,
		NoAccess,
		NoError
	}

	public interface IAuditTrailTarget
	{
		/// <summary>
		/// Gets the UI URL.
		/// </summary>
		/// <value>The URL.</value>
		string URL { get; }

		/// <summary>
		/// Gets the Device input number
		/// 0 for all inputs
		/// </summary>
		/// <value>The input number.</value>
		int InputNumber { get; }

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		string Name { get; }

		/// <summary>
		/// Gets the device ID.
		/// </summary>
		/// <value>The device ID.</value>
		string DeviceID { get; }

		/// <summary>
		/// Gets the CTN.
		/// </summary>
		/// <value>The CTN.</value>
		string CTN { get; }

		/// <summary>
		/// Gets the device variant (type)
		/// </summary>
		/// <value>The device type.</value>
		string DeviceType { get; }
	}
}
