using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Security.AccessControl;
using System.IO;
using System.Text;
using Britetec.VidosLite.ConfigManager.Logging;
using Britetec.VidosLite.ConfigManager.Utility;

namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
	/// <summary>
	/// BesSection
	/// </summary>
	public class BesSection
	{
		public string Name
		{
			get
			{
				return m_name;
			}
		}

		public ArrayList Objects
		{
			get
			{
				return m_objects;
			}
		    set => m_objects = value;
        }

		public bool ChecksumOk
		{
			get
			{
				return m_checksumOk;
			}
		}

		public int Version
		{
			get
			{
				return m_version;
			}
			set
			{
				m_version = value;
			}
		}

		/// <summary>
		/// Section header
		/// </summary>
		protected string m_name = "";

		/// <summary>
		/// List containing objects which belong to this section
		/// </summary>
		private ArrayList m_objects = new ArrayList();

		/// <summary>
		/// Flag shows wether or not the checksum was valid for this section
		/// </summary>
		private bool m_checksumOk = false;

		/// <summary>
		/// Version of the boolengine script
		/// </summary>
		private int m_version = 0;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="version">Version of the boolengine script</param>
		public BesSection(int version)
		{
			m_version = version;
		}

		/// <summary>
		/// Creates the actual bes section which implements the functions
		/// for the known section types and returns a base class if
		/// the section isn't known
		/// </summary>
		/// <param name="version">Version of the boolengine script</param>
		/// <param name="name">Name of the section</param>
		/// <returns>The bes section</returns>
		static public BesSection Create(int version, string name)
		{
			switch (name)
			{
				case	"relais":
					{
						return new BesSectionRelais(version);
					}
				case	"alarmrules":
					{
						return new BesSectionAlarmRules(version);
					}
				default:
					{
						BesSection section = new BesSection(version);
						section.m_name = name;
						return section;
					}
			}
		}


		/// <summary>
		/// Collects the source code and checksums (in case of m_version == 4)
		/// of all objects which belong to this section
		/// </summary>
		/// <returns>The source code</returns>
		public string GetSourceCode()
		{
			StringWriter res = new StringWriter();

			res.Write("//{{" + m_name + "_start\r\n");
			foreach(BesObject obj in m_objects)
			{
				switch (obj.Type)
				{
					case BesObject.BesObjectType.Keyword:
					{
						res.Write(((BesKeyword)obj).GetSourceCode());
						break;
					}
					case BesObject.BesObjectType.Assignment:
					{
						res.Write(((BesAssignment)obj).GetSourceCode());
						break;
					}
					case BesObject.BesObjectType.Statement:
					{
						res.Write(((BesStatement)obj).GetSourceCode());
						break;
					}
				}
			}
			res.Write("//}}" + m_name + "_end");
			// Versions other than 3 and 4 get neither a line break nor a checksum after the end
			// marker.
			switch (m_version)
			{
				case 3:
				{
					res.Write("\r\n");
					break;
				}
				case 4:
				{
					// The hash covers everything written so far, from the start marker through
					// "_end" inclusive, which matches the text GetHash(source, pos) hashes in
					// ValidateChecksum and UpdateChecksum, so a section written here validates
					// when read back.
					res.Write(" " + GetHash(res.ToString()) + "\r\n");
					break;
				}
			}

			return res.ToString();
		}

		/// <summary>
		/// Replaces the value of the specified parameter in this section
		/// </summary>
		/// <example>SetValue("IOModule.Relay.IO_Output_Type", "1");</example>
		/// <param name="key">The key to store the value under.</param>
		/// <param name="val">The value to store.</param>
		/// <param name="quote">Whether or not quotes should be added around val.</param>
		public void SetValue(string key, string val, bool quote = false)
		{
			// The key needs at least three dot-separated parts; the first is ignored, the second
			// names the keyword and the third the parameter, otherwise indexing throws.
			string[] list = key.Split ('.');

			BesKeyword bk = GetKeyword (list [1].ToLower());
			BesParam bp = bk.GetParam (list [2].ToLower());

			if (bp == null)
			{
				if (quote)
					bk.CreateParam (list [2], "\"" + val + "\"");
				else
					bk.CreateParam (list [2], val);
			}
			else
			{
				// We only update parameters with a value count == 1.
				// Other counts could be maintained by lists and create a bool engine error
				if (bp.Values.Count == 1)
				{
					if (quote)
						bp.Values[0] = "\"" + val + "\"";
					else
						bp.Values[0] = val;
				}
				else if (bp.Values.Count > 1)
				{
					// For other counts we set a comma separated list.
					string[] vals = val.Split (',');
					// When the number of comma-separated values differs from the current count,
					// the list is rebuilt; otherwise values are replaced in place, keeping the
					// list object.
					if (vals.Length != bp.Values.Count)
					{
						bp.Values.Clear ();
						for (int i = 0; i < vals.Length; i++)
						{
							if (quote)
								bp.Values.Add ("\"" + vals[i] + "\"");
							else
								bp.Values.Add (vals[i]);
						}
					}
					else
					{
						for (int i = 0; i < vals.Length; i++)
						{
							if (quote)
								bp.Values[i] = "\"" + vals[i] + "\"";
							else
								bp.Values[i] = vals[i];
						}
					}
				}
			}
		}

		/// <summary>
		/// Sets the value of the specified parameter in the keywords with the given index range
		/// </summary>
		/// <param name="key">The key to store the value under.</param>
		/// <param name="val">The value to store.</param>
		/// <param name="quote">Whether or not quotes should be added around val.</param>
		/// <param name="index">First keyword index.</param>
		/// <param name="count">Number of keyword indices.</param>
		public void SetValue(string key, string val, bool quote, int index, int count)
		{
			string[] list = key.Split('.');

			// Keywords missing for an index in the range are skipped; a parameter holding several
			// values is not changed here.
			for (int i = index; i < index + count; i++)
			{
				BesKeyword bk = GetKeyword(list[1].ToLower(), i);

				if (bk != null)
				{
					BesParam bp = bk.GetParam(list[2].ToLower());

					if (bp == null)
					{
						if (quote) 
							bk.CreateParam(list[2], "\"" + val + "\"");
						else
							bk.CreateParam(list[2], val);
						// After creating a missing parameter the loop goes on with the next index.
						continue;
					}
					else
					{
						// We only update parameters with a value count == 1.
						// Other counts could be maintained by lists and create a bool engine error
						if (bp.Values.Count == 1)
						{
							if (quote)
								bp.Values[0] = "\"" + val + "\"";
							else
								bp.Values[0] = val;
						}
					}
				}
			}
		}

		/// <summary>
		/// Runs the md5 hash over the source code to check if it matches
		/// the checksum.
		/// </summary>
		/// <param name="source">The source code containing the section</param>
		public void ValidateChecksum(string source)
		{
			// LastIndexOf is used so that "_end" inside an object's source doesn't cut the hashed
			// text short; everything after the last "_end" is taken as the checksum.
			int pos = source.LastIndexOf("_end");
			if (pos < 0)
			{
				m_checksumOk = false;
			}
			else
			{
				// Trim drops the separating space and the trailing line break, so "_end
				// 0a1b...\r\n" compares as just the hex digest.
				string checksum = source.Substring(pos + 4).Trim();

				string chk = GetHash(source, pos);
				m_checksumOk = (checksum == chk);
			}
		}


		/// <summary>
		/// Updates the checksum of the bes section by calculating md5 hash
		/// over the section and adding the new hash to the end of the string.
		/// </summary>
		/// <param name="source">The source containing the section</param>
		static public string UpdateChecksum(string source)
		{
			int pos = source.LastIndexOf("_end");
			if (pos < 0)
			{
				// Without an end marker the source is returned unchanged and no checksum is added.
				return source;
			}
			string hash = GetHash(source, pos);
			// Any old checksum and anything after it, including a trailing line break, is dropped;
			// the result ends with the new hash and no line break.
			return source.Substring(0, pos + 4) + " " + hash;
		}

		/// <summary>
		/// Retrieves the hash over the source (in this model the whole section)
		/// </summary>
		/// <param name="source">The entire Boolengine script or only a section</param>
		/// <param name="pos">The positon when calculating the hash for a section</param>
		/// <returns>The hash as a string</returns>
		static private string GetHash(string source, int pos = -1)
		{
            string subject;
            if (pos != -1)
            {
                // pos + 4 keeps the four characters of "_end" in the hashed text.
                subject = source.Substring(0, pos + 4);
            }
            else
            {
                subject = source;
            }

            byte[] hash = Cryptography.ComputeMD5Hash(ConvertArray.FromString(subject, false));

			// The lowercase hex digest is what ValidateChecksum compares against, so the case
			// written here must match the case stored after "_end".
			return ConvertArray.ToBinAscii(hash).ToLower();
		}

		/// <summary>
		/// Parses the [N] of the xyz[N] in a given key and returns N. If the key doesn't have a [N] part,
		/// it returns -1.
		/// </summary>
		/// <param name="key">The instance name you want to know, e.g. "IOModule[1]"</param>
		/// <returns>The index N in a string like "KeyWord[N]" or -1 if no index given like "KeyWord"</returns>
		static protected int ParseIndex(string key)
		{
			int retVal = -1;
			int begin = key.IndexOf("[");
			if (begin >= 0)
			{
				int end = key.IndexOf("]");
				try
				{
					// When "]" is missing or comes before "[", Substring or Convert throws and the
					// catch leaves the result at -1, as it does for a non-numeric index.
					string numS = key.Substring(begin + 1, end - begin - 1);
					retVal = Convert.ToInt32(numS);
				}
				catch
				{
				}
			}
			return retVal;
		}

		/// <summary>
		/// Retrieve the value to a key
		/// </summary>
		/// <example>GetValue("Relays.Relay.IO_Output_Type");</example>
		/// <param name="key">Retrieve the value to the secified key.</param>
		/// <returns>The value assigned to the key</returns>
		public string GetValue(string key)
		{
			string[] list = key.Split('.');

			BesKeyword bk = GetKeyword(list[1].ToLower());

			BesParam bp = bk.GetParam(list[2].ToLower());
			if (bp == null)
			{
				return "";
			}
			else
			{
				// If only one value is available give this value back
				if (bp.Values.Count == 1)
				{
					return bp.Values[0].ToString();
				}
				// If several parameters are available give back a comma separated list
				else if (bp.Values.Count > 1)
				{
					StringBuilder retStr = new StringBuilder();
					foreach (string val in bp.Values)
					{
						if (retStr.Length > 0)
						{
							retStr.Append(",");
						}
						retStr.Append(val);
					}
					return retStr.ToString();
				}
			}

			// Reached when the parameter exists but has no values.
			return "";
		}

		/// <summary>
		/// Retrieve the keyword which is defined by a given name, e.g. IOModule
		/// or IOModule[2].
		/// </summary>
		/// <param name="name">Name of the keyword</param>
		/// <returns>The found keyword or an empty keyword of the correct type if not found</returns>
		public BesKeyword GetKeyword(string name)
		{
			// in VIDOSLITE, the name can also contain "[N]" (N = INDEX)
			// in this case, we need to find the right Keyword (same type it different INDEX)
			// this is essential for IOModule[N]
			int index = ParseIndex(name);
			if (index >= 0)
			{
				int begin = name.IndexOf("[");
				// For "iomodule[2]" the lookup goes by name "iomodule" with index 2; the name
				// passed in is expected in lowercase since it is compared against ToLower() of
				// each object name.
				return GetKeyword(name.Substring(0, begin), index);
			}
			
			foreach(BesObject obj in Objects)
			{
				if (obj != null)
				{
					if (obj.Type == BesObject.BesObjectType.Keyword)
					{
						if (obj.Name.ToLower() == name)
						{
							return (BesKeyword)obj;
						}
					}
				}
			}

			CmLog.Log(LoggingCategory.BoolEngineScript, "BoolEngine Keyword '" + name + "' not found.");
			// Edits made through this returned keyword are lost because it is not added to
			// Objects.
			return new BesKeyword();
		}

		/// <summary>
		/// Retrieve the keyword which is defined by a given name with given index, e.g. IO Module[N]
		/// </summary>
		/// <param name="name">Name of Keyword</param>
		/// <param name="index">Index of Keyword, e.g. 1 for "IOModule[1]"</param>
		/// <returns>The keyword with * Index=N exists, an empty Keyword otherwise</returns>
		public BesKeyword GetKeyword(string name, int index)
		{
			foreach (BesObject obj in Objects)
			{
				if (obj != null)
				{
					if (obj.Type == BesObject.BesObjectType.Keyword)
					{
						if (obj.Name.ToLower() == name)
						{
							BesKeyword bKeyword = (BesKeyword)obj;
							if (bKeyword.HasIndex(index))
							{
								return (BesKeyword)obj;
							}
						}
					}
				}
			}
			// A fresh empty keyword is returned instead of null, so callers can chain GetParam
			// without a null check; changes made to it are not part of this section.
			return new BesKeyword();
		}


		/// <summary>
		/// Remove the specified parameter in this section
		/// </summary>
		/// <example>RemoveParam("IOModule.Relay.IO_Output_Type");</example>
		/// <param name="key">The key of the param to remove.</param>
		protected void RemoveParam(string key)
		{
			string[] list = key.Split ('.');
			BesKeyword bk = GetKeyword(list[1].ToLower());
			bk.RemoveParam(list[2].ToLower());
		}

		/// <summary>
		/// Retrieve a number to a keyword. The firs non-numeric character in the src string 
		/// is enough to stop decoding, i.e. if src = "MyInteger 15-*:/# foo;", MyInteger = 15
		/// </summary>
		/// <param name="src">Source string to sift through</param>
		/// <param name="keyword">Keyword we're looking for</param>
		/// <param name="retVal">Number returned</param>
		/// <returns>True if number was found</returns>
		static protected bool GetNumberFromSrc(string src, string keyword, ref int retVal)
		{
			if (src.Length == 0)
				return false;

			int start = src.IndexOf(keyword);
			if (start < 0)
				return false;

			start += keyword.Length;

			int end = start;
			// Only unsigned digits directly after the keyword are read; a space between keyword
			// and number yields false.
			for (int i = start; i < src.Length; ++i)
			{
				switch(src[i])
				{
						// numeric characters
					case '0': case '1': case '2': case '3': case '4': case '5':
					case '6': case '7': case '8': case '9':
						end++;
						break;
					default:
						i = src.Length;
						break;
				}
			}

			if (end == start)
				return false;

			// For src "MyInteger15;" and keyword "MyInteger", the digits "15" give 15.
			retVal = GuardedConvert.ToInt32(src.Substring(start, end - start));
			return true;
		}

		///
		/// Returns signed integer from a certain position
		///
		static protected int GetNumber(string src, int start)
		{
			if (src.Length == 0)
				return -1;

			if (start >= src.Length)
				return -1;

			int end = start;
			for (int i = start; i < src.Length; ++i)
			{
				switch(src[i])
				{
						// numeric characters
					case '0': case '1': case '2': case '3': case '4': case '5':
					case '6': case '7': case '8': case '9':
						end++;
						break;
					default:
						i = src.Length;
						break;
				}
			}

			// Returns -1 both when no digit is at start and for an empty or out-of-range start, so
			// -1 cannot be told apart from an error.
			if (end == start)
				return -1;

			return GuardedConvert.ToInt32(src.Substring(start, end - start));
		}

		/// <summary>
		/// Parses the code from the position index for an assignment of the format
		/// "name : value;" and adds the result to the section arraylist. If there
		/// is something directly behind the assignment (e.g. a comment or the
		/// bes section keyword tag) this is added to the arraylist too.
		/// </summary>
		/// <param name="source">Code containing the section.</param>
		/// <param name="index">Starting position (ref) to parse.</param>
		/// <returns>An Assignment object</returns>
		public BesAssignment ParseAssignment(string source, ref int index)
		{
			// <name> : <val>;
			BesAssignment asgn = new BesAssignment();
			asgn.Type = BesObject.BesObjectType.Assignment;
			int pos = source.IndexOf(':', index);
			if (pos < 0)
				return null;

			asgn.Name = source.Substring(index, pos - index).Trim();
			// Skips the colon and the single character assumed to follow it; Trim below tolerates
			// that character being something else.
			index = pos + 2;
			pos = source.IndexOf(';', index);
			if (pos < 0)
				return null;

			asgn.Value = source.Substring(index, pos - index).Trim();
			// Moves index just past the semicolon, the same as pos + 1.
			index += source.Substring(index, pos - index).Length + 1;
			Objects.Add(asgn);

			// Parse everything behind the ; until the next line break (comment or bes keyword tag)
			BesManager.ParseComment(source, ref index, asgn);
			return asgn;
		}

		/// <summary>
		/// Parses the code from the position index for an if statement "if (<expr>) then <stmnt>;"
		/// and adds the result to the section arraylist.
		/// </summary>
		/// <param name="source">Code containing the section</param>
		/// <param name="index">Starting position (ref) to parse</param>
		/// <returns>A Statement object</returns>
        public BesStatement ParseIfStatement(string source, ref int index)
		{
			// if (<expr>) then <stmnt>;
			BesStatement stmt = new BesStatement();
			stmt.Type = BesObject.BesObjectType.Statement;
			int near = source.IndexOf('(', index);
			if (near < 0)
				return null;

			stmt.Name = source.Substring(index, near - index).Trim();

			// "then" is searched from the start of the statement, so the closing parenthesis is
			// the last ')' before it, allowing nested parentheses in the expression.
			int then = source.IndexOf("then", index);
			if (then < 0)
				return null;

			int far = source.LastIndexOf(')', then);
			if (far < 0)
				return null;

            stmt.Expression = source.Substring(near + 1, far - near - 1).Trim();

			// The first ';' after the start ends the statement, so a semicolon inside the
			// expression or condition would split it wrongly.
			int full = source.IndexOf(';', index);
			if (full < 0)
				return null;

			stmt.Statement = source.Substring(then + 4, full - then - 4).Trim();
			index = full + 1;
			Objects.Add(stmt);

			// Parse everything behind the ; until the next line break (comment or bes keyword tag)
			BesManager.ParseComment(source, ref index, stmt);
			return stmt;
		}

        // SrcContainer
        
        public class SrcContainer
        {
            public HashSet<string> Definitions = new HashSet<string>();
            public HashSet<string> IfClauses = new HashSet<string>();
            public SrcContainer() { }
            
            /// <summary>
            /// HashSet has no defined enumeration order, so the order of definitions and of if
            /// clauses in the output is not guaranteed; duplicates appear once.
            /// </summary>
            public string GetCode()
            {
                var result = new StringBuilder();
                foreach (var line in Definitions)
                {
                    result.Append(line);
                }
                foreach (var clause in IfClauses)
                {
                    result.Append(clause);
                }
                return result.ToString();
            }
        }

    }
}
