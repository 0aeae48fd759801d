/*
 * Owns a Device built from the given connection properties and releases it on Dispose. It logs
 * through the caller's logger instead of creating its own.
 */
using CommonClasses;
using POSServer.POSTerminals.KKM.Classes;
using Serilog;
using System;

namespace POSServer.POSTerminals.KKM
{
    internal class TransportProtocol : IDisposable
    {
        private readonly ILogger logger;
        private Device _device;

        public TransportProtocol(ConnectProperties properties, ILogger parentLogger)
        {
            logger = parentLogger;
            logger.Information("Create transport protocol");
            _device = new Device(properties, true, logger);
        }

        public void Dispose()
        {
            // Null-conditional, so a null _device is skipped instead of throwing.
            _device?.Dispose();
        }
    }
}
