/*
 * Wraps a serial port as a byte transport for terminal exchanges. Both constructors open the port
 * at once with 8 data bits, no parity and one stop bit; the second also sets DTR and RTS and
 * subscribes to pin and error events, whose handlers only write console messages. Read(length)
 * polls the receive buffer and gathers bytes into the shared MemoryStream until the requested
 * count arrives or the time limit runs out. Both Write overloads put the caller's bytes into that
 * same stream, send it in one call and then empty it, so one instance serves one call at a time.
 * Dispose releases the stream, closes the port if it is open, and disposes the port.
 */
using POSServer.Interface;
using System;
using System.IO;
using System.IO.Ports;

namespace POSServer.POSTerminals.Transport
{
    //-------------------------------------------------------------------------
    internal class RS232Transport : ITransport, IDisposable
    {

        /// <summary>
        /// TryRead sets these when a read fails, and it clears the message at the start of every
        /// attempt, so they describe only the latest attempt.
        /// </summary>
        private TerminalStatuses errorCode;
        private string errorMessage = string.Empty;

        private readonly Serilog.ILogger logger;

        /// <summary>
        /// The field initializer creates an unopened port, and each constructor replaces it with
        /// the configured one.
        /// </summary>
        private SerialPort client = new SerialPort();

        /// <summary>
        /// This scratch buffer is shared by Read(int) and both Write overloads, and each of them
        /// empties it before or after use so no bytes carry over between calls.
        /// </summary>
        private MemoryStream memoryStream = new MemoryStream();

        //-------------------------------------------------------------------------
        public RS232Transport(string serialPort, int baudrate = 115200, int ReadTimeout = 120 * 1000, Serilog.ILogger? parentLogger = null)
        {
            logger = parentLogger;
            client = new SerialPort(serialPort, baudrate, Parity.None, 8, StopBits.One);
            client.ReadTimeout = ReadTimeout;

            // The port opens inside the constructor, so a missing or busy port makes construction
            // fail with the exception that SerialPort.Open throws.
            client.Open();
            memoryStream = new MemoryStream();
        }

        //-------------------------------------------------------------------------
        public RS232Transport(string serialPort, int baudrate = 115200, int ReadTimeout = 120 * 1000, bool DtrEnable = false, bool RtsEnable = false, Serilog.ILogger? parentLogger = null)
        {
            logger = parentLogger;
            client = new SerialPort(serialPort, baudrate, Parity.None, 8, StopBits.One);
            client.ReadTimeout = ReadTimeout;
            client.DtrEnable = DtrEnable;
            client.RtsEnable = RtsEnable;

            // The handlers are attached before Open so that events are reported from the moment
            // the port opens; of the two constructors, only this one attaches them.
            client.PinChanged += SerialPort_PinChanged;
            client.ErrorReceived += SerialPort_ErrorReceived;


            client.Open();
            memoryStream = new MemoryStream();
        }

        //-------------------------------------------------------------------------
        public void Dispose()
        {
            // The buffer is disposed first, and Close runs inside try so that a failing Close is
            // logged and the port is still disposed afterwards.
            memoryStream?.Dispose();
            if (client != null)
            {
                if (client.IsOpen)
                    try
                    {
                        logger?.Information("Closing COM port");
                        client.Close();
                    }
                    catch (Exception ex)
                    {
                        logger?.Fatal(ex, "Unhandled exception");
                    }
                client.Dispose();
            }
        }

        /// <summary>
        /// Gives callers the port's underlying Stream; it is null only when client is null, and
        /// SerialPort.BaseStream throws while the port is closed.
        /// </summary>
        internal Stream? streamBuffer => client?.BaseStream;

        #region Support method

        //-------------------------------------------------------------------------
        public void ClearStream()
        {
            // Discarding the bytes that are already pending keeps leftovers from an earlier
            // exchange from being read as part of the next reply; bytes that arrive after this
            // check are kept.
            if (client.BytesToRead > 0)
                client.ReadExisting();
        }

        //-------------------------------------------------------------------------
        private void SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            // Only the console message matters here, because the pin state that GetPinState
            // returns is discarded.
            GetPinState(e.EventType);
        }

        //-------------------------------------------------------------------------
        private bool GetPinState(SerialPinChange serialPinChange)
        {
            // For CD, CTS and DSR the result is the current level of the line that changed; for
            // Break, Ring and any other value it stays false.
            bool result = false;
            switch (serialPinChange)
            {
                case SerialPinChange.Break:
                    Console.WriteLine("Сигнал переривання (Break)!");
                    break;
                case SerialPinChange.CDChanged:
                    Console.WriteLine("Зміна стану Data Carrier Detect (CD).");
                    result = client.CDHolding;    // Carrier Detect is high (active)
                    break;
                case SerialPinChange.CtsChanged:
                    Console.WriteLine("Зміна стану Clear to Send (CTS).");
                    result = client.CtsHolding;
                    break;
                case SerialPinChange.DsrChanged:
                    Console.WriteLine("Зміна стану Data Set Ready (DSR).");
                    result = client.DsrHolding;    // Data Set Ready is high (active)
                    break;
                case SerialPinChange.Ring:
                    Console.WriteLine("Індикатор дзвінка (Ring) активовано.");
                    break;
            }
            return result;
        }

