/*
 * Drives a card payment terminal through a PosApi instance and turns what it reports into Result
 * objects. CommandBlock opens a session with posOpen, optionally pushes named parameters with
 * posSet, sends one action with posSend, then reads with posReceive until the exchange ends. The
 * fields of each reply are collected from posGetAll into one ResponseDTO. A connected flag shared
 * by Connect and Disconnect decides whether a new posOpen is needed, and Dispose closes the
 * session. The remaining classes are plain data holders for parameters, answers and merchant
 * details.
 */
using System;
using System.Collections.Generic;
using CardPay;
using CommonClasses;
using POSServer.Interface;
using Serilog;
using WebSocketSharp;

namespace POSServer.POSTerminals
{
    class Params
    {
        public Dictionary<string, string> answer { get; set; }
    }

    /// <summary>
    /// Shape of a message with a method name, step number, error flag and text, and a string map;
    /// the @ prefix lets the C# keyword params serve as the field name.
    /// </summary>
    class RootObject
    {
        public Dictionary<string, string> @params;

        public string method { get; set; }
        public int step { get; set; }
        public bool error { get; set; }
        public string errorDescription { get; set; }
    }

    /// <summary>
    /// Four merchant fields, each starting as an empty string rather than null, so unset fields
    /// read as empty.
    /// </summary>
    class ReservedMerchantData
    {
            public string serviceId = string.Empty;
            public string serviceName = string.Empty;
            public string Description = string.Empty;
            public string merchantId = string.Empty;
    }

    /// <summary>
    /// Bundles the PosApi instance with the connect path and log name that CommandBlock passes to
    /// posOpen. posApi starts null and must be assigned before a command runs; otherwise the call
    /// inside Connect throws, and that exception comes back as a failed Result.
    /// </summary>
    class POSDriver
    {
        public PosApi posApi = null;
        public string connectPath = string.Empty;
        public string logName = string.Empty;
    }

    /// <summary>
    /// Runs commands on one terminal session. _IsConnected records whether posOpen succeeded.
    /// _needReconnect forces a close and reopen before every command. Dispose closes the session,
    /// so callers should wrap an instance in using so the device is released even when a command
    /// fails.
    /// </summary>
    class CommandBlock : IDisposable
    {
        private readonly POSDriver _posDriver;
        private readonly bool _needReconnect;
        private bool _IsConnected = false;
        /// <summary>
        /// Language key passed to every TerminalStatuses description lookup; set it before running
        /// commands so error texts come back in the wanted language.
        /// </summary>
        public string Language { get; set; } = "ua";

        public CommandBlock(POSDriver posDriver, bool needReconnect)
        {
            _posDriver = posDriver;
            _needReconnect = needReconnect;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Makes sure a session is open before a command. Returns Ok without touching the device
        /// when already connected and no reconnect is required. Otherwise it closes any open
        /// session and calls posOpen. A false return from posOpen gives NoConnectionWithHost; an
        /// exception is logged and mapped through AdditionalData into code, message and
        /// description.
        /// </summary>
        private Result Connect()
        {
            Result result;
            try
            {
                // With needReconnect false, a second RunCommand on the same instance reuses the
                // session; with true, every command closes and reopens it.
                if (_IsConnected && !_needReconnect)
                {
                    return Result.Ok();
                }

                // Closes the previous session before posOpen is called again, so two sessions are
                // never left open by this object.
                if (_IsConnected)
                {
                    Disconnect();
                }

                if (_posDriver.posApi.posOpen(_posDriver.connectPath, _posDriver.logName))
                {
                    _IsConnected = true;
                    result = Result.Ok();
                }
                else
                {
                    result = Result.Fail<ErrorResponse>(new ErrorResponse
                                                         {
                                                             code = TerminalStatuses.NoConnectionWithHost.Code(),
                                                             description = TerminalStatuses.NoConnectionWithHost.Description(Language),
                                                             error = TerminalStatuses.NoConnectionWithHost.DescriptionAdditional(Language)
                                                         });
                }
            }
            catch (Exception ex)
            {
                Log.Fatal($"{ex.Message}");

                var error = ex.AdditionalData();

                result = Result.Fail<ErrorResponse>(new ErrorResponse
                                                     {
                                                         code = error.ErrorCode,
                                                         description = error.ErrorMessage,
                                                         error = error.ErrorDescription
                                                     });
            }

            return result;
        }

        /// <summary>
        /// Calls posClose only when a session is marked open, logs and swallows any exception, and
        /// clears the flag either way. A failed close still leaves the object treating itself as
        /// disconnected, so the next Connect calls posOpen. A second call does nothing.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (_IsConnected)
                {
                    _posDriver.posApi.posClose();
                }
            }
            catch (Exception ex)
            {
                Log.Fatal($"{ex.Message}");
            }

