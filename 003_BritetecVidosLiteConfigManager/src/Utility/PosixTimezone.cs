/*
 * Parses a POSIX TZ string such as "CET-1CEST,M3.5.0/2,M10.5.0/3" into signed minute offsets and
 * normalized change-date rules, and rebuilds a normalized "UTC..." form from them. The constructor
 * reads the offsets from the part before the first comma. It reads the start and end rules only
 * when there are exactly three comma-separated parts.
 */
using System;
using System.Text;

namespace Britetec.VidosLite.ConfigManager.Utility {

	public class PosixTimeZone {
		public int Bias;
		public int DaylightBias;
		public string Start;
		public string End;

		/// <summary>
		/// Chooses by the local machine's daylight saving state at this moment, not by this zone's
		/// Start and End rules.
		/// </summary>
		public int CurrentBias { get {
			if (TimeZone.CurrentTimeZone.IsDaylightSavingTime(DateTime.Now)) {
				return DaylightBias;
			} else {
				return Bias;
			}
		}}

		public string ValueString = "";

		/// <summary>
		/// Characters that can begin an offset.
		/// </summary>
		private static char[] timedeli = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', '-', '+', ':' };

		public PosixTimeZone(string value) {
			string[] val = value.Split(',');

			int pos = 0;
			Bias = ParseTimeMinutes(val[0], ref pos, 0);

			if (pos < val[0].Length) {
				// When a second offset follows the first, it is parsed here; if no digits are
				// found, daylight defaults to the standard bias minus 60 minutes.
				DaylightBias = ParseTimeMinutes(val[0], ref pos, Bias - 60);
			}
			else {
				DaylightBias = Bias;
			}

			if (val.Length == 3) {
				Start = NormalizeChangeDate(val[1]);
				End = NormalizeChangeDate(val[2]);
			}
		}

		public string Normalized {
			get {
				// A zone without daylight saving gives just "UTC" plus the bias text. With
				// daylight saving a second "UTC" follows, and the daylight difference is written
				// only when it is not -60.
				string normalized = "UTC" + DateTimeTools.BiasFromMinutes(Bias);

				if (DaylightBias != Bias) {
					normalized += "UTC";

					if (DaylightBias - Bias != -60) {
						normalized += DateTimeTools.BiasFromMinutes(DaylightBias - Bias);
					}
					normalized += "," + Start;
					normalized += "," + End;
				}

				return normalized;
			}
		}

		/// <summary>
		/// Digits accumulate in seconds scaled by position, which is 3600 for hours and drops by a
		/// factor of 60 after each ':'. The total is then divided by 60. For example "-1" yields
		/// -60 and "5:30" yields (18000+1800)/60 = 330. A '-' anywhere in the run makes the result
		/// negative. pos ends one past the character that stopped the scan.
		/// </summary>
		private int ParseTimeMinutes(string text, ref int pos, int defaultValue) {
			// A digit, - or :
			int start = text.IndexOfAny(timedeli, pos);
			if (start < 0)
				return defaultValue;

			int numeric = 0, minutes = 0, position = 3600;
			int sign = 1;

			pos = start;
			while (pos < text.Length) {
				char c = text[pos++];

				if (c >= '0' && c <= '9') {
					numeric = numeric * 10 + ((int)c - 48) * position;
				}
				else if (c == '-') {
					sign = -1;
				}
				else if (c == ':') {
					minutes += numeric;
					numeric = 0;
					position /= 60;
				}
				else if (c == '+') {
					continue;
				} else {
					break;
				}
			}

			return sign * (minutes + numeric) / 60;
		}

		/// <summary>
		/// Rewrites "M&lt;month&gt;.&lt;week&gt;.&lt;day&gt;[/&lt;hour&gt;]", keeping a single hour
		/// digit and defaulting it to 2. "M3.5.0" gives "M3.5.0/2" and "M10.5.0/03" gives
		/// "M10.5.0/3". Input that does not start with 'M', or is shorter than four characters,
		/// gives null.
		/// </summary>
		public static string NormalizeChangeDate(string date) {
			StringBuilder sb = new StringBuilder();

			int len = date.Length;
			if (len < 4) // Min. M1.1.0
				return null;

			if (date[0] != 'M')
				return null;

			int position = 1;
			sb.Append('M');
			sb.Append(date[position++]);

			if (date[position] >= '0' && date[position] <= '2')
				sb.Append(date[position++]);

			if (date[position] != '.')
				return null;

			sb.Append(date[position++]); // .
			sb.Append(date[position++]);
			sb.Append('.');
			if (position + 1 < len && date[position] == '.') {
				sb.Append(date[position + 1]);
				position += 2;
			}

			char hour = '2';
			if (position + 1 < len && date[position] == '/') {
				if (date[position + 1] != '0')
					hour = date[position + 1];
				else if (position + 2 < len)
					hour = date[position + 2];
			}
			sb.Append('/');
			sb.Append(hour);

			return sb.ToString();
		}

		/// <summary>
		/// Returns the length of the common prefix, so "abc" and "abd" give 2; returns 0 if either
		/// string is null.
		/// </summary>
		public static int SameCharacters(string s1, string s2) {
			if (s1 == null || s2 == null)
				return 0;
			int l1 = s1.Length;
			int l2 = s2.Length;
			int n = (l1 < l2) ? l1 : l2;

			for (int i = 0; i < n; i++) {
				if (s1[i] != s2[i])
					return i;
			}

			return n;
		}
	}
}
