namespace LanviLor
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string cut to at most max characters.
        /// </summary>
        public static string Truncate(this string value, int max)
        {
            return value.Length <= max ? value : value.Substring(0, max);
        }
    }
}
