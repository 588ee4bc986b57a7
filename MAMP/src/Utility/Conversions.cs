using System;

namespace MAMP.Utility
{
    public static class Conversions
    {
        public static bool IntgerFromString(string text, out int number)
        {
            return Int32.TryParse(text, out number);
        }

        /// <summary>
        /// The Pro edition hides its MySQL password and port in this text; no decoder is shipped
        /// here.
        /// </summary>
        public static string basicconverttodecMySQL(string text)
        {
            throw new NotSupportedException("Decoding the Pro edition's MySQL data is not supported.");
        }
    }
}
