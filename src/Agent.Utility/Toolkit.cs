/*
 * Trims the whitespace around a string and passes null through as null instead of throwing.
 */
namespace Agent.Utility
{
    public static class Toolkit
    {
        public static string Trim(string text)
        {
            if (text == null)
            {
                return null;
            }
            return text.Trim();
        }
    }
}
