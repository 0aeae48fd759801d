using System.Text.Json;
using CommonClasses;
using Newtonsoft.Json.Linq;

namespace POSServer.Controllers
{
    public static class ConnectParams
    {
        /// <summary>
        /// Fills the device's connection parameters from a request body; false when the body fits
        /// none of TCP, RS232 or Linux RS232.
        /// </summary>
        public static bool SetConnectParams(DeviceDTO device, JsonElement json)
        {
            if (json.ValueKind != JsonValueKind.Object)
                return false;
            device.properties = ConnectPropertiesConverter.FromJson(JObject.Parse(json.GetRawText()));
            return device.properties != null;
        }
    }
}
