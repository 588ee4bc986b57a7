namespace MAMP.Helpers
{
    public static class TextHelper
    {
        /// <summary>
        /// The first maxChars characters of text, the whole text when it is shorter, or an empty
        /// string when there is no text.
        /// </summary>
        public static string GetTextIfAvailable(string text, int maxChars)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            if (text.Length <= maxChars)
            {
                return text;
            }

            return text.Substring(0, maxChars);
        }
    }
}
