/*
 * Static core behind the HTTP controllers and the WebSocket entry points. Registry methods change
 * Program.deviceConfig and keep two maps in step with it: Program.deviceObject (cached drivers)
 * and Program.devices (connections). Operations on a registered device go through Run. Run looks
 * up the config, marks the device busy, takes the cached driver or creates one, runs the operation
 * inside a Diagnostics scope, maps exceptions, frees the device and stores the result.
 * WithNewDriver operations instead build a throwaway driver from the request's parameters, with no
 * busy check and no stored result. Failures become ErrorResponse values through ToResult and the
 * two Fail overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonClasses;
using CommonClasses.Consts;
using POSServer.Interface;
using POSServer.POSTerminals;
using POSServer.WebSocketService;
using Serilog;

namespace POSServer.Controllers
{
    /// <summary>
    /// Runs the API's operations: the device registry, and each terminal operation on the driver
    /// of its device. A device runs one operation at a time; its last result is kept.
    /// </summary>
    public static class ServiceCommand
    {
        /// <summary>
        /// Language key passed to every status text lookup in this class.
        /// </summary>
        private static readonly string lang = "ua";
        /// <summary>
        /// Ids of devices with an operation in progress. Case is ignored, as in DevicesConfig.
        /// </summary>
        private static readonly HashSet<string> busyDevices = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Last result per device id. Only Run writes here, so WithNewDriver calls and busy
        /// rejections are never stored.
        /// </summary>
        private static readonly Dictionary<string, Result> lastResults = new Dictionary<string, Result>(StringComparer.OrdinalIgnoreCase);

        #region Device registry

        public static Result GetDevices(string codeRegistration)
        {
            // A null or empty code returns every registered device.
            var devices = Program.deviceConfig.GetDevices()
                .Where(d => string.IsNullOrEmpty(codeRegistration) || string.Equals(d.codeRegistation, codeRegistration, StringComparison.OrdinalIgnoreCase))
                .ToArray();
            return Result.Ok(devices);
        }

        public static Result DeviceRegister(DeviceDTO device)
        {
            // The null-conditional also rejects a null device.
            if (string.IsNullOrWhiteSpace(device?.id))
            {
                return Result.Fail(new ValidationError()
                {
                    msg = "Device id is empty",
                    type = "DeviceDTO"
                });
            }
            Program.deviceConfig.Register(device);
            // Dropping the cached driver makes the next Run create one from the new properties.
            lock (Program.deviceObject)
            {
                // New settings need a new driver.
                Program.deviceObject.Remove(device.id);
            }
            lock (Program.devices)
            {
                // Re-registering keeps the existing connection object.
                if (!Program.devices.ContainsKey(device.id))
                    Program.devices.Add(device.id, new WebSocketConnection());
            }
            Log.Information($"Device registered > {device.id}");
            return Result.Ok(device);
        }

        public static Result DeviceDelete(string device_id)
        {
            // Remove returns false when no id matched. The driver and connection maps are then
            // left untouched.
            if (!Program.deviceConfig.Remove(device_id))
                return Fail(TerminalStatuses.DeviceIdNotFound, device_id);
            lock (Program.deviceObject)
            {
                Program.deviceObject.Remove(device_id);
            }
            lock (Program.devices)
            {
                Program.devices.Remove(device_id);
            }
            Log.Information($"Device deleted > {device_id}");
            return Result.Ok(new BaseResponseDTO() { success = true, msg = device_id });
        }

        #endregion

        #region Operations with connection parameters

        public static Result GetTerminalInfo(DeviceDTO device)
        {
            // This works on unregistered devices: the driver comes from the request's parameters
            // and is not cached.
            return WithNewDriver(device, driver => driver.GetTerminalInfo());
        }

        public static Result GetMerchants(DeviceDTO device)
        {
            return WithNewDriver(device, driver => Result.Ok(driver.GetMerchants()));
        }

        #endregion

        #region Operations of a registered device

        public static Result GetAcquirers(string device_id)
        {
            return Run(device_id, "GetAcquirers", driver => Result.Ok(driver.GetAcquirers()));
        }

        public static Result Purchase(string device_id, PerformPurchaseDTO value)
        {
            return Run(device_id, "Purchase", driver => ToResult(driver.Purchase(value)));
        }

        /// <summary>
        /// A cancel with an RRN refunds that transaction; without one it voids the invoice.
        /// </summary>
        public static Result Cancel(string device_id, PerformVoidDTO value)
        {
            // Checked before reading rrn, which would throw on a null value.
            if (value == null)
                return Fail(TerminalStatuses.ArgumentError, "Parameters is empty");
            // A whitespace rrn counts as none, so the call becomes a Void.
            if (!string.IsNullOrWhiteSpace(value.rrn))
                return Run(device_id, "Refund", driver => ToResult(driver.Refund(value)));
            return Run(device_id, "Void", driver => ToResult(driver.Void(value)));
        }

        public static Result Ping(string device_id)
        {
            return Run(device_id, "Ping", driver => driver.Ping());
        }

        /// <summary>
        /// The result of the device's last operation; an unknown device throws DeviceIdNotFound.
        /// </summary>
        public static Result LastResultOperation(string device_id)
        {
            // Unlike the other methods, an unknown id throws instead of returning a failure, so
            // the caller must catch it.
            if (Program.deviceConfig.GetDeviceConfig(device_id) == null)
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.DeviceIdNotFound, device_id);
            lock (lastResults)
            {
                if (lastResults.TryGetValue(device_id, out Result result))
                    return result;
            }
            return Fail(TerminalStatuses.ValueIsNullOrEmpty, "No operation was run on the device");
        }

        public static Result GetBatchTotals(string device_id, string merchant_id)
        {
            return Run(device_id, "GetBatchTotals", driver => ToResult(driver.GetBatchTotals(merchant_id ?? "")));
        }

        /// <summary>
        /// X report; its receipt is kept as a file in the reports folder.
        /// </summary>
        public static Result PrintBatchTotals(string device_id, string merchant_id)
        {
            // SaveReport runs inside the lambda, so the file is written while the device is still
            // marked busy and inside the diagnostics scope.
            return Run(device_id, "PrintBatchTotals", driver => SaveReport(device_id, "X", ToResult(driver.PrintBatchTotals(merchant_id ?? ""))));
        }

        public static Result PrintBatchJournal(string device_id, string merchant_id)
        {
            return Run(device_id, "PrintBatchJournal", driver => ToResult(driver.PrintBatchJournal(merchant_id ?? "")));
        }

        /// <summary>
        /// Z report; its receipt is kept as a file in the reports folder.
        /// </summary>
        public static Result Settlement(string device_id, string merchant_id)
        {
            return Run(device_id, "Settlement", driver => SaveReport(device_id, "Z", ToResult(driver.Settlement(merchant_id ?? ""))));
        }

        public static Result PrintLastSettleCopy(string device_id, string merchant_id)
        {
            return Run(device_id, "PrintLastSettleCopy", driver => ToResult(driver.PrintLastSettleCopy(merchant_id ?? "")));
        }

        #endregion

        /// <summary>
        /// The driver for a protocol, or null when the server has none for it.
        /// </summary>
        public static POSInterfaceBase CreateDriver(DeviceDTO device)
        {
            // Every driver except PrivatJSON receives this log folder.
            var pathLogs = (string)Program.settings.Consts[TypeConst.pathLogs];
            switch (device.protocol)
            {
                case ProtocolType.IngenicoBPOS:
                case ProtocolType.BPOS1_NO_CONFIRM:
                    return new IngenicoBPOS(device, pathLogs);
                case ProtocolType.PrivatJSON:
                    return new PrivatJSON(device);
                case ProtocolType.Verifone:
                    return new VerifonePrintec(device, pathLogs);
                case ProtocolType.SSI:
                    return new POSTerminals.SSI.JSON(device, pathLogs);
                case ProtocolType.KKM:
                    return new POSTerminals.KKM.KKM20(device, pathLogs);
                default:
                    return null;
            }
        }

        private static Result WithNewDriver(DeviceDTO device, Func<POSInterfaceBase, Result> operation)
        {
            try
            {
                var driver = CreateDriver(device);
                // An unknown protocol fails with its protocol name as the detail.
                if (driver == null)
                    return Fail(TerminalStatuses.POSTerminalIsNotSupported, device.protocol.ToString());
                return operation(driver);
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                // Any exception from building or using the driver is logged and mapped to its
                // status code and texts.
                return Fail(ex.AdditionalData());
            }
        }

        private static Result Run(string device_id, string operationName, Func<POSInterfaceBase, Result> operation)
        {
            var device = Program.deviceConfig.GetDeviceConfig(device_id);
            if (device == null)
                return Fail(TerminalStatuses.DeviceIdNotFound, device_id);
            // A registered device without connection properties cannot be driven.
            if (device.properties == null)
                return Fail(TerminalStatuses.DeviceConfigNotFound, device_id);

            lock (busyDevices)
            {
                // Add returns false when the id is already present, so a second call fails at once
                // with DeviceBusy instead of waiting.
                if (!busyDevices.Add(device.id))
                    return Fail(TerminalStatuses.DeviceBusy, device.id);
            }
            Result result;
            try
            {
                using (var diagnostics = new Diagnostics(operationName, Program.GA4) { Device = device })
                {
                    try
                    {
                        var driver = GetDriver(device);
                        result = driver == null
                            ? Fail(TerminalStatuses.POSTerminalIsNotSupported, device.protocol.ToString())
                            : operation(driver);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, ex.Message);
                        result = Fail(ex.AdditionalData());
                    }
                    // Set before the using block ends, so Diagnostics sees the result when it is
                    // disposed.
                    diagnostics.ResultOperation = result;
                }
            }
            finally
            {
                // Runs even if Diagnostics itself throws, so a device is never left busy.
                lock (busyDevices)
                {
                    busyDevices.Remove(device.id);
                }
            }
            lock (lastResults)
            {
                // Failures are stored too, so LastResultOperation reports them.
                lastResults[device.id] = result;
            }
            return result;
        }

        private static POSInterfaceBase GetDriver(DeviceDTO device)
        {
            // Creation happens outside the lock. Two creations for one id cannot overlap, because
            // Run, the only caller, holds the busy mark for that id.
            lock (Program.deviceObject)
            {
                // A null entry counts as missing.
                if (Program.deviceObject.TryGetValue(device.id, out POSInterfaceBase driver) && driver != null)
                    return driver;
            }
            var created = CreateDriver(device);
            if (created != null)
            {
                lock (Program.deviceObject)
                {
                    Program.deviceObject[device.id] = created;
                }
            }
            return created;
        }

        /// <summary>
        /// A driver's answer as a Result: a success as it is, a failure as an ErrorResponse with
        /// the answer's code and texts, no answer as CommandExecutionError.
        /// </summary>
        public static Result ToResult(BaseResponseDTO response)
        {
            if (response == null)
                return Fail(TerminalStatuses.CommandExecutionError, "Result is null");
            if (response.success)
                return Result.Ok(response);
            return Result.Fail(new ErrorResponse()
            {
                success = false,
                code = response.code,
                description = response.error,
                error = response.msg,
                result = response
            });
        }

        private static Result SaveReport(string device_id, string reportName, Result result)
        {
            // Only a successful answer that carries a nested result writes a file. A failure
            // passes through untouched.
            if (result is Result<BaseResponseDTO> report && report._data?.result != null)
            {
                try
                {
                    var data = report._data.result;
                    // Amounts are in minor units. For example, totals_debit_amt 12345 prints as
                    // 123.45, with the current culture's decimal separator.
                    var text = !string.IsNullOrEmpty(data.receipt) ? data.receipt :
                        $"{reportName}-report {data.terminal_id}{Environment.NewLine}" +
                        $"debit {data.totals_debit_num} {data.totals_debit_amt / 100.0:F2}{Environment.NewLine}" +
                        $"credit {data.totals_credit_num} {data.totals_credit_amt / 100.0:F2}{Environment.NewLine}" +
                        $"cancelled {data.totals_cancelled_num} {data.totals_cancelled_amt / 100.0:F2}";
                    var now = DateTime.Now;
                    // Files land in reports/<device_id>/<yyyyMMdd>, for example X_143005_123.txt.
                    var folder = Path.Combine((string)Program.settings.Consts[TypeConst.pathReports], device_id, now.ToString("yyyyMMdd"));
                    Directory.CreateDirectory(folder);
                    // The milliseconds keep two reports made in the same second apart.
                    File.WriteAllText(Path.Combine(folder, $"{reportName}_{now:HHmmss_fff}.txt"), text);
                }
                catch (Exception ex)
                {
                    // A file error is only logged; the operation's result is returned unchanged.
                    Log.Error(ex, "Report file > " + ex.Message);
                }
            }
            return result;
        }

        private static Result Fail(TerminalStatuses status, string details)
        {
            // description reads "<status text> => <details>".
            return Result.Fail(new ErrorResponse()
            {
                success = false,
                code = status.Code(),
                description = $"{status.Description(lang)} => {details}",
                error = status.DescriptionAdditional(lang)
            });
        }

        private static Result Fail(ExceptionAdditionalData data)
        {
            return Result.Fail(new ErrorResponse()
            {
                success = false,
                code = data.ErrorCode,
                description = data.ErrorMessage,
                error = data.ErrorDescription
            });
        }
    }
}
