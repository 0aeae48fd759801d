namespace POSServer.POSTerminals.Transport
{
    /// <summary>
    /// A byte link to a terminal, over TCP or a serial port.
    /// </summary>
    internal interface ITransport
    {
        void ClearStream();

        int Read(byte[] buffer, int offset, int count);

        byte[] Read(int length = 4096);

        void Write(byte[] data);
    }
}
