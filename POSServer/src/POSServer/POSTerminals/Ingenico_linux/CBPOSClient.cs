using System;
using System.Collections.Generic;
using System.Text;
using POSServer.Interface;

namespace POSServer.POSTerminals.Ingenico_linux
{
    /// <summary>
    /// The Ingenico driver library (libcBPOSLib.so) as IngenicoBPOS uses it: the values the
    /// library reports are properties, its operations are methods.
    /// </summary>
    class CBPOSClient
    {
        /// <summary>
        /// One binding per library, made and initialized once for the process: the library's state
        /// is the process's anyway, and a dropped binding would uninitialize it for every client.
        /// </summary>
        private static readonly Dictionary<string, CBPOSLib_Delegate> libraries = new Dictionary<string, CBPOSLib_Delegate>();

        private readonly CBPOSLib_Delegate lib;

        /// <summary>
        /// Throws DriverNotInstalled when the library cannot be loaded.
        /// </summary>
        public CBPOSClient(string libraryName)
        {
            lock (libraries)
            {
                if (!libraries.TryGetValue(libraryName, out lib))
                {
                    var loaded = new CBPOSLib_Delegate(libraryName);
                    if (loaded.InitializeBPOS == null)
                        throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.DriverNotInstalled, libraryName);
                    libraries[libraryName] = lib = loaded;
                }
            }
        }

        public int initializeStatus { get { return lib.initializeStatus; } }

        public int LastResult { get { return lib.LastResult(); } }
        public int LastStatMsgCode { get { return lib.LastStatMsgCode(); } }
        public string LastStatMsgDescription { get { return Text(lib.LastStatMsgDescription.Invoke); } }
        public int LastErrorCode { get { return lib.LastErrorCode(); } }
        public int ResponseCode { get { return lib.ResponseCode(); } }
        public string LastErrorDescription { get { return Text(lib.LastErrorDescription.Invoke); } }
        public string TerminalID { get { return Text(lib.TerminalID.Invoke); } }
        public string MerchantID { get { return Text(lib.MerchantID.Invoke); } }
        public string TerminalInfo { get { return Text(lib.TerminalInfo.Invoke); } }

        public int SetErrorLang(byte language) => lib.SetErrorLang(language);
        public int useLogging(byte level, string filePath) => lib.useLogging(level, filePath);
        public int CommOpen(string port, uint baudRate) => lib.CommOpen(port, baudRate);
        public int CommOpenAuto(uint baudRate) => lib.CommOpenAuto(baudRate);
        public int CommOpenTCP(string ip, string port) => lib.CommOpenTCP(ip, port);
        public int CommClose() => lib.CommClose();
        public int POSGetInfo() => lib.POSGetInfo();

        /// <summary>
        /// A text the library writes into a caller's buffer.
        /// </summary>
        private static string Text(Func<StringBuilder, int> read)
        {
            var value = new StringBuilder(1024);
            read(value);
            return value.ToString();
        }
    }
}
