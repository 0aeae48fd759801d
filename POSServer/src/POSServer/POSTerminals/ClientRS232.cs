/*
 * Opens a serial link to a payment terminal, given either a numbered Windows port or a Linux
 * device path, and serves BaseClient reads and writes through it. The constructor reads the
 * connection properties, builds the port at 8 data bits, no parity and one stop bit, and opens it
 * at once, so a constructed object is already connected. Read and Write pass straight to the port,
 * and Dispose closes it. Failures to open or close are logged and rethrown as
 * ServiceCommandsExceptions.
 */
using POSServer.Interface;
using Serilog;
using System;
using System.IO;
using System.IO.Ports;

namespace POSServer.POSTerminals
{
    class ClientRS232 : BaseClient, IDisposable
    {
        private string mode = "commopenauto";
        private string serialPort = string.Empty;
        private uint baudrate = 115200;
        private SerialPort client = new SerialPort();
        private MemoryStream stream = new MemoryStream();
        private string defaultMerchant = string.Empty;


        public ClientRS232(CommonClasses.DeviceDTO deviceDTO)
        {
            // Only the two serial property types are accepted; any other properties object throws
            // ArgumentError, with the whole device serialised as JSON.
            switch(deviceDTO.properties)
            {
                case CommonClasses.RS232ConnectProperties properties:
                    if (properties.port > 0)
                    {
                        mode = "commopen";
                    }
                    // The number becomes a Windows port name: port 3 gives "COM3" and mode
                    // "commopen", while port 0 gives "COM0" and mode keeps its default.
                    serialPort = "COM" + properties.port;
                    baudrate = properties.baudrate;
                    defaultMerchant = properties.merchant_id;
                    break;
                case CommonClasses.LinuxRS232ConnectProperties properties:
                    if (!string.IsNullOrEmpty(properties.port))
                    {
                        mode = "commopen";
                    }
                    serialPort = properties.port;
                    baudrate = properties.baudrate;
                    defaultMerchant = properties.merchant_id;
                    break;
                default:
                    throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.ArgumentError, Newtonsoft.Json.JsonConvert.SerializeObject(deviceDTO));
            }

            try
            {
                // Reads block for up to 120000 ms, two minutes, before SerialPort throws a
                // TimeoutException; no write timeout is set.
                client = new SerialPort(serialPort, (int)baudrate, Parity.None, 8, StopBits.One)
                {
                    ReadTimeout = 120000
                };
                client.Open(); //open the port
            }
            catch (System.Exception ex)
            {
                Log.Fatal(ex, "Exception");
                // Errors opening the port, such as a missing or busy port, become a
                // ServiceCommandsExceptions built from the code, message and description that
                // AdditionalData returns.
                var additionalData = ex.AdditionalData();
                throw new ServiceCommandsExceptions(additionalData.ErrorCode, additionalData.ErrorMessage, additionalData.ErrorDescription);
            }
        }

        public void Dispose()
        {
            if (client != null)
            {
                // Close runs only on an open port; if it throws, the exception leaves before the
                // port object is disposed.
                if (client.IsOpen)
                {
                    try
                    {
                        Log.Information("Closing COM port");
                        client.Close();
                    }
                    catch (System.Exception ex)
                    {
                        Log.Fatal(ex, "Unhandled exception");
                        var additionalData = ex.AdditionalData();
                        throw new ServiceCommandsExceptions(additionalData.ErrorCode, additionalData.ErrorMessage, additionalData.ErrorDescription);
                    }
                }
                client?.Dispose();
            }
        }

        public Stream streamBuffer
        {
            get
            {
                if (client == null)
                {
                    return null;
                }
                return client.BaseStream;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            // Blocks until at least one byte arrives or the timeout expires, and may return fewer
            // than count bytes.
            return client.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            client.Write(buffer, offset, count);
        }
    }
}