            _IsConnected = false;
        }

        /// <summary>
        /// Pushes each parameter to the device in list order through posSet(action, value). It
        /// stops at the first one the device rejects and reports ArgumentError with that name and
        /// value appended, for example "... =&gt; amount = 1250". An empty list leaves isAllSuccess
        /// true and yields Ok. An exception is mapped through AdditionalData.
        /// </summary>
        private Result SetCommandParameters(Parameters parameters)
        {
            var isAllSuccess = true;
            Result result = null;

            try
            {
                foreach (Parameter parameter in parameters.values)
                {
                    isAllSuccess = _posDriver.posApi.posSet(parameter.action, parameter.value);

                    if (!isAllSuccess)
                    {
                        var errorResp = new ErrorResponse();
                        errorResp.success = false;
                        errorResp.code = TerminalStatuses.ArgumentError.Code();
                        errorResp.description = TerminalStatuses.ArgumentError.Description(Language) + " => " + parameter.action + " = " + parameter.value;
                        errorResp.error = TerminalStatuses.ArgumentError.DescriptionAdditional(Language);

                        result = Result.Fail<ErrorResponse>(errorResp);
                        break;
                    }
                }

                // isAllSuccess is false only after the break, so this never overwrites the failure
                // built inside the loop.
                if (isAllSuccess)
                {
                    result = Result.Ok();
                }

            }
            catch (Exception ex)
            {
                var error = ex.AdditionalData();

                result = Result.Fail<ErrorResponse>(new ErrorResponse
                                                     {
                                                         success = false,
                                                         code = error.ErrorCode,
                                                         description = error.ErrorMessage,
                                                         error = error.ErrorDescription
                                                     });
            }

            return result;
        }

        /// <summary>
        /// Connects, sends the action and then blocks in getResponse until the exchange ends. A
        /// connection failure is returned unchanged. A false posSend gives CommandExecutionError
        /// with the action name. The session stays open afterwards; only Dispose or a reconnecting
        /// Connect closes it.
        /// </summary>
        public Result RunCommand(PosApi.Action action)
        {
            var result = Connect();
            if (!result.Success)
            {
                return result;
            }

            if( _posDriver.posApi.posSend(action) )
            {
                result = getResponse();
            }
            else
            {
                Log.Information($"Can't send a request \"{action.ToString()}\" to POS.");
                result = Result.Fail<ErrorResponse>(new ErrorResponse
                                                     {
                                                         success = false,
                                                         code = TerminalStatuses.CommandExecutionError.Code(),
                                                         description = TerminalStatuses.CommandExecutionError.Description(Language) + " => " + action.ToString(),
                                                         error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(Language)
                                                     });
            }
            
            return result;
        }

