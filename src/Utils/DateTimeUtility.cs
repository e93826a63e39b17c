using System;
using System.Globalization;
using System.Text;

namespace Obnevio.BatchProcessor.Utils
{
    /// <summary>
    /// Date and time text of the repository: input masks from a locale pattern, culture parsing
    /// that also takes the culture-neutral ("ASCII") forms, and those forms themselves.
    /// </summary>
    internal static class DateTimeUtility
    {
        private const string AsciiDate = "MM/dd/yyyy";
        private const string AsciiTime = "HH:mm:ss";
        private const string AsciiDateTime = AsciiDate + " " + AsciiTime;

        public static string MakeDateMask(string pattern)
        {
            return MakeMask(pattern);
        }

        public static string MakeTimeMask(string pattern)
        {
            return MakeMask(pattern);
        }

        public static string MakeDateTimeMask(string pattern)
        {
            return MakeMask(pattern);
        }

        /// <summary>
        /// Each numeric part becomes digits ("M/d/yyyy" gives "00/00/0000"), the AM/PM part letters;
        /// '/' and ':' stay as the culture's separators and other literals are escaped.
        /// </summary>
        private static string MakeMask(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
            {
                return string.Empty;
            }

            StringBuilder mask = new StringBuilder();
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                int run = 1;
                while (i + run < pattern.Length && pattern[i + run] == c)
                {
                    run++;
                }

                if ("dMyHhmsf".IndexOf(c) >= 0)
                {
                    mask.Append('0', c == 'y' ? (run <= 2 ? 2 : 4) : Math.Max(run, 2));
                    i += run - 1;
                }
                else if (c == 't')
                {
                    mask.Append('L', run == 1 ? 1 : 2);
                    i += run - 1;
                }
                else if (c == '\'' || c == '"')
                {
                    int end = pattern.IndexOf(c, i + 1);
                    string literal = end < 0 ? pattern.Substring(i + 1) : pattern.Substring(i + 1, end - i - 1);
                    foreach (char l in literal)
                    {
                        mask.Append('\\').Append(l);
                    }
                    i = end < 0 ? pattern.Length : end;
                }
                else if (c == '\\' && i + 1 < pattern.Length)
                {
                    mask.Append('\\').Append(pattern[++i]);
                }
                else if (c == '/' || c == ':' || char.IsWhiteSpace(c))
                {
                    mask.Append(c);
                }
                else if (!char.IsLetter(c))
                {
                    mask.Append('\\').Append(c);
                }
            }

            return mask.ToString();
        }

        /// <summary>
        /// Parses the culture-neutral forms (those of the stored field values) first, then with the
        /// culture; direction marks that a locale inserts are ignored. Null or empty text gives false.
        /// </summary>
        public static bool TryParse(string value, CultureInfo culture, DateTimeStyles styles, out DateTime result)
        {
            result = DateTime.MinValue;
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            value = value.Replace("\u200F", string.Empty).Replace("\u200E", string.Empty).Trim();
            if (DateTime.TryParseExact(value, new string[] { AsciiDateTime, AsciiDate, AsciiTime }, CultureInfo.InvariantCulture, styles, out result))
            {
                return true;
            }

            return DateTime.TryParse(value, culture ?? CultureInfo.CurrentCulture, styles, out result);
        }

        public static string DateToAscii(DateTime value)
        {
            return value.ToString(AsciiDate, CultureInfo.InvariantCulture);
        }

        public static string TimeToAscii(DateTime value)
        {
            return value.ToString(AsciiTime, CultureInfo.InvariantCulture);
        }

        public static string DateTimeToAscii(DateTime value)
        {
            return value.ToString(AsciiDateTime, CultureInfo.InvariantCulture);
        }
    }
}
