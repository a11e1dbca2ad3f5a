/*
 * Evaluates a small expression language to a string result, scanning strictly left to right with
 * no operator precedence, so "1 + 2 == 3" is computed as (1 + 2) == 3 and gives "1". Operands can
 * be quoted literals, numbers, identifiers resolved through the IFastExpressionProvider, function
 * calls whose raw argument text goes to that provider, and parenthesised subexpressions evaluated
 * by recursion. Truth values are the strings "1" and "0", and any result other than "0" counts as
 * true. Evaluate throws FastExpressionException on syntax errors, and EvaluateSecure turns those
 * into a logged "0".
 */
using System;
using System.Globalization;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.DynLayout
{
    /// <summary>
    /// Fast evaluater for logical expressions composed of identifiers, and functions that return
    /// string with different operations, like is equal to,containg.
    /// </summary>
    public class FastExpression
    {
        /// <summary>
        /// Invariant culture for turning numeric results into text, so sums and differences always
        /// use '.' as the decimal point.
        /// </summary>
        private static CultureInfo cf = CultureInfo.InvariantCulture;
        /// <summary>
        /// Supplies identifier values and function results; Evaluate calls back into it for every
        /// identifier not starting with a digit and for every function call.
        /// </summary>
        IFastExpressionProvider m_parent;
        public FastExpression(IFastExpressionProvider parent)
        {
            m_parent = parent;
        }
        /// <summary>
        /// Logs the possible exception and returns "0" instead of rethrowing it
        /// </summary>
        public string EvaluateSecure(string expression)
        {
            // Only FastExpressionException is caught; any other exception, including one thrown by
            // the provider, still reaches the caller.
            try
            {
                return Evaluate(expression);
            }
            catch (FastExpressionException e)
            {
                CmLog.Log(Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging.LoggingType.Error, "FastExpression.EvaluateSecure: Error parsing expression: "
                    + expression + " " + e.Message);

                ///Returning "0" instead of throwing ensures that the exception does not take down the entire app
                return "0";
            }
        }
        /// <summary>
        /// Evaluates the expression
        /// result is allways returned in a form of string, numbers are converted to string
        /// </summary>
        public string Evaluate(string expression)
        {
            // Holds the pending operator as its character codes: one char for a single-character
            // operator, or the first char shifted left 8 bits plus the second, so "==" is 0x3D3D
            // and "<=" is 0x3C3D. The two wildcard bits sit above those 16 bits and are OR-ed in
            // when the right operand is a quoted literal with a leading or trailing '*'.
            int flags = 0;
            const int WildLeft = 1 << 17;
            const int WildRight = 1 << 16;
            // value is the current operand or running result, left the previous one awaiting the
            // operator, function a name seen just before '(', and notInverted records a '!'
            // written before that name.
            string value = null;
            string left = null;
            string function = null;
            bool notInverted = false;
            int maxI = expression.Length - 1;
            int i = 0;
            while (i <= maxI)
            {
                while (i <= maxI && expression[i] == ' ') i++;
                // Reached when only spaces follow an operator, e.g. "a == ".
                if (i > maxI) throw new FastExpressionException("Unexpected end of expression");
                char c = expression[i];
                bool inverted = false;
                // A leading '!' negates the operand once it is evaluated: "0" becomes "1" and
                // anything else becomes "0".
                if (c == '!' && i < maxI) { inverted = true; c = expression[++i]; }
                int start = i;
                // Scans to the matching ')' by counting nesting depth; if none exists, i ends past
                // the end and the substring takes the rest of the text.
                if (c == '(')
                {
                    int level = 1;
                    i++;
                    for (; i <= maxI; i++)
                    {
                        if (expression[i] == '(') level++;
                        if (expression[i] == ')') { level--; if (level == 0) break; }
                    }
                    if (function != null)
                    {
                        // The text between the parentheses is passed unparsed, so argument syntax
                        // is up to the provider; the '!' saved with the name is applied here
                        // because this pass saw no '!' of its own.
                        value = m_parent.EvaluateFunction(function, expression.Substring(start + 1, i - start - 1));
                        function = null;
                        if (notInverted) value = (value == "0") ? "1" : "0";
                        notInverted = false;
                    }
                    else
                    {
                        left = value;
                        value = Evaluate(expression.Substring(start + 1, i - start - 1));
                    }
                    // Steps over the closing ')'.
                    i++;
                }
                else
                {
                    left = value;
                    if (c == '\"')
                    {
                        // Moves start past the opening quote and i to the first candidate closing
                        // quote.
                        start++;
                        i++;
                        for (; i <= maxI; i++) { if (expression[i] == '\"') break; }
                        // Taken for a non-empty literal with a closing quote; an empty or
                        // unterminated literal falls to the else branch and yields "". Example:
                        // "*cam*" gives value cam with both wildcard bits set, so == becomes a
                        // Contains test.
                        if (i > start && i <= maxI)
                        {
                            if (expression[start] == '*')
                            {
                                flags |= WildLeft;
                                start++;
                            }
                            int len = i - start;
                            // A lone "*" sets both bits and leaves length 0, so under == it
                            // matches any left operand.
                            if (expression[i - 1] == '*')
                            {
                                flags |= WildRight;
                                if (len > 0) len--;
                            }
                            value = expression.Substring(start, len);
                            i++;
                        }
                        else
                        {
                            value = "";
                            i++;
                        }
                    }
                    else
                    {
                        // Reads a token made of letters, digits, '/', '.', '_' and ':'.
                        i++;
                        for (; i <= maxI; i++)
                        {
                            c = expression[i];
                            if ((c < '0' || c > '9') && (c < 'a' || c > 'z') && (c < 'A' || c > 'Z') && c != '/' && c != '.' && c != '_' && c != ':') break;
                        }
                        value = expression.Substring(start, i - start);
                        // A name directly followed by '(' is a function call; its argument list is
                        // handled by the '(' branch on the next pass.
                        if (i < maxI && expression[i] == '(')
                        {
                            function = value;
                            notInverted = inverted;
                            continue;
                        }
                        // Tokens starting with a digit stay as literal text; everything else is
                        // looked up through the provider.
                        if (value[0] < '0' || value[0] > '9')
                        {
                            value = m_parent.EvaluateConstant(value);
                        }
                    }
                }
                if (inverted) value = (value == "0") ? "1" : "0";
                if (left != null)
                {
                    if (flags == 0) throw new FastExpressionException("Missing operator");
                    switch (flags)
                    {
                        case 0x3D3D: value = (left == value) ? "1" : "0"; break;
                        case WildLeft | 0x3D3D: value = (left.EndsWith(value)) ? "1" : "0"; break;
                        case WildRight | 0x3D3D: value = (left.StartsWith(value)) ? "1" : "0"; break;
                        case WildLeft | WildRight | 0x3D3D: value = (left.Contains(value)) ? "1" : "0"; break;
                        case 0x213D: value = (left != value) ? "1" : "0"; break;
                        case 0x2B: double dval = toDouble(left) + toDouble(value); value = Convert.ToString(dval, cf); break;
                        case 0x2D: value = Convert.ToString(toDouble(left) - toDouble(value), cf); break;
                        case 0x3C: value = (toDouble(left) < toDouble(value)) ? "1" : "0"; break;
                        case (0x3C << 8) | 0x3D: value = (toDouble(left) <= toDouble(value)) ? "1" : "0"; break;
                        case 0x3E: value = (toDouble(left) > toDouble(value)) ? "1" : "0"; break;
                        case (0x3E << 8) | 0x3D: value = (toDouble(left) >= toDouble(value)) ? "1" : "0"; break;
                        // Single and doubled '|' or '&' behave the same, and both operands have
                        // already been evaluated.
                        case 0x7C: case 0x7C7C: value = (left != "0" || value != "0") ? "1" : "0"; break;
                        case 0x26: case 0x2626: value = (left != "0" && value != "0") ? "1" : "0"; break;
                        default: throw new FastExpressionException("Unknown operator");
                    }
                    // Clears the consumed operator; the combined value becomes the left operand
                    // for the next one.
                    left = null;
                    flags = 0;
                }
                while (i <= maxI && expression[i] == ' ') i++;
                if (i > maxI) return value;
                if (expression[i] == '|' || expression[i] == '=' || expression[i] == '+' || expression[i] == '-' || expression[i] == '!' || expression[i] == '&' || expression[i] == '>' || expression[i] == '<')
                {
                    flags = expression[i];
                    i++;
                    // A second character is taken only if it is '|', '&' or '=', so a lone '=' or
                    // a lone '!' reaches the default case as an unknown operator.
                    if (i <= maxI && (expression[i] == '|' || expression[i] == '&' || expression[i] == '=')) { flags = (flags << 8) | expression[i]; i++; }
                }
                else throw new FastExpressionException("Operator not found");
            }
            // An operator with nothing after it, or an empty expression, ends here.
            throw new FastExpressionException("Unexpected end of expression");
        }
        /// <summary>
        /// Parses a plain decimal string by walking digits right to left, each scaled by a growing
        /// power of ten; at the '.' the power reached so far becomes the divisor. Example: "12.5"
        /// accumulates 125 and divides by 10 to give 12.5, and "-3.25" gives -325 / 100. Expects a
        /// non-empty string of digits with an optional leading '-' and at most one '.', and uses no
        /// culture.
        /// </summary>
        static double toDouble(string val)
        {
            double result = 0.0;
            double pos = 1.0;
            double pow = 1.0;
            int first = 0;
            if (val[0] == '-')
            {
                pos = -1.0;
                first = 1;
            }
            for (int i = val.Length - 1; i >= first; i--)
            {
                char c = val[i];
                if (c == '.')
                {
                    pow = 1.0 / Math.Abs(pos);
                }
                else
                {
                    result += (c - 48) * pos;
                    pos *= 10.0;
                }
            }
            return result * pow;
        }
    }
    /// <summary>
    /// Signals syntax errors found by Evaluate; EvaluateSecure catches only this type.
    /// </summary>
    public class FastExpressionException : ApplicationException
    {
        public FastExpressionException()
        {
        }
        public FastExpressionException(string message) : base(message)
        {
        }
        public FastExpressionException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
