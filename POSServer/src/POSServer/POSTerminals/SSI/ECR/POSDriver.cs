/*
 * Creates the AxECR98 COM object through its registered ProgID and holds it together with the
 * connection settings that CommandBlock reads. Construction throws a ServiceCommandsExceptions
 * with DriverNotInstalled when the ProgID is not registered. If creating the instance throws, it
 * throws the DriverNotRegistered exception built by ExceptionExtension, whose message explains how
 * to register the library with regsvr32 from the application folder.
 */
using System;
using AXECR98Lib;
using POSServer.Interface;
using CommonClasses;
using Serilog;
using static System.Net.Mime.MediaTypeNames;

namespace POSServer.POSTerminals.SSI.ECR
{
    internal class POSDriver
    {
        public AxECRClass98 posApi;
        public ConnectProperties connectProperty;
        public string logName = string.Empty;
        /// <summary>
        /// Language key used to build the error messages.
        /// </summary>
        private string lang = "ua";

        public POSDriver()
        {
            CreateObjectWindows();
        }


        /// <summary>
        /// Either returns true or throws; the constructor ignores the return value.
        /// </summary>
        private bool CreateObjectWindows()
        {
            Log.Information("Load protocol driver for Windows ...");
            Type tp = Type.GetTypeFromProgID("AxECR98.AxECRClass98");
            if (tp == null)
            {
                throw new ServiceCommandsExceptions(TerminalStatuses.DriverNotInstalled.Code(), TerminalStatuses.DriverNotInstalled.Description(lang) + " > \"AxECR98.AxECRClass98\"", TerminalStatuses.DriverNotInstalled.DescriptionAdditional(lang));
            }
            try
            {
                posApi = (AxECRClass98)Activator.CreateInstance(tp);
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message);
                throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.DriverNotRegistered, @"Виконайте реєстрацію бібліотеки AxECR98.dll в системі." + Environment.NewLine + @"Запустіть консоль з правами адміністратора та перейдіть в теку " + Program.settings.Consts[CommonClasses.Consts.TypeConst.pathApp].ToString() + @" та виконайте команду" + Environment.NewLine + @"regsvr32 AxECR98.dll");
            }
            return true;
        }
    }

}
