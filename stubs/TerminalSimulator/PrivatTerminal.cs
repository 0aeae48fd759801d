// Stand-in for a PrivatJSON card terminal: NUL-terminated JSON requests on a connection it keeps
// open, one NUL-terminated ASCII JSON reply per request, {method, step, error, errorDescription,
// params} with the request's method and step. PingDevice answers with the terminal's parameters
// (terminalId, merchantId, serialNumber); another method, or text that is not JSON, gets
// "error":true. With the error switch on (--privat-error) every request gets "error":true.
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json.Nodes;

namespace TerminalSimulator
{
    /// <summary>
    /// The PrivatJSON terminal.
    /// </summary>
    internal class PrivatTerminal
    {
        public string TerminalId { get; set; }
        public bool Error { get; set; }

        public void Serve(Stream stream)
        {
            var message = new List<byte>();
            var buffer = new byte[4096];
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
            {
                for (int i = 0; i < read; i++)
                {
                    if (buffer[i] != 0)
                    {
                        message.Add(buffer[i]);
                    }
                    else if (message.Count > 0)
                    {
                        var reply = Encoding.ASCII.GetBytes(Answer(Encoding.ASCII.GetString(message.ToArray())).ToJsonString() + "\0");
                        stream.Write(reply, 0, reply.Length);
                        message.Clear();
                    }
                }
            }
        }

        private JsonObject Answer(string text)
        {
            JsonObject request = null;
            try
            {
                request = JsonNode.Parse(text) as JsonObject;
            }
            catch (System.Text.Json.JsonException)
            {
            }
            string method = (string)request?["method"] ?? "";
            var reply = new JsonObject
            {
                ["method"] = method,
                ["step"] = request?["step"]?.DeepClone() ?? 0,
                ["error"] = true,
                ["errorDescription"] = "",
                ["params"] = new JsonObject()
            };
            if (request == null)
                reply["errorDescription"] = "Invalid JSON";
            else if (Error)
                reply["errorDescription"] = "Device busy";
            else if (method != "PingDevice")
                reply["errorDescription"] = "Unknown method " + method;
            else
            {
                reply["error"] = false;
                reply["params"] = new JsonObject
                {
                    ["terminalId"] = TerminalId,
                    ["merchantId"] = "M" + TerminalId.Substring(1),
                    ["serialNumber"] = "SN" + TerminalId.Substring(1)
                };
            }
            return reply;
        }
    }
}
