using System;
using Serilog;

namespace CommonClasses.Drivers
{
    /// <summary>
    /// Windows drivers of the terminal protocols: a protocol that needs one names the COM class
    /// (ProgID) its driver registers.
    /// </summary>
    public class Drivers
    {
        /// <summary>
        /// The ProgID of the protocol's driver, or an empty string when the protocol needs no
        /// separate driver.
        /// </summary>
        public string GetDriverName(ProtocolType protocol)
        {
            switch (protocol)
            {
                case ProtocolType.IngenicoBPOS:
                case ProtocolType.BPOS1_NO_CONFIRM:
                    return "ECRCommX.BPOS1Lib";
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Creates the driver's COM object; null when the ProgID is not registered or the object
        /// cannot be created.
        /// </summary>
        public object CreateDriver(string driverName)
        {
            try
            {
                Type driverType = Type.GetTypeFromProgID(driverName);
                return driverType == null ? null : Activator.CreateInstance(driverType);
            }
            catch (Exception e)
            {
                Log.Error($"CreateDriver {driverName} > {e.Message}");
                return null;
            }
        }
    }
}
