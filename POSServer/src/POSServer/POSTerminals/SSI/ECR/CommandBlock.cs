/*
 * Drives a payment terminal through the AxECR98 COM object held by POSDriver. Connect opens a TCP
 * or RS-232 transport and pings the terminal. PerformOperationAndWait runs one terminal call on a
 * worker task bounded by a timeout. GetResponse waits for the completion callback and then copies
 * the transaction's fields from the COM object into a BaseResponseDTO. OnTrxComplete and the
 * waiting code share responseCode and the volatile waitConfirm flag, where true means a result is
 * still outstanding, and terminal codes become TerminalStatuses through ECR98TerminalStatus.
 */
using System;
using System.Threading.Tasks;
using AXECR98Lib;
using Serilog;
using System.Threading;
using CommonClasses;
using POSServer.Interface;

namespace POSServer.POSTerminals.SSI.ECR
{
    /// <summary>
    /// Holds one terminal session; as an IDisposable it lets a using block close the link and
    /// release its wait handle and cancellation source.
    /// </summary>
    internal class CommandBlock : IDisposable
    {
        /// <summary>
        /// Supplies both the COM object (posApi) and the connection settings; every call to the
        /// terminal goes through it.
        /// </summary>
        private readonly POSDriver _posDriver;
        private int _numComPort;
        /// <summary>
        /// When true, Connect closes and reopens a link that is already open instead of reusing it.
        /// </summary>
        private readonly bool _needReconnect;
        /// <summary>
        /// Set only after a ping that answers Success, and cleared by Disconnect; PosClose is
        /// called only while this is true.
        /// </summary>
        private bool _IsConnected;

        /// <summary>
        /// Authorisation response code stored by the last OnTrxComplete; 0 maps to Success in
        /// ECR98TerminalStatus.
        /// </summary>
        public uint responseCode;
        /// <summary>
        /// Volatile because OnTrxComplete clears it on another thread while Response polls it; if
        /// it is still true after the wait, GetResponse reports TimedOut.
        /// </summary>
        public volatile bool waitConfirm;
        /// <summary>
        /// Upper bound of 90 seconds for the polling loop in Response.
        /// </summary>
        private const int ResponseTimeoutMs = 90000;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Releases the worker task in PerformOperationAndWait; it is Reset before each operation
        /// so that an earlier Set doesn't end the new wait at once.
        /// </summary>
        private readonly ManualResetEvent waitForTrxComplete;
        /// <summary>
        /// Result of the current operation: PerformOperationAndWait writes error fields into it,
        /// and GetResponse replaces it with a new object.
        /// </summary>
        public BaseResponseDTO baseResponse;

        private string lang;


        /// <summary>
        /// Null when there is no driver.
        /// </summary>
        public IAxECRClass98 POSTerminal
        {
            get { return _posDriver?.posApi; }
        }

        /// <summary>
        /// Closes the link before freeing the handles that the waiting code uses.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            cancellationTokenSource?.Dispose();
            waitForTrxComplete?.Dispose();
        }

        /// <summary>
        /// Connect to POS
        /// </summary>
        /// <returns></returns>
        private Result Connect()
        {
            Result result;

            try
            {
                // An open link is reused unless a reconnect is requested; in that case it is
                // closed first so that the port can be opened again.
                if (_IsConnected && !_needReconnect)
                {
                    return Result.Ok();
                }
                else
                {
                    if (_IsConnected) Disconnect();
                }

                string response;
                TerminalStatuses statusResponse;

                // TransportType 2 selects TCP and 0 selects serial. A connectProperty of any other
                // type opens nothing and goes straight to the ping; a null driver throws at the
                // ping and ends in the catch below.
                switch (_posDriver?.connectProperty)
                {
                    case TCPConnectProperties connect:
                        _posDriver.posApi.TransportType = 2;
                        _posDriver.posApi.PosIP = connect.host;
                        _posDriver.posApi.PosPort = (ushort)connect.port;
                        _posDriver.posApi.CommOpenTCP(connect.host, (short)connect.port);
                        break;
                    case RS232ConnectProperties connect:
                        _posDriver.posApi.TransportType = 0;
                        _posDriver.posApi.PosPort = (ushort)connect.port;
                        // The serial port opened is _numComPort; connect.port is only copied to
                        // PosPort.
                        _posDriver.posApi.PosOpen(_numComPort);
                        break;
                }

                // After the ping, a fixed 4 s pause comes before the reply code is read. The code
                // text is parsed as a number: "0" marks the link as up, while for example "91"
                // fails with NoConnectionWithIssuingBank and a non-numeric reply fails with Error;
                // the raw reply is appended to the description.
                _posDriver.posApi.PosPing();
                Thread.Sleep(4000);
                response = _posDriver.posApi.Get_MsgCode();
                statusResponse = ECR98TerminalStatus.GetTerminalStatus(response);
                if (statusResponse == TerminalStatuses.Success)
                {
                    _IsConnected = true;
                    return Result.Ok();
                }


                result = Result.Fail<ErrorResponse>(new ErrorResponse
                {
                    success = false,
                    code = statusResponse.Code(),
                    description = $"{statusResponse.Description(lang)} => {response}",
                    error = statusResponse.DescriptionAdditional(lang)
                });
            }
            catch (Exception ex)
            {
                // Any exception raised while opening or pinging is reported as
                // NoConnectionWithHost and carries the exception message.
                Log.Fatal(ex.Message ?? "");
                result = Result.Fail<ErrorResponse>(new ErrorResponse
                {
                    success = false,
                    code = TerminalStatuses.NoConnectionWithHost.Code(),
                    description = $"{TerminalStatuses.NoConnectionWithHost.Description(lang)} => {ex.Message}",
                    error = TerminalStatuses.NoConnectionWithHost.DescriptionAdditional(lang)
                });
            }
            return result;
        }

