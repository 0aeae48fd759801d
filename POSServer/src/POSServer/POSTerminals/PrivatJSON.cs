/*
 * Driver for terminals that speak the JSON protocol. Ping and GetTerminalInfo both send
 * "PingDevice", and all other operations keep the base class defaults. RunCommand opens a new
 * ConnectManager for each command and sends {"method":...,"step":0}. It decodes the reply bytes as
 * ASCII without trailing NULs and hands the text to VerificationResponse, which turns it into a
 * Result. Any exception on the way becomes a failed Result built from the exception's
 * AdditionalData instead of propagating.
 */
using System;
using CommonClasses;
using Newtonsoft.Json;
using POSServer.Interface;
using Serilog;

namespace POSServer.POSTerminals
{
    /// <summary>
    /// Terminal speaking NUL-terminated JSON ({"method","step"} out, {"error","errorDescription",
    /// "params"} back) over TCP or a serial port, through ConnectManager.
    /// </summary>
    class PrivatJSON : POSInterfaceBase
    {
        private readonly DeviceDTO deviceDTO;
        /// <summary>
        /// Language of the status texts in Fail; nothing here changes it.
        /// </summary>
        private string lang = "ua";

        public PrivatJSON(DeviceDTO deviceConfig)
        {
            deviceDTO = deviceConfig;
        }

        public override Result Ping()
        {
            return RunCommand("PingDevice");
        }

        public override Result GetTerminalInfo()
        {
            return RunCommand("PingDevice");
        }

        /// <summary>
        /// Checks a terminal reply: a reply with "error" false gives its params, one with "error"
        /// true or no reply fails.
        /// </summary>
        public Result VerificationResponse(string json)
        {
            RootObject response;
            try
            {
                // A null reply is parsed as an empty string, which gives null and lands in the
                // ValueIsNullOrEmpty branch instead of throwing.
                response = JsonConvert.DeserializeObject<RootObject>(json ?? "");
            }
            catch (Exception)
            {
                return Fail(TerminalStatuses.JsonFormatError, json);
            }
            if (response == null)
                return Fail(TerminalStatuses.ValueIsNullOrEmpty, json);
            if (response.error)
                return Fail(TerminalStatuses.Error, $"({response.method}) {response.errorDescription}");

            var result = new ResponseDTO();
            if (response.@params != null)
            {
                foreach (var param in response.@params)
                {
                    // Keys match case-insensitively, so "TerminalId" and "terminalID" both fill
                    // terminal_id. Other keys keep their original spelling in
                    // AdditionalProperties, where a later key with the same spelling overwrites an
                    // earlier one.
                    switch (param.Key.ToLowerInvariant())
                    {
                        case "terminalid":
                            result.terminal_id = param.Value;
                            break;
                        case "merchantid":
                            result.merchant_id = param.Value;
                            break;
                        default:
                            result.AdditionalProperties[param.Key] = param.Value;
                            break;
                    }
                }
            }
            // msg carries the method name that the terminal echoed back.
            return Result.Ok(new BaseResponseDTO() { success = true, msg = response.method, result = result });
        }

        private Result RunCommand(string method)
        {
            Log.Information($"Start run command \"{method}\"");
            try
            {
                // The manager is disposed after every command, so each command opens and closes
                // its own link.
                using (var manager = new ConnectManager(deviceDTO))
                {
                    // The anonymous object serializes to {"method":"PingDevice","step":0}.
                    var command = JsonConvert.SerializeObject(new { method, step = 0 });
                    var reply = manager.ExecuteCommand(command);
                    // Any non-ASCII reply byte decodes as '?'. TrimEnd drops the NUL terminator
                    // before parsing.
                    return VerificationResponse(System.Text.Encoding.ASCII.GetString(reply).TrimEnd('\0'));
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                var data = ex.AdditionalData();
                return Result.Fail(new ErrorResponse() { success = false, code = data.ErrorCode, description = data.ErrorMessage, error = data.ErrorDescription });
            }
        }

        /// <summary>
        /// description reads "&lt;status text&gt; =&gt; &lt;details&gt;". For an error reply this
        /// is "&lt;Error text&gt; =&gt; (PingDevice) &lt;errorDescription&gt;".
        /// </summary>
        private Result Fail(TerminalStatuses status, string details)
        {
            return Result.Fail(new ErrorResponse()
            {
                success = false,
                code = status.Code(),
                description = $"{status.Description(lang)} => {details}",
                error = status.DescriptionAdditional(lang)
            });
        }
    }
}
