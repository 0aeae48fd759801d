/*
 * Wraps a BPOS1 card-terminal driver for the POS server. The constructors fill a Config from the
 * device's TCP or serial properties, then CreateObject picks a driver by platform: a COM object
 * created from a ProgID on Windows, or a native-library client on Unix and macOS. The driver is
 * held in a dynamic field, so its members are bound at runtime. On success, driver logging goes to
 * a timestamped file and old driver logs are cleaned up; on failure the constructor throws with
 * lastValidationError.msg. WaitResponse and HookLastStatMsgCode poll the driver's LastResult,
 * treating 2 as still in progress.
 */
using System;
using System.Windows;
using System.IO;
using System.Media;
using System.Data.SqlClient;
using System.Threading;
using System.Net.Sockets;
using Serilog;

using POSServer.Devices;
using CommonClasses;



namespace POSServer.POSTerminals
{
    internal partial class IngenicoBPOS : POSInterfaceBase
    {
        /// <summary>
        /// Set by CreateObject from the runtime platform; unknown platforms fall back to win_x86.
        /// </summary>
        private CommonClasses.OSFamily OS;
        public bool connected { get; set; }
        private bool breakCurrentCommand { get; set; }

        private bool isEthConnected = false;
        private int TimeOut = 90;
        private string lang = "ua";
        private bool isConfirmEnabled = false;
        private bool isPrivatBank = false;

        internal string id { get; set; } = string.Empty;
        public CommonClasses.ValidationError lastValidationError = new CommonClasses.ValidationError();
        private Config config = new Config();
        private string PathToLogs;
        /// <summary>
        /// Dynamic, so a member the loaded driver lacks fails only when it is called, not when the
        /// object is created.
        /// </summary>
        private dynamic POSTerminal = null;

        public IngenicoBPOS(string pathToLogs = null)
        {
            // Only the TCP port is set here; every other Config field keeps its initial value
            // before the driver is created.
            config.portIP = 3000;
            PathToLogs = pathToLogs ?? (string)Program.settings.Consts[CommonClasses.Consts.TypeConst.pathLogs];

            if (!CreateObject())
                throw new Exception(lastValidationError.msg);
        }

        public IngenicoBPOS(CommonClasses.DeviceDTO deviceConfig, string pathToLogs = null)
        {
            PathToLogs = pathToLogs ?? (string)Program.settings.Consts[CommonClasses.Consts.TypeConst.pathLogs];
            id = deviceConfig.id;
            // Confirmation is on for every protocol except BPOS1_NO_CONFIRM.
            isConfirmEnabled = deviceConfig.protocol != CommonClasses.ProtocolType.BPOS1_NO_CONFIRM;
            isPrivatBank = deviceConfig.type == CommonClasses.DeviceType.privatbank;

            if (deviceConfig.properties is CommonClasses.TCPConnectProperties tcp)
            {
                config.mode = "commopentcp";
                config.ip = tcp.host;
                config.portIP = tcp.port;
            }
            else if (deviceConfig.properties is CommonClasses.RS232ConnectProperties rs232)
            {
                // Port 0 selects auto-detect mode, but the 0 is still stored as the serial port.
                if (rs232.port == 0)
                    config.mode = "commopenauto";
                else
                    config.mode = "commopen";
                config.serialPort = rs232.port;
            }
            else if (deviceConfig.properties is CommonClasses.LinuxRS232ConnectProperties lrs232)
            {

                // On Linux the port is a device name string, so a blank or whitespace name selects
                // auto-detect.
                if (string.IsNullOrWhiteSpace(lrs232.port))
                    config.mode = "commopenauto";
                else
                    config.mode = "commopen";
                config.serialPort = lrs232.port;

            }
            // If the properties match none of the three types, config keeps its defaults and
            // driver creation still runs.
            if (!CreateObject())
                throw new Exception(lastValidationError.msg);

        }

        /// <summary>
        /// The finalizer only drops the reference to the driver object.
        /// </summary>
        ~IngenicoBPOS()
        {
            if (POSTerminal != null)
                POSTerminal = null;
        }

