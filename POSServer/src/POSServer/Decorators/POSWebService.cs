using System;
using CommonClasses;
using Newtonsoft.Json;
using POSServer.Controllers;
using POSServer.Interface;

namespace POSServer.Decorators
{
    /// <summary>
    /// The WebSocket handler's entry to the same operations the HTTP API runs.
    /// </summary>
    public static class POSWebService
    {
        /// <summary>
        /// The registered devices; a message may name a registration code to filter by.
        /// </summary>
        public static Result GetDeviceData(string data)
        {
            return ServiceCommand.GetDevices(string.IsNullOrWhiteSpace(data) ? null : data.Trim());
        }

        public static Result RegisterDevice(string json)
        {
            return ServiceCommand.DeviceRegister(JsonConvert.DeserializeObject<DeviceDTO>(json));
        }

        public static Result SaveConfig()
        {
            if (Program.deviceConfig.SaveConfig())
            {
                return Result.Ok(new BaseResponseDTO()
                {
                    success = true,
                    msg = Program.deviceConfig.fileConfig ?? ""
                });
            }
            return Result.Fail(new ErrorResponse()
            {
                success = false,
                code = TerminalStatuses.DeviceConfigurationIsNotSaved.Code(),
                description = TerminalStatuses.DeviceConfigurationIsNotSaved.Description("ua"),
                error = TerminalStatuses.DeviceConfigurationIsNotSaved.DescriptionAdditional("ua")
            });
        }
    }
}
