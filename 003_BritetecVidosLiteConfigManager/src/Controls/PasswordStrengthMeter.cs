using System;
using System.Drawing;
using System.Linq;
using Britetec.VidosLite.ConfigManager.Design;

namespace Britetec.VidosLite.ConfigManager.Controls
{
    /// <summary>
    /// Rates a password from 0 to 100: points for length and for each kind of character (upper
    /// case, lower case, digits, symbols), fewer points for runs of one kind and repeated
    /// characters. The details give a word for the rating and a colour for it.
    /// </summary>
    public class PasswordStrengthMeter
    {
        public int GetScore(string password)
        {
            if (string.IsNullOrEmpty(password))
                return 0;

            int length = password.Length;
            int upper = password.Count(char.IsUpper);
            int lower = password.Count(char.IsLower);
            int digits = password.Count(char.IsDigit);
            int symbols = length - upper - lower - digits;
            int middle = password.Skip(1).Take(Math.Max(0, length - 2)).Count(c => !char.IsLetter(c));

            int score = length * 4;
            if (upper > 0 && upper < length)
                score += (length - upper) * 2;
            if (lower > 0 && lower < length)
                score += (length - lower) * 2;
            if (digits < length)
                score += digits * 4;
            score += symbols * 6 + middle * 2;

            int kinds = new[] { upper, lower, digits, symbols }.Count(n => n > 0);
            if (length >= 8 && kinds >= 3)
                score += (kinds + 1) * 2;

            // Only letters or only digits
            if (upper + lower == length || digits == length)
                score -= length;
            // Each character that occurs more than once
            score -= password.GroupBy(c => char.ToLowerInvariant(c)).Where(g => g.Count() > 1).Sum(g => g.Count() - 1) * 2;
            // Neighbours of the same kind
            for (int ix = 1; ix < length; ix++)
            {
                char a = password[ix - 1], b = password[ix];
                if ((char.IsUpper(a) && char.IsUpper(b)) || (char.IsLower(a) && char.IsLower(b)) || (char.IsDigit(a) && char.IsDigit(b)))
                    score -= 2;
            }
            return Math.Max(0, Math.Min(100, score));
        }

        /// <summary>
        /// The score, a word for it and the colour that shows it.
        /// </summary>
        public void CheckPasswordWithDetails(string password, ref int score, ref string details, ref Color color)
        {
            score = GetScore(password);
            if (score < 20)
            {
                details = "Very weak";
                color = IxdalinColors2.IxdalinRed_Error;
            }
            else if (score < 40)
            {
                details = "Weak";
                color = Color.Orange;
            }
            else if (score < 60)
            {
                details = "Good";
                color = IxdalinColors2.IxdalinYellow_Warning;
            }
            else if (score < 80)
            {
                details = "Strong";
                color = IxdalinColors2.IxdalinLightGreen_OK;
            }
            else
            {
                details = "Very strong";
                color = Color.Green;
            }
        }
    }
}
