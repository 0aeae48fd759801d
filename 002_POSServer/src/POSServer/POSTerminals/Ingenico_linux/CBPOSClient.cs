using System;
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
        private readonly CBPOSLib_Delegate lib;

        /// <summary>
        /// Throws when the library cannot be loaded.
        /// </summary>
        public CBPOSClient(string libraryName)
        {
            lib = new CBPOSLib_Delegate(libraryName);
            if (lib.InitializeBPOS == null)
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.DriverNotInstalled, libraryName);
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

        private static string Text(Func<StringBuilder, int> read)
        {
            var value = new StringBuilder(1024);
            read(value);
            return value.ToString();
        }
    }
}