        public Result RunCommand(PosApi.Action action, Parameters parameters)
        {
            // A null or empty parameter set takes the plain path, so no posSet calls are made.
            if ( parameters == null || parameters.values.Count == 0 )
                return RunCommand(action);

            var result = Connect();
            if ( !result.Success )
            {
                return result;
            }

            // Parameters must be in place before posSend; if any is rejected, the failure from
            // SetCommandParameters is returned and the action is never sent.
            result = SetCommandParameters(parameters);
            if( result.Success == true )
            {
                if( _posDriver.posApi.posSend(action) ){
                    result = getResponse();
                }
                else
                {
                    Log.Information($"Can't send a request \"{action.ToString()}\" to POS.");
                    result = Result.Fail<ErrorResponse>(new ErrorResponse
                                                         {
                                                             success = false,
                                                             code = TerminalStatuses.CommandExecutionError.Code(),
                                                             description = TerminalStatuses.CommandExecutionError.Description(Language) + " => " + action.ToString(),
                                                             error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(Language)
                                                         });
                }
            }

            return result;
        }

        /// <summary>
        /// Reads replies until the exchange ends and builds the final Result. timeOut is passed
        /// unchanged to each posReceive call. The loop keeps reading while the code is OP_MESSAGE
        /// or OP_PENDING, merging the fields of each reply, and stops on any other code. That last
        /// code then picks the Result.
        /// </summary>
        private Result getResponse(int timeOut = 90000)
        {
            Result response = null;

            // One ResponseDTO serves every reply in the loop, so fields accumulate: a later value
            // for the same field overwrites an earlier one, and terminal_info is built by
            // concatenation. The same object is attached to every failure as well, so callers see
            // whatever was gathered.
            var responseDTO = new BaseResponseDTO {success = false, result = new ResponseDTO()};
            var respData = responseDTO.result;

            try
            {
                PosApi.Response posResponse;
                do
                {
                    posResponse = _posDriver.posApi.posReceive(timeOut);
                    // Compares enum values by their underlying numbers, so which codes carry
                    // fields depends on how PosApi.Response is numbered; OP_TIMEOUT is excluded
                    // explicitly.
                    if( posResponse > PosApi.Response.OP_ERROR && posResponse != PosApi.Response.OP_TIMEOUT )
                    {
                        foreach( var posParam in _posDriver.posApi.posGetAll() )
                        {
                            // Each case compares the field name to a PosApi constant ignoring
                            // case, and the first matching case wins.
                            switch( posParam.name )
                            {
                            case var amount when string.Compare(amount, PosApi.POS_AMOUNT, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                // With a separator, a comma is turned into a dot, the value is
                                // parsed with the invariant culture, multiplied by 100 and cast,
                                // so "12,50" becomes 1250. The cast truncates: "12.345" gives
                                // 1234.5, stored as 1234. Only a decimal point is allowed, so
                                // "1.234,56" becomes "1.234.56" and throws, ending the whole read
                                // through the outer catch.
                                if( posParam.value.Contains(".") || posParam.value.Contains(",") )
                                {
                                    var d = Decimal.Parse(posParam.value.Replace(",", "."), System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture);
                                    d *= 100;
                                    respData.amount = (uint) d;
                                }
                                else
                                {
                                    // Without a separator, the value is taken as already in minor
                                    // units: "1250" stays 1250.
                                    respData.amount = UInt32.Parse(posParam.value);
                                }

                                break;
                            }
                            case var currency when string.Compare(currency, PosApi.POS_CURRENCY, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.currency_code = posParam.value;
                                break;
                            }
                            case var transId when string.Compare(transId, PosApi.POS_TRANS_ID, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                // UInt32.Parse throws on empty, signed or non-numeric text, and
                                // that aborts the whole read into the exception result. The same
                                // applies to the receipt number and all totals fields.
                                respData.txn_num = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var rrn when string.Compare(rrn, PosApi.POS_TRANS_CODE, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.rrn = posParam.value;
                                break;
                            }
                            case var receiptId when string.Compare(receiptId, PosApi.POS_TRANS_RECEIPT, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.invoice_num = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var authCode when string.Compare(authCode, PosApi.POS_TRANS_APPROVAL, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.auth_code = posParam.value;
                                break;
                            }
                            case var dateTime when string.Compare(dateTime, PosApi.POS_DATE_TIME, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.date_time = posParam.value;
                                break;
                            }
                            case var pan when string.Compare(pan, PosApi.POS_CARD_PAN, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.pan = posParam.value;
                                break;
                            }
                            case var exp_date when string.Compare(exp_date, PosApi.POS_CARD_EXPIRY, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.exp_date = posParam.value;
                                break;
                            }
                            case var card_holder when string.Compare(card_holder, PosApi.POS_CARD_HOLDER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.card_holder = posParam.value;
                                break;
                            }
                            // Track data is matched here and dropped, so it reaches neither the
                            // DTO fields nor AdditionalProperties.
                            case var track1 when string.Compare(track1, PosApi.POS_CARD_TRACK1, StringComparison.OrdinalIgnoreCase) == 0:
                            case var track2 when string.Compare(track2, PosApi.POS_CARD_TRACK2, StringComparison.OrdinalIgnoreCase) == 0:
                            case var track3 when string.Compare(track3, PosApi.POS_CARD_TRACK3, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                break;
                            }
                            case var receipt when string.Compare(receipt, PosApi.POS_PRINT, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.receipt = posParam.value;
                                break;
                            }
                            case var merchantId when string.Compare(merchantId, PosApi.POS_MERCHANT_ID, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.merchant_id = posParam.value;
                                break;
                            }
                            case var terminalId when string.Compare(terminalId, PosApi.POS_TERMINAL_ID, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.terminal_id = posParam.value;
                                break;
                            }
                            case var version when string.Compare(version, PosApi.POS_SOFT_VER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                // Version and licence text are appended to terminal_info, and the
                                // serial number is prepended. Fields arriving as version "1.2",
                                // licence "L", serial "7" give "vers. 1.2", then "vers. 1.2 Lic.
                                // L", then "S/N 7 vers. 1.2 Lic. L".
                                respData.terminal_info = respData.terminal_info.IsNullOrEmpty() ? "vers. " + posParam.value : respData.terminal_info + " vers. " + posParam.value;
                                break;
                            }
                            case var bankAcquirer when string.Compare(bankAcquirer, PosApi.POS_BANK_ACQUIRER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.bankAcquirer = posParam.value;
                                break;
                            }
                            case var paymentSys when string.Compare(paymentSys, PosApi.POS_CARD_PAYMENT_SYS, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                // One value fills both payment_system and issuer_name.
                                respData.payment_system = posParam.value;
                                respData.issuer_name = posParam.value;
                                break;
                            }
                            case var emv_aid when string.Compare(emv_aid, PosApi.POS_CARD_EMV_AID, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.emv_aid = posParam.value;
                                break;
                            }
                            case var license when string.Compare(license, PosApi.POS_LICENSE, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.terminal_info = respData.terminal_info.IsNullOrEmpty() ? "Lic. " + posParam.value : respData.terminal_info + " Lic. " + posParam.value;
                                break;
                            }
                            case var serNum when string.Compare(serNum, PosApi.POS_SERIAL_NUMBER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.terminal_info = respData.terminal_info.IsNullOrEmpty() ? "S/N " + posParam.value : "S/N " + posParam.value + " " + respData.terminal_info;
                                break;
                            }
                            case var posDebitNumber when string.Compare(posDebitNumber, PosApi.POS_DEBIT_NUMBER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.totals_debit_num = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var posDebitAmount when string.Compare(posDebitAmount, PosApi.POS_DEBIT_AMOUNT, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.totals_debit_amt = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var posCreditNumber when string.Compare(posCreditNumber, PosApi.POS_CREDIT_NUMBER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.totals_credit_num = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var posCreditAmount when string.Compare(posCreditAmount, PosApi.POS_CREDIT_AMOUNT, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.totals_credit_amt = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var posCancelledNumber when string.Compare(posCancelledNumber, PosApi.POS_CANCELLED_NUMBER, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.totals_cancelled_num = UInt32.Parse(posParam.value);
                                break;
                            }
                            case var posCancelledAmount when string.Compare(posCancelledAmount, PosApi.POS_CANCELLED_AMOUNT, StringComparison.OrdinalIgnoreCase) == 0:
                            {
                                respData.totals_cancelled_amt = UInt32.Parse(posParam.value);
                                break;
                            }
                            // Any other name is stored in AdditionalProperties, overwriting an
                            // earlier value with the same key. The OP_BREAK handling later reads
                            // its message keys from here. A failure here is logged and the loop
                            // goes on to the next field.
                            default:
                            {
                                try
                                {
                                    if( respData.AdditionalProperties.ContainsKey(posParam.name) )
                                        respData.AdditionalProperties[posParam.name] = posParam.value;
                                    else
                                        respData.AdditionalProperties.Add(posParam.name, posParam.value);
                                }
                                catch( Exception e )
                                {
                                    Log.Fatal(e.Message);
                                }

                                break;
                            }
                            }
                        }
                    }
                    else if( posResponse == PosApi.Response.OP_ERROR )
                    {
                        // The loop condition ends reading after this, since OP_ERROR is neither
                        // OP_MESSAGE nor OP_PENDING.
                        Log.Information($"ERROR: Zero response code!\n");
                    }
                } while( posResponse == PosApi.Response.OP_MESSAGE || posResponse == PosApi.Response.OP_PENDING );

                // Logs every name that fell through to the default case, serialized as JSON; a
                // serialization failure is only logged.
                if( respData?.AdditionalProperties != null )
                    try
                    {
                        Log.Fatal($"Unsupport keys > \"" + Newtonsoft.Json.JsonConvert.SerializeObject(respData.AdditionalProperties) + "\"");
                    }
                    catch(Exception ex)
                    {
                        Log.Fatal($"{ex.Message}");
                    }

                // Card data is masked only for the log line. The originals are saved here and put
                // back in finally, so the Result returned to the caller keeps the full values even
                // if logging throws.
                var panValue = respData.pan;
                var expDateValue = respData.exp_date;
                var cardHolderValue = respData.card_holder;
                try
                {
                    // Logs the final code with the X format specifier.
                    Log.Information("response > {0:X}", posResponse);
                    // Keeps the last four PAN characters: "1234567890123456" is logged as
                    // "************3456". Expiry and holder are fully starred.
                    respData.pan = MaskCardData(panValue, 4);
                    respData.exp_date = MaskCardData(expDateValue, 0);
                    respData.card_holder = MaskCardData(cardHolderValue, 0);
                    Log.Information($"responseDTO > " + Newtonsoft.Json.JsonConvert.SerializeObject(respData));
                }
                catch(Exception ex)
                {
                    Log.Fatal(ex, ex.Message);
                }
                finally
                {
                    respData.pan = panValue;
                    respData.exp_date = expDateValue;
                    respData.card_holder = cardHolderValue;
                }

                // Maps the last code read to the Result. OP_OK, OP_PENDING and OP_PRINT give Ok
                // with success set. Every other code gives a failure carrying its TerminalStatuses
                // entry and the gathered responseDTO.
                switch( posResponse )
                {
                // Failed, error or empty response
                case PosApi.Response.OP_ERROR:
                {
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.Error.Code(),
                                                                   description = TerminalStatuses.Error.Description(Language),
                                                                   error = TerminalStatuses.Error.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                case PosApi.Response.OP_BREAK:
                {
                    var msg = string.Empty;
                    Int32 isModal = 0;
                    // The modal text is used only when POS_MSG_BREAK parses to 1. The title and
                    // body keys are then read with the indexer, so a missing key throws
                    // KeyNotFoundException and the outer catch replaces this result.
                    if( respData.AdditionalProperties.ContainsKey(PosApi.POS_MSG_BREAK) )
                    {
                        if( Int32.TryParse(respData.AdditionalProperties[PosApi.POS_MSG_BREAK].ToString(), out isModal) && isModal == 1 )
                        {
                            msg = respData.AdditionalProperties[PosApi.POS_MSG_TITLE].ToString() + ": " + respData.AdditionalProperties[PosApi.POS_MSG_BODY].ToString();
                        }
                    }

                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.Break.Code(),
                                                                   description = !msg.IsNullOrEmpty() ? msg : TerminalStatuses.Break.Description(Language),
                                                                   error = TerminalStatuses.Break.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                // Inner timeout has expired
                case PosApi.Response.OP_TIMEOUT:
                {
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.TimedOut.Code(),
                                                                   description = TerminalStatuses.TimedOut.Description(Language),
                                                                   error = TerminalStatuses.TimedOut.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                // Operation was successful
                case PosApi.Response.OP_OK:
                {
                    responseDTO.success = true;
                    response = Result.Ok(responseDTO);
                    break;
                }
                // Operation was declined
                case PosApi.Response.OP_DECLINE:
                {
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.Decline.Code(),
                                                                   description = TerminalStatuses.Decline.Description(Language),
                                                                   error = TerminalStatuses.Decline.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                case PosApi.Response.OP_MESSAGE:
                {
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.Message.Code(),
                                                                   description = TerminalStatuses.Message.Description(Language),
                                                                   error = TerminalStatuses.Message.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                case PosApi.Response.OP_PENDING:
                {
                    responseDTO.success = true;
                    response = Result.Ok(responseDTO);
                    break;
                }
                case PosApi.Response.OP_KEEPALIVE:
                {
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.KeepAlive.Code(),
                                                                   description = TerminalStatuses.KeepAlive.Description(Language),
                                                                   error = TerminalStatuses.KeepAlive.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                case PosApi.Response.OP_REVERSAL:
                {
                    // A reversal reply is reported with the WrongMAC status.
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.WrongMAC.Code(),
                                                                   description = TerminalStatuses.WrongMAC.Description(Language),
                                                                   error = TerminalStatuses.WrongMAC.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                // OP_PRINT ends the exchange with the receipt to print, like a finished operation.
                case PosApi.Response.OP_PRINT:
                {
                    responseDTO.success = true;
                    response = Result.Ok(responseDTO);
                    break;
                }
                default:
                {
                    // Interpolating posResponse prints the enum name, or its number when the value
                    // has no name, so the unmapped code appears in the description.
                    response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                               {
                                                                   code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                                                                   description = $"{TerminalStatuses.ResultCodeIsUnknown.Description(Language)} => {posResponse}",
                                                                   error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language),
                                                                   result = responseDTO
                                                               });
                    break;
                }
                }
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, ex.Message);
                var error = ex.AdditionalData();

                response = Result.Fail<ErrorResponse>(new ErrorResponse
                                                       {
                                                           success = false,
                                                           code = error.ErrorCode,
                                                           description = error.ErrorMessage,
                                                           error = error.ErrorDescription,
                                                           result = responseDTO
                                                       });
            }

            return response;
        }

        /// <summary>
        /// Replaces all but the last visibleTail characters with '*'. Null or empty values are
        /// returned unchanged. If the value is not longer than visibleTail, everything is starred:
        /// "123" with 4 gives "***", and visibleTail 0 stars the whole value.
        /// </summary>
        private static string MaskCardData(string value, int visibleTail)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            var tail = value.Length > visibleTail ? visibleTail : 0;
            return new string('*', value.Length - tail) + value.Substring(value.Length - tail);
        }
    }

    /// <summary>
    /// One name and value pair, sent to posSet as action and value; both start empty, not null.
    /// </summary>
    class Parameter
    {
        public string action { get; set; } = string.Empty;

        public string value { get; set; } = string.Empty;
    }

    /// <summary>
    /// Ordered list of parameters; order matters because they are sent one by one and sending stops
    /// at the first rejection.
    /// </summary>
    class Parameters
    {
        public List<Parameter> values = new List<Parameter>();
    }

    /// <summary>
    /// String map that starts empty, so callers can add entries without a null check.
    /// </summary>
    class Answer
    {
        public Dictionary<string, string> answer { get; set; } = new Dictionary<string, string>();
    }
}
