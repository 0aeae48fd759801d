using System;
using System.ComponentModel;
using System.Linq;

namespace POSServer.Interface
{
    /// <summary>
    /// Texts of a status per language, each written "[lang]=text".
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DescriptionAdditionalAttribute : Attribute
    {
        public string[] Values { get; }

        public DescriptionAdditionalAttribute(string[] values)
        {
            Values = values ?? new string[0];
        }
    }

    public static class TerminalStatusesExtensions
    {
        public static int Code(this TerminalStatuses status)
        {
            return (int)status;
        }

        /// <summary>
        /// The [Description] text; the status name when it has none.
        /// </summary>
        public static string Description(this TerminalStatuses status, string lang)
        {
            var attribute = Attribute<DescriptionAttribute>(status);
            return attribute?.Description ?? status.ToString();
        }

        /// <summary>
        /// The "[lang]=" text of the status; the first text when that language has none.
        /// </summary>
        public static string DescriptionAdditional(this TerminalStatuses status, string lang)
        {
            var values = Attribute<DescriptionAdditionalAttribute>(status)?.Values;
            if (values == null || values.Length == 0)
                return string.Empty;
            var prefix = $"[{lang}]=";
            var value = values.FirstOrDefault(v => v.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) ?? values[0];
            var start = value.IndexOf("]=", StringComparison.Ordinal);
            return start >= 0 ? value.Substring(start + 2) : value;
        }

        private static T Attribute<T>(TerminalStatuses status) where T : Attribute
        {
            var field = typeof(TerminalStatuses).GetField(status.ToString());
            return field == null ? null : (T)System.Attribute.GetCustomAttribute(field, typeof(T));
        }
    }
}
