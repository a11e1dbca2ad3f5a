/*
 * Reduces a relational expression string to "true" or "false" by repeated text substitution.
 * Calculate runs one pass per operator. Each pass finds the operator and takes the operands on
 * either side with GetLeftOperand and GetRightOperand. The private Calculate evaluates them, and
 * the result is spliced back until the operator no longer occurs. Results of earlier passes then
 * serve as boolean operands for == and !=.
 */
using System;

namespace Britetec.VidosLite.ConfigManager.Utility
{
	/// <summary>
	/// RelationalExpression evaluates strings like "2 > 0",
	/// "3 < 10 == true", "1 < 3 == 2 < 4 == 1 < 10" etc.
	/// </summary>
	public class RelationalExpression
    {
		/// <summary>
		/// Constructor.
		/// </summary>
		public RelationalExpression()
        {
		}

		/// <summary>
		/// Calculates the given expression.
		/// </summary>
		/// <param name="expression">Expression to calculate.</param>
		/// <returns>Returns "true" or "false".</returns>
		/// <exception cref="RelationalExpressionException">If there is an error
		/// in the expression syntax</exception>
		public static string Calculate(string expression)
        {
		    string result = expression;

		    if(result.Length == 0)
            {
		        throw new RelationalExpressionException(
		            "RelationalExpression: Expression is empty.");
		    }

		    // Order matters: >= and <= run before > and <, so the shorter operators never split
		    // them. All comparisons run before == and !=, so chained equalities compare booleans.
		    // Example: "3 < 10 == true" becomes "true == true", then "true". A string with no
		    // operator comes back unchanged, for example "5".
		    result = CalculatePriv(result, ">=");
		    result = CalculatePriv(result, "<=");
		    result = CalculatePriv(result, ">");
		    result = CalculatePriv(result, "<");
		    result = CalculatePriv(result, "==");
		    result = CalculatePriv(result, "!=");

		    return result;
		}

		/// <summary>
		/// Private calculator helper.
		/// </summary>
		/// <param name="expression">Expression to calculate.</param>
		/// <param name="_operator">Operator to search for.</param>
		/// <returns>String containing a part of a result.</returns>
		private static string CalculatePriv(string expression, string _operator)
        {
		    string result = expression;

		    int idx = 0;
		    idx = result.IndexOf(_operator);

		    // An operator at index 0 has no left operand and stays in place, which also ends this
		    // pass.
		    while(idx > 0)
            {
		        string leftOp = GetLeftOperand(result, idx - 1);
		        string rightOp = GetRightOperand(result,
		            idx + _operator.Length);

		        // Operands carry the whitespace next to the operator, so this cut removes the
		        // whole span. Example: in "3 < 10" the operands are "3 " and " 10", leaving
		        // "true".
		        result =
		            result.Substring(0, idx - leftOp.Length) +
		            Calculate(leftOp, _operator, rightOp) +
		            result.Substring(idx + _operator.Length + rightOp.Length);

		        idx = result.IndexOf(_operator);
		    }

		    return result;
		}