        //-------------------------------------------------------------------------
        private void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            // Each listed SerialError kind gets its own console message, and any other kind, such
            // as TXFull, falls through to the default message.
            switch (e.EventType)
            {
                case SerialError.RXOver:
                    Console.WriteLine("Переповнення буфера отриманих даних!");
                    break;
                case SerialError.Overrun:
                    Console.WriteLine("Переповнення приймача!");
                    break;
                case SerialError.RXParity:
                    Console.WriteLine("Помилка парності!");
                    break;
                case SerialError.Frame:
                    Console.WriteLine("Помилка кадру!");
                    break;
                default:
                    Console.WriteLine("Невідома помилка!");
                    break;
            }
        }

        #endregion

        #region ITransport methods



        //-------------------------------------------------------------------------
        public int Read(byte[] buffer, int offset, int count)
        {
            // A negative offset becomes 0 and a count of zero or less becomes the whole buffer
            // length, so Read(buf, -5, 0) on a 256-byte buffer asks for up to 256 bytes at offset
            // 0. The result can be smaller than requested, and SerialPort throws TimeoutException
            // once ReadTimeout passes.
            return client.Read(buffer, (offset < 0 ? 0 : offset), (count > 0 ? count : buffer.Length));
        }

        //-------------------------------------------------------------------------
        public byte[] Read(int length = 4096)
        {
            // Emptying the shared buffer first makes the returned array hold only this call's
            // bytes.
            memoryStream.SetLength(0);
            try
            {
                bool processing = true;

                // The time limit is measured from this moment and is never reset when bytes
                // arrive, so a reply that trickles in for 90 seconds ends at the next empty poll
                // with only what has arrived so far.
                DateTime allTime = DateTime.Now;
                while (processing)
                {
                    int BytesToRead = client.BytesToRead;
                    if (BytesToRead > 0)
                    {
                        // Each pass reads no more than the driver already holds, capped by what is
                        // still wanted, so client.Read does not block. For example, with length 10
                        // and 6 bytes waiting, the first pass takes 6 and leaves length at 4; if 7
                        // more then wait, the second pass takes min(7, 4) = 4, length reaches 0
                        // and the loop stops with 3 bytes left in the port.
                        var lengthPack = Math.Min(BytesToRead, length);
                        byte[] buffer = new byte[lengthPack];
                        var ln = client.Read(buffer, 0, lengthPack);

                        if (ln > 0)
                        {
                            memoryStream.Write(buffer, 0, ln);
                            length -= ln;
                        }
                        processing = length > 0;
                    }
                    else
                    {
                        // Таймаут 90 секунд
                        processing = ((DateTime.Now - allTime).TotalSeconds <= 90);
                    }

                    BytesToRead = client.BytesToRead;
                }

                // When the time limit ends the loop, the array can be shorter than requested or
                // empty, and no exception is raised for that.
                return memoryStream.ToArray();
            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown unchanged, so the caller still sees
                // the original type.
                Console.WriteLine("Error reading data: " + ex.Message);
                throw;
            }



          
        }

        /// <summary>
        /// On success bytesRead holds the count from Read and the result is true; on any exception
        /// bytesRead stays 0, the result is false, and errorMessage and errorCode record the
        /// failure.
        /// </summary>
        public bool TryRead(byte[] buffer, int offset, int count, out int bytesRead)
        {
            bool result = false;
            errorMessage = string.Empty;
            bytesRead = 0;
            try
            {
                bytesRead = Read(buffer, offset, count);
                result = true;
            }
            catch (Exception oEx)
            {
                errorMessage = oEx.Message;
                errorCode = TerminalStatuses.Exception;
            }
            return result;
        }

        //-------------------------------------------------------------------------
        public void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                // The buffer is empty on entry, because every write clears it in finally, so
                // exactly buffer[offset..offset+count) is sent; finally also empties it when the
                // port write throws.
                memoryStream.Write(buffer, offset, count);
                client.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);
            }
            finally
            {
                memoryStream.SetLength(0);
            }
        }

        //---------------------------------------------------------------------
        public void Write(byte[] data)
        {
            try
            {
                // An empty array leaves the buffer at length 0, so nothing is sent; a write
                // failure is printed to the console and rethrown.
                memoryStream.Write(data, 0, data.Length);
                if (memoryStream.Length > 0)
                {
                    client.Write(memoryStream.ToArray(), 0, (int)memoryStream.Length);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error writing data: " + ex.Message);
                throw;
            }
            finally
            {
                memoryStream.SetLength(0);
            }
        }
        #endregion
    }
}
