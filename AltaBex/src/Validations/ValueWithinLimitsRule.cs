/*
 * A WPF validation rule that accepts a value only if its text parses as an int within MinValue and
 * MaxValue inclusive and has no leading zero. Both limits default to 0, so a rule with neither
 * limit set accepts only "0".
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace AltaBex.Validations
{
    public class ValueWithinLimitsRule : ValidationRule
    {
        public int MaxValue { get; set; }
        public int MinValue { get; set; }

        /// <summary>
        /// Example with MinValue 1 and MaxValue 10: "5" is valid, "05" fails as not a valid
        /// integer, "11" fails with no message, and "abc" fails as not a valid integer. A null
        /// value fails with no message.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
            {
                int result;
                string stringValue = value.ToString();

                if (int.TryParse(stringValue, out result))
                {
                    // The check applies only to positive results, so "0" passes, while "007" is
                    // rejected even though it parses to 7.
                    if (result > 0 && stringValue.StartsWith("0"))
                    {
                        return new ValidationResult(false, "Value is not a valid integer.");
                    }

                    if (result > MaxValue || result < MinValue)
                        return new ValidationResult(false, null);

                    return new ValidationResult(true, null);
                }

                return new ValidationResult(false, "Value is not a valid integer.");
            }
            else
            {
                return new ValidationResult(false, null);
            }
        }
    }
}
