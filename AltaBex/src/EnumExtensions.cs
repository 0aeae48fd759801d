/*
 * Returns the text of an enum value's Description attribute, or the value's name when its field
 * has no such attribute.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace AltaBex
{
	public static class EnumExtensions
	{
		public static string GetDescription(this Enum value)
		{
			DescriptionAttribute attribute = value.GetType()
				.GetField(value.ToString())
				.GetCustomAttribute<DescriptionAttribute>();
			return attribute == null ? value.ToString() : attribute.Description;
		}

	}
}
