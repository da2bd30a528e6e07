namespace Nokia.MetadataProvider.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Extensions for IEnumerable class.
    /// </summary>
    internal static class IEnumerableExtensions
    {
        /// <summary>
        /// Create a string with all the elements in the provided sequence.
        /// </summary>
        /// <typeparam name="T">
        /// Type of the objects in the sequence.
        /// </typeparam>
        /// <param name="instance">
        /// Sequence instance.
        /// </param>
        /// <param name="separator">
        /// Separator to use between items in the sequence.
        /// </param>
        /// <returns>
        /// String containing all sequence elements.
        /// </returns>
        public static string ToSequenceString<T>(this IEnumerable<T> instance, string separator = ",")
        {
            // A null sequence gives an empty string instead of throwing.
            if (null == instance)
            {
                return string.Empty;
            }

            // A null separator means items are joined with nothing between them.
            if (null == separator)
            {
                separator = string.Empty;
            }

            StringBuilder builder = new StringBuilder();

            foreach (T item in instance)
            {
                builder.Append(item);
                builder.Append(separator);
            }

            if (0 < builder.Length)
            {
                // Removes the trailing separator. For items 1 and 2 with ", ", "1, 2, " has length
                // 6, so 2 characters are removed at index 4, giving "1, 2". Max and Min keep the
                // range inside the builder.
                builder.Remove(Math.Max(builder.Length - separator.Length,0), Math.Min(separator.Length, builder.Length));
            }

            return builder.ToString();
        }
    }
}