		/// <summary>
		/// Helper that does the calculation.
		/// </summary>
		/// <param name="_leftOp">Left operand.</param>
		/// <param name="_operator">Operator.</param>
		/// <param name="_rightOp">Right operand.</param>
		/// <returns>"true" or "false".</returns>
		private static string Calculate(string _leftOp, string _operator,
		    string _rightOp)
        {
		    int leftOp = 0;
		    int rightOp = 0;
		    bool leftBool;
		    bool rightBool;

		    // Boolean operands (results of earlier passes) for equality
		    if((_operator == "==" || _operator == "!=") &&
		        bool.TryParse(_leftOp.Trim(), out leftBool) &&
		        bool.TryParse(_rightOp.Trim(), out rightBool))
            {
		        if((leftBool == rightBool) == (_operator == "=="))
		            return "true";
		        else
		            return "false";
		    }

		    // If conversion fails, throw an exception
		    try
            {
		        // Convert.ToInt32 tolerates the surrounding whitespace the scanners keep. Any
		        // failure, including an empty operand or a word made of letters, is reported as
		        // RelationalExpressionException without the inner exception.
		        leftOp = Convert.ToInt32(_leftOp);
		    }
		    catch
            {
		        throw new RelationalExpressionException(
		            "RelationalExpression: Error convert left operand.");
		    }

		    // If conversion fails, throw an exception
		    try
            {
		        rightOp = Convert.ToInt32(_rightOp);
		    }
		    catch
            {
		        throw new RelationalExpressionException(
		            "RelationalExpression: Error convert right operand.");
		    }

		    // Do some preselect-speedup and determine result
		    switch(_operator)
            {
		        // greater than
		        case ">":
		            if(leftOp <= rightOp)
		                return "false";
		            else
		                return "true";
			    // less than
		        case "<":
		            if(leftOp >= rightOp)
		                return "false";
		            else
		                return "true";
		        // greater than or equal
		        case ">=":
		            if(leftOp < rightOp)
		                return "false";
		            else
		                return "true";
		        // less than or equal
		        case "<=":
		            if(leftOp > rightOp)
		                return "false";
		            else
		                return "true";
		        // equal
		        case "==":
		            if(leftOp != rightOp)
		                return "false";
		            else
		                return "true";
		        // not equal
		        case "!=":
		            if(leftOp == rightOp)
		                return "false";
		            else
		                return "true";
		        default:
                    throw new RelationalExpressionException(
		                "RelationalExpression: Invalid operator.");
		    }
		}

		/// <summary>
		/// Get the left operand of an operator.
		/// </summary>
		/// <param name="expression">Expression to work with.</param>
		/// <param name="start">Start position in expression.</param>
		/// <returns>Left operand.</returns>
		private static string GetLeftOperand(string expression,
		    int start)
        {
		    // Scans leftwards from start: first whitespace, then letters and digits, then at most
		    // one minus sign, which ends the operand. Example: in "-2 < 1", with start at the
		    // space, the result is "-2 ".
		    string operand = "";
		    int j = start;

		    // Skip whitespace between operand and operator
		    while(j >= 0 && char.IsWhiteSpace(expression[j]))
            {
		        operand = operand.Insert(0, expression[j].ToString());
		        j--;
		    }

		    // Get previous non-whitespace (might be left operand)
		    while(j >= 0)
            {
                if(IsDigit(expression[j]) || char.IsLetter(expression[j]))
                {
		            operand = operand.Insert(0, expression[j].ToString());
		            j--;
			    }
                else if(expression[j] == '-')
                {
		            operand = operand.Insert(0, expression[j].ToString());
                    break;
                }
		        else
                {
		            break;
                }
		    }

		    return operand;
		}

		/// <summary>
		/// Get the right operand of an operator.
		/// </summary>
		/// <param name="expression">Expression to work with.</param>
		/// <param name="start">Start position in expression.</param>
		/// <returns>Right operand.</returns>
		private static string GetRightOperand(string expression,
		    int start)
        {
		    string operand = "";
		    int j = start;
		    // Scans rightwards the same way but accepts one minus sign anywhere among the letters
		    // and digits. Example: " -3" from "5 > -3".
		    bool foundMinus = false;

		    // Skip whitespace between operator and operand
		    while(j < expression.Length && char.IsWhiteSpace(expression[j]))
            {
		        operand += expression[j].ToString();
		        j++;
		    }

		    // Get next non-whitespace (might be right operand)
		    while(j < expression.Length)
            {
		        if(IsDigit(expression[j]) || char.IsLetter(expression[j]))
                {
		            operand += expression[j].ToString();
		            j++;
		        }
                else if(expression[j] == '-' && !foundMinus)
                {
		            operand += expression[j].ToString();
		            j++;
                    foundMinus = true;
                }
		        else
                {
		            break;
                }
		    }

		    return operand;
		}

		/// <summary>
		/// Determines if a character is a digit.
		/// </summary>
		/// <param name="c">Char to work with.</param>
		/// <returns>True: Char is a digit.</returns>
		private static bool IsDigit(char c)
        {
		    // Only ASCII 0 to 9 count, unlike char.IsDigit, which also accepts other Unicode
		    // digits that Convert.ToInt32 rejects.
		    switch(c)
            {
		        case '0' :
                case '1' :
                case '2' :
		        case '3' :
		        case '4' :
		        case '5' :
                case '6' :
                case '7' :
                case '8' :
                case '9' :
                    return true;
                default:
                    return false;
            }
		}
    }
}
