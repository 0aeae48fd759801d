/*
 * Wraps a TCP connection as a byte transport. The constructor connects to host and port at once
 * and sets timeouts on both the socket and its NetworkStream. Read and Write pass straight through
 * to the stream, while Read(length) gathers up to length bytes through a scratch MemoryStream
 * until the peer stops sending. Failures in Read(length), Write and TryRead are wrapped in
 * ServiceCommandsExceptions and stored, and ErrorCode, ErrorMessage and ErrorDescription report
 * the last stored failure.
 */
using POSServer.Interface;
using System;
using System.IO;
using System.Net.Sockets;
namespace POSServer.POSTerminals.Transport
{
    //-------------------------------------------------------------------------
    internal class TCPTransport : ITransport, IDisposable
    {
        /// <summary>
        /// This is null until the first failure. Each later failure replaces it, and a successful
        /// call does not clear it.
        /// </summary>
        private ServiceCommandsExceptions exceptions;

        private readonly Serilog.ILogger logger;

        private TcpClient client;
        private NetworkStream networkStream;

        /// <summary>
        /// Until a failure is stored, ErrorCode reports the generic TerminalStatuses.Exception code
        /// and both texts are empty.
        /// </summary>
        public int ErrorCode { get { return exceptions?.ErrorCode ?? TerminalStatuses.Exception.Code(); } }

        public string ErrorMessage { get { return exceptions?.ErrorMessage ?? ""; } }

        public string ErrorDescription { get { return exceptions?.ErrorDescription ?? ""; } }

        private MemoryStream memoryStream;

        //-------------------------------------------------------------------------
        public TCPTransport(string host, int port, Serilog.ILogger? parentLogger = null)
        {
            logger = parentLogger;
            // The TcpClient(host, port) constructor connects synchronously, so an unreachable
            // endpoint makes construction throw.
            client = new TcpClient(host, port);
            client.SendTimeout = 30 * 1000;
            client.ReceiveTimeout = 150 * 1000;
            networkStream = client.GetStream();
            // Reads through networkStream fail with an IOException after 145 seconds without data,
            // and writes fail after 25 seconds.
            networkStream.WriteTimeout = 25 * 1000;
            networkStream.ReadTimeout = 145 * 1000;

            memoryStream = new MemoryStream();
        }

        //-------------------------------------------------------------------------
        public void Dispose()
        {
           
            // The stream is disposed before the client is closed.
            networkStream?.Dispose();

            if (client != null)
                client.Close();
        }

        public void ClearStream()
        {
            // The loop drains only data that has already been received; it stops as soon as
            // DataAvailable is false, so bytes that arrive later stay in place. Each pass discards
            // up to 100 KB.
            while (networkStream.DataAvailable)
            {
                byte[] trashBuffer = new byte[1024 * 100];
                Read(trashBuffer, 0, trashBuffer.Length);
            }
        }

        //-------------------------------------------------------------------------
        public int Read(byte[] buffer, int offset, int count)
        {
            // This returns the bytes available up to count, or 0 once the peer has closed, and its
            // exceptions pass through unwrapped.
            return networkStream.Read(buffer, offset, count);
        }

        public bool TryRead(byte[] buffer, int offset, int count, out int bytesRead)
        {
            bool result = false;
            bytesRead = 0;
            try
            {
                bytesRead = Read(buffer, offset, count);
                result = true;
            }
            catch (Exception oEx)
            {
                // As in the serial transport, a failure returns false and is kept for ErrorCode and
                // the messages.
                exceptions = new ServiceCommandsExceptions(oEx);
            }
            return result;
        }

        //-------------------------------------------------------------------------
        public byte[] Read(int length = 4096)
        {

            // Each pass reads into the start of buffer and appends the bytes to memoryStream.
            // offset counts the total so far, and each request asks only for the remainder. For
            // example, with length 100, reads of 60 and then 40 return 100 bytes, while 60
            // followed by a closed connection returns 60.
            byte[] buffer = new byte[length];
            int offset = 0;

            try
            {
                while (offset < length)
                {
                    int ln = networkStream.Read(buffer, 0, length - offset);
                    if (ln > 0)
                    {
                        memoryStream.Write(buffer, 0, ln);
                        offset += ln;
                    }
                    else
                        break;
                }
                // ToArray takes the copy before finally empties the stream, so the returned array
                // is unaffected by that reset.
                return memoryStream.ToArray();
            }
            catch (Exception ex)
            {
                memoryStream.SetLength(0);
                // The caller receives the ServiceCommandsExceptions wrapper, not the original
                // exception, and the same object is kept for the Error properties.
                throw exceptions = new ServiceCommandsExceptions(ex);
            }

            finally
            {
                memoryStream.SetLength(0);
            }

        }

        //-------------------------------------------------------------------------
        public void Write(byte[] buffer, int offset, int count)
        {
            try
            {
                // Writing goes straight to the network with no buffering; clearing memoryStream
                // afterwards only keeps it empty for the next Read(length).
                networkStream.Write(buffer, offset, count);
            }
            catch (Exception ex)
            {
                memoryStream.SetLength(0);
                throw exceptions = new ServiceCommandsExceptions(ex);
            }
            finally
            {
                memoryStream.SetLength(0);
            }
        }

        public void Write(byte[] buffer)
        {
            // The whole array is sent, and failures are wrapped and stored as in the ranged
            // overload.
            Write(buffer, 0, buffer.Length);
        }
    }
}
