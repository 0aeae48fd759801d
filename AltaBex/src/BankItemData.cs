/*
 * Holds a device type together with its display text and image path.
 */
using CommonClasses;

namespace AltaBex
{
	public class BankItemData
	{
		public DeviceType value { get; set; }
		public string description { get; set; } = string.Empty;
		public string ImageSource { get; set; } = string.Empty;
	}
}
