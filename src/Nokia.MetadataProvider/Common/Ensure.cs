/*
 * Argument guards that throw ArgumentNullException carrying the parameter name.
 */
using System;

namespace Nokia.MetadataProvider.Common
{
    internal static class Ensure
    {
        public static void IsNotNullOrWhiteSpace(string name, string value)
        {
            // Empty or whitespace-only strings fail the same way as null.
            if (String.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentNullException(name, String.Format("'{0}' is null or whitespace.", name));
            }
        }

        public static void IsNotNull(string name, object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name, String.Format("'{0}' is null.", name));
            }
        }
    }
}
