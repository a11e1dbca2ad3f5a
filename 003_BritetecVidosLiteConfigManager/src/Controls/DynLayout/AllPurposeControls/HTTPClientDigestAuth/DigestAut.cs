/*
 * Builds the value of an HTTP Digest Authorization header from a server challenge, the request
 * method and URI, and the user's credentials. TryGetResponse pulls the quoted challenge parameters
 * out with Get, takes a client nonce and nonce count from ClientNounce, and hashes the parts with
 * MD5. The nonce counter state is static, so every call in the process shares it.
 */
using System;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.AllPurposeControls.HTTPClientDigestAuth
{
	public class DigestAut
	{
		private static readonly string s_realm = "realm";
		private static readonly string s_nonce = "nonce";
		private static readonly string s_qop = "qop";
		private static readonly string s_uri = "uri";
		private static readonly string s_opaque = "opaque";
		private static readonly string s_algorithm = "algorithm";

		private static int s_clientNonce = -1;
		private static int s_opaqueNonceStart = -1;
		private static int s_nonceCount = 1;

		/// <summary>
		/// On the first call it seeds the counter from a random value in the range 1000 to
		/// int.MaxValue - 1001. Each call then advances the counter by one and returns it as the
		/// cnonce. nc is raised only when the counter comes back round to that starting value.
		/// </summary>
		private static string ClientNounce(out int nc)
		{
			if (s_opaqueNonceStart == -1)
			{
				var bytes = new byte[4];
				using (var rng = RandomNumberGenerator.Create())
				{
					rng.GetBytes(bytes);
				}
				s_clientNonce = s_opaqueNonceStart = 1000 + (int)(BitConverter.ToUInt32(bytes, 0) % (uint)(int.MaxValue - 1000));
			}

			s_clientNonce++;
			if (s_clientNonce == s_opaqueNonceStart)
			{
				s_nonceCount++;
			}

			nc = s_nonceCount;

			return s_clientNonce.ToString();

		}
		/// <summary>
		/// Returns false and an empty response when the challenge offers no "auth" qop or names an
		/// algorithm other than MD5. A missing algorithm counts as MD5.
		/// </summary>
		public static bool TryGetResponse(string header, string requestUri, string method, string username, SecureString password, out string response)
		{
			response = string.Empty;

			// parse header
			string realm = Get(s_realm, header);
			string nonce = Get(s_nonce, header);
			string qop = Get(s_qop, header);
			string uri = Get(s_uri, header);
			string algorithm = Get(s_algorithm, header);
			string opaque = Get(s_opaque, header);

			if (string.IsNullOrEmpty(algorithm))
			{
				algorithm = "MD5";
			}

			if (uri == null)
				uri = requestUri;

			if (qop == null || qop.Split(',').Any(q => q.Trim().Equals("auth")) == false)
			{
				return false;
			}
			qop = "auth";

			if (algorithm.Equals("MD5") == false)
			{
				return false;
			}

			int nc = 0;
			string cNonce = ClientNounce(out nc);

			string hash = "";
			// The response hash is MD5(A1:nonce:nc:cnonce:qop:A2), with nc padded to eight digits,
			// so 1 becomes 00000001. The header text repeats that same padding.
			SecureStringTools.Use(password, pass => {

				// step 1
				var A1 = MD5(string.Format("{0}:{1}:{2}", username, realm, pass));

				// step 2
				var A2 = MD5(string.Format("{0}:{1}", method, uri));

				// step 3
				hash = MD5(string.Format("{0}:{1}:{2:00000000}:{3}:{4}:{5}", A1, nonce, nc, cNonce, qop, A2));
			});

			var sb = new StringBuilder();			
			sb.AppendFormat("Digest username=\"{0}\", realm=\"{1}\", nonce=\"{2}\", uri=\"{3}\", algorithm=MD5, response=\"{4}\", qop={5}, nc={6:00000000}, cnonce=\"{7}\"", username, realm, nonce, uri, hash, qop, nc, cNonce);

			if(!string.IsNullOrEmpty(opaque))
			{
				sb.AppendFormat(", {0}=\"{1}\"", s_opaque, opaque);
			}

			response = sb.ToString();

			return true;
		}

		private static string Get(string item, string header)
		{
			// Returns the first quoted value for the item, or null when none is present.
			var r = new Regex(item + "=\"([^\"]*)\"");
			var m = r.Match(header);
			if (!m.Success)
			{
				return null;
			}

			return m.Groups[1].Value;
		}

		private static string MD5(string input)
		{
			// Use input string to calculate MD5 hash
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				// Encodes as ASCII and writes the hash as 32 lowercase hex digits.
				byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
				byte[] hashBytes = md5.ComputeHash(inputBytes);

				// Convert the byte array to hexadecimal string
				StringBuilder sb = new StringBuilder();
				for (int i = 0; i < hashBytes.Length; i++)
				{
					sb.Append(hashBytes[i].ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
