namespace Nokia.MetadataProvider.Extensions
{
    using System;

    /// <summary>
    /// Extensions for the string type.
    /// </summary>
    internal static class StringExtensions
    {
        /// <summary>
        /// Check if a string contains another string, using case insensitive comparison.
        /// </summary>
        /// <param name="instance">
        /// String instance to check.
        /// </param>
        /// <param name="value">
        /// This string.
        /// </param>
        /// <returns>
        /// True if the <paramref name="instance"/> contains <paramref name="value"/>, otherwise false.
        /// </returns>
        public static bool ContainsIgnoreCase(this string instance, string value)
        {
            // Null, empty or whitespace-only text on either side always returns false, even when
            // both sides are identical.
            if ((string.IsNullOrWhiteSpace(instance)) || (string.IsNullOrWhiteSpace(value)))
            {
                return false;
            }

            // Ordinal comparison ignores culture, so results do not depend on the current locale.
            return 0 <= instance.IndexOf(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replacement for Equals using case insensitive comparison.
        /// </summary>
        /// <param name="instance">
        /// Source string.
        /// </param>
        /// <param name="value">
        /// String value to compare with.
        /// </param>
        /// <returns>
        /// True if the <paramref name="instance"/> is equal to <paramref name="value"/> using case-insensitive comparison, otherwise false.
        /// </returns>
        public static bool EqualsIgnoreCase(this string instance, string value)
        {
            // Unlike string.Equals, two null or two whitespace-only strings are not equal here.
            if ((string.IsNullOrWhiteSpace(instance)) || (string.IsNullOrWhiteSpace(value)))
            {
                return false;
            }

            // Ordinal case-insensitive comparison matches character by character, with no
            // culture-specific casing rules.
            return instance.Equals(value, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Replacement for StartsWith using case insensitive comparison.
        /// </summary>
        /// <param name="instance">
        /// String instance.
        /// </param>
        /// <param name="value">
        /// Value to check.
        /// </param>
        /// <returns>
        /// True if the string starts with <paramref name="value"/>, otherwise false.
        /// </returns>
        public static bool StartsWithIgnoreCase(this string instance, string value)
        {
            // An empty or whitespace prefix returns false, whereas string.StartsWith would return
            // true for an empty prefix.
            if ((string.IsNullOrWhiteSpace(instance)) || (string.IsNullOrWhiteSpace(value)))
            {
                return false;
            }

            return instance.StartsWith(value, StringComparison.OrdinalIgnoreCase);
        }
    }
}
