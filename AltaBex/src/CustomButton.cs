/*
 * Adds a bool IsActive dependency property to Button, defaulting to false, so styles, triggers and
 * bindings can react to it. The CLR wrapper reads and writes only through GetValue and SetValue.
 */
using System.Windows;
using System.Windows.Controls;

namespace AltaBex
{
	public class CustomButton : Button
	{
		// Регистрация DependencyProperty
		public static readonly DependencyProperty IsActiveProperty =
			DependencyProperty.Register(
				"IsActive", typeof(bool), typeof(CustomButton), new PropertyMetadata(false));

		// Свойство для работы с DependencyProperty
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set { SetValue(IsActiveProperty, value); }
		}
	}
}
