/*
 * Implements the POSInterfaceBase operations for one device. Each call runs through a new
 * CommandBlock built from the device properties, the reconnect flag and this instance's logger,
 * and the block is disposed when the call ends. Results arrive as Result and are converted by
 * ToBaseResponseDTO, except for GetTerminalInfo, which returns the Result unchanged. Refund and
 * Void pass requests to each other depending on which identifier is present, and PrintBatchTotals
 * reuses GetBatchTotals.
 */
using POSServer.Interface;
using CommonClasses;
using Serilog;
using System.IO;

namespace POSServer.POSTerminals.SSI
{
    internal class JSON : POSInterfaceBase
    {
        #region private elements

        private CommonClasses.DeviceDTO deviceDTO;
        private string PathToLogs;
        private Serilog.ILogger logger;
        /// <summary>
        /// Passed unchanged to every CommandBlock; nothing in this class changes it.
        /// </summary>
        private bool _NeedReconnect = true;
        private string SentryPointLog = @"https://SENTRY_PUBLIC_KEY@sentry.example/17";

        private string lang = "ua";

        #endregion

        /// <summary>
        /// Without pathToLogs the driver logs into the server's logs folder.
        /// </summary>
        internal JSON(CommonClasses.DeviceDTO deviceConfig, string pathToLogs = null) : base()
        {
            this.deviceDTO = deviceConfig;
            // When no path is given, the logs folder comes from the server settings.
            this.PathToLogs = pathToLogs ?? (string)Program.settings.Consts[CommonClasses.Consts.TypeConst.pathLogs];
            string fileLogAll = Path.Combine(PathToLogs, "ssijson_.log");
            // Every instance writes to ssijson_.log under PathToLogs.
            logger = Logs.loggerConfiguration(fileLogAll, 31, SentryPointLog).CreateLogger();
        }

        public override Result GetTerminalInfo()
        {
            logger.Information("Start run command \"GetTerminalInfo\"");
            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                return block.RunCommand(Action.GetTerminalInfo);
            }
        }

        public override BaseResponseDTO Purchase(CommonClasses.PerformPurchaseDTO value)
        {
            Log.Information("Start run command \"Purchase\"");
            // This placeholder failure is always replaced by the converted result of RunCommand.
            BaseResponseDTO result = new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.ValueIsNullOrEmpty.Code(),
                error = TerminalStatuses.ValueIsNullOrEmpty.Description(lang),
                msg = TerminalStatuses.ValueIsNullOrEmpty.DescriptionAdditional(lang)
            };
            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                // The amount is sent as text with a fixed currency code "980".
                result = block.RunCommand(Action.Purchase, new Parameters
                {
                    { "transAmount", value.amount.ToString() },
                    { "transCurrency", "980" },
                    { "merchantId", value.merchant_id },
                    { "discountedAmount", value.discountedAmount.ToString() }
                }).ToBaseResponseDTO();

