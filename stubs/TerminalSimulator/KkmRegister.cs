// Stand-in for a KKM cash register. Frames from the cashier PC carry a 2-byte big-endian length,
// then the bytes. A frame holding DC4 (0x14) starts an operation: the register answers ACK
// (0x06) and then a frame with its state ("PosState=0"), or EOT (0x04) when it refuses
// (--kkm-eot). Any other frame is a command: STX (0x02), "03", '=', the operation symbol, FS
// (0x1C), then tag=value pairs separated by FS (UTF-8). The answer is an SSI-style frame (02 66 01,
// length, JSON, LRC): to the terminal-id symbol 'T' the register's ids
// {"terminalId","merchantId"}; to another symbol or a malformed command an "errorDescription".
using System.IO;
using System.Text;
using System.Text.Json.Nodes;

namespace TerminalSimulator
{
    /// <summary>
    /// The KKM cash register.
    /// </summary>
    internal class KkmRegister
    {
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte DC4 = 0x14;

        public string TerminalId { get; set; }
        public bool Eot { get; set; }

        public void Serve(Stream stream)
        {
            while (true)
            {
                var length = Simulator.ReadExactly(stream, 2);
                if (length == null)
                    return;
                var frame = Simulator.ReadExactly(stream, length[0] << 8 | length[1]);
                if (frame == null)
                    return;
                if (frame.Length == 1 && frame[0] == DC4)
                {
                    if (Eot)
                    {
                        Write(stream, new[] { EOT });
                        continue;
                    }
                    Write(stream, new[] { ACK });
                    Write(stream, Encoding.ASCII.GetBytes("PosState=0"));
                    continue;
                }
                var reply = Simulator.SsiFrame(Encoding.UTF8.GetBytes(Answer(Encoding.UTF8.GetString(frame)).ToJsonString()));
                stream.Write(reply, 0, reply.Length);
            }
        }

        private JsonObject Answer(string command)
        {
            var fields = command.Split('\u001C');
            if (fields[0].Length != 5 || !fields[0].StartsWith("\u000203="))
                return new JsonObject { ["errorDescription"] = "Malformed command" };
            char symbol = fields[0][4];
            if (symbol != 'T')
                return new JsonObject { ["errorDescription"] = "Operation " + symbol + " is not supported" };
            return new JsonObject { ["terminalId"] = TerminalId, ["merchantId"] = "M" + TerminalId.Substring(1) };
        }

        /// <summary>
        /// A frame to the cashier PC: 2-byte big-endian length, then the bytes.
        /// </summary>
        private static void Write(Stream stream, byte[] data)
        {
            var frame = new byte[data.Length + 2];
            frame[0] = (byte)(data.Length >> 8);
            frame[1] = (byte)data.Length;
            data.CopyTo(frame, 2);
            stream.Write(frame, 0, frame.Length);
        }
    }
}
