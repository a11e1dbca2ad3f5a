/*
 * Static helpers for common text tasks: filtering characters and extracting tokens, counting and
 * measuring lines, padding numbers and formatting them as hex, greedy word wrapping by pixel width
 * measured with a GDI+ Graphics and Font, light XML and RTF escaping, unique name generation, and
 * splitting or parsing delimited values. The methods stand alone apart from a few internal reuses:
 * ToString(int, ...) pads through Insert, IsEmptyOrBlank relies on CountChar, and
 * ConvertToXML(string) escapes through its char overload. WordWrapL runs the same loop as
 * WordWrap. Null handling differs from method to method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Drawing;
using System.Net;
using System.Collections;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	public class StringTools
	{
        /// <summary>
        /// Drops every character of val that appears anywhere in chars, so ("a-b_c", "-_") gives
        /// "abc". Null or empty input on either side returns val unchanged.
        /// </summary>
        public static string KillChars( string val, string chars )
        {
            if ( val == null || val.Length == 0 || chars == null || chars.Length == 0)
                return val;

            char[] charArr = chars.ToCharArray();

            StringBuilder strB = new StringBuilder();
            bool charFound = false;
            for ( int i = 0; i < val.Length; i++ )
            {
				for ( int j = 0; j < charArr.Length; j++)
                {
                    if ( val[i] == charArr[j])
                    {
                        charFound = true;
                        break;
                    }
                }

                if ( !charFound )
                    strB.Append( val[i] );

                // The flag is reset for each character so one match does not suppress the
                // following ones.
                charFound = false;
            }

            return strB.ToString();
        }

		/// <summary>
		/// Returns everything after the first separator, so ("a.b.c", '.') gives "b.c". It returns
		/// val unchanged when the separator is absent and "" when the separator is the last
		/// character.
		/// </summary>
		public static string RemoveFirstToken( string val, char separator )
        {
            int startIndex = val.IndexOf( separator );
            if ( startIndex >= 0 )
                return val.Substring( startIndex + 1 );
            return val; 
        }

		/// <summary>
		/// Removes at most one leading occurrence. StartsWith(string) compares using the current
		/// culture.
		/// </summary>
		public static string TrimPrefix( string val, string prefix )
        {
            if ( val.StartsWith( prefix ) )
                return val.Substring( prefix.Length );
			return val;
        }

		/// <summary>
		/// "\r" is searched first, so both "\r\n" and a lone "\r" end the line: "ab\r\ncd" gives
		/// "ab". Null or empty input gives "".
		/// </summary>
		public static string GetFirstLine( string text )
        {
            if (string.IsNullOrEmpty(text))
                return "";

			int index = text.IndexOf("\r");
            if (index >= 0)
                return text.Substring(0, index);

			index = text.IndexOf("\n");
            if (index >= 0)
                return text.Substring(0, index);

			return text;
        }

		/// <summary>
		/// Every character that is not a letter, digit or '.' becomes '_', so "a b-c.d" gives
		/// "a_b_c.d". The char array is only allocated on the first replacement, and input needing
		/// no change is returned as the same instance.
		/// </summary>
		public static string ToXMLID( string input )
        {
            if (string.IsNullOrEmpty(input))
                return "";

            char[] chars = null;
            for ( int i = 0; i < input.Length; i++ )
            {
                if ( !char.IsLetterOrDigit( input[i] ) && input[i] != '.' )
                {
                    if ( chars == null )
                        chars = input.ToCharArray();

                    chars[i] = '_';
                }
            }

            if ( chars == null )
                return input;

            return new string( chars );
        }

		/// <summary>
		/// Counts '\n' characters and adds one for trailing text after the last one. So "a\nb"
		/// gives 2, "a\n" gives 1 and "\n\n" gives 2; '\r' counts as ordinary text.
		/// </summary>
		public static int LineCount( string text )
        {
			if (text == null || text.Length == 0)
                return 0;

            int linesCount = 0;
            int charPerLine = 0;

			for (int i = 0; i < text.Length; i++)
            {
                if ( text[i] == '\n' )
                {
                    linesCount++;
                    charPerLine = 0;
                }
                else
                    charPerLine++;
            }

            if ( charPerLine > 0 )
                linesCount++;

			return linesCount;
        }

        /// <summary>
        /// Line lengths are measured between '\n' characters, and '\r' counts as a character, so
        /// "ab\r\nc" gives 3.
        /// </summary>
        public static int MaxLineLength( string text )
        {
            if (text == null || text.Length == 0)
                return 0;

            int maxLen = 0;
            int charPerLine = 0;

            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\n')
                {
                    if (maxLen < charPerLine)
                        maxLen = charPerLine;

                    charPerLine = 0;
                }
                else
                    charPerLine++;
            }

            if (maxLen < charPerLine)
                maxLen = charPerLine;

            return maxLen;
        }


        public enum AlignEn
        {
            Left,
            Right,
            Center
        }
        /// <summary>
        /// Left puts the fill after the number, Right puts it before, and Center puts the larger
        /// half after. For example, (7, 4, '0', Right) gives "0007" and (7, 4, '*', Center) gives
        /// "*7**". The minus sign of a negative value counts toward the length.
        /// </summary>
        public static string ToString( int val, int digits, char c, AlignEn align )
        {
            string valStr = val.ToString();
            int charCountDiff = digits - valStr.Length;
            if ( charCountDiff > 0 )
            {
                switch ( align )
                {
                    case AlignEn.Left:
                        return Insert( valStr, valStr.Length, c.ToString(), charCountDiff );
                    case AlignEn.Right:
                        return Insert( valStr, 0, c.ToString(), charCountDiff );
                    case AlignEn.Center:
                        return Insert( Insert( valStr, valStr.Length, c.ToString(), charCountDiff - charCountDiff / 2 ), 0, c.ToString(), charCountDiff / 2 );
                }
            }
            else if ( charCountDiff == 0 )
                return valStr;

			// Reached when the text is too long, so only the rightmost digits are kept.
			return valStr.Substring( valStr.Length - digits, digits );
        }

		/// <summary>
		/// Byte arrays always print as uppercase hex pairs separated by spaces, such as "01 AB", or
		/// as "Byte[] len=n", whatever valueBaseDecimal says. Other values print in decimal when
		/// valueBaseDecimal is set. Otherwise they get a hex minimum width by type: 2 digits for
		/// byte and sbyte, 4 for 16-bit, 8 for 32- and 64-bit. So (short)10 gives "0x000A" and -1
		/// gives "0xFFFFFFFF". Any other type uses ToString.
		/// </summary>
		public static string ToString( object val, bool valueBaseDecimal, bool printArrayContent )
        {
			if ( val == null )
                return "";

            if ( val.GetType() == typeof( byte[] ) )
            {
				byte[] valArr = (byte[])val;
				if ( printArrayContent )
                {
                    StringBuilder strBld = new StringBuilder();
                    if ( valArr != null )
                    {
						for ( int i = 0; i < valArr.Length; i++ )
                        {
                            if ( i == 0 )
                                strBld.Append( string.Format( "{0:X2}", valArr[i] ) );
                            else
                                strBld.Append( string.Format( " {0:X2}", valArr[i] ) );
                        }
                    }
                    return strBld.ToString();
                }
                else
                {
					int len = 0;
					if ( valArr != null )
						len = valArr.Length;
					return "Byte[] len=" + len.ToString();
                }
            }
            else if ( valueBaseDecimal )
                return val.ToString();
            else if ( val.GetType() == typeof(byte) || val.GetType() == typeof(sbyte) )
                return string.Format( "0x{0:X2}", val );
            else if ( val.GetType() == typeof(UInt16) || val.GetType() == typeof(Int16) || val.GetType() == typeof(ushort) )
                return string.Format( "0x{0:X4}", val );
            else if ( val.GetType() == typeof(UInt32) || val.GetType() == typeof(Int32) || val.GetType() == typeof(uint) || val.GetType() == typeof(Int64) || val.GetType() == typeof(UInt64))
                return string.Format( "0x{0:X8}", val );

			return val.ToString();
        }

		/// <summary>
		/// The comparison is strictly greater, so the first of equally long tokens wins:
		/// ("ab,cde,fgh", ',') gives "cde".
		/// </summary>
		public static string GetLongestToken( string val, char separator )
        {
			string max = "";
			string[] strArr = val.Split( separator );
			foreach( var s in strArr )
            {
                if ( s.Length > max.Length )
                    max = s;
            }
			return max;
        }

        /// <summary>
        /// Collects letters and digits from index up to the first other character, so ("ab12-x", 0)
        /// gives "ab12". An index at or past the end gives "".
        /// </summary>
        public static string GetAlphanumericSubstring( string val, int index )
        {
            var ret = "";
            for ( int i = index; i < val.Length; i++ )
            {
                if ( !Char.IsLetterOrDigit( val, i ) )
                {
                    ret = val.Substring( index, i - index );
                    break;
                }
                else
                    ret += val[i];
            }
            return ret;
        }

        /// <summary>
        /// Like the overload above, but characters listed in auxChar are also accepted, so
        /// ("a_b-c", 0, ['_']) stops at '-' and gives "a_b".
        /// </summary>
        public static string GetAlphanumericSubstring( string val, int index, char[] auxChar )
        {
            var ret = "";
            for ( int i = index; i < val.Length; i++ )
            {
                if ( Char.IsLetterOrDigit( val, i ) )
                {
                    ret += val[i];
                }
                else
                {
                    if ( auxChar != null )
                    {
                        bool found = false;
                        foreach ( var a in auxChar )
                        {
                            if ( a == val[i] )
                            {
                                found = true;
                                break;
                            }
                        }
                        if ( found )
                        {
                            ret += val[i];
                            continue;
                        }
                    }

                    ret = val.Substring( index, i - index );
                    break;
                }
            }
            return ret;
        }

		/// <summary>
		/// A match must start after position 0, and the cut skips exactly one character past the
		/// match start, whatever the length of startStr. So ("key=val", "=") gives "val", ("ab::c",
		/// "::") gives ":c", and ("=x", "=") returns "=x" unchanged.
		/// </summary>
		public static string Substring( string src, string startStr)
        {
            //cut-off the first part of src, starting from the startStr (+1)

            int startInd = src.IndexOf(startStr);
            return (startInd > 0) ? src.Substring(startInd + 1) : src;
        }


        public static string ToRTF( string text )
        {
            StringBuilder strB = new StringBuilder();
            for ( int i = 0; i < text.Length; i++ )
            {
				char c = text[i];
                if ( c <= 127 )
                    strB.Append( c );
                else
                    strB.Append( "\\u" + Convert.ToUInt32( c ).ToString() + "?" );
            }
            string RTFText = strB.ToString().Replace( "\r\n", "\\par\r\n");
            // This matches the two-character text backslash plus 'n', not a newline character.
            RTFText = RTFText.Replace( "\\n", "\\par\r\n");

            // Runs after the \n replacement and collapses a doubled backslash into one.
            RTFText = RTFText.Replace( "\\\\", "\\");

            RTFText = RTFText.Insert( 0, "{\\rtf1\r\n");
            RTFText += "\r\n}";
            return RTFText;
        }


        /// <summary>
        /// Returns the text unchanged if it fits; otherwise words split on single spaces are packed
        /// greedily and lines are joined with "\n". If "aa bb" fits but "aa bb cc" does not, the
        /// result is "aa bb\ncc". A single word wider than maxWidth stays on its own line unbroken.
        /// </summary>
        public static string WordWrap( string text, int maxWidth, Graphics g, Font font)
        {
            SizeF stringSize = g.MeasureString(text, font);
            if ( stringSize.Width <= maxWidth )
                return text;

            string wordWrappedText = "";
            string wordBuffer = "";
            var words = text.Split(' ');

            foreach (var word in words)
            {
                if ( wordBuffer.Length == 0 )
                {
                    wordBuffer = word;
                    continue;
                }

                stringSize = g.MeasureString(wordBuffer + " " + word, font);
                if ( stringSize.Width > maxWidth )
                {
                    if ( wordWrappedText.Length > 0 )
                        wordWrappedText += "\n";
                    wordWrappedText += wordBuffer;
                    wordBuffer = word;
                }
                else
                {
                    if ( wordBuffer.Length > 0 )
                        wordBuffer += " ";
                    wordBuffer += word;
                }
            }

			if (wordBuffer.Length > 0)
            {
                if ( wordWrappedText.Length > 0 )
                    wordWrappedText += "\n";
                wordWrappedText += wordBuffer;
            }

            return wordWrappedText;
        }


        //Same as WordWrap(), but returns List<string>
        public static List<string> WordWrapL( string text, int maxWidth, Graphics g, Font font)
        {
            List<string> outL = new List<string>();

            SizeF stringSize = g.MeasureString(text, font);
            if ( stringSize.Width <= maxWidth )
            {
                outL.Add( text );
                return outL;
            }

            string wordBuffer = "";
            var words = text.Split(' ');

            foreach (var word in words)
            {
                if ( wordBuffer.Length == 0 )
                {
                    wordBuffer = word;
                    continue;
                }

                stringSize = g.MeasureString(wordBuffer + " " + word, font);
                if ( stringSize.Width > maxWidth )
                {
                    outL.Add( wordBuffer );
                    wordBuffer = word;
                }
                else
                {
                    if ( wordBuffer.Length > 0 )
                        wordBuffer += " ";
                    wordBuffer += word;
                }
            }

			if (wordBuffer.Length > 0)
                outL.Add( wordBuffer );

            return outL;
        }

        //Replaces prefix of val. Takes 'start' and all characters after it. Attaches 'newPrefix' before it.
        public static string ReplacePrefix( string val, string newPrefix, string start )
        {
			//find first occurrence of 'start'
			int ind = val.IndexOf( start );
			if ( ind < 0 )
                return val;

            // For example, ("C:\old\dir\f", "D:\new", "\dir") gives "D:\new\dir\f".
            return ( newPrefix + val.Substring( ind ) );
        }


	
		/// <summary>
		/// An empty name becomes "New item", and an unused name is returned as is. Otherwise the
		/// delimiter and a counter from 1 are appended, so "Item" with {"Item", "Item_1"} and '_'
		/// gives "Item_2". The result is not added to existingNames, so the caller must add it
		/// before asking again.
		/// </summary>
		public static string GetCreateUniqueString( string name, HashSet<string> existingNames, char delimiter )
        {
			if (name.Length == 0)
                name = "New item";

			if ( !existingNames.Contains( name ) )
                return name;

			int ind = 1;
            
			while( true )
            {
                var nm = string.Format( "{0}{1}{2}", name, delimiter, ind);

                if ( !existingNames.Contains( nm ) )
                    return nm;

				ind++;
            }
        }

		/// <summary>
		/// Uppercases with the current culture, so "abc" gives "Abc"; null or empty gives "".
		/// </summary>
		public static string FirstCharToUpper(string input)
        {
			if ( string.IsNullOrEmpty(input) )
                return string.Empty;

            return input.FirstOrDefault().ToString().ToUpper() + input.Substring(1);
        }


		/// <summary>
		/// The result is exactly charCount long: longer text is cut and shorter text is padded with
		/// spaces. Null is treated as empty.
		/// </summary>
		public static string PadRight( string value, int charCount )
        {
			if ( value == null)
                value = string.Empty;

			if ( value.Length >= charCount )
                return value.Substring( 0, charCount );

            return value.PadRight( charCount, ' ' );
        }

        /// <summary>
        /// Keeps only ASCII digits from anywhere in the string, so "a1b2-3" gives "123".
        /// </summary>
        public static string GetNumber( string val )
        {
            string ret = "";
            for ( int i = 0; i < val.Length; i++ )
            {
                switch( val[i] )
                {
                    case '0': case '1': case '2': case '3': case '4': case '5': case '6': case '7': case '8': case '9':
                        ret += val[i];
                        break;
                }
            }
            return ret;
        }

        /// <summary>
        /// Stops at the first non-digit, so "12ab3" gives "12" and "a1" gives "".
        /// </summary>
        public static string GetPrefixNumber( string val )
        {
            string ret = "";
            for ( int i = 0; i < val.Length; i++ )
            {
                switch( val[i] )
                {
                    case '0': case '1': case '2': case '3': case '4': case '5': case '6': case '7': case '8': case '9':
                        ret += val[i];
                        break;
                    default:
                        return ret;
                }
            }
            return ret;
        }

        public static int CountChar( string value, char c )
        {
			if (value == null || value.Length == 0)
                return 0;

			int count = 0;
            for ( int i = 0; i < value.Length; i++ )
                if ( value[i] == c )
                    count++;

            return count;
        }

        /// <summary>
        /// Null or empty text is returned as is. The marker is appended after the cut, so a flagged
        /// result is longer than maxLen.
        /// </summary>
        public static string GetStringPrefix( string text, int maxLen, bool showMaxLenFlag = true )
        {
			if ( string.IsNullOrEmpty( text ) )
                return text;

			if ( text.Length > maxLen )
            {
                if ( showMaxLenFlag )
                    return text.Substring( 0, maxLen ) + " __STRING_LENGTH_LIMIT_REACHED__";
                else
                    return text.Substring( 0, maxLen );
            }

            return text;
        }


        //Sets the chars 'c' at the beginning of 'text' to total length 'len'
        public static string SetLeadingChars( string text, string c, int totalLen )
        {
            // Text already longer than totalLen gives a negative count, so nothing is inserted. A
            // multi-character c makes the result longer than totalLen. ("7", "0", 3) gives "007".
            if ( text.Length == totalLen )
                return text;

            StringBuilder builder = new StringBuilder( text );
            int count = totalLen - text.Length;
            for (int i=0; i<count; i++)
                builder.Insert(0, c);

            return builder.ToString();
        }

		/// <summary>
		/// Repeats the insertion at the same index, so ("ab", 1, "-", 2) gives "a--b". A count of
		/// zero or less returns val unchanged.
		/// </summary>
		public static string Insert(string val, int index, string valToIns, int count)
        {
            string ret = val;
            for ( int i = 0; i < count; i++ )
                ret = ret.Insert( index, valToIns );
            return ret;
        }

		/// <summary>
		/// Allows one leading '-'. Char.IsNumber also accepts non-ASCII numeric characters. A lone
		/// "-" returns true because the loop has nothing to check.
		/// </summary>
		public static bool IsNumber(string val)
        {
			if ( val == null || val.Length == 0 )
                return false;

            int startInd = 0;
            if (val.StartsWith("-"))
                startInd++;

			for ( int i = startInd; i < val.Length; i++ )
            {
				if ( !Char.IsNumber( val[i] ) )
                    return false;
            }

            return true;
        }

		/// <summary>
		/// Any number of dots is accepted, so "1.2.3" returns true.
		/// </summary>
		public static bool IsDecimal(string val)
        {
			if ( val == null || val.Length == 0 )
                return false;

            int startInd = 0;
            if (val.StartsWith("-"))
                startInd++;

			for ( int i = startInd; i < val.Length; i++ )
            {
				if ( !Char.IsNumber( val[i] ) && val[i] != '.' )
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts only hex digits with no "0x" prefix; an empty string returns true.
        /// </summary>
        public static bool IsHexNumber( string source )
        {
            foreach (var c in source)
            {
                switch( c )
                {
                    case '0':
                    case '1':
                    case '2':
                    case '3':
                    case '4':
                    case '5':
                    case '6':
                    case '7':
                    case '8':
                    case '9':
                    case 'A':
                    case 'B':
                    case 'C':
                    case 'D':
                    case 'E':
                    case 'F':
                    case 'a':
                    case 'b':
                    case 'c':
                    case 'd':
                    case 'e':
                    case 'f':
                        break;
                    default:
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only the space character counts as blank, so "\t" returns false.
        /// </summary>
        public static bool IsEmptyOrBlank( string value )
        {
            if ( string.IsNullOrEmpty( value ) )
                return true;
            return CountChar( value, ' ' ) == value.Length;
        }


        /// <summary>
        /// WebUtility.HtmlDecode resolves named and numeric entities alike.
        /// </summary>
        public static string ConvertFromXML( string val )
        {
            //convert html to text
            return WebUtility.HtmlDecode(val);
        }

        /// <summary>
        /// Only &amp;, &lt; and &gt; are escaped and quotes are left alone, so "a&lt;b &amp; c"
        /// becomes "a&amp;lt;b &amp;amp; c".
        /// </summary>
        public static string ConvertToXML( string val )
        {
            StringBuilder strB = new StringBuilder();
            for ( int i = 0; i < val.Length; i++ )
            {
                //Replace escape chars
                switch( val[i] )
                {
                    case '&':
                        // An '&' that already starts &amp;, &gt; or &lt; is kept as is, so
                        // converting twice does not double-escape those. Other entities such as
                        // &quot; get their '&' escaped.
                        string next = val.Substring(i);
                        if ( next.StartsWith( "&amp;" ) || next.StartsWith( "&gt;" ) || next.StartsWith( "&lt;" ) )
                            strB.Append( val[i] );
                        else
                            strB.Append( ConvertToXML( '&' ) );
                        break;
                    case '>':
                        strB.Append( ConvertToXML( '>' ) );
                        break;
                    case '<':
                        strB.Append( ConvertToXML( '<' ) );
                        break;
                    default:
                        strB.Append( val[i] );
                        break;
                }
            }
            return strB.ToString();
        }

        public static string ConvertToXML( char c )
        {
            switch( c )
            {
                case '&':
                    return "&amp;";
                case '>':
                    return "&gt;";
                case '<':
                    return "&lt;";
                default:
                    return c.ToString();
            }
        }

        /// <summary>
        /// Lowercases with the current culture.
        /// </summary>
        public static string ConvertFirstCharToLower(string val)
        {
            switch( val.Length )
            {
                case 0: return "";
                case 1: return val.ToLower();
                default: return ( val.Substring( 0, 1 ).ToLower() + val.Substring( 1 ) );
            }
        }

        /// <summary>
        /// Null and empty items are skipped, and no space follows a comma: ["a", "", "b"] with
        /// quoting gives "\"a\",\"b\"".
        /// </summary>
        public static string ToCommaSeparatedItemsString( IEnumerable<string> items, bool quoteSign = false )
        {
            StringBuilder sb = new StringBuilder();
            int count = 0;
            foreach ( var i in items )
            {
                if ( !string.IsNullOrEmpty( i ) )
                {
                    if ( count > 0 )
                        sb.Append( "," );
                    if ( quoteSign )
                        sb.Append( "\"" + i + "\"" );
                    else
                        sb.Append( i );
                    count++;
                }
            }
            return sb.ToString();
        }


        /// <summary>
        /// Exactly two parts are needed, so "3-7" with '-' gives 3 and 7, while "-3-7" splits into
        /// three parts and fails. When the second value fails to parse, v1 keeps its parsed value
        /// and TryParse sets v2 to 0.
        /// </summary>
        public static bool ParseRange( string val, char delimiter, out int v1, out int v2 )
        {
            var valArr = val.Split( delimiter );
            if ( valArr == null || valArr.Length != 2 )
            {
                v1 = v2 = 0;
                return false;
            }

            if ( !int.TryParse( valArr[0], out v1 ) )
            {
                v2 = 0;
                return false;
            }

            if ( !int.TryParse( valArr[1], out v2) )
                return false;

            return true;
        }

        /// <summary>
        /// Empty entries are kept and returned as "".
        /// </summary>
        public static string[] SplitAndTrim( string val, char[] separator )
        {
            if ( val == null )
                return null;

			var ret = val.Split( separator );
            for ( int i = 0; i < ret.Length; i++ )
            {
                ret[i] = ret[i].Trim();
            }
            return ret;
        }

        public static int[] SplitAndTrimInt( string val, char[] separator)
        {
            if ( val == null )
                return null;

            var ret = val.Split( separator );
            var retList = new List<int>();
            for ( int i = 0; i < ret.Length; i++ )
            {
                // Each trimmed part, including an empty one, goes through GuardedConvert.ToInt32,
                // so the array has one element per split part.
                retList.Add( GuardedConvert.ToInt32( ret[i].Trim() ) );
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Splits at the first separator only, so "a=b=c" gives ["a", "b=c"]. A trailing separator
        /// leaves ret[1] null ("a=" gives ["a", null]), and no separator returns null.
        /// </summary>
        public static string[] SplitFirst( string val, char separator )
        {
			if ( string.IsNullOrEmpty( val ) )
                return null;

            int sepInd = val.IndexOf( separator );
            if ( sepInd < 0 )
                return null;

            string[] ret = new string[2];
            ret[0] = val.Substring( 0, sepInd );
            if ( val.Length > sepInd + 1 )
                ret[1] = val.Substring( sepInd + 1 );
            return ret;
        }

        /// <summary>
        /// Only s1 is checked for emptiness, so ("", "b", ',') gives "b" and ("a", "", ',') gives
        /// "a,".
        /// </summary>
        public static string Concat( string s1, string s2, char separator )
        {
			if ( s1.Length == 0 )
                return s2;
            else
                return ( s1 + separator + s2 );
        }
    }
}
