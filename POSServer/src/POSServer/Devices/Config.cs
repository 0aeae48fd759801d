namespace POSServer.Devices
{
    /// <summary>
    /// How an Ingenico driver opens its terminal: mode "commopentcp" (ip, portIP), "commopen"
    /// (serialPort: a COM number or a device path) or "commopenauto".
    /// </summary>
    public class Config
    {
        public string mode = "commopenauto";
        public string ip = string.Empty;
        public uint portIP;
        public object serialPort;
    }
}