        /// <summary>
        /// Errors on close are only logged; _IsConnected is cleared anyway so that the next Connect
        /// starts from a closed state.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (_IsConnected)
                    _posDriver?.posApi.PosClose();
            }
            catch (Exception ex)
            {
                Log.Fatal(ex.Message ?? "");
            }
            _IsConnected = false;
        }

        public Result ExecuteCommand()
        {
            // Returns success without contacting the terminal.
            return Result.Ok();
        }

        public bool Response()
        {
            // Waits in 500 ms steps until OnTrxComplete clears waitConfirm, for at most
            // ResponseTimeoutMs; a callback that never fires gives false.
            for (int waited = 0; waitConfirm && waited < ResponseTimeoutMs; waited += 500)
            {
                Thread.Sleep(500);
            }

            // True only when the callback arrived and reported code 0; a callback with a nonzero
            // code ends the wait but still gives false.
            return !waitConfirm && responseCode == 0;
        }

        private byte GetTransactionType(int processingCode)
        {
            TransactionType transactionType = TransactionType.undefined;
            // Takes the first two digits of the six-digit processing code, with the leading zeros
            // the int lost put back. For example, 200000 gives 20, which is Refund, and 3000
            // (003000) gives 00, which is Purchase.
            if (int.TryParse(processingCode.ToString().PadLeft(6, '0').Substring(0, 2), out int resp))
            {
                switch (resp)
                {
                    case 0:
                        transactionType = TransactionType.Purchase;
                        break;
                    case 20:
                        transactionType = TransactionType.Refund;
                        break;
                    default:
                        break;
                }
            }
            // Any other prefix, for example 02 from 020000, stays undefined.
            return (byte)transactionType;
        }

        public BaseResponseDTO GetResponse(bool FinTrx = false, bool PPD_trx = false, bool MultiCurrency = false)
        {
            // Wait for the transaction to complete, for at most ResponseTimeoutMs
            Response();

            // A waitConfirm that is still set overrides responseCode with TimedOut. Otherwise the
            // code is mapped, so 0 gives Success and 51 gives InsufficientFundsOnAccount.
            TerminalStatuses responseStatus = waitConfirm ? TerminalStatuses.TimedOut : ECR98TerminalStatus.GetTerminalStatus(responseCode);
            baseResponse = new BaseResponseDTO { success = responseStatus == TerminalStatuses.Success };

            ResponseDTO responseData = new ResponseDTO();
            if (baseResponse.success)
            {
                if (FinTrx)
                {
                    if (MultiCurrency)
                    {
                        MultiCurrency = false;
                        // Loads report entries 1 to 6 in turn, but currency and amount are read
                        // only right after index 1 is loaded, while the COM properties still hold
                        // that entry.
                        for (byte i = 1; i <= 6; i++)
                        {
                            _posDriver.posApi.PosGetMultiCurrencyReportByIndex(i);
                            if (i == 1)
                            {
                                responseData.currency_code = _posDriver.posApi.CurrencyCode.ToString();
                                // The COM object gives amounts in major units and they are stored
                                // in minor units, so 12.34 becomes 1234; Convert.ToUInt32 rounds
                                // to the nearest whole number and throws on a negative value.
                                responseData.amount = Convert.ToUInt32(_posDriver.posApi.LastTrxAmount * 100);
                            }
                        }
                    }
                    else
                    {
                        responseData.amount = Convert.ToUInt32(_posDriver.posApi.LastTrxAmount * 100);
                        responseData.add_amount = Convert.ToUInt32(_posDriver.posApi.LastTrxAddAmount * 100);
                        responseData.txn_type = GetTransactionType(_posDriver.posApi.ProcessingCode);
                        // Values that have no field in ResponseDTO go into AdditionalProperties
                        // under fixed key names.
                        responseData.AdditionalProperties.Add("LastTrxTotalAmount", _posDriver.posApi.LastTrxTotalAmount);
                        responseData.totals_debit_num = _posDriver.posApi.SalesCount;
                        responseData.totals_cancelled_num = _posDriver.posApi.RefundsCount;
                        responseData.AdditionalProperties.Add("TotalTrxCount", _posDriver.posApi.TotalTrxCount);
                    }

                }
                else
                {
                    // Operations that are not financial report zero amounts.
                    responseData.amount = 0;
                    responseData.add_amount = 0;
                }

                if (PPD_trx)
                {
                    PPD_trx = false;
                }

                if (FinTrx)
                {
                    FinTrx = false;
                    // Strings from the COM object can carry trailing NUL padding, so each one is
                    // cut at its trailing '\0' characters and then trimmed of whitespace.
                    responseData.rrn = _posDriver.posApi.TrxRRN().TrimEnd('\0').Trim();
                    responseData.pan = _posDriver.posApi.TrxPAN().TrimEnd('\0').Trim();
                    int year = _posDriver.posApi.CardExpireYear;
                    int month = _posDriver.posApi.CardExpireMonth;
                    // Expiry is left unset when either part is zero; otherwise it is year then
                    // month, so year 27 and month 3 give "2703".
                    if (year != 0 && month != 0)
                    {
                        responseData.exp_date = year.ToString("D2") + month.ToString("D2");
                    }
                    responseData.AdditionalProperties.Add("EcrNum", _posDriver.posApi.EcrNum);
                    responseData.AdditionalProperties.Add("EcrReceiptNum", _posDriver.posApi.EcrReceiptNum);
                    responseData.invoice_num = (uint)_posDriver.posApi.InvoceNumber;
                    responseData.AdditionalProperties.Add("ApprovalCode", _posDriver.posApi.ApprovalCode.TrimEnd('\0').Trim());
                    string transactionDateTime = _posDriver.posApi.TransactionDateTime.TrimEnd('\0').Trim();
                    if (!string.IsNullOrWhiteSpace(transactionDateTime))
                    {
                        responseData.AdditionalProperties.Add("TransactionDateTime", transactionDateTime);
                    }
                    int transactionDateYear = _posDriver.posApi.TransactionDateYear;
                    int transactionDateMonth = _posDriver.posApi.TransactionDateMonth;
                    int transactionDateDay = _posDriver.posApi.TransactionDateDay;
                    int transactionTimeHours = _posDriver.posApi.TransactionTimeHours;
                    int transactionTimeMinutes = _posDriver.posApi.TransactionTimeMinutes;
                    int transactionTimeSeconds = _posDriver.posApi.TransactionTimeSeconds;
                    // The date is built only when month and day are nonzero. A year below 1000 is
                    // moved into the 2000s, so 24 becomes 2024 and the result reads like
                    // "05.03.2024 14:07:09". The DateTime constructor throws on values out of
                    // range, such as hour 25.
                    if (transactionDateMonth != 0 && transactionDateDay != 0)
                    {
                        // Local date/time of financial transaction
                        if (transactionDateYear < 1000)
                        {
                            transactionDateYear += 2000;
                        }
                        DateTime operDate = new DateTime(transactionDateYear, transactionDateMonth, transactionDateDay, transactionTimeHours, transactionTimeMinutes, transactionTimeSeconds);
                        responseData.date_time = operDate.ToString("dd.MM.yyyy HH:mm:ss");
                    }
                    responseData.issuer_name = _posDriver.posApi.IssuerName.TrimEnd('\0').Trim();
                    responseData.merchant_id = _posDriver.posApi.MerchantId.TrimEnd('\0').Trim();
                    responseData.AdditionalProperties.Add("ProcessingCode", _posDriver.posApi.ProcessingCode);
                    // Converts the terminal's entry-mode codes to the Input_Mode values used in
                    // responses. Codes 26, 56 and 86 become the fixed numbers 1, 9 and 11, and any
                    // code not listed passes through unchanged.
                    switch (_posDriver.posApi.PosEntryMode)
                    {
                        case 16:
                            responseData.entry_mode = (ushort)Input_Mode.ManualEntry;
                            break;
                        case 21:
                            responseData.entry_mode = (ushort)Input_Mode.Magnetic_Stripe;
                            break;
                        case 26:
                            responseData.entry_mode = 1;
                            break;
                        case 51:
                            responseData.entry_mode = (ushort)Input_Mode.IC_Card;
                            break;
                        case 56:
                            responseData.entry_mode = 9;
                            break;
                        case 76:
                            responseData.entry_mode = (ushort)Input_Mode.Non_Contact;
                            break;
                        case 81:
                            responseData.entry_mode = (ushort)Input_Mode.Fallback;
                            break;
                        case 86:
                            responseData.entry_mode = 11;
                            break;
                        default:
                            responseData.entry_mode = (ushort)_posDriver.posApi.PosEntryMode;
                            break;
                    }
                    responseData.AdditionalProperties.Add("PosConditionCode", _posDriver.posApi.PosConditionCode);
                    responseData.AdditionalProperties.Add("CaptureReference", _posDriver.posApi.CaptureReference);
                    responseData.card_holder = _posDriver.posApi.CardName.TrimEnd('\0').Trim();
                    responseData.terminal_id = _posDriver.posApi.TerminalID.TrimEnd('\0').Trim();
                    responseData.AdditionalProperties.Add("LineSignature", _posDriver.posApi.LineSignature);
                    responseData.AdditionalProperties.Add("RNK", _posDriver.posApi.RNK.TrimEnd('\0').Trim());
                    responseData.AdditionalProperties.Add("ProductCode", _posDriver.posApi.ProductCode.TrimEnd('\0').Trim());
                }
                // BatchId, receipt and bank name are read for every successful response, whether
                // financial or not.
                responseData.AdditionalProperties.Add("BatchId", _posDriver.posApi.BatchId);
                responseData.receipt = _posDriver.posApi.Receipt.TrimEnd('\0').Trim();
                responseData.bank_name = _posDriver.posApi.get_NameBank().TrimEnd('\0').Trim();

                baseResponse.result = responseData;


            }
            else
            {
                // A failure still returns the terminal's receipt text, together with the status
                // code and its two descriptions.
                responseData.receipt = _posDriver.posApi.Receipt.TrimEnd('\0').Trim();
                baseResponse.result = responseData;
                baseResponse.code = responseStatus.Code();
                baseResponse.error = responseStatus.Description(lang);
                baseResponse.msg = responseStatus.DescriptionAdditional(lang);
            }

            return baseResponse;
        }

        /// <summary>
        /// Runs the operation on the COM object in a pool task and blocks the caller for up to
        /// timeoutMs. Inside the task, after the call returns, it waits up to timeoutMs again for
        /// waitForTrxComplete. Exceptions thrown inside the task are turned into baseResponse error
        /// fields and are not passed to the caller.
        /// </summary>
        public void PerformOperationAndWait(Action<Object> operation, int timeoutMs)
        {
            // Starts from a failure so that an operation which throws leaves success false with
            // the error fields filled in.
            baseResponse = new BaseResponseDTO { success = false };
            waitForTrxComplete.Reset();
            // A new token source is made for each call; the token only keeps the task from
            // starting if it hasn't started yet.
            cancellationTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = cancellationTokenSource.Token;

            Task performOperationTask = Task.Factory.StartNew(() =>
            {
                try
                {
                    operation(_posDriver.posApi);
                    // Wait for the transaction to complete or timeout
                    waitForTrxComplete.WaitOne(timeoutMs);
                }
                catch (Exception ex)
                {
                    Log.Fatal("Exception > " + ex.Message);
                    ExceptionAdditionalData data = ExceptionExtension.AdditionalData(ex);
                    baseResponse.code = data.ErrorCode;
                    baseResponse.error = data.ErrorMessage;
                    baseResponse.msg = data.ErrorDescription;
                }
            }, cancellationToken);

            // If the task hasn't finished within timeoutMs, the method cancels it and sets the
            // event so the task's WaitOne returns. It then throws TimeoutException to the caller.
            if (!performOperationTask.Wait(timeoutMs))
            {
                cancellationTokenSource.Cancel();
                waitForTrxComplete.Set(); // Ensure the wait handle is set to avoid blocking
                throw new TimeoutException("Timeout waiting for transaction completion.");
            }
        }

        /// <summary>
        /// Stores the code before it clears the volatile flag, so a poller that sees waitConfirm as
        /// false also reads the new responseCode.
        /// </summary>
        private void OnTrxComplete(uint auth_resp_code)
        {
            responseCode = auth_resp_code;
            Log.Information($"ECR98 OnTrxComplete > {auth_resp_code}");
            waitConfirm = false;
            if (auth_resp_code != 0)
            {
                Log.Error($"Error > {auth_resp_code}");
            }
        }

        private void OnMsgReceived(string status_message)
        {
            // Only logs the interim status text from the terminal.
            Log.Information($"ECR98 status message > {status_message}");
        }

    }
}
