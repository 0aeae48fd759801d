using System;
using System.Globalization;
using System.Windows.Data;

namespace AltaBex
{
	/// <summary>
	/// Reads a public field for a binding, since bindings read only properties and the DTOs have
	/// fields: the value of the field the parameter names, or null when there is no such field.
	/// </summary>
	public class FieldConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value?.GetType().GetField(parameter as string ?? string.Empty)?.GetValue(value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
