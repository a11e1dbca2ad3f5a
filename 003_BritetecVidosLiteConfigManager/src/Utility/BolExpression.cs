/*
 * Evaluates a boolean expression string in two stages. Screen first reduces it to single-character
 * tokens: spaces removed, True and False turned into 1 and 0, && and || turned into & and |.
 * CalculatePriv then reduces it recursively. Each step evaluates one piece, splices its 0 or 1
 * back into the string through Replace and recurses on the shorter string until a lone operand is
 * left. Brackets are resolved first, then the leftmost '!', then the leftmost '&', then the
 * leftmost '|', which gives ! precedence over &, and & over |.
 */
using System;

// BoolExpression class for box function events
// -- eval bool expressions, brackets allowed
// -- precedence of operators is : !, &, |
// -- logical operators can use C-format (!, &&, ||) or single '&' and '|'
// -- operands can be 0, 1, "True" or "False"

namespace Britetec.VidosLite.ConfigManager.Utility
{
    public class BoolExpression
    {
        // constructor

        public BoolExpression()
        { }

        /// <summary>
        /// Screen must run first because CalculatePriv only understands the characters 0, 1, !,
        /// &amp;, | and brackets.
        /// </summary>
        public static bool Calculate( string expression )
        {
            string s = Screen( expression );
            if ( s.Length == 0 )
                throw new BoolExpressionException("BoolExpressionException: Expression is empty.");
            return CalculatePriv( s );

        }

        private static bool CalculatePriv( string expression )
        {   // if there is no limiter in expression string --> the last operand should be found
            if ( expression.Length == 0 )
                throw new BoolExpressionException("BoolExpressionException: Expression is empty.");
            string s = expression;

            // expression in brackets
            // ----------------------------------------------------------------
            int iOffset = s.IndexOf("(");
            if ( iOffset >= 0 )
            {
                // GetEndOfScope scans from the start of the string, so it finds the bracket that
                // closes the first '(' at iOffset. For "(1&(0|1))&1" it returns 8. The inner
                // "1&(0|1)" evaluates to 1, and the bracketed span is replaced by it, leaving
                // "1&1".
                int i = GetEndOfScope( s, '(', ')' );
                if ( i < 0 )
                    throw new BoolExpressionException("BoolExpressionException: End bracket not found.");

                bool state = CalculatePriv( s.Substring( iOffset + 1, i - iOffset - 1 ) );
                return ( CalculatePriv( Replace( s, iOffset, i - iOffset + 1, state ) ) );
            }

            // there should be no opening bracket --> call of this procedure from the deeper level
            // ---> this char should be an operand else there is an error
            // ---------------------------------------------------------------
            if ( IsOperand( s[0] ) && s.Length == 1 )
            {
                // The recursion ends here, with a lone 0 or 1 as the value of the whole
                // expression.
                if ( s[0] == '0' ) 
                    return false;

                else if ( s[0] == '1' ) 
                    return true;

                else 
                    throw new BoolExpressionException("BoolExpressionException: Invalid operand.");
            }

            // check for 'not' operator
            // ----------------------------------------------------------------
            int i1 = s.IndexOf('!');
            if ( i1 >= 0 )
            {
                // if this char is the last and not the only --> error
                if ( s.Length > 1 )
                {
                    // next char should be an end of expression or an operator
                    if ( IsOperand( s[i1 + 1] ) )
                    {
                        // The '!' and the operand right after it are replaced by the negated
                        // value, so "!0&1" becomes "1&1".
                        Boolean state = Calc( s[i1 + 1], s[i1] );
                        return ( CalculatePriv( Replace( s, i1, 2, state ) ) );
                    }
                    else 
                        throw new BoolExpressionException("BoolExpressionException: Invalid expression.");
                }
                else 
                    throw new BoolExpressionException("BoolExpressionException: Unexpected end of expression.");
            }

            // check for '&' operator
            // --------------------------------------------------------------
            i1 = s.IndexOf('&');
            // An '&' at position 0 has no left operand and is not reduced here.
            if ( i1 > 0 )
                return CalculatePriv( s, i1 );

            // check for '|' operator
            // --------------------------------------------------------------
            i1 = s.IndexOf('|');
            if ( i1 > 0 )
                return CalculatePriv( s, i1 );

            throw new BoolExpressionException("BoolExpressionException: Invalid expression.");
        }

