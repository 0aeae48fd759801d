/*
 * Holds any object value together with display text, an image path and a separate string key used
 * for sorting.
 */
namespace AltaBex
{
	public class ItemData
	{
		public object value { get; set; }
		public string description { get; set; } = string.Empty;
		public string ImageSource { get; set; } = string.Empty;
		public string sortValue { get; set; } = string.Empty;
	}
}
