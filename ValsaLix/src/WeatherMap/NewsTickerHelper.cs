using System;
using System.Linq;

namespace ValsaLix.WeatherMap
{
    public static class NewsTickerHelper
    {
        private const string Separator = "   \u2022   ";

        /// <summary>
        /// The ticker runs on one line: each non-blank line of the text becomes one item, trimmed,
        /// with a bullet between items. For example "Storm warning\n\nRoads closed " gives
        /// "Storm warning   •   Roads closed".
        /// </summary>
        public static string ToDisplayFormat(string newsTickerText)
        {
            if (newsTickerText == null)
            {
                return "";
            }

            var items = newsTickerText
                .Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None)
                .Select(line => line.Trim())
                .Where(line => line.Length > 0);
            return string.Join(Separator, items);
        }
    }
}
