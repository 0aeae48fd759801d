/*
 * Sends one payment-terminal command over a Device connection and turns the terminal's JSON reply
 * into a result object. Callers first add tagged values with Param and then call RunCommand.
 * RunCommand builds a text command and connects on demand. It then runs a two-step handshake: a
 * length-prefixed DC4 request that must be answered by ACK, followed by a further length-prefixed
 * block that is read and discarded. Next it writes the command with a two-byte big-endian length
 * prefix and reads back a framed reply, checked by its start marker and an XOR checksum.
 * getResponse maps known JSON keys onto a response DTO and collects the rest, while the parameter
 * dictionary and connection state persist on the instance until Dispose disconnects.
 */
using Newtonsoft.Json;
using POSServer.Interface;
using POSServer.POSTerminals.KKM.Classes;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace POSServer.POSTerminals.KKM
{
    /// <summary>
    /// Holds at most one Device at a time; Dispose releases it through Disconnect.
    /// </summary>
    internal class CommandBlock : IDisposable
    {
        /// <summary>
        /// Null until the first RunCommand connects; replaced by a new Device whenever Connect
        /// opens a connection.
        /// </summary>
        private Device _device;

        /// <summary>
        /// Handed unchanged to every Device that Connect creates.
        /// </summary>
        private CommonClasses.ConnectProperties _properties;
        /// <summary>
        /// When true, each Connect disposes the current Device and opens a fresh one, so every
        /// RunCommand uses a new connection.
        /// </summary>
        private readonly bool _needReconnect;
        private readonly ILogger logger;
        /// <summary>
        /// Set only by Connect and cleared only in Disconnect's finally block; it also guards the
        /// Dispose call there.
        /// </summary>
        private bool _IsConnected;
        /// <summary>
        /// Language key passed to the TerminalStatuses description lookups when building failure
        /// results.
        /// </summary>
        private string lang = "ua";

        /// <summary>
        /// Filled through Param; nothing in this class removes entries, so values carry over to
        /// later RunCommand calls on the same instance.
        /// </summary>
        private readonly Dictionary<TAG, string> parameters = new Dictionary<TAG, string>();
        /// <summary>
        /// Three-byte marker that must open every reply frame read in RunCommand.
        /// </summary>
        byte[] STX = { 0x02, 0x66, 0x01 };
        /// <summary>
        /// Does not connect; the Device is created on the first RunCommand.
        /// </summary>
        public CommandBlock(CommonClasses.ConnectProperties properties, bool needReconnect = false, ILogger parentLogger = null)
        {
            _properties = properties;
            _needReconnect = needReconnect;
            logger = parentLogger;
        }

        public void Dispose()
        {
            Disconnect();
        }

        /// <summary>
        /// Reuses the open connection unless a reconnect is required. Every path that completes
        /// returns true; if the Device constructor throws, the exception reaches RunCommand's catch
        /// blocks.
        /// </summary>
        private bool Connect() {
            if (_IsConnected && !_needReconnect)
                return true;
            
            if (_IsConnected)
                Disconnect();
            _device = new Device(_properties, true, logger);

            _IsConnected = true;
            return _IsConnected;
        }

        private void Disconnect()
        {
            // An exception from disposing the device is logged, not rethrown, and the finally
            // block marks the instance disconnected either way, so the next Connect always builds
            // a new Device.
            try
            {
                if (_IsConnected)
                    _device?.Dispose();
            }
            catch (Exception ex)
            {
                logger?.Fatal(ex.Message ?? "");
            }
            finally
            {
                _IsConnected = false;
            }
        }

        /// <summary>
        /// Longitudinal check computed as the XOR of every byte: {0x7B, 0x7D} gives 0x7B ^ 0x7D =
        /// 0x06, and an empty array gives 0.
        /// </summary>
        byte LRC(byte[] bytes)
        {
            byte lrc = 0;
            foreach (var b in bytes)
                lrc ^= b;
            return lrc;
        }

        /// <summary>
        /// Stores or overwrites the value for a tag and returns the same instance so calls can be
        /// chained before RunCommand; setting a tag twice keeps only the last value.
        /// </summary>
        public CommandBlock Param(TAG tag, string value)
        {
            parameters[tag] = value;
            return this;
        }

        private int GetLength(byte[] lengthBytes)
        {
            // Reads the first two bytes as a big-endian unsigned length, reversing them in place
            // in the caller's array; on a little-endian machine {0x00, 0x1A} becomes {0x1A, 0x00}
            // and yields 26.
            Array.Reverse(lengthBytes, 0, 2);
            return BitConverter.ToUInt16(lengthBytes, 0);
        }

        private byte[] GetLengthBytes(int length)
        {
            // The cast keeps only the low 16 bits, so lengths above 65535 wrap. On a little-endian
            // machine, 300 gives {0x2C, 0x01}, which is reversed to the big-endian {0x01, 0x2C}.
            byte[] lengthBytes = BitConverter.GetBytes((UInt16)length);
            Array.Reverse(lengthBytes, 0, 2);
            return lengthBytes;
        }

        private byte[] PreparedBuffer(string str)
        {
            // Encodes the text in code page 1251, so the length prefix added next counts encoded
            // bytes, not characters.
            var serviceBytes = System.Text.Encoding.GetEncoding(1251).GetBytes(str);
            var packedData = new List<byte>();
            packedData.AddRange( GetLengthBytes(serviceBytes.Length));
            packedData.AddRange(serviceBytes);
            return packedData.ToArray();
        }

        /// <summary>
        /// First handshake step: sends a single DC4 character as a length-prefixed packet, then
        /// reads a two-byte length and that many bytes. Only an ACK as the first reply byte returns
        /// true; EOT or any other byte returns false, which RunCommand turns into an error. Any
        /// exception is rethrown wrapped in ServiceCommandsExceptions.
        /// </summary>
        private bool StartOperation()
        {
            bool result = false;
            try
            {
                var command = new StringBuilder();
                command.Append((char)TypeData.DC4);
                _device.WriteData(PreparedBuffer(command.ToString()));

                var recBytes = _device.ReadData(2);
                var recLength = GetLength(recBytes);
                recBytes = _device.ReadData(recLength);
                if (Enum.IsDefined(typeof(TypeData), recBytes[0]))
                    switch ((TypeData)recBytes[0])
                    {
                        case TypeData.EOT:
                            break;
                        case TypeData.ACK:
                            result = true;
                            break;
                    }
            }
            catch (Exception ex)
            {
                throw new ServiceCommandsExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Second handshake step: reads one more length-prefixed block and discards its content.
        /// Returns true unless reading throws, in which case the exception is wrapped as in
        /// StartOperation.
        /// </summary>
        private bool GetOperationData() {
            bool result = false;
            try
            {
                var recBytes = _device.ReadData(2);
                var recLength = GetLength(recBytes);
                recBytes = _device.ReadData(recLength);
                result = true;
            }
            catch (Exception ex)
            {
                throw new ServiceCommandsExceptions(ex);
            }
            return result;
        }

        /// <summary>
        /// Errors are not thrown to the caller: both catch blocks and the two non-success branches
        /// return Result.Fail with an ErrorResponse whose success is false.
        /// </summary>
        public Result RunCommand(OperationType cmd)
        {
            Result result = Result.Fail("");
            
            List<string> parameterValues = new List<string>();
            // The dictionary's enumeration order sets the order of the pairs in the command text.
            foreach (var param in parameters)
            {
                // Each pair reads as tag name, '=', value.
                parameterValues.Add(string.Format("{0}{1}{2}", param.Key, (char)0x3D, param.Value));
            }

            // Hex dumps of the operation name, the '=' separator and the command symbol in code
            // page 1251, written to the log only; they do not change what is sent.
            logger?.Information(BitConverter.ToString(System.Text.Encoding.GetEncoding(1251).GetBytes(TAG.OPER.GetOperation("")))); 
            logger?.Information(BitConverter.ToString(System.Text.Encoding.GetEncoding(1251).GetBytes("="))); 
            logger?.Information(BitConverter.ToString(System.Text.Encoding.GetEncoding(1251).GetBytes(cmd.GetSymbol().ToString()))); 
            var operation = TAG.OPER.GetOperation("");
            // Layout: STX, operation name, '=', command symbol, FS, then the tag=value pairs
            // separated by FS. With no parameters, the text ends with a single FS after the
            // symbol.
            var strCommand = new StringBuilder($"{ (char)TypeData.STX}{ operation}{ (char)0x3D}{ cmd.GetSymbol()}")
                .Append((char)TypeData.FS)
                .Append(string.Join(((char)TypeData.FS).ToString(), parameterValues))
                .ToString();

            logger?.Information("Command > " + strCommand);
            // The command is sent as UTF-8, unlike the handshake packet, so the length prefix
            // counts UTF-8 bytes and a two-byte character adds two.
            var msgBytes = System.Text.Encoding.UTF8.GetBytes(strCommand);


            // Build packet size bytes
            byte[] packLength = BitConverter.GetBytes((UInt16)msgBytes.Length);
            // Gives the same big-endian two-byte prefix that GetLengthBytes builds.
            Array.Reverse(packLength, 0, 2);

            // Build packed bytes
            List<byte> packedBytes = new List<byte>();
            packedBytes.AddRange(packLength);
            packedBytes.AddRange(msgBytes);

            logger?.Information("HEX > " + BitConverter.ToString(packedBytes.ToArray(), 0, packedBytes.Count).Replace("-",""));
            try
            {
                if (Connect())
                {

                    _device.ClearStream();

                    // The handshake must succeed before the command is written; a false result
                    // raises an error that the catch blocks below return as a failure.
                    var canStart = StartOperation();

                    if (!canStart)
                        throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.ValueIsNullOrEmpty, "Error waiting for ACK code");

                    var response = GetOperationData();
                    

                    // If WriteData returns false, the code takes the CommandExecutionError failure
                    // below and reads nothing.
                    if (_device.WriteData(packedBytes.ToArray()))
                    {
                        // Reply header: three marker bytes followed by a two-byte big-endian body
                        // length.
                        byte[] buffer = _device.ReadData(5);

                        // STX 02 66 01 = start packet
                        var readSTX=buffer.Take(3).SequenceEqual(STX);

                        // Swaps bytes 3 and 4 so that BitConverter reads the big-endian length on
                        // a little-endian machine: header 02 66 01 00 1A yields 26, and the next
                        // read takes 27 bytes.
                        Array.Reverse(buffer, 3, 2);
                        ushort bufferLength = BitConverter.ToUInt16(buffer, 3);

                        // Reads the body plus its trailing LRC byte, the XOR of the body's bytes.
                        buffer = _device.ReadData(bufferLength + 1);
                        // The body is read even when the marker is wrong, and both a bad marker
                        // and a checksum mismatch raise the same wrong-frame error.
                        if (!readSTX || LRC(buffer.Take(bufferLength).ToArray()) != buffer[bufferLength])
                            throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.CommandExecutionError, "wrong frame from the terminal");
                        // Only the first bufferLength bytes are decoded, leaving out the checksum
                        // byte; text that is not a JSON object throws and is caught by the general
                        // catch.
                        result = getResponse(Newtonsoft.Json.Linq.JObject.Parse(Encoding.UTF8.GetString(buffer, 0, bufferLength)));

                    }
                    else {

                        logger?.Information($"Can't send a request \"{cmd}\" to POS.");
                        result = Result.Fail<CommonClasses.ErrorResponse>(
                                new CommonClasses.ErrorResponse
                                {
                                    success = false,
                                    code = TerminalStatuses.CommandExecutionError.Code(),
                                    description = $"{TerminalStatuses.CommandExecutionError.Description(lang)} => {cmd}",
                                    error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(lang)
                                });
                    }

                }
                else
                    result = Result.Fail<CommonClasses.ErrorResponse>(
                                new CommonClasses.ErrorResponse
                                {
                                    success = false,
                                    code = TerminalStatuses.CommandExecutionError.Code(),
                                    description = $"{TerminalStatuses.CommandExecutionError.Description(lang)} => {cmd}",
                                    error = TerminalStatuses.CommandExecutionError.DescriptionAdditional(lang)
                                });
            }
            catch (ServiceCommandsExceptions ex)
            {
                // Code, message and description come straight from the exception, such as the
                // wrapped ones raised by the handshake methods.
                result = Result.Fail<CommonClasses.ErrorResponse>(
                    new CommonClasses.ErrorResponse
                    {
                        success = false,
                        code = ex.ErrorCode,
                        description = ex.ErrorMessage,
                        error = ex.ErrorDescription
                    });
            }
            catch (Exception ex)
            {
                // Any other exception, such as a JSON parse error, is mapped through
                // AdditionalData into the same ErrorResponse shape.
                var responseData = ex.AdditionalData();
                result = Result.Fail<CommonClasses.ErrorResponse>(
                    new CommonClasses.ErrorResponse
                    {
                        success = false,
                        code = responseData.ErrorCode,
                        description = responseData.ErrorMessage,
                        error = responseData.ErrorDescription
                    });
            }

            return result;
        }

        /// <summary>
        /// Parses FS-separated tag=value text into a dictionary. A piece is kept only if it splits
        /// into exactly two parts and its name parses as a TAG, so a value containing '=' or an
        /// empty piece is dropped; Enum.TryParse also accepts numeric text. A repeated tag keeps
        /// its last value: "OPER=1", FS, "OPER=2" gives one entry, OPER mapped to "2".
        /// </summary>
        public static Dictionary<TAG, string> ResultToDictionary(string data)
        {
            Dictionary<TAG, string> result = new Dictionary<TAG, string>();
            string[] paramValues = data.Split(new char[] { (char)TypeData.FS });
            foreach (string param in paramValues)
            {
                string[] parts = param.Split(new char[] { '=' });
                if (parts.Length == 2 && Enum.TryParse(parts[0], out TAG value))
                {
                    result[value] = parts[1];
                }
            }
            return result;
        }

        /// <summary>
        /// result stays null while mapping succeeds and then becomes Ok with the DTO; any exception
        /// during mapping makes it a Fail instead, and the DTO is logged either way.
        /// </summary>
        private Result getResponse(dynamic response) {
            Result result = null;
            var responseDTO = new CommonClasses.BaseResponseDTO() { success = false, result = new CommonClasses.ResponseDTO() };
            var res = responseDTO.result;
            var serialNumber = string.Empty;
            var modelCode = string.Empty;
            try
            {
                // Known keys set DTO fields and continue to the next key; time, date and track2
                // are skipped entirely, and every other key falls out of the switch into
                // AdditionalProperties. JSON strings arrive as string, while numbers and other
                // values make the as-string casts null.
                foreach (var x in response.ToObject<Dictionary<string, Object>>())
                {
                    switch (x.Key)
                    {
                        case "time":
                        case "date":
                            continue;
                        case "pan":
                            res.pan = x.Value as string;
                            continue;
                        case "cardholderName":
                            res.card_holder = x.Value as string;
                            continue;
                        case "transAmount":
                            string transAmountValue = x.Value as string;
                            // A value with '.' or ',' is read as whole units and scaled by 100,
                            // with extra digits truncated: "12.34" gives 1234, "12,5" gives 1250
                            // and "1.239" gives 123. A value without a separator is taken as is,
                            // so "12" gives 12. A null value or a minus sign makes parsing throw,
                            // and the whole reply becomes a failure.
                            if (transAmountValue.Contains(".") || transAmountValue.Contains(","))
                            {
                                decimal amount = decimal.Parse(transAmountValue.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 100;
                                res.amount = (uint)amount;
                            }
                            else
                                res.amount = uint.Parse(transAmountValue);
                            continue;
                        // discount and discountedAmount follow the same scaling rules as
                        // transAmount.
                        case "discount":
                            string addAmountValue = x.Value as string;
                            if (addAmountValue.Contains(".") || addAmountValue.Contains(","))
                            {
                                decimal addAmount = decimal.Parse(addAmountValue.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 100;
                                res.add_amount = (uint)addAmount;
                            }
                            else
                                res.add_amount = uint.Parse(addAmountValue);
                            continue;
                        case "discountedAmount":
                            string discountedAmountValue = x.Value as string;
                            if (discountedAmountValue.Contains(".") || discountedAmountValue.Contains(","))
                            {
                                decimal discountedAmount = decimal.Parse(discountedAmountValue.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture) * 100;
                                res.discountedAmount = (uint)discountedAmount;
                            }
                            else
                                res.discountedAmount = uint.Parse(discountedAmountValue);
                            continue;
                        case "transCurrency":
                            res.currency_code = x.Value as string;
                            continue;
                        case "merchantId":
                            res.merchant_id = x.Value as string;
                            continue;
                        case "terminalId":
                            res.terminal_id = x.Value as string;
                            continue;
                        case "terminalSerialNumber":
                            serialNumber = x.Value as string;
                            continue;
                        case "terminalModel":
                            modelCode = x.Value as string;
                            continue;
                        case "invoiceNum":
                            // A value that does not parse as an unsigned integer is skipped: the
                            // field keeps its default and the key is not added to
                            // AdditionalProperties.
                            if (!uint.TryParse(x.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint invoice_num))
                                continue;
                            res.invoice_num = invoice_num;
                            continue;
                        case "authCode":
                            res.auth_code = x.Value as string;
                            continue;
                        case "rrn":
                            res.rrn = x.Value as string;
                            continue;
                        // Known transaction names map to numeric txn_type codes, so "Refund" gives
                        // 2, and the continue inside the inner switch moves on to the next JSON
                        // key. An unmatched or null name is stored in AdditionalProperties under
                        // this key instead.
                        case "originalTrnName":
                            var trn = x.Value as string;
                            switch (trn)
                            {
                                case "Purchase":
                                    res.txn_type = 1;
                                    continue;
                                case "CashBack":
                                    res.txn_type = 23;
                                    continue;
                                case "Refund":
                                    res.txn_type = 2;
                                    continue;
                                case "Void":
                                    res.txn_type = 3;
                                    continue;
                                case "XReport":
                                    res.txn_type = 5;
                                    continue;
                                case "ZReport":
                                    res.txn_type = 6;
                                    continue;
                                case "Deposit":
                                    res.txn_type = 16;
                                    continue;
                                case "Preauthorization":
                                    res.txn_type = 24;
                                    continue;
                                case "SalePreauth":
                                    res.txn_type = 25;
                                    continue;
                                case "VoidPreauth":
                                    res.txn_type = 26;
                                    continue;
                                case "Cash":
                                    res.txn_type = 27;
                                    continue;
                                case "Balance":
                                    res.txn_type = 28;
                                    continue;
                                case "Echo":
                                    res.txn_type = 29;
                                    continue;
                                case "PartialVoid":
                                    res.txn_type = 30;
                                    continue;
                            }

                            try
                            {
                                if (res.AdditionalProperties.ContainsKey(x.Key))
                                    res.AdditionalProperties[x.Key] = trn;
                                else
                                    res.AdditionalProperties.Add(x.Key, trn);
                            }
                            catch (Exception ex)
                            {
                                logger?.Fatal(ex.Message);
                            }
                            continue;
                        case "track2":
                            continue;
                        case "bankName":
                            res.bank_name = x.Value as string;
                            continue;
                        case "binName":
                            res.payment_system = x.Value as string;
                            continue;
                        // The four totals follow the invoiceNum rule, so unparseable values are
                        // skipped without any log entry.
                        case "totalSaleCount":
                            if (!uint.TryParse(x.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint totals_debit_num))
                                continue;
                            res.totals_debit_num = totals_debit_num;
                            continue;
                        case "totalSaleAmount":
                            if (!uint.TryParse(x.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint totals_debit_amt))
                                continue;
                            res.totals_debit_amt = totals_debit_amt;
                            continue;
                        case "totalRefundCount":
                            if (!uint.TryParse(x.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint totals_cancelled_num))
                                continue;
                            res.totals_cancelled_num = totals_cancelled_num;
                            continue;
                        case "totalRefundAmount":
                            if (!uint.TryParse(x.Value as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out uint totals_cancelled_amt))
                                continue;
                            res.totals_cancelled_amt = totals_cancelled_amt;
                            continue;
                        case "receipt":
                            res.receipt = x.Value as string;
                            continue;
                    }

                    // Stores an unrecognised key, overwriting a repeated one; a failure here is
                    // only logged, so mapping continues with the next key.
                    try
                    {
                        if (res.AdditionalProperties.ContainsKey(x.Key))
                            res.AdditionalProperties[x.Key] = x.Value;
                        else
                            res.AdditionalProperties.Add(x.Key, x.Value);
                    }
                    catch (Exception ex)
                    {
                        logger?.Fatal(ex.Message);
                    }
                }
                // Runs whenever the dictionary exists, even when it is empty, and logs its
                // contents at Fatal level.
                if (res?.AdditionalProperties is object)
                {
                    try
                    {
                        logger?.Fatal("Unsupport keys > \"" + JsonConvert.SerializeObject(res.AdditionalProperties) + "\"");
                    }
                    catch (Exception ex)
                    {
                        logger?.Fatal(ex.Message);
                    }
                }
                // The model is appended before the serial number: with both present and no earlier
                // terminal_info, the text becomes "Model X, S/N 123".
                if (!string.IsNullOrWhiteSpace(modelCode))
                    res.terminal_info = string.IsNullOrWhiteSpace(res.terminal_info) ? "Model " + modelCode : res.terminal_info.Trim() + ", Model " + modelCode;

                if (!string.IsNullOrWhiteSpace(serialNumber))
                    res.terminal_info = string.IsNullOrWhiteSpace(res.terminal_info) ? "S/N " + serialNumber : res.terminal_info.Trim() + ", S/N " + serialNumber;
                // Reached only if every key mapped without an exception.
                responseDTO.success = true;
            }
            catch (Exception ex)
            {
                logger?.Fatal(ex, ex.Message);
                var additionalData = ex.AdditionalData();

                result = Result.Fail<CommonClasses.ErrorResponse>(
                        new CommonClasses.ErrorResponse
                        {
                            success = false,
                            code = additionalData.ErrorCode,
                            description = additionalData.ErrorMessage,
                            error = additionalData.ErrorDescription
                        });
            }
            if(result == null)
                result = Result.Ok<CommonClasses.BaseResponseDTO>(responseDTO);
            logger?.Information("Response > " + JsonConvert.SerializeObject(responseDTO));
            return result;
        }

    }
}
