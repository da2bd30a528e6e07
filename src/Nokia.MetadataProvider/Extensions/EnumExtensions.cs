namespace Nokia.MetadataProvider.Extensions
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using Nokia.MetadataProvider.Common;

    /// <summary>
    /// Extensions for enums.
    /// </summary>
    internal static class EnumExtensions
    {
        /// <summary>
        /// Get an attribute attached to the enum value.
        /// </summary>
        /// <typeparam name="T">
        /// Attribute type.
        /// </typeparam>
        /// <param name="enumValue">
        /// Enum value.
        /// </param>
        /// <returns>
        /// Attribute if found, otherwise null.
        /// </returns>
        public static T GetAttribute<T>(this Enum enumValue) 
            where T : Attribute
        {
            // The value must be a declared member. A combined flag or an undefined cast names no
            // field, so the lookup gets null and throws. Returns null when the member lacks the
            // attribute.
            return enumValue.GetType().GetTypeInfo().GetDeclaredField(enumValue.ToString()).GetCustomAttribute<T>();
        }

        /// <summary>
        /// Get description for enum value.
        /// </summary>
        /// <param name="enumValue">
        /// Enum value.
        /// </param>
        /// <returns>
        /// Descriptor for the provided enum value, if found, otherwise empty string.
        /// </returns>
        public static string GetDescription(this Enum enumValue)
        {
            DescriptionAttribute attribute = enumValue.GetType().GetTypeInfo().GetDeclaredField(enumValue.ToString()).GetCustomAttribute<DescriptionAttribute>();
            // A member without a Description gives an empty string, not its name.
            if (null == attribute)
            {
                return string.Empty;
            }

            return attribute.Description;
        }
    }
}
