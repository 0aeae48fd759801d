namespace POSServer.POSTerminals
{
    /// <summary>
    /// A byte link to a terminal (TCP or serial port) used by ConnectManager.
    /// </summary>
    abstract class BaseClient
    {
        public abstract int Read(byte[] buffer, int offset, int count);

        public abstract void Write(byte[] buffer, int offset, int count);
    }
}
