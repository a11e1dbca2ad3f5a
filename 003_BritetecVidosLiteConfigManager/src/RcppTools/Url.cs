/*
 * Holds a network address split into protocol, credentials, host, port and suffix, and builds URL
 * and ID strings back from those parts. ParseUrl and ParseIpDomainName split text into the fields.
 * ComposeMaskedUrl joins them again, showing the password only as stars and leaving out a port
 * equal to the protocol's default in Ports. URL and ID are cached in m_url and m_id. Most setters,
 * and ParseUrl, call SendChanged, which clears the caches, rebuilds both strings and raises
 * urlIDchanged and changed only when the text differs. The password stays in a SecureString and is
 * put into a URL only by ComposeSecureUrl.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Net;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.RcppTools
{
	public class Url : IUrl, IDisposable
	{
		#region Private Fields

		private string m_ipAddressV4 = "";
		private string m_ipAddressV6 = "";
		private SecureString m_password = new();
		private string m_userValue = "";
		private string m_domainName = "";
		private IPVersionEn m_ipVersion = IPVersionEn.Unknown;

		#endregion Private Fields

		#region Public Constructors

		public Url()
		{
			m_ipAddressV4 = "0.0.0.0";
			m_ipVersion = IPVersionEn.IPv4;
		}

		public Url(SecureString url)
		{
			ParseSecureUrl(url);
		}

		/// <summary>
		/// Parses without host validation; if ParseUrl rejects the host, the fields it cleared stay
		/// empty.
		/// </summary>
		public Url(string url)
		{
			ParseUrl(url, false);
		}

		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Built anew on each read from Username and the current password SecureString.
		/// </summary>
		public NetworkCredential Credential {
			get {
				return new NetworkCredential(Username, SecurePassword);
			}
		}

		/// <summary>
		/// Like URL but with the username and the real password, composed through ComposeSecureUrl
		/// with this Url's own protocol and port.
		/// </summary>
		public SecureString SecureURL {
			get {
				return ComposeSecureUrl(null, 0);
			}
		}

		public string URL {
			get {
				// The cached text never holds credentials, since it is composed with
				// includeCredentials false; SendChanged and the Suffix setter reset it to null.
				if (m_url == null) {
					int passwordPos;

					m_url = ComposeMaskedUrl(null, 0, false, out passwordPos);
				}

				return m_url;
			}
			set {
				if (value == URL) {
					return;
				}

				// Username and password are captured before ParseUrl replaces them, so
				// credentialChanged fires only when either really differs.
				var oldPassword = m_password;
				var oldUsername = Username;

				ParseUrl(value, false);
				SendChanged();

				if (!oldUsername.Equals(Username) || !SecureStringTools.IsEqual(oldPassword, SecurePassword)) {
					credentialChanged?.Invoke();
				}
			}
		}
		/// <summary>
		/// ComposeMaskedUrl appends the suffix last, so cutting its length off the end leaves
		/// protocol, host and port.
		/// </summary>
		public string URLWithoutSuffix {
			get {
				var url = URL;
				if(string.IsNullOrEmpty(m_suffix)) {
					return url;
				}
				return url.Substring(0, url.Length - m_suffix.Length);
			}
		}

		public string ID {
			get {
				if (m_id == null) {
					var sb = new StringBuilder(Host);

					ushort port = 0;

					// The guard keeps a null key out of Dictionary.TryGetValue, which would throw;
					// with no known protocol the default stays 0, so any explicit port is shown.
					if (!string.IsNullOrEmpty(m_protocol)) {
						Ports.TryGetValue(m_protocol, out port);
					}

					if (m_port > 0 && m_port != port) {
						sb.Append(":");
						sb.Append(m_port);
					}

					if (!string.IsNullOrEmpty(m_suffix)) {
						// a "remotePath"-element has sometimes following format: '/path' or '[port]/path' or [path]?services=capabilities - therfore no slash has to be added
						if(!m_suffix.StartsWith("/") && !m_suffix.StartsWith("?")) {
							sb.Append('/');
						}
						sb.Append(m_suffix);
					}
					m_id = sb.ToString();
				}

				return m_id;
			}

			set {
				m_id = value;
			}
		}

		public string Host {
			get {
				// A non-empty domain name wins over the IP version. IPv6 is wrapped in brackets,
				// so fe80::1 becomes [fe80::1] and a following ":port" stays readable.
				if (m_domainName.Length > 0) {
					return m_domainName;
				}
				switch (m_ipVersion) {
					case IPVersionEn.DomainName:
						return m_domainName;
					case IPVersionEn.IPv4:
						return m_ipAddressV4;
					case IPVersionEn.IPv6:
						return "[" + m_ipAddressV6 + "]";
					case IPVersionEn.Unknown:
						if (!string.IsNullOrEmpty(m_domainName)) {
							return m_domainName;
						}
						if (!string.IsNullOrEmpty(m_ipAddressV4)) {
							return m_ipAddressV4;
						}
						return "";
					default:
						return string.Empty;
				}
			}
		}

		public string Protocol {
			get {
				return m_protocol;
			}
			set {
				// A new protocol also changes which default port URL and ID hide, hence
				// SendChanged.
				if (value != m_protocol) {
					m_protocol = value;
					SendChanged();
				}
			}
		}

		public string Username {
			get {
				return m_userValue;
			}
			set {
				if (value != Username) {
					m_userValue = value;
					SendChanged();
					credentialChanged?.Invoke();
				}
			}
		}

		public string Password {
			set {
				// Wraps the plain text in a SecureString and goes through SecurePassword, so the
				// same comparison and events apply.
				SecurePassword = SecureStringTools.SecureString(value, false);
			}
		}

		public SecureString SecurePassword {
			get {
				return m_password;
			}
			set {
				// Compared by content, so assigning an equal password raises no events.
				if (!SecureStringTools.IsEqual(m_password, value)) {
					m_password = value;

					SendChanged();
					credentialChanged?.Invoke();
				}
			}
		}

		public string IpAddress {
			get {
				// For DomainName and Unknown this yields an empty string even when an address is
				// stored.
				switch (m_ipVersion) {
					case IPVersionEn.IPv4:
						return m_ipAddressV4;

					case IPVersionEn.IPv6:
						return m_ipAddressV6;

					default:
						return string.Empty;
				}
			}
			set {
				if (value != IpAddress) {
					// Reparses the text as IPv4, bracketed or bare IPv6, or a domain name, which
					// can also change IPVersion and the port.
					ParseIpDomainName(value, false);
					SendChanged();
				}
			}
		}

		public string IpAddressV4 {
			get {
				return m_ipAddressV4;
			}
			set {
				if (value != m_ipAddressV4) {
					// An Unknown version is promoted to IPv4. The change is announced only while
					// IPv4 is the active version, because otherwise Host does not show this
					// address.
					if (m_ipVersion == IPVersionEn.Unknown) {
						m_ipVersion = IPVersionEn.IPv4;
					}

					m_ipAddressV4 = value;

					if (m_ipVersion == IPVersionEn.IPv4) {
						SendChanged();
					}
				}
			}
		}

		public string IpAddressV6 {
			get {
				return m_ipAddressV6;
			}
			set {
				if (value != m_ipAddressV6) {
					m_ipAddressV6 = value;
					if (m_ipVersion == IPVersionEn.Unknown) {
						m_ipVersion = IPVersionEn.IPv6;
					}

					if (m_ipVersion == IPVersionEn.IPv6) {
						SendChanged();
					}
				}
			}
		}

		public ushort Port {
			get {
				// An unset port (0) reads as the protocol's default, e.g. 443 for "https"; an
				// unknown or null protocol gives 0.
				if (m_port == 0 && m_protocol != null) {
					if (Ports.TryGetValue(m_protocol, out var p)) {
						return p;
					}
				}

				return m_port;
			}

			set {
				var oldPort = m_port;

				m_port = value;
				if (oldPort != m_port) {
					SendChanged();
				}
			}
		}

		public string DomainName {
			get {
				return m_domainName;
			}

			set {
				if (value != m_domainName) {
					m_domainName = value;
					SendChanged();
				}
			}
		}

		public IPVersionEn IPVersion {
			get {
				return m_ipVersion;
			}
			set {
				if (value != m_ipVersion) {
					m_ipVersion = value;
					SendChanged();
				}
			}
		}

		public bool IsValidHost {
			get {
				// Checks only the address that matches IPVersion; the checks themselves are done
				// by NetUtil.
				switch (m_ipVersion) {
					case IPVersionEn.IPv4:
						return NetUtil.IsValidIpAddress(m_ipAddressV4, false, false);

					case IPVersionEn.DomainName:
					case IPVersionEn.Unknown:
						// Return valid Domain or IP if IPVersion is unknown...
						return NetUtil.IsValidDomainName(m_domainName) | NetUtil.IsValidIpAddress(IpAddress, false, false);

					case IPVersionEn.IPv6:
						return NetUtil.IsValidIpAddressV6(m_ipAddressV6);

					default:
						return false;
				}
			}
		}

		public bool IsValidIpAddressV4 {
			get {
				if (m_ipAddressV4 == null || m_ipAddressV4.Length == 0) {
					return false;
				}

				return NetUtil.IsValidIpAddress(m_ipAddressV4, false, false);
			}
		}

		public bool IsValidIpAddressV6 {
			get {
				if (m_ipAddressV6 == null || m_ipAddressV6.Length == 0) {
					return false;
				}
				return NetUtil.IsValidIpAddressV6(m_ipAddressV6);
			}
		}

		public bool IsValidDomainName {
			get {
				return NetUtil.IsValidDomainName(m_domainName);
			}
		}

		public string Suffix {
			get {
				return m_suffix;
			}

			set {
				// Clears the URL and ID caches but raises no event.
				m_suffix = value;
				m_url = null;
				m_id = null;
			}
		}

		#endregion Public Properties

		#region Public Events

		/// <summary>
		/// changed passes the old and new URL, and urlIDchanged the old and new ID.
		/// </summary>
		public event Action<string, string> changed;
		public event Action credentialChanged;
		public event Action<string, string> urlIDchanged;

		#endregion Public Events

		#region Public Methods

		public Url Clone()
		{
			// MemberwiseClone is shallow, so the clone shares the password SecureString. Clearing
			// the clone's handlers leaves the original's subscribers in place, since removing a
			// handler builds a new delegate.
			var clone = this.MemberwiseClone() as Url;
			clone.RemoveEventHandlers();
			return clone;
		}

		public const string ProtoolEnd = "://";
		public const string HTTP = "http";
		public const string HTTPS = "https";
		public const string RCPP = "rcpp";
		public const string UserSRVAdmin = "srvadmin";
		public const string UserService = "service";
		public const string UserUser = "user";
		public const string UserLive = "live";

		public static readonly string[] KnownProtocols = new[] {
			HTTP,
			HTTPS,
			RCPP
		};

		private string ComposeMaskedUrl(string protocol, ushort port, bool includeCredentials, out int passwordPos)
		{
			if (protocol == null) {
				protocol = m_protocol;
			}

			passwordPos = -1;
			var sb = new StringBuilder();
			if (!string.IsNullOrEmpty(protocol)) {
				sb.Append(protocol);
				sb.Append(ProtoolEnd);
			}

			// Credentials are written only when asked for and a username exists; a password
			// without a username is never shown.
			if (!string.IsNullOrEmpty(m_userValue) & includeCredentials) {
				sb.Append(m_userValue);
				if (m_password.Length > 0) {
					sb.Append(":");

					passwordPos = sb.Length;
					// The star count equals the password length, so the real characters can later
					// be written over them starting at passwordPos.
					sb.Append(new string('*', m_password.Length));
				}
				sb.Append('@');
			}

			sb.Append(Host);

			ushort defaultPort = 0;
			if (port == 0) {
				port = m_port;
			}

			// The null check keeps the dictionary lookup from throwing; without a protocol every
			// nonzero port is written.
			if (protocol != null) {
				Ports.TryGetValue(protocol, out defaultPort);
			}

			if (port != 0 && defaultPort != port) {
				sb.AppendFormat(":{0}", port);
			}

			if (!string.IsNullOrEmpty(m_suffix)) {
				sb.Append(m_suffix);
			}

			return sb.ToString();
		}

		public void UseUnsafe(Action<string> action)
		{
			SecureStringTools.UseUnsafe(SecureURL, action);
		}

		public void Use(Action<string> action)
		{
			SecureStringTools.Use(SecureURL, action);
		}

		/// <summary>
		/// Gives the URL as it would read under another protocol and port, without credentials.
		/// </summary>
		public string ToProtocol(string protocol, ushort port)
		{
			var passwordPos = -1;
			return ComposeMaskedUrl(protocol, port, false, out passwordPos);
		}

		public SecureString ComposeSecureUrl(string protocol, ushort port)
		{
			var passwordPos = -1;
			// This string holds stars, not the password; SecureStringTools.SetAt gets m_password,
			// the new SecureString and the start of the stars.
			var nadiaURL = ComposeMaskedUrl(protocol, port, true, out passwordPos);
			var url = SecureStringTools.SecureString(nadiaURL, false);
			if (passwordPos != -1) {
				SecureStringTools.SetAt(m_password, url, passwordPos);
			}

			return url;
		}

		private void SendChanged()
		{
			// Old values are read through the getters, so they are the cached texts when the
			// caches are filled; after clearing, the getters rebuild both from the current fields
			// for the comparison.
			var oldID = ID;
			var oldURL = URL;

			m_id = null;
			m_url = null;

			var urlChanged = oldURL == null || !oldURL.Equals(URL);
			var idChanged = oldID == null || !oldID.Equals(ID);

			// urlIDchanged is raised before changed, and changed also fires when only the ID
			// differs.
			if (idChanged) {
				urlIDchanged?.Invoke(oldID, ID);
			}

			if (urlChanged | idChanged) {
				changed?.Invoke(oldURL, URL);
			}
		}

		public bool ParseSecureUrl(SecureString url)
		{
			var success = false;
			// The plain text is handed to ParseUrl inside the callback of SecureStringTools.Use;
			// parsing runs without host validation.
			SecureStringTools.Use(url, (string s) => success = ParseUrl(s, false));

			return success;
		}

		public bool ParseUrl(string url, bool checkInvalidXmlChars, bool validate)
		{
			string s = url;
			// Any of & < > | rejects the text before parsing, so no field is touched.
			for (int i = 0; i < s.Length; i++) {
				switch (s[i]) {
				case '&':
				case '<':
				case '>':
				case '|':
					return false;
				}
			}
			return ParseUrl(url, validate);
		}

		#endregion Public Methods

		#region Public Methods

		public bool ParseUrl(string url, bool validate)
		{
			// The previous host, protocol, effective port and credential are captured so that,
			// after the reset and reparse, events fire only on a real difference.
			var oldHost = Host;
			var oldProto = Protocol;
			var oldPort = Port;
			var oldCred = Credential;

			m_protocol = null;
			m_userValue = string.Empty;
			m_password = new SecureString();
			m_ipAddressV4 = string.Empty;
			m_ipAddressV6 = string.Empty;
			m_port = 0;
			m_domainName = string.Empty;

			int pos = 0;

			var protoPos = url.IndexOf(':');
			if (protoPos >= 0) {
				if (url.Length > protoPos + 2 && url[protoPos + 1] == '/' && url[protoPos + 2] == '/') {
					m_protocol = url.Substring(0, protoPos);
					pos = protoPos + 3;
				}
			}

			var cred = url.IndexOf('@', pos);
			if (cred >= 0) {
				int passwordPos = url.IndexOf(':', pos);
				if (passwordPos > cred) {
					passwordPos = -1;
				}

				m_userValue = url.Substring(pos, (passwordPos > 0 ? passwordPos : cred) - pos);

				if (passwordPos > 0) {
					m_password = SecureStringTools.SecureString(url.Substring(passwordPos + 1, cred - passwordPos - 1), false);
				}

				pos = cred + 1;
			}

			var suffixPos = url.IndexOf('/', pos);
			if (suffixPos == -1) {
				suffixPos = url.IndexOf('?', pos);
			}

			string host = string.Empty;

			if (suffixPos <= 0) {
				if (pos == 0) {
					host = string.Copy(url);
				}
				else {
					host = url.Substring(pos);
				}
			}
			else {
				host = url.Substring(pos, suffixPos - pos);
			}

			// On failure the reset fields stay cleared and no change event is raised.
			if (!ParseIpDomainName(host, validate)) {
				return false;
			}

			if (suffixPos > 0) {
				m_suffix = url.Substring(suffixPos);
			}

			var newCred = Credential;
			var credChanged = oldCred == null ^ newCred != null;
			if (!credChanged && oldCred != null && newCred != null) {
				credChanged = oldCred.UserName != newCred.UserName || !SecureStringTools.IsEqual(oldCred.SecurePassword, newCred.SecurePassword);
			}

			// Events are raised only when host, protocol, effective port or credentials differ
			// from the snapshot.
			if (Host != oldHost || Protocol != oldProto || Port != oldPort || credChanged) {
				SendChanged();
			}
			return true;
		}

		public bool ParseIpDomainName(string domain, bool validate)
		{
			if (string.IsNullOrEmpty(domain)) {
				return false;
			}

			// The last ':' is taken as the possible port separator. onlyOneColon is true when the
			// first and last ':' differ, i.e. when there are at least two colons.
			int portPos = domain.LastIndexOf(':');

			bool onlyOneColon = !(domain.IndexOf(':') == portPos);

			var host = portPos >= 0 ? domain.Substring(0, portPos) : domain;

			if (domain[0] == '[') {
				var bracketEnd = domain.IndexOf(']');
				// If the last ':' lies inside the brackets there is no port, so "[fe80::1]" keeps
				// the whole text. For "[fe80::1]:8080" the host "[fe80::1]" is cut off first, and
				// the brackets are stripped to give fe80::1.
				if (portPos < bracketEnd) {
					host = domain;
				}

				m_ipVersion = IPVersionEn.IPv6;

				if (host.Length > 2) {
					m_ipAddressV6 = host.Substring(1, host.Length - 2);
				}
				else {
					m_ipAddressV6 = "";
				}
			}
			else {
				// Unbracketed text with two or more colons is taken whole as IPv6 and is not
				// searched for a port; otherwise a leading digit means IPv4 and anything else a
				// domain name.
				if (onlyOneColon) {
					m_ipVersion = IPVersionEn.IPv6;
					m_ipAddressV6 = domain;
				}
				else {
					if ((domain[0] >= '0') && (domain[0] <= '9')) {
						m_ipVersion = IPVersionEn.IPv4;
						m_ipAddressV4 = host;
					}
					else {
						m_ipVersion = IPVersionEn.DomainName;
						m_domainName = host;
					}
				}
			}

			// A single trailing colon is doubled, e.g. "2001:db8:" becomes "2001:db8::".
			if (!string.IsNullOrEmpty(m_ipAddressV6) && m_ipAddressV6.EndsWith(":") && !m_ipAddressV6.EndsWith("::")) {
				m_ipAddressV6 += ":";
			}

			if (m_ipVersion != IPVersionEn.IPv6 || (domain[0] == '[' && portPos > 0 && domain[portPos - 1] == ']')) {
				// A port is only read for non-IPv6 hosts or bracketed IPv6 hosts. A trailing colon
				// with nothing after it is ignored.
				if (portPos > 0 && portPos < (domain.Length - 1)) {
					try {
						// Convert.ToUInt16 throws for text that is not a number or is above 65535,
						// as in "host:70000"; the error is logged and parsing fails.
						m_port = Convert.ToUInt16(domain.Substring(portPos + 1));
					}
					catch (Exception ex) {
						CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "Url.ParsePort: " + ex.Message);
						return false;
					}
				}
			}

			// With validate set, the result is IsValidHost for the parsed IPVersion.
			if (validate) {
				return IsValidHost;
			}

			return true;
		}

		/// <summary>
		/// Brackets are dropped and - / : \ become '_', so the ID "[fe80::1]:8080" gives
		/// "fe80__1_8080". Dots become '_' only when IsValidDomainName holds.
		/// </summary>
		public string GetIdAsFileName()
		{
			StringBuilder sb = new StringBuilder();

			foreach (char current in ID) {
				switch (current) {
				case '[': //just ignore
				case ']':
					break;

				case '-':
				case '/':
				case ':':
				case '\\':
					sb.Append('_');
					break;

				case '.':
					if (IsValidDomainName) {
						sb.Append('_');
					}
					else {
						sb.Append(current);
					}
					break;
				default:
					sb.Append(current);
					break;
				}
			}
			return sb.ToString();
		}

		public byte[] GetAddressBytes()
		{
			var ipVersion = m_ipVersion;
			// A domain-name Url falls back to a stored IPv4 address, then to IPv6, so addresses
			// copied in by SyncIpAddresses can still be returned.
			if (ipVersion == IPVersionEn.DomainName) {
				if (!string.IsNullOrEmpty(m_ipAddressV4)) {
					ipVersion = IPVersionEn.IPv4;
				}
				else if (!string.IsNullOrEmpty(m_ipAddressV6)) {
					ipVersion = IPVersionEn.IPv6;
				}
			}
			switch (ipVersion) {
				case IPVersionEn.IPv4:
					// IPAddress.Parse throws on malformed text, which becomes a null result;
					// success gives 4 bytes for IPv4 and 16 for IPv6.
					try {
						var ipAddress = System.Net.IPAddress.Parse(this.IpAddressV4);
						if (ipAddress == null) {
							return null;
						}

						return ipAddress.GetAddressBytes();
					}
					catch {
						return null;
					}

				case IPVersionEn.IPv6:
					try {
						var ipAddress = System.Net.IPAddress.Parse(this.IpAddressV6);
						if (ipAddress == null) {
							return null;
						}

						return ipAddress.GetAddressBytes();
					}
					catch {
						return null;
					}

				default:
					return null;
			}
		}

		public override string ToString()
		{
			return URL;
		}

		/// <summary>
		/// A port equal to its protocol's entry is left out of URL and ID, and Port reads it when
		/// no port is set. The dictionary is static and shared by every Url.
		/// </summary>
		public static Dictionary<string, ushort> Ports = new() {
			{ HTTP, 80 },
			{ HTTPS, 443 },
			{ RCPP, 1756 }
		};

		/// <summary>
		/// Only valid addresses are copied, through the setters, so change events can fire.
		/// Afterwards an Unknown version is set from this Url's own valid addresses, IPv4 first.
		/// </summary>
		public void SyncIpAddresses(Url url, bool forceIpVersion)
		{
			if (url.IsValidIpAddressV4) {
				IpAddressV4 = url.IpAddressV4;
			}

			if (url.IsValidIpAddressV6) {
				IpAddressV6 = url.IpAddressV6;
			}

			if (forceIpVersion && url.IPVersion != IPVersionEn.Unknown) {
				IPVersion = url.IPVersion;
			}

			if (IPVersion == IPVersionEn.Unknown) {
				if (IsValidIpAddressV4) {
					IPVersion = IPVersionEn.IPv4;
				}
				else if (IsValidIpAddressV6) {
					IPVersion = IPVersionEn.IPv6;
				}
			}
		}

		public bool Equals(Url url)
		{
			// Compare complete URLs (including credentials)
			var passwordPos = -1;
			// The composed strings show the password only as stars, so they match only on its
			// length; the SecureString comparison then checks its content.
			if (url.ComposeMaskedUrl(null, 0, true, out passwordPos).Equals(this.ComposeMaskedUrl(null, 0, true, out passwordPos)) &&
				Britetec.VidosLite.ConfigManager.Utility.SecureStringTools.IsEqual(this.SecurePassword, url.SecurePassword)) {
				return true;
			}

			return false;
		}

		#endregion Public Methods

		#region Public Enums

		/// <summary>
		/// Unknown is the initial value of m_ipVersion for Urls built from text; the parameterless
		/// constructor sets IPv4 instead.
		/// </summary>
		public enum IPVersionEn
		{
			IPv4 = 0,
			IPv6 = 1,
			DomainName = 2,
			Unknown = 3
		}

		#endregion Public Enums

		#region IDisposable

		/// <summary>
		/// Caches for ID and URL; null means the next read rebuilds them.
		/// </summary>
		private string m_id;
		private string m_url;
		private string m_protocol;
		/// <summary>
		/// 0 means no explicit port, and Port then falls back to the protocol default.
		/// </summary>
		private ushort m_port;
		private string m_suffix;

		/// <summary>
		/// Removes every subscriber from each of the three events; Clone calls it on the copy.
		/// </summary>
		private void RemoveEventHandlers()
		{
			if (urlIDchanged != null) {
				foreach (var d in urlIDchanged.GetInvocationList()) {
					urlIDchanged -= (Action<string, string>)d;
				}
			}

			if (changed != null) {
				foreach (var d in changed.GetInvocationList()) {
					changed -= (Action<string, string>)d;
				}
			}

			if (credentialChanged != null) {
				foreach (var d in credentialChanged.GetInvocationList()) {
					credentialChanged -= (Action)d;
				}
			}
		}

		/// <summary>
		/// Sets the string parts to null.
		/// </summary>
		public void Dispose()
		{
			m_protocol = null;
			m_userValue = null;
			m_ipAddressV4 = null;
			m_ipAddressV6 = null;
			m_domainName = null;
			m_suffix = null;
		}

		#endregion IDisposable
	}
}
