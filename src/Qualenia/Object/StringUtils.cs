using System.Text.RegularExpressions;

namespace Qualenia.Object
{
    public static class StringUtils
    {
        private static readonly string[] Units =
        {
            "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten",
            "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen"
        };

        private static readonly string[] Tens =
        {
            "", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety"
        };

        /// <summary>
        /// The number in English words, e.g. 42 gives "forty-two".
        /// </summary>
        public static string NumberToWords(int number)
        {
            if (number < 0)
            {
                return "minus " + NumberToWords(-number);
            }
            if (number < 20)
            {
                return Units[number];
            }
            if (number < 100)
            {
                return Tens[number / 10] + (number % 10 > 0 ? "-" + Units[number % 10] : "");
            }
            if (number < 1000)
            {
                return Units[number / 100] + " hundred" + (number % 100 > 0 ? " and " + NumberToWords(number % 100) : "");
            }
            return number.ToString();
        }

        /// <summary>
        /// A card's string id from its name, normalised as the card loaders match names: lower
        /// case, with whitespace runs, apostrophes, hyphens and dots turned into underscores.
        /// </summary>
        public static string NameToStringId(this string name)
        {
            return Regex.Replace(name.Trim(), @"\s+", "_")
                .Replace("'", "_")
                .Replace("-", "_")
                .Replace(".", "_")
                .ToLowerInvariant();
        }
    }
}
