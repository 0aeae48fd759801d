/*
 * Picks a TCP or serial client from the device's connection properties and runs text commands on
 * the terminal as a request and reply exchange. ExecuteCommand checks the client and may ping the
 * terminal first. ExecuteCommandOnTerminal then writes the command as ASCII ending in a zero byte,
 * waits, and gathers the reply chunks into a byte array, which GetResponse can parse from JSON
 * into a RootObject. Dispose sets the shared client to null, after which ExecuteCommand refuses to
 * run.
 */
using CommonClasses;
using POSServer.Interface;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace POSServer.POSTerminals
{
    class ConnectManager : IDisposable
    {
        private BaseClient client;
        private bool pingBeforeCommand;
        public int timeOut = 120000;
        /// <summary>
        /// Milliseconds to sleep between writing a command and reading its reply; 0 or less skips
        /// the pause.
        /// </summary>
        public int delayRunNextCommand = 3000;

        public ConnectManager(DeviceDTO deviceDTO, bool pingDeviceBeforeCommand = false)
        {
            Log.Information("Start initialization manager");
            pingBeforeCommand = pingDeviceBeforeCommand;

            switch (deviceDTO.properties)
            {
                case CommonClasses.TCPConnectProperties _:
                    client = new ClientTCP(deviceDTO);
                    break;
                case CommonClasses.RS232ConnectProperties _:
                    client = new ClientRS232(deviceDTO);
                    break;
                case CommonClasses.LinuxRS232ConnectProperties _:
                    client = new ClientRS232(deviceDTO);
                    break;
                default:
                    throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.ArgumentError, Newtonsoft.Json.JsonConvert.SerializeObject(deviceDTO));
            }

            Log.Information("Manager is created");
        }

        public void Dispose()
        {
            if (client != null)
            {
                (client as IDisposable)?.Dispose();
                client = null;
            }
            Log.Information("Manager disposed");
        }

        public RootObject GetResponse(byte[] responseData)
        {
            RootObject response = null;
            try
            {
                var jsonString = Encoding.ASCII.GetString(responseData);
                try
                {
                    response = Newtonsoft.Json.JsonConvert.DeserializeObject<RootObject>(jsonString);
                }
                catch (Newtonsoft.Json.JsonReaderException)
                {
                    // Malformed JSON becomes JsonFormatError carrying the raw text. That
                    // exception, like any other thrown from the inner block, is caught by the
                    // outer catch and wrapped again in a ServiceCommandsExceptions.
                    throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.JsonFormatError, jsonString);
                }
                catch (System.Exception ex)
                {
                    throw new ServiceCommandsExceptions(ex);
                }
            }
            catch (System.Exception ex)
            {
                throw new ServiceCommandsExceptions(ex);
            }
            // May be null when the parser yields no object, so callers check it, as ServicePing
            // does.
            return response;
        }
        private bool ServicePing()
        {
            Log.Information("Start service ping");
            bool result = false;
            // Any exception ends the ping with false: ServiceCommandsExceptions are dropped with
            // no log entry, and other exceptions are logged.
            try
            {
                // This command already ends in a zero byte, so none is appended. It also goes
                // through the delay, so a pinged command waits twice, 6 s with the default.
                RootObject response = GetResponse(ExecuteCommandOnTerminal("\0{\"method\":\"PingDevice\",\"step\":0}\0"));
                if (response != null)
                {
                    // The ping succeeds only when a reply was parsed and its error flag is false.
                    result = !response.error;
                }
            }
            catch (ServiceCommandsExceptions)
            {

            }
            catch (System.Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
            }
            return result;
        }

        private byte[] ExecuteCommandOnTerminal(string cmd)
        {
            Log.Information("Start running command on terminal");
            // Each read takes at most 10240 bytes; longer replies arrive over several passes and
            // are joined in the memory stream.
            var buffer = new byte[10240];
            int len;

            using (var stream = new MemoryStream())
            {
                // A zero byte is appended unless one is already there, so "abc" goes out as four
                // bytes; characters outside ASCII are sent as '?'.
                byte[] data = Encoding.ASCII.GetBytes(cmd + (cmd.EndsWith('\0') ? "" : "\0"));
                Log.Information("Write data > \"" + Encoding.ASCII.GetString(data) + "\"");
                try
                {
                    client.Write(data, 0, data.Length);
                }
                catch (System.Exception ex)
                {
                    throw new ServiceCommandsExceptions(ex);
                }
                if (delayRunNextCommand > 0)
                {
                    Thread.Sleep(delayRunNextCommand);
                }
                Log.Information("Start read data from terminal");

                bool wait = true;
                // Keeps reading until a chunk ends in a zero byte or the terminal closes the link; a
                // reply whose terminator lands mid-chunk keeps the loop waiting until the read
                // timeout throws.
                while (wait)
                {
                    try
                    {
                        len = client.Read(buffer, 0, buffer.Length);
                        if (len > 0)
                        {
                            stream.Write(buffer, 0, len);
                            // The zero byte that ends the reply stays in the returned array.
                            if (buffer[len - 1] == 0) // end of packets
                            {
                                wait = false;
                            }
                            Log.Information("Data > HEX : " + BitConverter.ToString(buffer, 0, len));
                        }
                        else
                        {
                            wait = false;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Log.Fatal(ex, "Unhandled exception");
                        // Read failures, timeouts included, discard the bytes gathered so far.
                        throw new ServiceCommandsExceptions(ex);
                    }
                }
                return stream.ToArray();
            }
        }

        public byte[] ExecuteCommand(string cmd)
        {
            if (client == null)
            {
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.DeviceManagerIsNotInitialized);
            }
            // The ping runs only if it was requested at construction. When it fails, the command
            // is never sent and DeviceNotFound is thrown.
            if (pingBeforeCommand && !ServicePing())
            {
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.DeviceNotFound);
            }
            return ExecuteCommandOnTerminal(cmd);
        }
    }
}
