/*
 * Holds three uint bitmasks R, W and C, where bit n belongs to group n. It also holds PermParsed,
 * which records whether a value came from the one-number form (R) or the three-number form.
 * CreatePrivileges parses the stored text, and GetString writes it back in the same form. Get, Set
 * and the Equal methods test, change and compare single group bits.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.SystemConfig
{
	public class SCPrivileges : IDisposable
	{
		public enum PermParsedEn{None, R, W, C, All};
		
		private uint m_r = 0;
		private uint m_w = 0;
		private uint m_c = 0;
		
		/// <summary>
		/// Defaults to All, so a new object writes all three masks in GetString.
		/// </summary>
		private PermParsedEn m_permParsed = PermParsedEn.All;
		
		public uint R { get { return m_r; } set{ m_r = value; } }
		public uint W { get { return m_w; } set{ m_w = value; } }
		public uint C { get { return m_c; } set{ m_c = value; } }
		public PermParsedEn PermParsed { get { return m_permParsed; } set { m_permParsed = value; } }
		
		public SCPrivileges()
		{
		}
		
		public SCPrivileges(SCPrivileges scPrivileges)
		{
			if(scPrivileges == null) return;
			m_r = scPrivileges.R;
			m_w = scPrivileges.W;
			m_c = scPrivileges.C;
			m_permParsed = scPrivileges.PermParsed;
		}
		
		public SCPrivileges(uint r, uint w, uint c)
		{
			m_r = r;
			m_w = w;
			m_c = c;
		}
		
		/// <summary>
		/// Only the mask named by permParsed receives perm; None stores nothing but is still
		/// recorded.
		/// </summary>
		public SCPrivileges(uint perm, PermParsedEn permParsed)
		{
			switch (permParsed) 
			{
				case PermParsedEn.R: 
					m_r = perm;
					break;
				case PermParsedEn.W: 
					m_w = perm;
					break;
				case PermParsedEn.C: 
					m_c = perm;
					break;
				case PermParsedEn.All:
					m_r = perm;
					m_w = perm;
					m_c = perm;
					break;
				default:
				break;
			}
			
			m_permParsed = permParsed;
		}
		
		public static SCPrivileges CreatePrivileges(string priv)
		{
			SCPrivileges scPrivileges = null;
			if (priv == null || priv.Length == 0)
				return scPrivileges;

			string[] tempPrivList = priv.Split(',');

			// "1,2,3" gives R=1, W=2, C=3 and All. The three parts are converted without a catch,
			// so a non-numeric part throws to the caller.
			if (tempPrivList.Length == 3)
			{
				scPrivileges = new SCPrivileges();
				scPrivileges.R = Convert.ToUInt32(tempPrivList[0]);
				scPrivileges.W = Convert.ToUInt32(tempPrivList[1]);
				scPrivileges.C = Convert.ToUInt32(tempPrivList[2]);
				scPrivileges.PermParsed = PermParsedEn.All;
			}
			else
			{
				//Old System, only one uint
				uint permUint = 0;
				try
				{
					// The whole text is converted as one number. "5" gives R=5, W=C=0 and
					// PermParsed R, while "1,2" or "abc" throws, the exception is swallowed, and
					// null is returned.
					permUint = Convert.ToUInt32(priv);
					scPrivileges = new SCPrivileges();
					scPrivileges.R = permUint;
					scPrivileges.PermParsed = PermParsedEn.R;
				}
				catch
				{
				}
			}
			return scPrivileges;
		}
		
		
		public string GetString()
		{
			// The R form writes only the R mask, so a value read from one number is saved back as
			// one number.
			switch (m_permParsed) 
			{
				case PermParsedEn.R:
					return m_r.ToString();

				default:
					return m_r.ToString() + "," + m_w.ToString() + "," + m_c.ToString();
			}
		}
		
		public string GetStringR()
		{
			return m_r.ToString();
		}
		
		public bool Get(uint group, char priv)
		{
			// Group 2 gives mask 4. C# uses only the low five bits of an int shift count, so group
			// 32 tests the same bit as group 0.
			uint gr = (uint)1 << (int)group;
			
			switch (priv) 
			{
				case 'R': 
					return ((m_r & gr) == gr);
				case 'W': 
					return ((m_w & gr) == gr);
				case 'C': 
					return ((m_c & gr) == gr);
			}
			
			return false;
		}
		
		public void Set(uint group, bool on, bool r, bool w, bool c)
		{
			uint gr = (uint)1 << (int)group;
			if(on == false)
			{
				// Clearing uses the inverted mask: with group 2, m_r & ~4 drops bit 2 and keeps
				// the rest.
				gr = ~gr;
			}
			
			if(r)
			{
				if(on) m_r = m_r | gr;
				else m_r = m_r & gr;
			}
			
			if(w)
			{
				if(on) m_w = m_w | gr;
				else m_w = m_w & gr;
			}
			
			if(c)
			{
				if(on) m_c = m_c | gr;
				else m_c = m_c & gr;
			}
		}

		public void Clear()
		{
			this.R = 0;
			this.W = 0;
			this.C = 0;
		}

		/// <summary>
		/// Compares the three masks only; PermParsed is ignored.
		/// </summary>
		public bool Equals(SCPrivileges priv)
		{
			if (this.R != priv.R)
				return false;
			if (this.W != priv.W)
				return false;
			if (this.C != priv.C)
				return false;

			return true;
		}

		public static bool Equal(SCPrivileges priv1, SCPrivileges priv2)
		{
			if (priv1.R != priv2.R)
				return false;
			if (priv1.W != priv2.W)
				return false;
			if (priv1.C != priv2.C)
				return false;

			return true;
		}

		public static bool Equal(SCPrivileges priv1, SCPrivileges priv2, uint group)
		{
			// Only the bit of one group is compared; other groups may differ.
			uint gr = (uint)1 << (int)group;
			if ((priv1.R & gr) != (priv2.R & gr))
				return false;
			if ((priv1.W & gr) != (priv2.W & gr))
				return false;
			if ((priv1.C & gr) != (priv2.C & gr))
				return false;

			return true;
		}

		#region IDisposable Members

		public void Dispose()
		{
		}

		#endregion
	}
}
