/*
 * Reads an XML file of smart-card descriptions once and answers which PKCS#11 libraries belong to
 * a card, given its ATR. Each token element becomes a SmartCardEntry holding an ATR, an optional
 * mask and lists of minidriver and pkcs11 paths; lib elements become Pkcs11Entry objects.
 * GetPkcs11LibsByAtr strips the input ATR down to hex digits, compares it under the mask against
 * every token, and expands the %ProgramFiles% placeholder in the matched library paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml;
using System.Security;

namespace Britetec.VidosLite.ConfigManager.Controls.DynLayout.SpecialControls.Certificates
{
    // Config/crypto.xml file viewer
    // Provides path to pkcs11 dll related with given smartcard 
    public class SmartCardDB
    {
        /// <summary>
        /// This literal placeholder is searched for in library paths and replaced with real folder
        /// paths.
        /// </summary>
        private const string programFiles = @"%ProgramFiles%";

        /// <summary>
        /// Only the hex letters are listed here; decimal digits are accepted separately through
        /// Char.IsDigit.
        /// </summary>
        static char[] hexChars = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F' };
        static SmartCardDB s_instance = null;

        /// <summary>
        /// The instance is created on the first read, and later reads return the same object.
        /// </summary>
        public static SmartCardDB Instance
        {
            get
            {
                if (s_instance == null) 
                    s_instance = new SmartCardDB(Config.GetConfigFileFullName(Config.ConfigFile.Crypto));
                return s_instance;
            }
        }

        class SmartCardEntry
        {
            const string sTOKEN = "token";
            const string sATR = "atr";
            const string sATRMASK = "atrmask";
            const string sNAME = "name";
            const string sMINIDRIVER = "minidriver";
            const string sPKCS11 = "pkcs11";


            static char[] hexChars = new char[] { 'a', 'b', 'c', 'd', 'e', 'f', 'A', 'B', 'C', 'D', 'E', 'F' };

            public byte[] m_ATR = new byte[] { };
            public byte[] m_ATRMask = new byte[] { };
            /// <summary>
            /// A value holding any character other than digits or hex letters is ignored entirely.
            /// For example, "3B 8F" is rejected because of the space, and m_ATR stays empty.
            /// </summary>
            public string ATR
            {
                set
                {
                    if (!value.All(c => Char.IsDigit(c) || hexChars.Contains(c)))
                        return;
                    m_ATR = GetByteArray(value);
                }
            }
            public string ATRMask
            {
                set
                {
                    if (!value.All(c => Char.IsDigit(c) || hexChars.Contains(c)))
                        return;

                    m_ATRMask = GetByteArray(value);
                }
            }
            /// <summary>
            /// Reads the string two characters at a time, so an odd trailing character is dropped:
            /// "3B8F0" gives {0x3B, 0x8F}. Any pair that fails to parse empties the whole result.
            /// </summary>
            private byte[] GetByteArray(string hexString)
            {
                string str = hexString.ToLower();
                List<byte> arr = new List<byte>();

                for (int i = 0; i < str.Length - 1; i += 2)
                {
                    byte b = 0;
                    if (!Byte.TryParse(str.Substring(i, 2), System.Globalization.NumberStyles.HexNumber, null,out b))
                    {
                        arr.Clear();
                        break;
                    }
                    arr.Add(b);
                }
                return arr.ToArray();
            }

            public string Name = string.Empty;
            public List<string> Minidrivers = new List<string>();
            public List<string> Pkcs11 = new List<string>();

            /// <summary>
            /// A null or non-token element leaves the entry with an empty ATR, so ATRMatches never
            /// succeeds for it.
            /// </summary>
            public SmartCardEntry(XmlElement element)
            {
                if (element == null) 
                    return;
                if (element.LocalName.ToLower() != sTOKEN) 
                    return;

                if (element.HasAttribute(sATR))     
                    ATR = element.GetAttribute(sATR);
                
                if (element.HasAttribute(sATRMASK)) 
                    ATRMask = element.GetAttribute(sATRMASK);
                
                if (element.HasAttribute(sNAME)) 
                    Name = element.GetAttribute(sNAME);

                // SelectNodes with a bare name returns only direct child elements. Empty and
                // duplicate texts are skipped in both lists.
                XmlNodeList lens = element.SelectNodes(sMINIDRIVER);
                XmlNodeList pnl11s = element.SelectNodes(sPKCS11);

                foreach (object o in pnl11s)
                {
                    XmlElement el = o as XmlElement;
                    if (el == null) continue;
                    string val = el.InnerText;
                    if (string.IsNullOrEmpty(val)) continue;
                    if (Pkcs11.Contains(val)) continue;
                    Pkcs11.Add(val);
                }

                foreach (object o in lens)
                {
                    XmlElement el = o as XmlElement;
                    if (el == null) continue;
                    string val = el.InnerText;
                    if (string.IsNullOrEmpty(val)) continue;
                    if (Minidrivers.Contains(val)) continue;
                    Minidrivers.Add(val);
                }
            }

            /// <summary>
            /// An empty ATR on either side, or a length mismatch, gives no match. Bytes past the
            /// end of the mask are compared exactly. For example, with ATR 3B 8F and mask FF F0,
            /// card bytes 3B 8A match, because 0x8F &amp; 0xF0 and 0x8A &amp; 0xF0 both give 0x80.
            /// </summary>
            public bool ATRMatches(string atr)
            {
                byte[] arr = GetByteArray(atr);

                if (m_ATR.Length == 0 || arr.Length == 0)
                    return false;
                    
                if (m_ATR.Length != arr.Length)
                    return false;

                bool b = true;
                for (int i = 0; i < arr.Length; i++)
                {
                    byte l = m_ATR[i];
                    byte fromCard = arr[i];
                    if (i < m_ATRMask.Length)
                    {
                        l &= m_ATRMask[i];
                        fromCard &= m_ATRMask[i];
                    }
                    if (l != fromCard)
                    {
                        b = false;
                        break;
                    }
                }

                return b;
            }
        }


        class Pkcs11Entry
        {
            const string sNAME = "name";
            const string sLIB = "lib";
            const string sDLL = "dll";

            public string Name = string.Empty;
            public List<string> DLLs = new List<string>();

            public Pkcs11Entry(XmlElement element)
            {
                if (element == null) 
                    return;

                if (element.LocalName.ToLower() != sLIB) 
                    return;

                if (element.HasAttribute(sNAME))
                    Name = element.GetAttribute(sNAME);

                XmlNodeList dlls = element.SelectNodes(sDLL);
                foreach (object o in dlls)
                {
                    XmlElement el = o as XmlElement;
                    if (el == null) continue;
                    string val = el.InnerText;
                    if (string.IsNullOrEmpty(val)) continue;
                    if (DLLs.Contains(val)) continue;
                    DLLs.Add(val);
                }
            }
        }

        List<SmartCardEntry> SmardCards = new List<SmartCardEntry>();
        List<Pkcs11Entry> Pkcs11Libs = new List<Pkcs11Entry>();

        /// <summary>
        /// A missing file leaves both lists empty.
        /// </summary>
        private SmartCardDB(string path)
        {
            if (!File.Exists(path))
                return;

            XmlDocument doc = new XmlDocument();
            // Clearing the resolver stops the document from loading external resources.
            doc.XmlResolver = null;

            // A load error is swallowed: the document stays empty, the searches below find
            // nothing, and every lookup returns an empty list.
            try
            {
                doc.Load(path);
            }
            catch { }
                
            // ".//" finds lib and token elements at any depth.
            XmlNodeList libs = doc.SelectNodes(".//lib");
            XmlNodeList tokens = doc.SelectNodes(".//token");

            foreach (object o in tokens)
            {
                XmlElement el = o as XmlElement;
                if (el == null) continue;
                SmardCards.Add(new SmartCardEntry(el));
            }

            foreach (object o in libs)
            {
                XmlElement el = o as XmlElement;
                if (el == null) continue;
                Pkcs11Libs.Add(new Pkcs11Entry(el));
            }

        }

        public List<string> GetPkcs11LibsByAtr(string atr)
        {
            // Non-hex characters are removed before matching, so "3B 8F" and "3B:8F" both become
            // "3B8F".
            var arr = atr.Where(c => Char.IsDigit(c) || hexChars.Contains(c)).ToArray();
            string filteredATR = new string(arr);
            List<string> libs = new List<string>();
            foreach (SmartCardEntry ent in SmardCards)
            {
                if (ent.ATRMatches(filteredATR))
                    foreach (string p11lib in ent.Pkcs11)
                        if (p11lib.Contains(programFiles))
                        {
                            // Each placeholder path produces two entries, the ProgramFilesX86 one
                            // first. If both folders resolve to the same directory, the same path
                            // is added twice, and paths from several matching tokens are not
                            // de-duplicated.
                            libs.Add(p11lib.Replace(programFiles, System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86)));    // for 64-bit operation system
                            libs.Add(p11lib.Replace(programFiles, System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles)));       // for 32-bit operation system
                        }
                        else
                            libs.Add(p11lib);
            }
            return libs;
        }
    }
}
