using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CommonClasses
{
    /// <summary>
    /// Reads DeviceDTO.properties by the one rule for connection parameters: "host" gives TCP, a
    /// numeric "port" gives RS232 (COMn), a text "port" gives a Linux serial device path.
    /// </summary>
    public class ConnectPropertiesConverter : JsonConverter
    {
        public static ConnectProperties FromJson(JToken token)
        {
            if (!(token is JObject json))
                return null;
            if (json.ContainsKey("host"))
                return json.ToObject<TCPConnectProperties>();
            switch (json["port"]?.Type)
            {
                case JTokenType.Integer:
                    return json.ToObject<RS232ConnectProperties>();
                case JTokenType.String:
                    return json.ToObject<LinuxRS232ConnectProperties>();
                default:
                    return null;
            }
        }

        public override bool CanConvert(Type objectType) => typeof(ConnectProperties).IsAssignableFrom(objectType);

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            return FromJson(JToken.ReadFrom(reader));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
