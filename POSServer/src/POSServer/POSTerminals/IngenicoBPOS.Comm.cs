using System;
using POSServer.Interface;

namespace POSServer.POSTerminals
{
    partial class IngenicoBPOS
    {
        /// <summary>
        /// Opens the link the config names: "commopentcp" (ip, portIP), "commopen" (serialPort) or
        /// "commopenauto"; the driver's LastResult 0 means it is open.
        /// </summary>
        private bool CommOpenByType(string mode)
        {
            switch (mode)
            {
                case "commopentcp":
                    POSTerminal.CommOpenTCP(config.ip, config.portIP.ToString());
                    break;
                case "commopen":
                    POSTerminal.CommOpen(config.serialPort is uint number ? "COM" + number : Convert.ToString(config.serialPort), (uint)115200);
                    break;
                default:
                    POSTerminal.CommOpenAuto((uint)115200);
                    break;
            }
            return POSTerminal.LastResult == 0;
        }

        /// <summary>
        /// The terminal data of the last command.
        /// </summary>
        private CommonClasses.BaseResponseDTO ReturnValues()
        {
            var response = new CommonClasses.BaseResponseDTO { success = POSTerminal.LastResult == 0, result = new CommonClasses.ResponseDTO() };
            if (response.success)
            {
                response.result.terminal_id = POSTerminal.TerminalID;
                response.result.merchant_id = POSTerminal.MerchantID;
                response.result.terminal_info = POSTerminal.TerminalInfo;
            }
            return response;
        }

        /// <summary>
        /// The status of the last command by the driver's error code: 1 the serial port cannot be
        /// opened, 2 no connection with the terminal. A host refusal (4, the host's ResponseCode
        /// tells why) and codes the driver does not know are ResultCodeIsUnknown: their text is
        /// built from the terminal's values.
        /// </summary>
        private TerminalStatuses getStatusCode()
        {
            if (POSTerminal.LastResult == 0)
                return TerminalStatuses.Success;
            switch ((int)POSTerminal.LastErrorCode)
            {
                case 1:
                    return TerminalStatuses.ErrorOpenComPort;
                case 2:
                    return TerminalStatuses.NoConnectionWithHost;
                default:
                    return TerminalStatuses.ResultCodeIsUnknown;
            }
        }
    }
}