        private bool CreateObject()
        {
            bool returnCode = false;

            try
            {
                Serilog.Log.Information("Get type platform");

                var os = Environment.OSVersion;
                switch (os.Platform)
                {
                    case System.PlatformID.Win32S:
                    case System.PlatformID.Win32Windows:
                    case System.PlatformID.Win32NT:
                        {
                            OS = CommonClasses.OSFamily.win_x86;
                            returnCode = CreateObjectWindows();
                            break;
                        }

                    case System.PlatformID.Unix:
                    case System.PlatformID.MacOSX:
                        {
                            OS = CommonClasses.OSFamily.linux_x86_64;
                            returnCode = CreateObjectLinux();
                            break;
                        }
                    // Unknown platforms are logged as fatal but still attempt the Windows driver.
                    default:
                        {
                            OS = CommonClasses.OSFamily.win_x86;
                            returnCode = CreateObjectWindows();
                            Serilog.Log.Fatal("Unsupport OS > " + os.Platform.ToString());
                            break;
                        }
                }

                if (returnCode)
                {
                    // Runs only after a driver object exists, because these calls are bound
                    // dynamically on POSTerminal.
                    POSTerminal.SetErrorLang((byte)1);
                    // The file name carries the creation time in yyyyMMdd_HHmmss form, so each
                    // created object writes its own log file.
                    POSTerminal.useLogging((byte)1, Path.Combine(PathToLogs, "ingenico_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".log"));
                    // The cutoff is today's midnight minus limitDaysLogs days; for example, a
                    // limit of 7 gives midnight seven days back.
                    Logs.StartDeleteLogs(PathToLogs, "ingenico_*.log", DateTime.Now.Date.AddDays(-(int)Program.POSConfig.limitDaysLogs));
                }
            }
            catch (Exception e)
            {
                lastValidationError.msg = e.Message;
                Serilog.Log.Fatal("Fatal: " + e.Message);
            }
            return returnCode;
        }

        private bool CreateObjectWindows()
        {
            Serilog.Log.Information("Load protocol driver for Windows ...");

            // GetTypeFromProgID returns null when the ProgID is not registered, which is reported
            // as a "driver" validation error.
            var POSTerminalType = Type.GetTypeFromProgID("ECRCommX.BPOS1Lib");
            if (POSTerminalType == null)
            {
                lastValidationError.msg = "Driver ECRCommX.BPOS1Lib not installed.";
                lastValidationError.type = "driver";
                return false;
            }
            try
            {
                POSTerminal = Activator.CreateInstance(POSTerminalType);
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e.Message);
                e.ToString();
                lastValidationError.msg = e.Message;
                lastValidationError.type = "driver";
                return false;
            }

            return true;
        }

        private bool CreateObjectLinux()
        {
            Serilog.Log.Information("Load protocol driver for Linux ...");

            string libFileName = "libcBPOSLib.so";
            POSTerminal = new POSTerminals.Ingenico_linux.CBPOSClient(libFileName);
            // Creation counts as successful only when the client's initializeStatus is 0.
            return POSTerminal.initializeStatus == 0;
        }


        /// <summary>
        /// Spins without sleeping until the driver is in progress (LastResult 2) with exactly the
        /// given status code, or until waitSec elapses. With waitSec 0, a single check is made. It
        /// returns true only on a match.
        /// </summary>
        public bool HookLastStatMsgCode(uint LastStatMsgCode, uint waitSec = 0)
        {
            bool go = true;
            bool res = false;

            DateTime dtStart = DateTime.Now;
            while (go)
            {
                if (POSTerminal.LastResult == 2 && LastStatMsgCode == POSTerminal.LastStatMsgCode)
                {
                    res = true;
                    go = false;
                }

                if (go)
                {
                    if ((DateTime.Now - dtStart).TotalSeconds >= waitSec)
                    {
                        go = false;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Polls every 500 ms while LastResult is 2. Any other LastResult ends the wait, and only 0
        /// counts as success. For example, waitSec 90 allows about 180 polls before a timeout
        /// returns false. With waitSec 0, a first in-progress reading sleeps once and then times
        /// out.
        /// </summary>
        public bool WaitResponse(int waitSec = 0)
        {
            Serilog.Log.Information(string.Format("WaitResponse({0})", waitSec));
            bool go = true;
            bool result = false;
            int LastResult = 0;
            int LastStatMsgCode = 0;
            int prevLastStatMsgCode = 0;

            DateTime dtStart = DateTime.Now;
            while (go)
            {
                LastResult = POSTerminal.LastResult;
                if (LastResult == 2)
                {
                    LastStatMsgCode = POSTerminal.LastStatMsgCode;
                    // Zero codes are ignored, so prevLastStatMsgCode keeps the last nonzero status
                    // seen.
                    if (LastStatMsgCode != 0 && LastStatMsgCode != prevLastStatMsgCode)
                    {
                        prevLastStatMsgCode = LastStatMsgCode;
                    }

                    Thread.Sleep(500);
                }
                else
                {
                    result = LastResult == 0;
                    go = false;
                    Serilog.Log.Information(string.Format("result={0}, LastResult={1}, LastStatMsgCode={2}, LastStatMsgDescription={3}", result, LastResult, LastStatMsgCode, POSTerminal.LastStatMsgDescription));
                }

                if (go)
                {
                    // The timeout is checked after the sleep, so the total wait can exceed waitSec
                    // by up to one poll interval plus the time of the driver call.
                    if ((DateTime.Now - dtStart).TotalSeconds >= waitSec)
                    {
                        result = false;
                        go = false;
                        Serilog.Log.Information(string.Format("result={0}, Timeout", result));
                    }
                }
            }
            Serilog.Log.Information(string.Format("Wait response return {0}", result));
            return result;
        }
    }
}