                // A txn_type of 0 left by the terminal is replaced with Purchase, the type of this
                // call.
                if (result?.result != null && result.result.txn_type == 0)
                    result.result.txn_type = (byte)TransactionType.Purchase;
            }
            return result;
        }

        public override BaseResponseDTO Refund(CommonClasses.PerformVoidDTO value)
        {
            Log.Information("Start run command \"Refund\"");
            // A request with no rrn but with an invoice number is handled as a Void. Void sends
            // the opposite case back here, and when both or neither identifiers are present each
            // method runs its own command, so the two methods never call each other in a loop.
            if (string.IsNullOrWhiteSpace(value.rrn) && !string.IsNullOrWhiteSpace(value.invoicenum))
                return Void(value);

            BaseResponseDTO result = new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.ValueIsNullOrEmpty.Code(),
                error = TerminalStatuses.ValueIsNullOrEmpty.Description(lang),
                msg = TerminalStatuses.ValueIsNullOrEmpty.DescriptionAdditional(lang)
            };

            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                result = block.RunCommand(Action.Refund, new Parameters
                {
                    { "transAmount", value.amount.ToString() },
                    { "transCurrency", "980" },
                    { "rrn", value.rrn },
                    { "merchantId", value.merchant_id }
                }).ToBaseResponseDTO();

                // A txn_type of 0 is filled with Refund.
                if (result?.result != null && result.result.txn_type == 0)
                    result.result.txn_type = (byte)TransactionType.Refund;
            }
            
            return result;
        }

        public override BaseResponseDTO Void(CommonClasses.PerformVoidDTO value)
        {
            Log.Information("Start run command \"Void\"");
            // The mirror of the check in Refund: a request that has only an rrn goes to Refund.
            if (string.IsNullOrWhiteSpace(value.invoicenum) && !string.IsNullOrWhiteSpace(value.rrn))
                return Refund(value);

            BaseResponseDTO result = new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.ValueIsNullOrEmpty.Code(),
                error = TerminalStatuses.ValueIsNullOrEmpty.Description(lang),
                msg = TerminalStatuses.ValueIsNullOrEmpty.DescriptionAdditional(lang)
            };

            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                result = block.RunCommand(Action.Void, new Parameters
                {
                    { "invoiceNum", value.invoicenum }
                }).ToBaseResponseDTO();

                // A txn_type of 0 is filled with Void.
                if (result?.result != null && result.result.txn_type == 0)
                    result.result.txn_type = (byte)TransactionType.Void;
            }
            
            return result;
        }

        public override BaseResponseDTO GetBatchTotals(string merchant_id = "")
        {
            Log.Information("Start run command \"GetBatchTotals(" + merchant_id + ")\"");
            BaseResponseDTO result = new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.ValueIsNullOrEmpty.Code(),
                error = TerminalStatuses.ValueIsNullOrEmpty.Description(lang),
                msg = TerminalStatuses.ValueIsNullOrEmpty.DescriptionAdditional(lang)
            };

            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                // Batch totals come from the X report command, with a detailed report requested.
                result = block.RunCommand(Action.XReport, new Parameters
                {
                    { "merchantId", merchant_id },
                    { "isDetailReport", true }
                }).ToBaseResponseDTO();
            }

            return result;
        }

        public override BaseResponseDTO PrintBatchTotals(string merchant_id = "")
        {
            Log.Information("Start run command \"PrintBatchTotals(" + merchant_id + ")\"");
            // Nothing separate is printed; the result is the same as GetBatchTotals.
            return GetBatchTotals(merchant_id);
        }

        public override BaseResponseDTO Settlement(string merchant_id = "")
        {
            Log.Information("Start run command \"Settlement(" + merchant_id + ")\"");
            BaseResponseDTO result = new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.ValueIsNullOrEmpty.Code(),
                error = TerminalStatuses.ValueIsNullOrEmpty.Description(lang),
                msg = TerminalStatuses.ValueIsNullOrEmpty.DescriptionAdditional(lang)
            };

            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                // Settlement uses the Z report command, with a detailed report requested.
                result = block.RunCommand(Action.ZReport, new Parameters
                {
                    { "merchantId", merchant_id },
                    { "isDetailReport", true }
                }).ToBaseResponseDTO();
            }
            
            return result;
        }

        public override BaseResponseDTO PrintLastSettleCopy(string merchant_id = "")
        {
            Log.Information("Start run command \"PrintLastSettleCopy(" + merchant_id + ")\"");
            BaseResponseDTO result = new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.ValueIsNullOrEmpty.Code(),
                error = TerminalStatuses.ValueIsNullOrEmpty.Description(lang),
                msg = TerminalStatuses.ValueIsNullOrEmpty.DescriptionAdditional(lang)
            };

            using (var block = new CommandBlock(deviceDTO?.properties, _NeedReconnect, logger))
            {
                // Fetches the receipt of the last report.
                result = block.RunCommand(Action.GetLastReportReceipt).ToBaseResponseDTO();
            }
            
            return result;
        }
    }
}
