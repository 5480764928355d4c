/*
 * Checks form input character by character, accepting only ASCII digits, or ASCII digits and
 * letters.
 */
using System.Linq;

namespace Valsaria.Utils
{
    public static class FormHelper
    {  
        /// <summary>
        /// An empty string returns true, because All over no characters is true; null throws.
        /// </summary>
        public static bool IsNumeric(string value)
        {
            return value.Cast<char>().All(character => character >= '0' && character <= '9');
        }

        public static bool IsAlphanumeric(string value)
        {
            return value.Cast<char>().All(character => (character >= '0' && character <= '9') || (character >= 'A' && character <= 'Z') ||(character >= 'a' && character <= 'z'));
        }
    }
}
