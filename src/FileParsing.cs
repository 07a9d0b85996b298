/*
 * Provides one shared sv-SE CultureInfo, created once, as the culture for parsing file data.
 */
using System.Globalization;

namespace Piratfisk
{
    class FileParsing
    {
        private static CultureInfo s_cultureForParsing = new CultureInfo("sv-SE");
        public static CultureInfo Culture
        {
            get { return s_cultureForParsing; }
        }
    }
}
