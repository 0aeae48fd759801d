/*
 * Adapts a card terminal, reached through POSDriver and PosApi, to the server's POS interface. The
 * constructors build the driver with a connection path, taken from the device config when one is
 * given, and a log file stamped with the creation time, and they start pruning older log files
 * that match the same pattern. Each operation opens a CommandBlock on the shared driver, sends an
 * action code with a Parameters list through RunCommand, and turns the Result into a
 * BaseResponseDTO. Purchase and Refund follow up with a transaction status query when the reply
 * has a transaction number but no RRN.
 */
using CardPay;
using CommonClasses;
using POSServer.Interface;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace POSServer.POSTerminals
{
    //----------------------------------------------------------------------------------
    /// <summary>
    /// Объект работы с оборудованием
    /// </summary>
    class VerifonePrintec : POSInterfaceBase
    {
        private string PathToLogs;

        /// <summary>
        /// A single PosApi instance is handed to the driver and also supplies the action and
        /// parameter codes.
        /// </summary>
        private CardPay.PosApi posApi;

        /// <summary>
        /// Every CommandBlock in the class runs on this one driver.
        /// </summary>
        private POSDriver _driver;

        /// <summary>
        /// This selects the language of the texts for CommandExecutionError results; the default is
        /// "ua".
        /// </summary>
        public string Language { get; set; } = "ua";

        public string id { get; set; } = string.Empty;

        public bool connected { get; set; }

        /// <summary>
        /// Holds "host", "host:port" or "COMn", built by the config constructor; the parameterless
        /// constructor leaves it empty.
        /// </summary>
        private string _connectPath = string.Empty;

        /// <summary>
        /// Nothing in this class changes it, so every CommandBlock receives true.
        /// </summary>
        private bool _NeedReconnect = true;

        private bool breakCurrentCommand { get; set; }


        public VerifonePrintec(string? pathToLogs = null)
        {
            // This constructor gives the driver an empty connectPath, because _connectPath is
            // still empty at this point.
            posApi = new PosApi();

            // Without a log folder the driver logs into the server's logs folder.
            pathToLogs ??= (string)Program.settings.Consts[CommonClasses.Consts.TypeConst.pathLogs];
            // The log name carries the construction time down to the second, in the form
            // printec_yyyyMMdd_HHmmss.log, so each instance writes its own file.
            _driver = new POSDriver
            {
                posApi = posApi,
                connectPath = _connectPath,
                logName = Path.Combine(pathToLogs, $"printec_{System.DateTime.Now:yyyyMMdd_HHmmss}.log")
            };

             // The cutoff is today's midnight minus limitDaysLogs days, and only files matching
             // printec_*.log in the log folder are passed for deletion. For example, a limit of 30
             // gives a cutoff 30 days before today.
             CommonClasses.Logs.StartDeleteLogs(pathToLogs, "printec_*.log", System.DateTime.Now.Date.AddDays(-Program.POSConfig.limitDaysLogs));
        }


        /// <summary>
        /// 
        /// </summary>
        /// <param name="deviceConfig"></param>
        public VerifonePrintec(DeviceDTO deviceConfig, string? pathToLogs = null)
        {
            pathToLogs ??= (string)Program.settings.Consts[CommonClasses.Consts.TypeConst.pathLogs];
            // The config's id is copied so the instance can be matched to its device entry.
            id = deviceConfig.id;
            posApi = new PosApi();

            var properties = deviceConfig.properties;
            if (properties is TCPConnectProperties tcpConnectProperties)
            {
                // With host "pos1" and port 2000 the path becomes "pos1:2000", and with port 0 it
                // is just "pos1".
                _connectPath = tcpConnectProperties.host + (tcpConnectProperties.port == 0 ? "" : string.Format(":{0}", tcpConnectProperties.port));
            }
            else if (properties is RS232ConnectProperties rs232ConnectProperties)
            {
                // A serial port number such as 3 becomes "COM3".
                _connectPath = string.Format("COM{0}", rs232ConnectProperties.port);
            }
            else
            {
                // Any other property type stops construction, so an instance never exists with a
                // connection mode it cannot express.
                throw new Exception("Unsupport mode connection");
            }

            _driver = new POSDriver
            {
                posApi = posApi,
                connectPath = _connectPath,
                logName = Path.Combine(pathToLogs, $"printec_{System.DateTime.Now:yyyyMMdd_HHmmss}.log")
            };

            CommonClasses.Logs.StartDeleteLogs(pathToLogs, "printec_*.log", System.DateTime.Now.Date.AddDays(-Program.POSConfig.limitDaysLogs));
        }

        //-------------------------------------------------------------------------
        public override Result Ping()
        {
            Serilog.Log.Information("Start run command \"Ping\"");
            // The function check result is discarded. The answer comes from GetTerminalInfo, which
            // opens its own block after this one is disposed.
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                var parameters = new Parameters();
                lBlock.RunCommand(PosApi.Action.POS_FUNCTION_CHECK, parameters);
            }

            return GetTerminalInfo();
        }

        //-------------------------------------------------------------------------
        public override Result GetTerminalInfo()
        {
            Serilog.Log.Information("Start run command \"GetTerminalInfo\"");
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                // The Result from RunCommand is returned as is, and the block is disposed after
                // that value has been produced.
                return lBlock.RunCommand(PosApi.Action.POS_INIT_PARAMS);
            }
        }

       

        //-------------------------------------------------------------------------
        public override Dictionary<int, string> GetAcquirers()
        {
            Serilog.Log.Information("Start run command \"GetAcquirers\"");
            // No command is sent to the terminal; an empty dictionary is always returned.
            return new Dictionary<int, string>();
        }

        //-------------------------------------------------------------------------
        private string getMerchantName(int merchantId)
        {
            string result = string.Empty;

            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                var parameters = new Parameters();
                parameters.values.Add(new Parameter() { action = PosApi.POS_HOST_RECORD, value = merchantId.ToString() });
                Result commandResult = lBlock.RunCommand(PosApi.Action.POS_HOST_PARAM, parameters);
                if (commandResult.Success)
                {
                    if (commandResult is Result<BaseResponseDTO> typedData)
                    {
                        var resultResponse = typedData._data.result;
                        if (resultResponse.AdditionalProperties.TryGetValue(PosApi.POS_HOST_NAME, out object? namePropValue))
                        {
                            result = (string)namePropValue;
                        }
                        else
                            result = $"Merch. #{resultResponse.merchant_id}";
                    }
                }
            }

            return result;
        }

        //-------------------------------------------------------------------------
        public override Merchants GetMerchants()
        {
            Serilog.Log.Information("Start run command \"GetMerchants\"");
            Result commandResult;
            List<Merchant> result = new List<Merchant>();

            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                // The host count arrives as a string under POS_DATA. If it is missing, the count
                // stays 0 and no host records are requested.
                commandResult = lBlock.RunCommand(PosApi.Action.POS_GET_HOSTS_COUNT);
                if (commandResult.Success)
                {
                    int merchantsCount = 0;
                    if (commandResult is Result<BaseResponseDTO> typedData)
                    {
                        if (typedData._data.result.AdditionalProperties.TryGetValue(PosApi.POS_DATA, out object? countPropValue))
                            merchantsCount = Convert.ToInt32((string)countPropValue);

                        // Host records are numbered from 1 through the count, all within the same
                        // block; with a count of "3", records 1, 2 and 3 are queried.
                        for (int number = 1; number <= merchantsCount; number++)
                        {
                            var parameters = new Parameters();
                            parameters.values.Add(new Parameter() { action = PosApi.POS_HOST_RECORD, value = number.ToString() });
                            Result commandHostResult = lBlock.RunCommand(PosApi.Action.POS_HOST_PARAM, parameters);
                            // A record whose command fails or returns another Result type is
                            // skipped, so the array can be shorter than the reported count.
                            if (commandHostResult.Success)
                            {
                                if (commandHostResult is Result<BaseResponseDTO> typedHostData)
                                {
                                    var resultResponse = typedHostData._data.result;
                                    if (resultResponse.AdditionalProperties.TryGetValue(PosApi.POS_HOST_NAME, out object? namePropValue))
                                        result.Add(new Merchant() { id = resultResponse.merchant_id, name = (string)namePropValue });
                                    else
                                        result.Add(new Merchant() { id = resultResponse.merchant_id, name = $"Merch. #{resultResponse.merchant_id}" });
                                }
                            }
                        }
                    }
                }
            }

            // If the count command fails, the result holds an empty array rather than null.
            return new Merchants() { merchants = result.ToArray() };
        }

        //-------------------------------------------------------------------------
        public override BaseResponseDTO TransactionStatus(uint idTransaction, TransactionType transactionType = TransactionType.Purchase)
        {
            Serilog.Log.Information($"Start run command \"TransactionStatus({idTransaction}, {transactionType})\"");
            BaseResponseDTO result = new BaseResponseDTO();
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                var parameters = new Parameters();
                // The transaction number is sent as decimal text with the POS_REPEAT_LAST_TRANS
                // action.
                parameters.values.Add(new Parameter() { action = PosApi.POS_TRANS_ID, value = idTransaction.ToString() });

                try
                {
                    Result commandResult = lBlock.RunCommand(PosApi.Action.POS_REPEAT_LAST_TRANS, parameters);
                    // Typed data replaces the result, an ErrorResponse supplies its code and
                    // description, and any other Result becomes CommandExecutionError with texts
                    // in Language.
                    if (commandResult is Result<BaseResponseDTO> typedData)
                        result = typedData._data;
                    else
                        if (commandResult is Result<ErrorResponse> typedError)
                    {
                        result.success = false;
                        result.code = typedError._data.code;
                        result.error = typedError._data.description;
                    }
                    else
                    {
                        result.success = false;
                        result.code = TerminalStatusesExtensions.Code(TerminalStatuses.CommandExecutionError);
                        result.error = TerminalStatusesExtensions.Description(TerminalStatuses.CommandExecutionError, Language);
                        result.msg = TerminalStatusesExtensions.DescriptionAdditional(TerminalStatuses.CommandExecutionError, Language);
                    }
                }
                catch (Exception ex)
                {
                    // No exception escapes; AdditionalData turns it into a code, message and
                    // description on a failed result.
                    ExceptionAdditionalData exceptionData = ex.AdditionalData();
                    result.success = false;
                    result.code = exceptionData.ErrorCode;
                    result.error = exceptionData.ErrorMessage;
                    result.msg = exceptionData.ErrorDescription;
                }
            }
            // A record without a type takes the type the caller asked for, so follow-ups from
            // Purchase and Refund carry their own type.
            if (result.result != null && result.result.txn_type == 0)
                result.result.txn_type = (byte)transactionType;
            return result;
        }

        //-------------------------------------------------------------------------
        public override BaseResponseDTO Purchase(PerformPurchaseDTO value)
        {
            Serilog.Log.Information($"Start run command \"Purchase\"");
            BaseResponseDTO result = new BaseResponseDTO();
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                var parameters = new Parameters();
                // The amount goes as value.amount.ToString(), with the currency fixed at "980" and
                // the merchant id taken from the request.
                parameters.values.Add(new Parameter() { action = PosApi.POS_AMOUNT, value = value.amount.ToString() });
                parameters.values.Add(new Parameter() { action = PosApi.POS_CURRENCY, value = "980" });
                parameters.values.Add(new Parameter() { action = PosApi.POS_MERCHANT_ID, value = value.merchant_id });

                try
                {
                    Result commandResult = lBlock.RunCommand(PosApi.Action.POS_PURCHASE, parameters);
                    if (commandResult is Result<BaseResponseDTO> typedData)
                        result = typedData._data;
                    else
                        if (commandResult is Result<ErrorResponse> typedError)
                    {
                        result.success = false;
                        result.code = typedError._data.code;
                        result.error = typedError._data.description;

                        // On a timeout whose payload is itself a BaseResponseDTO, that payload's
                        // transaction record is kept, so the RRN check below can still look the
                        // transaction up.
                        if (result.code == TerminalStatusesExtensions.Code(TerminalStatuses.TimedOut) && typedError._data?.result != null && typedError._data?.result is BaseResponseDTO errorTransaction)
                            result.result = errorTransaction.result;
                    }
                    else
                    {
                        result.success = false;
                        result.code = TerminalStatusesExtensions.Code(TerminalStatuses.CommandExecutionError);
                        result.error = TerminalStatusesExtensions.Description(TerminalStatuses.CommandExecutionError, Language);
                        result.msg = TerminalStatusesExtensions.DescriptionAdditional(TerminalStatuses.CommandExecutionError, Language);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionAdditionalData exceptionData = ex.AdditionalData();
                    result.success = false;
                    result.code = exceptionData.ErrorCode;
                    result.error = exceptionData.ErrorMessage;
                    result.msg = exceptionData.ErrorDescription;
                }
            }

            if (result.result != null)
            {
                // When the reply has a positive txn_num but no RRN, the method waits one second
                // and replaces the whole result with the status query. For example, a timed-out
                // purchase with txn_num 42 and no RRN returns whatever TransactionStatus(42)
                // reports, whether success or failure. That query opens a new block after this one
                // has been disposed.
                if (string.IsNullOrWhiteSpace(result.result.rrn) && result.result.txn_num > 0)
                {
                    Thread.Sleep(1000);
                    result = TransactionStatus(result.result.txn_num);
                }
                // This covers both the direct reply and the status result, in case neither set a
                // type.
                if (result.result != null && result.result.txn_type == 0)
                    result.result.txn_type = (byte)TransactionType.Purchase;
            }

            return result;
        }

        public override BaseResponseDTO Refund(PerformVoidDTO value)
        {
            Serilog.Log.Information($"Start run command \"Refund\"");
            BaseResponseDTO result = new BaseResponseDTO();
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                // The refund carries the amount, the fixed currency, the original RRN under
                // POS_TRANS_CODE and the merchant id.
                PosApi.Action commandAction = PosApi.Action.POS_REFUND;

                var parameters = new Parameters();
                parameters.values.Add(new Parameter() { action = PosApi.POS_AMOUNT, value = (value.amount).ToString() });
                parameters.values.Add(new Parameter() { action = PosApi.POS_CURRENCY, value = "980" });
                parameters.values.Add(new Parameter() { action = PosApi.POS_TRANS_CODE, value = value.rrn });
                parameters.values.Add(new Parameter() { action = PosApi.POS_MERCHANT_ID, value = value.merchant_id });

                try
                {
                    Result commandResult = lBlock.RunCommand(commandAction, parameters);
                    if (commandResult is Result<BaseResponseDTO> typedData)
                        result = typedData._data;
                    else
                        if (commandResult is Result<ErrorResponse> typedError)
                        {
                            result.success = false;
                            result.code = typedError._data.code;
                            result.error = typedError._data.description;

                            // As in Purchase, a timed-out refund keeps the returned transaction
                            // record for the RRN check.
                            if (result.code == TerminalStatusesExtensions.Code(TerminalStatuses.TimedOut) && typedError._data?.result != null && typedError._data?.result is BaseResponseDTO errorTransaction)
                                result.result = errorTransaction.result;
                        }
                        else
                        {
                            result.success = false;
                            result.code = TerminalStatusesExtensions.Code(TerminalStatuses.CommandExecutionError);
                            result.error = TerminalStatusesExtensions.Description(TerminalStatuses.CommandExecutionError, Language);
                            result.msg = TerminalStatusesExtensions.DescriptionAdditional(TerminalStatuses.CommandExecutionError, Language);
                        }
                }
                catch (Exception ex)
                {
                    ExceptionAdditionalData exceptionData = ex.AdditionalData();
                    result.success = false;
                    result.code = exceptionData.ErrorCode;
                    result.error = exceptionData.ErrorMessage;
                    result.msg = exceptionData.ErrorDescription;
                }
            }


            if (result.result != null)
            {
                if (string.IsNullOrWhiteSpace(result.result.rrn) && result.result.txn_num > 0)
                {
                    Thread.Sleep(1000);
                    // Passing Refund makes the status query fill in the Refund type on a record
                    // that has none.
                    result = TransactionStatus(result.result.txn_num, TransactionType.Refund);
                }
                if (result.result != null && result.result.txn_type == 0)
                    result.result.txn_type = (byte)TransactionType.Refund;
            }

            return result;
        }

        //-------------------------------------------------------------------------
        public override BaseResponseDTO Void(PerformVoidDTO value)
        {
            Serilog.Log.Information($"Start run command \"Void\"");

            BaseResponseDTO result = new BaseResponseDTO();
            result.result = new ResponseDTO();
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
            }

            if (result.result != null && result.result.txn_type == 0)
                result.result.txn_type = (byte)TransactionType.Void;
            return result;
        }

        //-------------------------------------------------------------------------
        public override BaseResponseDTO GetBatchTotals(string merchant_id = "")
        {
            Serilog.Log.Information($"Start run command \"GetBatchTotals({merchant_id})\"");
            BaseResponseDTO result = null;

            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
            }
            return result;
        }

        public override BaseResponseDTO PrintBatchTotals(string merchant_id = "")
        {
            Serilog.Log.Information($"Start run command \"PrintBatchTotals({merchant_id})\"");
            BaseResponseDTO result = new BaseResponseDTO();
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                var parameters = new Parameters();
                if (!string.IsNullOrEmpty(merchant_id))
                {
                    // A non-empty merchant_id only decides whether POS_REPORT with value "3" is
                    // added; an empty one sends the report command with no parameters.
                    parameters.values.Add(new Parameter() { action = PosApi.POS_REPORT, value = "3" });
                }

                try
                {
                    // The reply is converted the same way as in TransactionStatus, and there is no
                    // follow-up query.
                    Result commandResult = lBlock.RunCommand(PosApi.Action.POS_PRINT_REPORT, parameters);
                    if (commandResult is Result<BaseResponseDTO> typedData)
                        result = typedData._data;
                    else
                        if (commandResult is Result<ErrorResponse> typedError)
                    {
                        result.success = false;
                        result.code = typedError._data.code;
                        result.error = typedError._data.description;
                    }
                    else
                    {
                        result.success = false;
                        result.code = TerminalStatusesExtensions.Code(TerminalStatuses.CommandExecutionError);
                        result.error = TerminalStatusesExtensions.Description(TerminalStatuses.CommandExecutionError, Language);
                        result.msg = TerminalStatusesExtensions.DescriptionAdditional(TerminalStatuses.CommandExecutionError, Language);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionAdditionalData exceptionData = ex.AdditionalData();
                    result.success = false;
                    result.code = exceptionData.ErrorCode;
                    result.error = exceptionData.ErrorMessage;
                    result.msg = exceptionData.ErrorDescription;
                }
            }
            return result;
        }

        public override BaseResponseDTO PrintBatchJournal(string merchant_id = "")
        {
            Serilog.Log.Information($"Start run command \"PrintBatchJournal({merchant_id})\"");
            BaseResponseDTO result = null;
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect)) { }

            return result;
        }

        public override BaseResponseDTO Settlement(string merchant_id = "")
        {
            Serilog.Log.Information($"Start run command \"Settlement({merchant_id})\"");
            BaseResponseDTO result = new BaseResponseDTO();
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect))
            {
                var parameters = new Parameters();
                if (!string.IsNullOrEmpty(merchant_id))
                {
                    // A merchant id is sent only when it is non-empty; otherwise the batch close
                    // is sent with no parameters.
                    parameters.values.Add(new Parameter() { action = PosApi.POS_MERCHANT_ID, value = merchant_id });
                }

                try
                {
                    // Failures, including exceptions, come back as a failed BaseResponseDTO rather
                    // than being thrown.
                    Result commandResult = lBlock.RunCommand(PosApi.Action.POS_BATCH_CLOSE, parameters);
                    if (commandResult is Result<BaseResponseDTO> typedData)
                        result = typedData._data;
                    else
                        if (commandResult is Result<ErrorResponse> typedError)
                    {
                        result.success = false;
                        result.code = typedError._data.code;
                        result.error = typedError._data.description;
                    }
                    else
                    {
                        result.success = false;
                        result.code = TerminalStatusesExtensions.Code(TerminalStatuses.CommandExecutionError);
                        result.error = TerminalStatusesExtensions.Description(TerminalStatuses.CommandExecutionError, Language);
                        result.msg = TerminalStatusesExtensions.DescriptionAdditional(TerminalStatuses.CommandExecutionError, Language);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionAdditionalData exceptionData = ex.AdditionalData();
                    result.success = false;
                    result.code = exceptionData.ErrorCode;
                    result.error = exceptionData.ErrorMessage;
                    result.msg = exceptionData.ErrorDescription;
                }
            }
            return result;
        }

        public override BaseResponseDTO PrintLastSettleCopy(string merchant_id = "")
        {
            Serilog.Log.Information($"Start run command \"PrintLastSettleCopy({merchant_id})\"");
            BaseResponseDTO result = null;
            using (var lBlock = new CommandBlock(_driver, _NeedReconnect)) { }
            return result;
        }

        //-------------------------------------------------------------------------
        public override Result BreakCurrentCommand()
        {
            Serilog.Log.Information($"Start run command \"BreakCurrentCommand\"");
            // The driver is not contacted, and a failed Result is always returned.
            return Result.Fail("This is command not support");
        }
    }
}
