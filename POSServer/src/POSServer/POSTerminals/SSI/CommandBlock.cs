/*
 * Runs one JSON command exchange with a card payment terminal over a Device link and turns the
 * reply into a Result. RunCommand serializes the method name and parameters into a frame and
 * writes it. The frame holds a fixed three-byte prefix, a big-endian two-byte length, the UTF-8
 * JSON and an XOR check byte. It then reads the reply header and body and verifies the check byte.
 * For financial and report commands the first reply is only an acknowledgement. RunCommand calls
 * itself with GetStatus once a second until the terminal reports StandbyMode, then calls itself
 * with GetLastResult or GetLastReport, whose params getResponse maps onto a ResponseDTO. These
 * nested calls share the single Device and the connected flag, and Dispose releases that device.
 */
using CommonClasses;
using Newtonsoft.Json;
using POSServer.Interface;
using Sentry;
using Serilog;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace POSServer.POSTerminals.SSI
{
    /// <summary>
    /// Holds at most one Device at a time. The device is created by the first command and reused by
    /// later ones, or recreated on every command when needReconnect is set, until Dispose.
    /// </summary>
    internal class CommandBlock : IDisposable
    {
        /// <summary>
        /// Null until the first Connect. Connect replaces it with a new Device on each reconnect,
        /// and Disconnect disposes it.
        /// </summary>
        private Device _device;
        private readonly ConnectProperties _properties;
        /// <summary>
        /// When true, every Connect disposes the current Device and opens a new one. This includes
        /// the Connect inside each nested GetStatus, GetLastResult and GetLastReport call that
        /// RunCommand makes.
        /// </summary>
        private readonly bool _needReconnect;
        /// <summary>
        /// May be null; every log call in this class uses the null-conditional operator, so a
        /// missing logger only disables logging.
        /// </summary>
        private readonly ILogger logger;
        
        /// <summary>
        /// Set by Connect and cleared in the finally block of Disconnect, so it is false even when
        /// disposing the device throws.
        /// </summary>
        private bool _IsConnected = false;
        /// <summary>
        /// Language key passed to the TerminalStatuses description helpers for every error message;
        /// nothing in this class changes it.
        /// </summary>
        private string lang = "ua";
        /// <summary>
        /// Three-byte prefix written at the start of every request frame; the first three bytes of
        /// each reply header are compared against it.
        /// </summary>
        private byte[] STX = new byte[] { 0x02, 0x66, 0x01 };

        /// <summary>
        /// Блок команда котрий надсилається до ПОС-термінала
        /// </summary>
        /// <param name="properties">Параметри для підключення до ПОС-термінала</param>
        /// <param name="needReconnect">
        /// Опередяє чи потрібно перепідключатись, якщо с\состояние підключення активне.
        /// За замовчуванням False.
        /// </param>
        /// <param name="parentLogger">Логер з якого ведеться запис</param>
        public CommandBlock(ConnectProperties properties, bool needReconnect = false, ILogger parentLogger = null)
        {
            _properties = properties;
            _needReconnect = needReconnect;
            logger = parentLogger;
        }

        public void Dispose()
        {
            // Only disconnects. Because the flag is then false, a later RunCommand on the same
            // object would create a new Device.
            Disconnect();
        }

        /// <summary>
        /// Підключення до ПОС-термінала по пропертям.
        /// </summary>
        /// <returns>True - успішно, False - не успішно</returns>
        private bool Connect()
        {
            // Reuses the open Device unless a reconnect was requested for every command.
            if (_IsConnected && !_needReconnect)
            {
                return true;
            }

            if (_IsConnected)
            {
                // The previous device is released before its replacement is created.
                Disconnect();
            }

            // An exception from the Device constructor propagates to the catch blocks of
            // RunCommand, so Connect returns true on every path that returns normally.
            _device = new Device(_properties, logger);
            _IsConnected = true;

            return _IsConnected;
        }

        /// <summary>
        /// Відключення від ПОС-термінала.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                // The flag check means a second Disconnect, or one before any Connect, leaves the
                // device untouched.
                if (_IsConnected)
                {
                    _device?.Dispose();
                }
            }
            catch (Exception ex)
            {
                // Disposal errors are logged and swallowed, so Dispose does not throw because of
                // them.
                logger?.Fatal(ex.Message ?? "");
            }
            finally
            {
                _IsConnected = false;
            }

            return;
        }

        /// <summary>
        /// Контрольна сума
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        private byte LRC(byte[] bytes)
        {
            // XORs every byte into a single byte; an empty array gives 0. Example: the bytes 0x7B
            // and 0x7D give 0x7B ^ 0x7D = 0x06. RunCommand applies it to the JSON payload alone,
            // not to the prefix or the length bytes.
            byte lrc = 0;
            foreach (byte b in bytes)
            {
                lrc = (byte)(lrc ^ b);
            }

            return lrc;
        }

        /// <summary>
        /// Commands whose first reply is only an acknowledgement. RunCommand then polls the
        /// terminal status and fetches the outcome with GetLastResult. Balance and Echo are in this
        /// list, so they are polled too.
        /// </summary>
        private bool IsFinancialOperation(Action action)
        {
            return action == Action.Sale || 
                action == Action.Void || 
                action == Action.Refund || 
                action == Action.CashBack ||
                action == Action.Preauthorization ||
                action == Action.SalePreauth ||
                action == Action.VoidPreauth ||
                action == Action.Cash ||
                action == Action.Deposit ||
                action == Action.Balance ||
                action == Action.Echo;
        }

        /// <summary>
        /// Reports take the same polling path as financial commands, but their outcome is fetched
        /// with GetLastReport.
        /// </summary>
        private bool IsReportOperation(Action action)
        {
            return action == Action.ZReport || action == Action.XReport;
        }


        /// <summary>
        /// Викликаємо команду
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="params">Доплнітельние параметр. Залежить від дакої команди.</param>
        /// <returns></returns>
        public Result RunCommand(Action cmd, Parameters @params = null) 
        {
            // Every branch below assigns result, including both catch blocks.
            Result result;

            // Формуємо json команду
            var tempParams = new Dictionary<string, object>() {
                    { "method", cmd.ToString() },
                    { "step", 0 }
                };

            // The method is the member name of cmd and step is always 0. Example: Sale with no
            // parameters serializes to {"method":"Sale","step":0}.
            if (@params != null)
            {
                // if params
                var dict_params = new Dictionary<string, object>();

                foreach (var kvp in @params)
                {
                    // Null or empty keys are dropped.
                    if (!string.IsNullOrEmpty(kvp.Key))
                    {
                        dict_params.Add(kvp.Key, kvp.Value);
                    }
                }
                // The params object is left out entirely when no usable keys remain.
                if (dict_params.Count > 0)
                {
                    tempParams.Add("params", dict_params);
                }
                // if params
            }

            // Serialization and framing run before the try block, so an exception here reaches the
            // caller instead of becoming a failed Result.
            string strSend = JsonConvert.SerializeObject(tempParams);

            logger?.Information("Command > " + strSend);
            
            byte[] data = Encoding.UTF8.GetBytes(strSend);
            // The length is the UTF-8 byte count, not the character count, and the ushort cast
            // keeps only its low 16 bits.
            byte[] len = BitConverter.GetBytes((ushort)data.Length);
            // BitConverter gives host byte order; reversing the two bytes turns little-endian
            // output into big-endian. Example: a 300-byte payload is 0x012C and is sent as 01 2C.
            Array.Reverse(len, 0, 2);

            // Frame layout: the prefix 02 66 01, two length bytes, the JSON bytes, then the LRC of
            // the JSON alone.
            List<byte> data2Send = new List<byte>();
            data2Send.AddRange(STX);
            data2Send.AddRange(len);
            data2Send.AddRange(data);
            data2Send.Add(LRC(data));

            // The whole frame is logged as uppercase hex with no separators.
            logger?.Information("HEX > " + BitConverter.ToString(data2Send.ToArray(), 0, data2Send.Count).Replace("-", ""));

            try
            {
                if (Connect())
                {
                    // Called before every write, on both a newly created and a reused device.
                    _device.ClearStream();

                    if (_device.WriteData(data2Send.ToArray()))
                    {

                        // The reply header has the same layout as the request: three prefix bytes,
                        // then a big-endian length. Reversing bytes 3 and 4 restores host order
                        // before decoding. Example: a header ending 00 2A gives a length of 42.
                        byte[] header = _device.ReadData(5);
                        bool validSTX = header.Take(3).SequenceEqual(STX);
                        Array.Reverse(header, 3, 2);
                        ushort lenJSON = BitConverter.ToUInt16(header, 3);

                        // Reads the JSON plus one trailing check byte. Example: a length of 42
                        // reads 43 bytes, and index 42 holds the check byte, which is compared
                        // with the LRC recomputed over the first 42.
                        byte[] jsonData = _device.ReadData(lenJSON + 1);
                        byte LRCsum = LRC(jsonData.Take(lenJSON).ToArray());
                        byte LRC_jsonData = jsonData[jsonData.Length-1];

                        // check sum
                        if (LRCsum == LRC_jsonData)
                        {
                            var strResult = Encoding.UTF8.GetString(jsonData, 0, lenJSON);

                            dynamic response = Newtonsoft.Json.JsonConvert.DeserializeObject(strResult);

                            // For an error reply, GetStatus maps its status field, while every
                            // other command maps errorCode through GetErrorData.
                            if ((bool)response["error"])
                            {
                                logger?.Error("Result false > \"" + strResult + "\".");

                                TerminalStatuses terminalError = TerminalStatuses.None;

                                if (cmd == Action.GetStatus)
                                {
                                    terminalError = TerminalsStatus_SSI_JSON.GetTerminalStatus((string)response["status"]);
                                }
                                else
                                {
                                    terminalError = ((string)response["errorCode"]).GetErrorData();
                                }

                                // An unmapped value arrives as None and is replaced by the generic
                                // Error status, so the caller always gets a real code.
                                if (terminalError == TerminalStatuses.None)
                                {
                                    terminalError = TerminalStatuses.Error;
                                }

                                // The description joins the localized status text with the
                                // terminal's raw fields, in the form "<text> => (<errorCode>)
                                // <errorDescription>".
                                var error = new ErrorResponse()
                                {
                                    success = false,
                                    code = terminalError.Code(),
                                    description = $"{terminalError.Description(lang)} => ({response["errorCode"]}) {response["errorDescription"]}",
                                    error = terminalError.DescriptionAdditional(lang)
                                };

                                result = Result.Fail(error);

                            }
                            else
                            {
                                // A successful GetStatus carries only the mapped status and
                                // returns without polling. This is what ends the recursion in the
                                // polling loop below.
                                if (cmd == Action.GetStatus)
                                {
                                    result = Result.Ok(
                                        new BaseResponseDTO()
                                        {
                                            terminalStatus = TerminalsStatus_SSI_JSON.GetTerminalStatus((string)response["status"])
                                        });
                                }
                                else
                                {
                                    // if не ми чекаєто дату по ФО з ПОСа
                                    if (IsFinancialOperation(cmd) || IsReportOperation(cmd))
                                    {
                                        TerminalStatuses terminalStatus = TerminalStatuses.None;
                                        // Waits one second before each status query. It repeats
                                        // while the query succeeds and the terminal is not in
                                        // StandbyMode, with no iteration limit. Example: two
                                        // non-standby replies followed by StandbyMode take about
                                        // three seconds and three GetStatus exchanges. A failed
                                        // status query ends the loop and becomes the result.
                                        do
                                        {
                                            Thread.Sleep(1000);
                                            result = RunCommand(Action.GetStatus);
                                            // If the nested result is not a
                                            // Result<BaseResponseDTO> or carries no data, the
                                            // status counts as None and polling continues.
                                            terminalStatus = (result as Result<BaseResponseDTO>)?._data?.terminalStatus ?? TerminalStatuses.None;
                                        } while (result.Success && terminalStatus != TerminalStatuses.StandbyMode);


                                        // The params of the first reply are discarded; the
                                        // command's outcome comes only from the follow-up call.
                                        // GetLastResult and GetLastReport are in neither list, so
                                        // they go straight to getResponse.
                                        if (result.Success)
                                        {
                                            if (IsFinancialOperation(cmd))
                                            {
                                                result = RunCommand(Action.GetLastResult);
                                            }
                                            else if (IsReportOperation(cmd))
                                            {
                                                result = RunCommand(Action.GetLastReport);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // All other successful commands, including GetLastResult
                                        // and GetLastReport, are parsed from the params of the
                                        // reply.
                                        result = getResponse(response["params"]);
                                    }
                                    // if не ми чекаєто дату по ФО з ПОСа
                                }
                            }

                        }
                        else
                        {
                            // Logs the payload text even though its check byte did not match.
                            logger?.Fatal("Response is invalid > \"" + Encoding.UTF8.GetString(jsonData.Take(lenJSON).ToArray()) + "\".");

                            result = Result.Fail(
                            new ErrorResponse()
                            {
                                success = false,
                                code = TerminalStatuses.CommandExecutionError.Code(),
                                description = $"{TerminalStatuses.CommandExecutionError.Description(lang)} => {cmd.ToString()}",
                                error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(lang)
                            });
                        }

                    }
                    else
                    {
                        // A failed write is reported with the same CommandExecutionError as a bad
                        // check byte.
                        logger?.Information($"Can't send a request \"{cmd}\" to POS.");

                        result = Result.Fail(
                        new ErrorResponse()
                        {
                            success = false,
                            code = TerminalStatuses.CommandExecutionError.Code(),
                            description = $"{TerminalStatuses.CommandExecutionError.Description(lang)} => {cmd.ToString()}",
                            error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(lang)
                        });
                    }
                }
                else
                {
                    result = Result.Fail(
                        new ErrorResponse()
                        {
                            success = false,
                            code = TerminalStatuses.CommandExecutionError.Code(),
                            description = $"{TerminalStatuses.CommandExecutionError.Description(lang)} => {cmd.ToString()}",
                            error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(lang)
                        });
                }
            }
            catch (ServiceCommandsExceptions ex)
            {
                // These exceptions keep their own code, message and description in the error
                // response.
                result = Result.Fail(
                    new ErrorResponse()
                    {
                        success = false,
                        code = ex.ErrorCode,
                        description = ex.ErrorMessage,
                        error = ex.ErrorDescription
                    }
                );
            }
            catch (Exception ex)
            {
                // Any other exception, including errors while reading the device or parsing the
                // reply, is converted through the AdditionalData extension.
                var exAdditionalData = ex.AdditionalData();

                result = Result.Fail(
                    new ErrorResponse()
                    {
                        success = false,
                        code = exAdditionalData.ErrorCode,
                        description = exAdditionalData.ErrorMessage,
                        error = exAdditionalData.ErrorDescription
                    }
                );
            }

            return result;
        }

        /// <summary>
        /// Обробка запиту від сервера
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private Result getResponse(dynamic response)
        {
            // Maps each key of the reply's params, compared in lower case, onto a ResponseDTO.
            // Unknown keys, and unknown values of originaltrnname and posentrymode, go into
            // AdditionalProperties. Any exception turns the whole result into a failure.
            Result result = null;
            // success stays false unless the loop and both terminal_info steps finish.
            BaseResponseDTO baseResponseDTO = new BaseResponseDTO() { success = false, result = new ResponseDTO() };
            ResponseDTO responseData = baseResponseDTO.result;

            // Collected separately and merged into terminal_info after the loop, so the order of
            // keys in the reply does not change the text.
            string terminalSerialNumber = string.Empty;
            string terminalModel = string.Empty;

            try
            {
                // ToObject turns each value into a CLR object, so a JSON number arrives as a
                // number. For such a value, and for null, "as string" yields null.
                foreach (var item in response.ToObject<Dictionary<string, object>>())
                {
                    switch ((item.Key as string)?.ToLowerInvariant())
                    {
                        // Date and time are read but dropped.
                        case "time":
                        case "date":
                            break;
                        case "pan":
                            responseData.pan = item.Value as string;
                            break;
                        case "cardholdername":
                            responseData.card_holder = item.Value as string;
                            break;
                        case "transamount":
                            // чомус ми вертаємо суми з можливостю их 2 рерхуючи нехай буде так
                            string tempTransAmount = item.Value as string;
                            // A value with "." or "," is taken as major units. A value without
                            // either is taken as already in minor units: "1234" stays 1234. A null
                            // or non-string value throws here and fails the whole response.
                            if (tempTransAmount.Contains(".") || tempTransAmount.Contains(","))
                            {
                                // The comma is normalized to a point, the value is multiplied by
                                // 100, and the uint cast truncates. Example: "12,34" gives 1234,
                                // "12.3" gives 1230 and "12.345" gives 1234. AllowDecimalPoint
                                // rejects signs and spaces, so "-1.00" throws.
                                decimal decimal_transAmount = decimal.Parse(tempTransAmount.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 100;
                                responseData.amount = (uint)decimal_transAmount;
                            }
                            else
                            {
                                responseData.amount = uint.Parse(tempTransAmount);
                            }
                            break;
                        // Same parsing rule as transamount; the result fills add_amount.
                        case "discount":
                            // чомус ми вертаємо суми з можливостю их 2 рерхуючи нехай буде так
                            string tempDiscount = item.Value as string;
                            if (tempDiscount.Contains(".") || tempDiscount.Contains(","))
                            {
                                decimal decimal_Discount = decimal.Parse(tempDiscount.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 100;
                                responseData.add_amount = (uint)decimal_Discount;
                            }
                            else
                            {
                                responseData.add_amount = uint.Parse(tempDiscount);
                            }
                            break;
                        // Same parsing rule again; the result fills discountedAmount.
                        case "discountedamount":
                            // чомус ми вертаємо суми з можливостю их 2 рерхуючи нехай буде так
                            string tempDiscountedAmount = item.Value as string;
                            if (tempDiscountedAmount.Contains(".") || tempDiscountedAmount.Contains(","))
                            {
                                decimal decimalDiscountedAmount = decimal.Parse(tempDiscountedAmount.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 100;
                                responseData.discountedAmount = (uint)decimalDiscountedAmount;
                            }
                            else
                            {
                                responseData.discountedAmount = uint.Parse(tempDiscountedAmount);
                            }
                            break;
                        case "transcurrency":
                            responseData.currency_code = item.Value as string;
                            break;
                        case "merchantid":
                            responseData.merchant_id = item.Value as string;
                            break;
                        case "terminalid":
                            responseData.terminal_id = item.Value as string;
                            break;
                        case "terminalserialnumber":
                            terminalSerialNumber = item.Value as string;
                            break;
                        case "terminalmodel":
                            terminalModel = item.Value as string;
                            break;
                        case "invoicenum":
                            uint invoiceNumber;
                            // An invoice number that does not parse leaves invoice_num at its
                            // default instead of failing the response.
                            if (!uint.TryParse(item.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out invoiceNumber))
                            {
                                break;
                            }
                            responseData.invoice_num = invoiceNumber;
                            break;
                        case "authcode":
                            responseData.auth_code = item.Value as string;
                            break;
                        case "rrn":
                            responseData.rrn = item.Value as string;
                            break;
                        case "originaltrnname":
                            string originalTrnName = item.Value as string;
                            // The terminal name "purchase" maps to OperationType.Sale. An unknown
                            // or null name is stored in AdditionalProperties under the key as
                            // received.
                            switch (originalTrnName?.ToLowerInvariant())
                            {
                                case "purchase":
                                    responseData.txn_type = (int)OperationType.Sale;
                                    break;
                                case "cashback":
                                    responseData.txn_type = (int)OperationType.Cashback;
                                    break;
                                case "refund":
                                    responseData.txn_type = (int)OperationType.Refund;
                                    break;
                                case "void":
                                    responseData.txn_type = (int)OperationType.Void;
                                    break;
                                case "xreport":
                                    responseData.txn_type = (int)OperationType.XReport;
                                    break;
                                case "zreport":
                                    responseData.txn_type = (int)OperationType.ZReport;
                                    break;
                                case "deposit":
                                    responseData.txn_type = (int)OperationType.Deposit;
                                    break;
                                case "preauthorization":
                                    responseData.txn_type = (int)OperationType.Preauthorization;
                                    break;
                                case "salepreauth":
                                    responseData.txn_type = (int)OperationType.SalePreauth;
                                    break;
                                case "voidpreauth":
                                    responseData.txn_type = (int)OperationType.VoidPreauth;
                                    break;
                                case "cash":
                                    responseData.txn_type = (int)OperationType.Cash;
                                    break;
                                case "balance":
                                    responseData.txn_type = (int)OperationType.Balance;
                                    break;
                                case "echo":
                                    responseData.txn_type = (int)OperationType.Echo;
                                    break;
                                case "partialvoid":
                                    responseData.txn_type = (int)OperationType.PartialVoid;
                                    break;
                                default:

                                    try
                                    {
                                        if (responseData.AdditionalProperties.ContainsKey(item.Key))
                                        {
                                            responseData.AdditionalProperties[item.Key] = originalTrnName;
                                        }
                                        else
                                        {
                                            responseData.AdditionalProperties.Add(item.Key, originalTrnName);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger?.Fatal(ex.Message);
                                    }
                                    break;
                            }
                            break;
                        // Track 2 data is ignored and not copied into the result.
                        case "track2":
                            break;
                        case "bankname":
                            responseData.bank_name = item.Value as string;
                            break;
                        case "binname":
                            responseData.payment_system = item.Value as string;
                            break;
                        case "totalsalecount":
                            uint debitCount;
                            // The sale and refund totals accept plain integers only. A value such
                            // as "12.50" fails TryParse and leaves that total at its default.
                            // Refund totals fill the totals_cancelled fields.
                            if (!uint.TryParse(item.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out debitCount))
                            {
                                break;
                            }
                            responseData.totals_debit_num = debitCount;
                            break;
                        case "totalsaleamount":
                            uint debitAmount;
                            if (!uint.TryParse(item.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out debitAmount))
                            {
                                break;
                            }
                            responseData.totals_debit_amt = debitAmount;
                            break;
                        case "totalrefundcount":
                            uint cancelledNum;
                            if (!uint.TryParse(item.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out cancelledNum))
                            {
                                break;
                            }
                            responseData.totals_cancelled_num = cancelledNum;
                            break;
                        case "totalrefundamount":
                            uint cancelledAmt;
                            if (!uint.TryParse(item.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out cancelledAmt))
                            {
                                break;
                            }
                            responseData.totals_cancelled_amt = cancelledAmt;
                            break;
                        case "receipt":
                            responseData.receipt = item.Value as string;
                            break;
                        case "posentrymode":
                            string posEntryMode = item.Value as string;
                            // Compared in upper case; an unknown or null entry mode is stored in
                            // AdditionalProperties.
                            switch (posEntryMode?.ToUpperInvariant())
                            {
                                case "MAGSTRIPE":
                                    responseData.entry_mode = (int)Input_Mode.Magnetic_Stripe;
                                    break;
                                case "CONTACTLESS":
                                    responseData.entry_mode = (int)Input_Mode.Non_Contact;
                                    break;
                                case "CONTACT_EMV":
                                    responseData.entry_mode = (int)Input_Mode.IC_Card;
                                    break;
                                case "CONTACT_FALLBACK":
                                    responseData.entry_mode = (int)Input_Mode.Fallback;
                                    break;
                                case "MANUEL":
                                    responseData.entry_mode = (int)Input_Mode.ManualEntry;
                                    break;
                                default:
                                    try
                                    {
                                        if (responseData.AdditionalProperties.ContainsKey(item.Key))
                                        {
                                            responseData.AdditionalProperties[item.Key] = posEntryMode;
                                        }
                                        else
                                        {
                                            responseData.AdditionalProperties.Add(item.Key, posEntryMode);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        logger?.Fatal(ex.Message);
                                    }
                                    break;
                            }
                            break;
                        default:
                            try
                            {
                                // Unrecognized keys keep their original spelling; a repeated key
                                // overwrites the earlier value.
                                if (responseData.AdditionalProperties.ContainsKey(item.Key))
                                {
                                    responseData.AdditionalProperties[item.Key] = item.Value;
                                }
                                else
                                {
                                    responseData.AdditionalProperties.Add(item.Key, item.Value);
                                }
                            }
                            catch (Exception ex)
                            {
                                logger?.Fatal(ex.Message);
                            }
                            break;
                    }
                }

                // The collected keys are logged at Fatal level whenever the dictionary exists,
                // even when it is empty.
                if (responseData?.AdditionalProperties != null)
                {
                    try
                    {
                        logger?.Fatal("Unsupport keys > \"" + Newtonsoft.Json.JsonConvert.SerializeObject(responseData.AdditionalProperties) + "\"");
                    }
                    catch (Exception ex)
                    {
                        logger?.Fatal(ex.Message);
                    }
                }

                // The model comes first, then the serial number. Example: model X1 and serial 123
                // give "Model X1, S/N 123". Text already in terminal_info is trimmed and kept in
                // front.
                if (!string.IsNullOrWhiteSpace(terminalModel))
                {
                    responseData.terminal_info = string.IsNullOrWhiteSpace(responseData.terminal_info) ? "Model " + terminalModel
                                                : responseData.terminal_info.Trim() + ", Model " + terminalModel;
                }

                if (!string.IsNullOrWhiteSpace(terminalSerialNumber))
                {
                    responseData.terminal_info = string.IsNullOrWhiteSpace(responseData.terminal_info) ? "S/N " + terminalSerialNumber
                                                : responseData.terminal_info.Trim() + ", S/N " + terminalSerialNumber;
                }
                baseResponseDTO.success = true;
            }
            catch (Exception ex)
            {
                // An exception from any key stops the loop, so later keys are not read.
                logger?.Fatal(ex, ex.Message);

                var exAdditionalData = ex.AdditionalData();

                result = Result.Fail(
                    new ErrorResponse()
                    {
                        success = false,
                        code = exAdditionalData.ErrorCode,
                        description = exAdditionalData.ErrorMessage,
                        error = exAdditionalData.ErrorDescription
                    }
                );
            }

            // Only the catch block sets result, so null here means parsing finished.
            if (result == null)
            {
                result = Result.Ok(baseResponseDTO);
            }

            // Logged in both outcomes; after a failure it shows success false and any fields set
            // before the exception.
            logger?.Information("Response > " + Newtonsoft.Json.JsonConvert.SerializeObject(baseResponseDTO));
            return result;
        }
    }
}
