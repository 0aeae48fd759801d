namespace CommonClasses.TerminalsData
{
    /// <summary>
    /// A terminal found on a USB serial port: its device description and the COM port it uses.
    /// </summary>
    public class DeviceDataUSB
    {
        public string DeviceDescription { get; set; }
        public string Port { get; set; }
    }
}