        /// <summary>
        /// Replaces the operator at opIndex and the single-character operands on either side of it
        /// with one result character. For "1|0&amp;1" the '&amp;' at index 3 goes first:
        /// Calc('0','&amp;','1') gives false and the string becomes "1|0".
        /// </summary>
        private static bool CalculatePriv( string expression, int opIndex )
        {
            if ( IsOperatorExclNot( expression[opIndex] ) )
            {
                if ( expression.Length > 2 )
                {
                    // next operator must be an operand --> else Exception
                    if ( IsOperand( expression[opIndex + 1] ) )
                    {
                        bool state = Calc( expression[opIndex -1], expression[opIndex], expression[opIndex + 1] );
                        return ( CalculatePriv( Replace( expression, opIndex - 1, 3, state ) ) );
                    }
                    else 
                        throw new BoolExpressionException("BoolExpressionException: Invalid expression.");
                }
                else 
                    throw new BoolExpressionException("BoolExpressionException: Unexpected end of expression.");
            }
            else 
                throw new BoolExpressionException("BoolExpressionException: Invalid operator: '!'");
        }

        // operations
        // ###################################################################

        private static bool Calc( char lOperand, char _operator, char rOperand )
        {
            // The result is true only when the operand characters are '1', so any other character
            // counts as false.
            switch ( _operator )
            {									// all operations
                case '&' :
                    if ( lOperand == '1' && rOperand == '1' ) return true;
                    else return false;

                case '|' :
                    if ( lOperand == '1' || rOperand == '1' ) return true;
                    else return false;

                default:
                    return false;
            }
        }

        private static bool Calc( char operand, char _operator )
        {
            if ( _operator == '!' )
            {
                // Negation yields true only for the operand '0'.
                if ( operand == '0' ) return true;
                else return false;
            }
            else return false;
        }

        // ###################################################################

        public static string Screen( string expression )
        {				// delete blanks
            // Removing every space lets input such as "True && 0" collapse to "1&0".
            string t = expression.Replace( " ", "" );

            if ( t.Length == 0 )
                throw new BoolExpressionException("BoolExpressionException: Expression is empty.");

            // number, True, False
            t = t.Replace( "True", "1" );
            // Only these exact spellings are mapped; other casings such as "TRUE" are left as
            // letters.
            t = t.Replace( "true", "1" );
            t = t.Replace( "False", "0" );
            t = t.Replace( "false", "0" );

            // C-Style logical operator
            t = t.Replace( "&&", "&" );
            // The doubled forms must become single characters because the evaluator reads each
            // operator as one character at a fixed offset from its operands.
            t = t.Replace( "||", "|" );

            return t;
        }

        /// <summary>
        /// Writes the 0 or 1 at start and then removes the len characters that followed it, so
        /// Replace("1&amp;0", 0, 3, false) yields "0".
        /// </summary>
        private static string Replace( string expression, int start, int len, bool state )
        {	// state -> bool value
            string t = expression;
            if ( state ) { t = expression.Insert( start, "1" ); }
            else { t = expression.Insert( start, "0" ); }
            return t.Remove( start + 1, len );
        }

        /// <summary>
        /// Returns the index where the bracket depth first comes back to zero after a bracket has
        /// been seen, or -1 if it never does, as for an unclosed "(1".
        /// </summary>
        private static int GetEndOfScope( string source, char begin, char end )
        {	// set scope count to 0
            int iScopes = 0;
            bool bCharFound = false;

            for( int i = 0; i < source.Length; i++ )
            {	// if char is begin char --> scope count++
                if( source[i] == begin )
                {
                    iScopes++;
                    bCharFound = true;
                }
                // if char is end char --> scope count--
                else if( source[i] == end )
                {
                    iScopes--;
                    bCharFound = true;
                }

                if ( bCharFound && iScopes == 0 ) return i;
            }
            return -1;
        }

        private static char GetOperand( char c )
        {
            switch ( c )
            {
                case '0': 
                    return '0';

                case '1':
                    return '1';

                default: 
                    return '\0';
            }
        }

        // ###################################################################

        private static bool IsOperand( char c )
        {
            if ( c == '0' || c == '1' ) return true;
            return false;
        }

        private static bool IsOperator( char c )
        {
            switch ( c )
            {
                case '!':
                case '&':
                case '|':
                    return true;

                default:
                    return false;
            }
        }

        private static bool IsOperatorExclNot( char c )
        {
            if ( c == '&' || c == '|' ) return true;
            return false;
        }

        // ###################################################################
    }

    /// <summary>
    /// Raised for every parse or evaluation error in BoolExpression; each message already carries
    /// the "BoolExpressionException:" prefix.
    /// </summary>
    public class BoolExpressionException : System.ApplicationException
    {
        public BoolExpressionException() 
        {}

        public BoolExpressionException( string message ) : base( message )
        {}

        public BoolExpressionException( string message, Exception inner ) : base (message, inner)
        {}
    }
}
