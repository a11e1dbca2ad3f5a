/*
 * Parses script text into sections of keyword, assignment and if statements, keeps the lines
 * outside sections, and rebuilds the whole script with checksums. Parse walks the text and hands
 * each "//{{" block to ParseSection. ParseSection dispatches by leading word to ParseKeywordStatic
 * (with ParseParams and ParseComment) or to the section's own assignment and if parsers. Other
 * non-comment lines go into m_userLines. Version 3 scripts carry one whole-file checksum line,
 * which ValidateChecksum checks and GetSourceCode writes; in version 4 each section checks its own
 * text. Version pushes its number into the sections already parsed, and new sections are created
 * with m_version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Collections;

using Britetec.VidosLite.ConfigManager.Utility;


namespace Britetec.VidosLite.ConfigManager.BoolEngineScript
{
    public class BesManager
    {
        /// <summary>
        /// Statement names recognised by prefix at the start of a word; a match sends the text to
        /// ParseKeywordStatic. Only the yes/no answer is used, so the order of the entries does not
        /// matter.
        /// </summary>
        static string[] BesKeywords ={
                                        "Connection",
                                        "AlarmMail",
                                        "JpegPosting",
                                        "PeriodicTimer",
                                        "OperationMode",
                                        "VCAConfiguration",
                                        "ControlCode",
                                        "BicomCommand",
                                        "Timer"
                                    };

        /// <summary>
        /// Word prefixes that mark an assignment, which is then parsed by the section's
        /// ParseAssignment.
        /// </summary>
        static string[] BesAssignments ={
                                            "Relay",
                                            "TempState"
                                        };

        /// <summary>
        /// Result of the last Parse. An empty source leaves it unchanged, except in version 3,
        /// where it becomes true.
        /// </summary>
        public bool ChecksumOk { get; set; }
        int m_version;

        /// <summary>
        /// Non-blank lines found outside sections and comment lines, kept with their line breaks
        /// and written after the sections and checksum by GetSourceCode.
        /// </summary>
        internal List<string> m_userLines = new List<string>();

        /// <summary>
        /// Setting the version also updates every section in Sections, so they stay in step with
        /// the manager.
        /// </summary>
        public int Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
                foreach (BesSection section in this.Sections)
                {
                    section.Version = m_version;
                }
            }
        }

        public ArrayList Sections { get; set; } = new ArrayList();

        /// <summary>
        /// Only the field is set here, because no sections exist yet.
        /// </summary>
        public BesManager(int version)
        {
            m_version = version;
        }

        /// <summary>
        /// Scans the text once, character by character. Comment lines are skipped, a "//{{" hands
        /// control to ParseSection, and every other non-blank line is collected as a user line.
        /// Sections is not cleared here, so a second Parse adds to the sections already held.
        /// </summary>
        public void Parse(string source)
        {
            m_userLines.Clear();
            if (source.Length == 0)
            {
                if (Version == 3)
                {
                    ChecksumOk = true;
                }
                return;
            }
            // Set after a plain "//" comment; everything up to and including the next LF is
            // skipped.
            bool lineOff = false;
            for (int i = 0; i < source.Length; i++)
            {
                if (lineOff == true)
                {
                    if (source[i] == '\n')
                    {
                        lineOff = false;
                    }
                    continue;
                }

                // A "//{{" opens a section, and its four characters are skipped so that
                // ParseSection starts on the name line. Any other "//" line is ignored here,
                // including the checksum line.
                if (StartsWith2Chars(ref source, i, '/') == true)
                {
                    i += 2;
                    if (StartsWith2Chars(ref source, i, '{') == true)
                    {
                        i += 2;
                        ParseSection(ref source, ref i);
                    }
                    else
                    {
                        lineOff = true;
                    }
                    continue;
                }

                // A user line runs through its LF. Without one, it stops just before a following
                // "//{{" or at the end of the text. Example: "abc\r\n//{{" from i=0 gives
                // "abc\r\n", and i moves to the LF, so the loop's increment lands on the slash.
                int lineEnd = source.IndexOf("\n", i);
                if (lineEnd == -1)
                {
                    lineEnd = source.IndexOf("//{{", i);
                    if (lineEnd == -1)
                    {
                        lineEnd = source.Length - 1;
                    }
                    else
                    {
                        lineEnd = lineEnd - 1;
                    }
                }
                if (lineEnd != -1)
                {
                    string line = source.Substring(i, lineEnd - i + 1);
                    // Bare line breaks are dropped without moving i, so the next pass starts one
                    // character later.
                    if ((line != "\r\n") && (line != "\n"))
                    {
                        m_userLines.Add(line);
                        i = i + (line.Length - 1);
                    }
                }
            }

            // The checksum is checked against the text as read, not against regenerated text.
            ValidateChecksum(source);
        }

        /// <summary>
        /// Parses one section whose "//{{" marker ends just before index. Returns null when the
        /// name line has no line break or no "_start"; in the second case index has already moved
        /// past the name line.
        /// </summary>
        public static BesSection ParseSection(ref string source, ref int index, int version)
        {
            int endOfLine = -1;
            ParseEndOfLine(source, index, ref endOfLine);

            if (endOfLine < 0)
            {
                return null;
            }

            // start points back at the "//{{" marker, so the version 4 checksum also covers the
            // marker line.
            var start = index - 4;
            if (start < 0)
            {
                start = 0;
            }
            int end = start;
            // The first line, without its line break, holds the section name followed by "_start".
            // For "Main_start" the section is created with "Main".
            string line = source.Substring(index, endOfLine - index);
            index = index + line.Length;
            endOfLine = line.IndexOf("_start");

            if (endOfLine < 0)
            {
                return null;
            }

            var section = BesSection.Create(version, line.Substring(0, endOfLine));
            // comment records that a "//" was seen earlier on the current line, so the next
            // statement is stored as commented out. skipEnd is the version 4 state after the end
            // marker.
            bool comment = false;
            bool skipEnd = false;
            while (index < source.Length)
            {
                // In version 4 the rest of the end line is scanned. A line break ends the section
                // there. A '/' ends it just before the slash and steps index back, so the caller's
                // increment lands on the slash and a "//{{" on the same line can open the next
                // section. Any other character moves end past itself.
                if (skipEnd == true)
                {
                    switch (source[index])
                    {
                        case '\r':
                        case '\n':
                            end = index;
                            goto out_of_while;
                        
                        case '/':
                            index = index - 1;
                            end = index;
                            goto out_of_while;

                        default:
                            end = index + 1;
                            break;
                    }
                    goto next;
                }

                // A line break clears the commented-out state, so a "//" applies only to
                // statements on the same line.
                if ((source[index] == '\n') || (source[index] == '\r'))
                {
                    comment = false;
                }
                switch (source[index])
                {
                    case ' ':
                    case '\t':
                    case '\n':
                    case '\r':
                        goto next;
                    default:
                        break;
                }

                // A statement is recognised only at the start of a word, so "xRelay" is not taken
                // for Relay.
                bool wordStart = (index == 0) || !(char.IsLetterOrDigit(source[index - 1]) || (source[index - 1] == '_'));
                if ((wordStart == true) && (IsKeyword(source.Substring(index)) == true))
                {
                    var keyword = ParseKeywordStatic(ref source, ref index, ref section);
                    if ((comment == true) && (keyword != null))
                    {
                        keyword.IsComment = true;
                    }
                    comment = false;
                }
                else if ((wordStart == true) && (IsAssignment(source.Substring(index)) == true))
                {
                    var assign = section.ParseAssignment(source, ref index);
                    if ((comment == true)&&(assign!=null))
                    {
                        assign.IsComment = true;
                    }
                    comment = false;
                }
                else if((wordStart == true) && (source.Substring(index).StartsWith("if")==true))
                {
                    var stat = section.ParseIfStatement(source, ref index);
                    if ((comment == true) && (stat != null))
                    {
                        stat.IsComment = true;
                    }
                    comment = false;
                }
                else if (StartsWith2Chars(ref source, index, '/') == true)
                {
                    // A "//}}" is the end marker. index jumps past the next "_end", or four
                    // characters ahead when none is found. Version 3 stops here; version 4 goes on
                    // reading the rest of the line so it is included in the text checked by the
                    // section checksum.
                    if (StartsWith2Chars(ref source, index + 2, '}') == true)
                    {
                        endOfLine = source.IndexOf("_end", index);
                        if (endOfLine > 0)
                        {
                            index = endOfLine + 4;
                        }
                        else
                        {
                            index = index + 4;
                        }

                        end = index;
                        if (version == 4)
                        {
                            skipEnd = true;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                    // Any other "//" comments out the statement that follows on this line; this
                    // step plus the shared increment skips both slashes.
                    comment = true;
                    index = index + 1;
                }
            // Characters that start no statement and no "//" are passed over one at a time.
            next:
                index = index + 1;
            }

        // Version 4 sections check their own checksum over the text from the "//{{" marker to end.
        // Version 3 relies on the whole-file check in Parse.
        out_of_while:

            if (version == 4)
            {
                section.ValidateChecksum(source.Substring(start, end - start));
            }
            return section;
        }

        /// <summary>
        /// Instance form: parses with the manager's version and records each non-null section in
        /// Sections.
        /// </summary>
        public BesSection ParseSection(ref string source, ref int index)
        {
            var section = ParseSection(ref source, ref index, m_version);
            if (section != null)
            {
                this.Sections.Add(section);
            }
            return section;
        }

        /// <summary>
        /// Reads "Name InstName:={params};" and adds the keyword to the section. Name ends at the
        /// next space, InstName ends at the next ':', and parameters start after the next '{'. A
        /// missing delimiter returns null with nothing added. An empty source, an index past the
        /// end or a null section returns an unnamed keyword that is not added. Example: "Connection
        /// con1:={Src(1,2)}; // cam" gives Name "Connection", InstName "con1", Src with "1" and
        /// "2", and Comment " cam".
        /// </summary>
        public static BesKeyword ParseKeywordStatic(ref string source, ref int index, ref BesSection besSection)
        {
            BesKeyword keyword = new BesKeyword();
            keyword.Type = BesObject.BesObjectType.Keyword;

            if ((string.IsNullOrEmpty(source) == true) ||
                (index >= source.Length) ||
                (besSection == null))
            {
                return keyword;
            }

            int instLength = source.IndexOf(' ', index);
            if (instLength < 0)
            {
                return null;
            }
            keyword.Name = source.Substring(index, instLength - index).Trim();
            index = instLength + 1;

            instLength = source.IndexOf(':', index);
            if (instLength < 0)
            {
                return null;
            }

            keyword.InstName = source.Substring(index, instLength - index).Trim();
            index = instLength + 1;

            instLength = source.IndexOf('{', index);
            if (instLength < 0)
            {
                return null;
            }
            index = instLength + 1;

            ParseParams(ref source, ref index, keyword.Params);
            besSection.Objects.Add(keyword);

            // ParseParams stops on the ';', so this steps past it before the trailing comment is
            // read.
            index = index + 1;

            ParseComment(source, ref index, keyword);
            return keyword;
        }

        /// <summary>
        /// Instance wrapper over ParseKeywordStatic.
        /// </summary>
        public BesKeyword ParseKeyword(ref string source, ref int index, ref BesSection besSection)
        {            
            return ParseKeywordStatic(ref source, ref index, ref besSection);
        }

        /// <summary>
        /// Reads parameters of the form name(v1,v2,...) until the '}' and the ';' after it, leaving
        /// index on the ';' or at the end of the text. Whitespace outside quotes is dropped. Inside
        /// quotes everything is kept in the value, including commas, parentheses and the quote
        /// marks themselves. Example: Src(1, 2)Dst("a b")} gives Src with "1" and "2", and Dst with
        /// "\"a b\"".
        /// </summary>
        static private void ParseParams(ref string source, ref int index, ArrayList _params)
        {
            bool readFirstParamChar = true;
            string firstParamChars = "";
            string paramValue = "";
            bool inString = false;
            BesParam param = null;
            bool lastCharIsEnd = false;

            while (index < source.Length)
            {
                // After the closing '}', everything up to the ';' is skipped.
                if (lastCharIsEnd == true)
                {
                    if (source[index] == ';')
                    {
                        return;
                    }
                    goto next;
                }

                if (source[index] == '"')
                {
                    inString = !inString;
                }
                if (inString == false)
                {
                    if ((source[index] == '\n') || (source[index] == '\r') || (source[index] == ' ') || (source[index] == '\t'))
                    {
                        goto next;
                    }
                    if (source[index] == '}')
                    {
                        lastCharIsEnd = true;
                    }
                }

                // Before '(' the characters build the parameter name; the '(' starts a new
                // parameter with an empty value.
                if (readFirstParamChar == true)
                {
                    if (source[index] == '(')
                    {
                        param = new BesParam();
                        param.Name = firstParamChars;
                        firstParamChars = "";

                        readFirstParamChar = false;
                        paramValue = "";
                    }
                    else
                    {
                        firstParamChars = firstParamChars + source[index];
                    }
                }
                else
                {
                    if (inString == true)
                    {
                        paramValue = paramValue + source[index];
                    }
                    else
                    {
                        if (source[index] == ')')
                        {
                            param.Values.Add(paramValue);
                            _params.Add(param);
                            readFirstParamChar = true;
                        }
                        else if (source[index] == ',')
                        {
                            param.Values.Add(paramValue);
                            paramValue = "";
                        }
                        else
                        {
                            paramValue = paramValue + source[index];
                        }
                    }
                }
            next:
                index = index + 1;
            }
        }

        /// <summary>
        /// Takes the text after the first "//" between index and the line end, without the slashes,
        /// as the object's comment. Nothing is set when no line end follows. For " // cam\r\n" the
        /// comment is " cam", which GetCommentSrcCode writes back as " // cam".
        /// </summary>
        static public void ParseComment(string source, ref int index, BesObject besObject)
        {
            if (besObject == null)
            {
                return;
            }

            int endOfLine = -1;
            ParseEndOfLine(source, index, ref endOfLine);

            if (endOfLine >= 0)
            {

                string data = source.Substring(index, endOfLine - index);
                if (data.Length > 0)
                {
                    int commentStart = data.IndexOf("//");
                    if (commentStart >= 0)
                    {
                        commentStart += index;
                        besObject.Comment = source.Substring(commentStart + 2, endOfLine - commentStart - 2);
                    }
                }
            }
        }

        /// <summary>
        /// Sets ret to the position of the first CRLF after start. If no CRLF follows at all, it
        /// uses the first LF instead; otherwise ret is -1. A start past the end also gives -1.
        /// </summary>
        static private void ParseEndOfLine(string source, int start, ref int ret)
        {
            ret = -1;

            if (start > source.Length)
            {
                return;
            }

            int endOfLine = source.IndexOf("\r\n", start);
            if (endOfLine >= 0)
            {
                ret = endOfLine;
                return;
            }

            endOfLine = source.IndexOf('\n', start);
            if (endOfLine >= 0)
            {
                ret = endOfLine;
            }
        }

        /// <summary>
        /// Rebuilds the script in this order: the version 3 header, each section's text, the
        /// version 3 checksum line, then the stored user lines. Version 4 leaves out sections with
        /// no objects.
        /// </summary>
        public string GetSourceCode()
        {
            StringBuilder sb = new StringBuilder();

            if (m_version == 3)
            {
                sb.AppendLine("//autogenerated script");
            }

            foreach (BesSection section in Sections)
            {
                if ((m_version == 4) && (section.Objects.Count == 0))
                {
                    continue;
                }
                sb.Append(section.GetSourceCode());
            }
            if (m_version == 3)
            {
                // The hash leaves out the last two characters. When the section text ends in
                // "_end" followed by CRLF, it therefore covers the same span ValidateChecksum
                // hashes, up to and including the last "_end".
                string checkSum = ConvertArray.ToBinAscii(Cryptography.ComputeMD5Hash(ConvertArray.FromString(sb.ToString().Substring(0, sb.Length - 2), false)));
                sb.Append("//checksum " + checkSum.ToLower());
            }

            // User lines follow the checksum on a new line. Lines that already end in CRLF do not
            // get a second one.
            if (m_userLines.Count > 0)
            {
                sb.Append("\r\n");
                foreach (string line in m_userLines)
                {
                    if (line.EndsWith("\r\n") == true)
                    {
                        sb.Append(line);
                    }
                    else
                    {
                        sb.AppendLine(line);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Compares with StartsWith against the rest of the source; the word-start check is made by
        /// the caller.
        /// </summary>
        static private bool IsKeyword(string src)
        {
            for (int i = 0; i < BesKeywords.Length; i++)
            {
                if (src.StartsWith(BesKeywords[i]) == true)
                {
                    return true;
                }
            }
            return false;
        }
        static private bool IsAssignment(string src)
        {
            for (int i = 0; i < BesAssignments.Length; i++)
            {
                if (src.StartsWith(BesAssignments[i]) == true)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Version 4 is always accepted here, because sections check themselves. Otherwise the text
        /// from the start through the last "_end" is hashed and compared, as lower-case hex, with
        /// the stored hash. A missing "checksum" or "_end" fails the check.
        /// </summary>
        private void ValidateChecksum(string source)
        {
            if (this.Version == 4)
            {
                this.ChecksumOk = true;
                return;
            }

            if (source.Length == 0)
            {
                this.ChecksumOk = true;
                return;
            }

            int index;

            index = source.LastIndexOf("checksum");
            if (index < 0)
            {               
                this.ChecksumOk = false;                
                return;
            }
            // The rest of the line after the last "checksum" is taken as the stored hash, trimmed.
            int hashEnd = source.IndexOf('\n', index);
            string read_hash_str = (hashEnd < 0 ? source.Substring(index + 8) : source.Substring(index + 8, hashEnd - index - 8)).Trim();

            index = source.LastIndexOf("_end");
            if (index < 0)
            {
                this.ChecksumOk = false;
                return;
            }


            string calculated_hash_str = ConvertArray.ToBinAscii(Cryptography.ComputeMD5Hash(ConvertArray.FromString(source.Substring(0, index+4), false))).ToLower();
            // The comparison is case-sensitive, so a stored hash written in upper case does not
            // match.
            if (read_hash_str != calculated_hash_str)
            {
                this.ChecksumOk = false;                
                return;
            }
            this.ChecksumOk = true;            
        }

        /// <summary>
        /// Recomputes the version 3 hash for edited text. Everything after the last "_end" is
        /// replaced by a CRLF and a new "//checksum" line, including the old checksum line and any
        /// user lines. Without "checksum" or "_end", the text is returned unchanged.
        /// </summary>
        public static string UpdateChecksum(string source)
        {
            int index;

            index = source.LastIndexOf("checksum");
            if (index < 0)
            {
                return source;
            }

            index = source.LastIndexOf("_end");
            if (index < 0)
            {
                return source;
            }
            string calculated_hash_str = ConvertArray.ToBinAscii(Cryptography.ComputeMD5Hash(ConvertArray.FromString(source.Substring(0, index + 4), false))).ToLower();

            return source.Substring(0, index+4) + "\r\n//checksum " + calculated_hash_str.ToLower();
        }

        /// <summary>
        /// True only when the characters at index and index+1 both equal c; running past the end
        /// gives false.
        /// </summary>
        static private bool StartsWith2Chars(ref string source, int index, char c)
        {
            if (index >= source.Length)
            {
                return false;
            }
            int i = index;
            if (source[i] != c) { return false; }
            i++;
            if (i >= source.Length)
            {
                return false;
            }
            if (source[i] != c) { return false; }
            return true;
        }
    }
}
