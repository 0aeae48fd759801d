using System;
using CommonClasses;
using POSServer.Interface;
using POSServer.POSTerminals.Transport;
using Serilog;

namespace POSServer.POSTerminals
{
    /// <summary>
    /// One open link to a terminal, over TCP or a serial port as its connection parameters say.
    /// The link is opened on construction and closed on Dispose.
    /// </summary>
    internal class Device : IDisposable
    {
        private readonly ITransport transport;
        private readonly ILogger logger;

        public Device(ConnectProperties properties, ILogger parentLogger) : this(properties, false, parentLogger)
        {
        }

        /// <param name="dtrEnable">Raise DTR on a serial link (a cash register waits for it).</param>
        public Device(ConnectProperties properties, bool dtrEnable, ILogger parentLogger)
        {
            logger = parentLogger;
            try
            {
                switch (properties)
                {
                    case TCPConnectProperties tcp:
                        transport = new TCPTransport(tcp.host, (int)tcp.port, logger);
                        break;
                    case RS232ConnectProperties rs232:
                        transport = new RS232Transport("COM" + rs232.port, (int)rs232.baudrate, DtrEnable: dtrEnable, parentLogger: logger);
                        break;
                    case LinuxRS232ConnectProperties linux:
                        transport = new RS232Transport(linux.port, (int)linux.baudrate, DtrEnable: dtrEnable, parentLogger: logger);
                        break;
                    default:
                        throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.ArgumentError, "connection parameters");
                }
            }
            catch (ServiceCommandsExceptions)
            {
                throw;
            }
            catch (Exception ex)
            {
                logger?.Error(ex, "Device connect");
                throw new ServiceCommandsExceptions(ex);
            }
        }

        public void ClearStream()
        {
            transport.ClearStream();
        }

        public bool WriteData(byte[] data)
        {
            logger?.Debug("Write > " + BitConverter.ToString(data));
            transport.Write(data);
            return true;
        }

        /// <summary>
        /// Exactly count bytes; a link that ends or times out first throws.
        /// </summary>
        public byte[] ReadData(int count)
        {
            var data = transport.Read(count);
            logger?.Debug("Read < " + BitConverter.ToString(data));
            if (data.Length < count)
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.IOExceptionTerminal, $"read {data.Length} of {count} bytes");
            return data;
        }

        public void Dispose()
        {
            (transport as IDisposable)?.Dispose();
        }
    }
}
