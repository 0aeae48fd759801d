/*
 * Connects to a payment terminal over TCP when constructed. BaseClient Read and Write calls go
 * through the connection's network stream, which the constructor fetches once and keeps. Any
 * failure while connecting or setting timeouts is logged and rethrown as
 * ServiceCommandsExceptions.
 */
using Serilog;
using POSServer.Interface;
using System;
using System.Net.Sockets;

namespace POSServer.POSTerminals
{
    class ClientTCP : BaseClient, IDisposable
    {
        private string host = string.Empty;
        private uint port;
        private TcpClient client;
        private NetworkStream stream;

        public ClientTCP(CommonClasses.DeviceDTO deviceDTO)
        {
            if (deviceDTO.properties is CommonClasses.TCPConnectProperties properties)
            {
                host = properties.host;
                port = properties.port;
            }
            else
            {
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.ArgumentError, Newtonsoft.Json.JsonConvert.SerializeObject(deviceDTO));
            }
            try
            {
                // The TcpClient constructor connects synchronously. A port above int.MaxValue
                // turns negative in the cast, is rejected, and lands in the catch below.
                client = new TcpClient(host, (int)port)
                {
                    SendTimeout = 30000,
                    ReceiveTimeout = 60000
                };

                stream = streamBuffer;
                // Stream timeouts act on the same socket, so the 20 s write and 50 s read limits
                // replace the 30 s and 60 s set just above.
                stream.WriteTimeout = 20000;
                stream.ReadTimeout = 50000;
            }
            catch (System.Exception ex)
            {
                Log.Fatal(ex,"Unhandled exception");
                throw new ServiceCommandsExceptions(ex);
            }
        }

        public void Dispose()
        {
            client?.Dispose();
        }

        public NetworkStream streamBuffer
        {
            get
            {
                if (client == null)
                {
                    return null;
                }
                return client.GetStream();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Returns 0 once the terminal closes the connection, which ConnectManager treats as
            // the end of a reply.
            return stream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }
    }
}
