/*
 * Terminal class that writes to its own log file. It answers GetTerminalInfo by running the
 * GetTerminalID operation through a CommandBlock built for that single call from the device's
 * connection properties, and the block is disposed when the call returns.
 */
using POSServer.POSTerminals.KKM.Classes;
using Serilog;

namespace POSServer.POSTerminals.KKM
{
    internal class KKM20 : POSInterfaceBase
    {
        #region PRIVATE_ATTRIBUTES
        private ILogger logger;
        private string PathToLogs;
        /// <summary>
        /// Never reassigned in this class, so every CommandBlock receives true.
        /// </summary>
        private bool _NeedReconnect = true;
        private CommonClasses.DeviceDTO deviceDTO;
        private string SentryPointLog = "https://YOUR_SENTRY_KEY@sentry.example/sentry/17";
        #endregion PRIVATE_ATTRIBUTES

        #region CONSTRUCTORS
        /// <summary>
        /// Конструктор без параметрів
        /// </summary>
        /// <param name="pathToLogs"></param>
        public KKM20(string pathToLogs = null)
        {
            // A null pathToLogs falls back to the log directory configured in Program.settings.
            PathToLogs = pathToLogs ?? (string)Program.settings.Consts[CommonClasses.Consts.TypeConst.pathLogs];
            logger = CommonClasses.Logs.loggerConfiguration(System.IO.Path.Combine(PathToLogs, "KKM20_.log"), 31, SentryPointLog: SentryPointLog).CreateLogger();
        }

        /// <summary>
        /// Конструктор з параметрами
        /// </summary>
        /// <param name="deviceConfig"></param>
        /// <param name="pathToLogs"></param>
        public KKM20(CommonClasses.DeviceDTO deviceConfig, string pathToLogs = null) : this(pathToLogs)
        {
            // Runs after the parameterless constructor has set up the logger, through
            // this(pathToLogs).
            deviceDTO = deviceConfig;
        }
        #endregion CONSTRUCTORS

        public override Result GetTerminalInfo()
        {
            logger.Information(@"Start run command ""GetTerminalInfo""");
            // With the parameterless constructor, deviceDTO is null, so null properties reach
            // CommandBlock. The using statement disposes the block even if RunCommand throws.
            using (CommandBlock commandBlock = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                return commandBlock.RunCommand(OperationType.GetTerminalID);
            }
        }
    }
}
