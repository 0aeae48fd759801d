/*
 * Maps the runtime's OperatingSystem platform onto the program's typeOS values. The three Win32
 * platform IDs become win, Unix becomes linux and MacOSX becomes mac. Any other platform ID, or an
 * exception, leaves the result as unknown, and the exception is logged at Fatal level.
 */
using System;
using System.Net.Sockets;
using POSServer;
using Microsoft.Win32;
using CommonClasses.JsonDTO;
using comm.ClassesExtension;
using CommonClasses;
using CommonClasses.Const;
using CommonClasses.Consts;
using Serilog;

namespace CommonClasses
{
    static class EnvironmentExtended
    {
        public static typeOS GetTypeOS(this OperatingSystem operatingSystem)
        {
            // Starts as unknown so that unmatched platforms and the exception path both return it.
            typeOS os = typeOS.unknown;
            try
            {
                switch (operatingSystem.Platform)
                {
                    case PlatformID.Win32S:
                    case PlatformID.Win32Windows:
                    case PlatformID.Win32NT:
                        os = typeOS.win;
                        break;
                    case PlatformID.Unix:
                        os = typeOS.linux;
                        break;
                    case PlatformID.MacOSX:
                        os = typeOS.mac;
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Fatal("GetTypeOS.Exception > " + e.Message);
            }
            return os;
        }
    }
}
