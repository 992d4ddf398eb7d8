using System;
using System.Reflection;

namespace CALMENO.ClassLibrary.Extentions
{
    /// <summary>
    /// The second text of an enum value, shown under its description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    internal sealed class StringValueAttribute : Attribute
    {
        public string Value { get; }

        public StringValueAttribute(string value)
        {
            Value = value;
        }
    }

    public static class EnumExtentions
    {
        /// <summary>
        /// The [StringValue] text of the value, or an empty string when it has none.
        /// </summary>
        public static string GetString(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            return field?.GetCustomAttribute<StringValueAttribute>()?.Value ?? string.Empty;
        }
    }
}
