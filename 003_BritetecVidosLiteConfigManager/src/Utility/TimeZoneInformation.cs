/*
 * Lists the Windows time zones from the registry's Time Zones key and matches the machine's
 * current zone against that list. EnumZones builds the list once under a lock and caches it in
 * s_zones, skipping obsolete zones and those without a Tzi value. Each entry decodes its Tzi bytes
 * into a TZI and gets POSIX identifiers from DateTimeTools. CurrentTimeZone calls EnumZones first,
 * then compares the kernel's dynamic zone data with each cached entry. TimeZoneComparer orders
 * zones by offset, then by display name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Britetec.VidosLite.ConfigManager.Utility {
	public class TimeZoneInformation {

		[DllImport("kernel32.dll")]
		static extern int GetTimeZoneInformation(out TIME_ZONE_INFORMATION lpTimeZoneInformation);

		[DllImport("kernel32.dll")]
		static extern int GetDynamicTimeZoneInformation(out DynamicTimeZoneInformation lpTimeZoneInformation);  // Vista or later!

		// sizeof(SYSTEMTIME)
		[StructLayout(LayoutKind.Sequential)]
		public struct SYSTEMTIME {
			public ushort wYear;
			public ushort wMonth;
			public ushort wDayOfWeek;
			public ushort wDay;
			public ushort wHour;
			public ushort wMinute;
			public ushort wSecond;
			public ushort wMilliseconds;

			public string toPosixString() {
				// In the Win32 transition format wDay holds the week occurrence (5 means last), so
				// month 3, day 5, dayOfWeek 0 and hour 2 give "M3.5.0/2".
				return String.Format("M{0}.{1}.{2}/{3}", wMonth, wDay, wDayOfWeek, wHour);  // Note: Could do minutes too
			}
		}

		// sizeof(DYNAMIC_TIME_ZONE_INFORMATION)  // Vista or later!
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct DynamicTimeZoneInformation {
			public Int32 Bias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string StandardName;
			public SYSTEMTIME StandardDate;
			public Int32 StandardBias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string DaylightName;
			public SYSTEMTIME DaylightDate;
			public Int32 DaylightBias;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
			public string TimeZoneKeyName;
			[MarshalAs(UnmanagedType.U1)]
			public bool DynamicDaylightTimeDisabled;
		}

		// sizeof(TIME_ZONE_INFORMATION)
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		struct TIME_ZONE_INFORMATION {
			/// LONG->int
			[MarshalAs(UnmanagedType.I4)]
			public int Bias;

			/// WCHAR[32]
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string StandardName;

			/// SYSTEMTIME->_SYSTEMTIME
			public SYSTEMTIME StandardDate;

			/// LONG->int
			[MarshalAs(UnmanagedType.I4)]
			public int StandardBias;

			/// WCHAR[32]
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
			public string DaylightName;

			/// SYSTEMTIME->_SYSTEMTIME
			public SYSTEMTIME DaylightDate;

			/// LONG->int
			[MarshalAs(UnmanagedType.I4)]
			public int DaylightBias;
		}

		/// <summary>
		/// Filled once by EnumZones and then shared by every caller; it stays null until the first
		/// call.
		/// </summary>
		private static TimeZoneInformation[] s_zones = null;
		private static readonly object s_lockZones = new object();

		public static TimeZoneInformation CurrentTimeZone {

			get {

				// On Vista and later use GetDynamicTimeZoneInformation()
				DynamicTimeZoneInformation tz;
				TimeZoneInformation[] zones = EnumZones();

				if ((zones == null) || (zones.Length == 0)) {
					return null;
				}

				// A failing call returns TIME_ZONE_ID_INVALID, which reads as -1 as an int.
				int r = GetDynamicTimeZoneInformation(out tz);
				if (r < 0) {
					return null;
				}

				// Try to match on daylight savings and names
				for (int n = 0; n < zones.Length; n++) {

					// The registry TZI fields are compared with the kernel's raw values, before
					// the sign flip the public properties apply. The daylight test also accepts a
					// zone whose standard bias equals the kernel's daylight bias. The name test
					// passes when the daylight name matches or when the standard name equals the
					// kernel's key name.
					if (zones[n].m_tzi.bias != tz.Bias) continue;
					if (zones[n].m_tzi.standardBias != tz.StandardBias) continue;
					if ((zones[n].m_tzi.daylightBias != tz.DaylightBias) && (zones[n].m_tzi.standardBias != tz.DaylightBias)) continue;
					if ((zones[n].m_daylightName != tz.DaylightName) && (zones[n].m_standardName != tz.TimeZoneKeyName)) continue;
					return zones[n];
				}

				// Match on daylight savings only
				for (int n = 0; n < zones.Length; n++) {

					if (zones[n].m_tzi.bias != tz.Bias) continue;
					if (zones[n].m_tzi.standardBias != tz.StandardBias) continue;
					if ((zones[n].m_tzi.daylightBias != tz.DaylightBias) && (zones[n].m_tzi.standardBias != tz.DaylightBias)) continue;
					return zones[n];
				}

				return null;
			}
		}

		private TZI m_tzi;

		private string m_name = "";
		private string m_unlocalizedName = "";
		private string m_displayName = "";
		private string m_standardName = "";
		private string m_daylightName = "";

		private string m_posixIdentifier = "";
		private string m_posixIdentifierInclName = "";

		// screen name in any language... but currently non-unique
		public string Name { get { return m_name; } }

		public string UnlocalizedName { get { return m_unlocalizedName; } }

		public string StandardName { get { return m_standardName; } }

		public string DaylightName { get { return m_daylightName; } }

		public string DisplayName { get { return m_displayName; } }

		public TZI TIMEZONEINFORMATION { get { return m_tzi; } }

		/// <summary>
		/// The TZI bias follows the Windows rule UTC = local + bias, so negating it gives minutes
		/// east of UTC: a bias of -60 becomes 60.
		/// </summary>
		public int Bias { get { return -m_tzi.bias; } }

		public int StandardBias { get { return -(m_tzi.bias + m_tzi.standardBias); } }

		/// <summary>
		/// Adds the daylight adjustment before negating, so a bias of -60 with a daylightBias of
		/// -60 gives 120.
		/// </summary>
		public int DaylightBias { get { return -(m_tzi.bias + m_tzi.daylightBias); } }

		public string PosixIdentifier { get { return m_posixIdentifier; } }

		public string PosixIdentifierInclName { get { return m_posixIdentifierInclName; } }

		public static TimeZoneInformation[] EnumZones() {

			// New robust method!

			if (s_zones == null) {
				// The second null test inside the lock keeps two threads from both building the
				// list.
				lock (s_lockZones) {
					if (s_zones == null) {

						ArrayList n = new ArrayList();
						using (RegistryKey rk = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\Time Zones")) {

							// Outside Windows the key is missing and there are no zones to list.
							string[] sNames = rk?.GetSubKeyNames() ?? new string[0];

							foreach (string sName in sNames) {

								using (RegistryKey rk2 = rk.OpenSubKey(sName)) {

									// A missing IsObsolete value converts to false, so such zones
									// are kept.
									bool bObsolete = Convert.ToBoolean(rk2.GetValue("IsObsolete"));
									if (bObsolete) {
										continue;
									}

									TimeZoneInformation tz = new TimeZoneInformation();

									tz.m_name = sName;
									tz.m_displayName = (string)rk2.GetValue("Display");
									tz.m_standardName = (string)rk2.GetValue("Std");
									tz.m_daylightName = (string)rk2.GetValue("Dlt");
									tz.m_unlocalizedName = sName;

									byte[] arrTZI = (byte[])rk2.GetValue("Tzi");
									// Zones without Tzi data are left out of the list.
									if (arrTZI == null) {
										continue;
									}

									tz.InitTzi(arrTZI);

									// One identifier keeps the zone name; the other omits it and
									// loses any trailing ';'.
									tz.m_posixIdentifierInclName = DateTimeTools.CreateTimeZoneIdentifier(tz, true);
									string sPosixIdentifier = DateTimeTools.CreateTimeZoneIdentifier(tz, false);

									// Some times zones end with ";"
									if (sPosixIdentifier.EndsWith(";")) {
										sPosixIdentifier = sPosixIdentifier.Substring(0, sPosixIdentifier.Length - 1);
									}
									tz.m_posixIdentifier = sPosixIdentifier;

									n.Add(tz);
								}
							}
						}

						s_zones = new TimeZoneInformation[n.Count];
						n.CopyTo(s_zones);
					}
				}
			}

			return s_zones;
		}

		// sizeof(TIME_ZONE_INFORMATION) == sizeof(TZI)
		public struct TZI {
			public int bias;
			public int standardBias;
			public int daylightBias;
			public SYSTEMTIME standardDate;
			public SYSTEMTIME daylightDate;
		}

		public override string ToString() {
			return ToString(true);
		}

		public string ToString(bool includeName) {
			// The daylight start comes first, then the standard start, e.g. ",M3.5.0/2,M10.5.0/3".
			// When includeName is set, ";" and the unlocalized name follow.
			string posixString = "," + m_tzi.daylightDate.toPosixString() + "," + m_tzi.standardDate.toPosixString();

			if (includeName) {
				posixString += ";" + m_unlocalizedName;
			}

			return posixString;
		}

		/// <summary>
		/// Returns true when either transition date has every field except milliseconds at zero,
		/// which is how the Win32 format marks a zone without daylight saving.
		/// </summary>
		public bool DaylightDateAndStandardDateAre0() {
			SYSTEMTIME dst = m_tzi.daylightDate;

			if (dst.wDay == 0 &&
				 dst.wDayOfWeek == 0 &&
				 dst.wHour == 0 &&
				 dst.wMinute == 0 &&
				 dst.wMonth == 0 &&
				 dst.wSecond == 0 &&
				 dst.wYear == 0) {

				return true;
			}

			SYSTEMTIME st = m_tzi.standardDate;

			if (st.wDay == 0 &&
				 st.wDayOfWeek == 0 &&
				 st.wHour == 0 &&
				 st.wMinute == 0 &&
				 st.wMonth == 0 &&
				 st.wSecond == 0 &&
				 st.wYear == 0) {

				return true;
			}

			return false;
		}

		/// <summary>
		/// Copies the TZI fields into the native struct and leaves the name fields null.
		/// </summary>
		private TIME_ZONE_INFORMATION TziNative() {
			TIME_ZONE_INFORMATION n = new TIME_ZONE_INFORMATION();

			n.Bias = m_tzi.bias;
			n.StandardDate = m_tzi.standardDate;
			n.StandardBias = m_tzi.standardBias;
			n.DaylightDate = m_tzi.daylightDate;
			n.DaylightBias = m_tzi.daylightBias;

			return n;
		}

		/// <summary>
		/// Pins the byte array so its address stays fixed while it is read as a TZI. A wrong length
		/// throws ArgumentException before any read.
		/// </summary>
		private void InitTzi(byte[] info) {
			if (info.Length != Marshal.SizeOf(m_tzi)) {
				throw new ArgumentException("Information size is incorrect", "info");
			}

			GCHandle h = GCHandle.Alloc(info, GCHandleType.Pinned);
			try {
				m_tzi = (TZI)Marshal.PtrToStructure(h.AddrOfPinnedObject(), typeof(TZI));
			}
			finally {
				h.Free();
			}
		}
	}

	/// <summary>
	/// Sorts by Bias ascending, from west to east, then by DisplayName among zones with the same
	/// offset.
	/// </summary>
	public class TimeZoneComparer : IComparer<TimeZoneInformation> {
		public int Compare(TimeZoneInformation tzx, TimeZoneInformation tzy) {
			// Bias is in minutes, so the difference stays far from int overflow.
			int biasDiff = tzx.Bias - tzy.Bias;  // Same bias first

			if (biasDiff == 0) {
				return tzx.DisplayName.CompareTo(tzy.DisplayName);
			}

			return biasDiff;
		}
	}
}
