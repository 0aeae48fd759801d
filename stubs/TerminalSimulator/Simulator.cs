// Stand-in for the terminals the server drives over TCP: an SSI JSON card terminal, a PrivatJSON
// card terminal and a KKM cash register, each listening on its own 127.0.0.1 port and answering
// every request from what the request carries and from the device's own state (SsiTerminal.cs,
// PrivatTerminal.cs, KkmRegister.cs say how). Each device's terminal id is its letter and its
// port: S, P or K, then the port in 7 digits (SSI on port 9101 is "S0009101").
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TerminalSimulator
{
    /// <summary>
    /// The simulated devices. A port of 0 takes a free port (read it back after Start); a device
    /// without a port is not started.
    /// </summary>
    public class Simulator : IDisposable
    {
        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly int? ssiPort;
        private readonly int? privatPort;
        private readonly int? kkmPort;
        private readonly SsiTerminal ssi = new SsiTerminal();
        private readonly PrivatTerminal privat = new PrivatTerminal();
        private readonly KkmRegister kkm = new KkmRegister();

        public int SsiPort { get; private set; }
        public int PrivatPort { get; private set; }
        public int KkmPort { get; private set; }

        /// <summary>
        /// The SSI terminal's replies carry a wrong LRC, as on a noisy line.
        /// </summary>
        public bool SsiBadLrc { get => ssi.BadLrc; set => ssi.BadLrc = value; }

        /// <summary>
        /// The PrivatJSON terminal answers every request with "error":true.
        /// </summary>
        public bool PrivatError { get => privat.Error; set => privat.Error = value; }

        /// <summary>
        /// The cash register refuses every operation with EOT instead of ACK.
        /// </summary>
        public bool KkmEot { get => kkm.Eot; set => kkm.Eot = value; }

        public Simulator(int? ssiPort = null, int? privatPort = null, int? kkmPort = null)
        {
            this.ssiPort = ssiPort;
            this.privatPort = privatPort;
            this.kkmPort = kkmPort;
        }

        public void Start()
        {
            if (ssiPort.HasValue)
            {
                SsiPort = Listen(ssiPort.Value, ssi.Serve);
                ssi.TerminalId = $"S{SsiPort:D7}";
            }
            if (privatPort.HasValue)
            {
                PrivatPort = Listen(privatPort.Value, privat.Serve);
                privat.TerminalId = $"P{PrivatPort:D7}";
            }
            if (kkmPort.HasValue)
            {
                KkmPort = Listen(kkmPort.Value, kkm.Serve);
                kkm.TerminalId = $"K{KkmPort:D7}";
            }
        }

        public void Stop()
        {
            lock (listeners)
            {
                foreach (var listener in listeners)
                    listener.Stop();
                listeners.Clear();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Accepts connections on the port until Stop; each connection is served on its own thread.
        /// </summary>
        private int Listen(int port, Action<Stream> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            lock (listeners)
                listeners.Add(listener);
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        new Thread(() => Serve(client, serve)) { IsBackground = true }.Start();
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client, Action<Stream> serve)
        {
            using (client)
            {
                try
                {
                    serve(client.GetStream());
                }
                catch (IOException)
                {
                    // the other side closed the connection
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        /// <summary>
        /// Exactly count bytes from the stream, or null if it ends first.
        /// </summary>
        internal static byte[] ReadExactly(Stream stream, int count)
        {
            var data = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                int read = stream.Read(data, offset, count - offset);
                if (read <= 0)
                    return null;
                offset += read;
            }
            return data;
        }

        /// <summary>
        /// XOR of the bytes, the check byte of an SSI frame.
        /// </summary>
        internal static byte Lrc(byte[] data, int count)
        {
            byte lrc = 0;
            for (int i = 0; i < count; i++)
                lrc ^= data[i];
            return lrc;
        }

        /// <summary>
        /// An SSI frame: 02 66 01, the body's length (big-endian), the body and its LRC.
        /// </summary>
        internal static byte[] SsiFrame(byte[] body, bool badLrc = false)
        {
            var frame = new byte[body.Length + 6];
            frame[0] = 0x02;
            frame[1] = 0x66;
            frame[2] = 0x01;
            frame[3] = (byte)(body.Length >> 8);
            frame[4] = (byte)body.Length;
            Array.Copy(body, 0, frame, 5, body.Length);
            frame[frame.Length - 1] = (byte)(Lrc(body, body.Length) ^ (badLrc ? 0xFF : 0));
            return frame;
        }
    }
}
