using System;
using System.Net.Sockets;
using System.IO;
using Microsoft.AspNetCore.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Permissions;
using CommonClasses.Consts;
using System.Reflection;
using POSServer;
using comm.ClassesExtension;
using CommonClasses.JsonDTO;
using CommonClasses.ClassesExtension;
using CommonClasses;
using CommonClasses.Const;
using Serilog;
using System.Runtime.InteropServices;

namespace CommonClasses
{
    /// <summary>
    /// Collects the application's startup constants into Consts: name, version, build time,
    /// folders, process path, OS type and architecture. It takes the first three from the executing
    /// assembly and its build attributes. Folder paths come from "--flag value" pairs on the
    /// command line. Every folder still empty afterwards is given a default subfolder of the
    /// application directory, and any folder that fails the existence check is logged at Fatal
    /// level without stopping construction.
    /// </summary>
    public class ProgramSettings
    {
        /// <summary>
        /// Filled entirely by setConstants during construction and public, so other code reads the
        /// values from here.
        /// </summary>
        public Const<TypeConst, object> Consts = new Const<TypeConst, object>();

        public ProgramSettings()
        {
            // With no arguments, every folder ends up at its default under the application
            // directory.
            setConstants(new string[] {});
        }
        public ProgramSettings(string[] cmdParams)
        {
            setConstants(cmdParams);
        }

        // установка констант
        private void setConstants(string[] cmdParams)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
           
            // Получение версии сборки
            var version = assembly.GetCustomAttribute<BuildVersionAttribute>()?.BuildVersion;
            {
            
                // A missing BuildVersionAttribute leaves version null, and new Version(null)
                // throws ArgumentNullException, which the ArgumentException clause catches.
                // Version then stays null and is stored that way. An unparsable string is logged
                // and stored as it was read.
                try
                {
                    var v = new Version(version);
                    version = $"{v.Major}.{v.Minor}.{v.Build}";
                }
                catch (ArgumentException ae)
                {
                    Log.Fatal("ArgumentException > " + ae.Message);
                }
                catch (FormatException fe)
                {
                    Log.Fatal("FormatException > " + fe.Message);
                }
                catch (OverflowException oe)
                {
                    Log.Fatal("OverflowException > " + oe.Message);
                }
                catch (Exception e)
                {
                    Log.Fatal("Exception > " + e.Message);
                }
            }
            // Formatted with the current culture; null when the assembly has no
            // BuildTimeAttribute.
            string buildDateTime = assembly.GetCustomAttribute<BuildTimeAttribute>()?.BuildDateTime.ToString();

            Consts[TypeConst.appName] = assembly.GetName().Name;
            Consts[TypeConst.appVersion] = version;
            Consts[TypeConst.appBuild] = buildDateTime;
            Consts[TypeConst.pathApp] = Path.GetDirectoryName(assembly.Location);
            Consts[TypeConst.strStart] = Environment.ProcessPath;
            Consts[TypeConst.typeOS] = Environment.OSVersion.GetTypeOS();
            Consts[TypeConst.architecture] = RuntimeInformation.OSArchitecture;
            // A flag takes the argument after it as its value and skips that argument. A flag in
            // the last position has no value and is ignored, unknown arguments are ignored, and a
            // repeated flag keeps the last value. For example, "--logs /var/pos/logs" sets
            // pathLogs.
            for (int i = 0; i < cmdParams.Length; i++)
            {
                switch (cmdParams[i])
                {
                    case "--config":
                        if (i < cmdParams.Length - 1)
                        {
                            Consts[TypeConst.pathConfig] = cmdParams[i + 1];
                            i++;
                        }
                        break;
                    case "--logs":
                        if (i < cmdParams.Length - 1)
                        {
                            Consts[TypeConst.pathLogs] = cmdParams[i + 1];
                            i++;
                        }
                        break;
                    case "--langs":
                        if (i < cmdParams.Length - 1)
                        {
                            Consts[TypeConst.pathLangs] = cmdParams[i + 1];
                            i++;
                        }
                        break;
                    case "--backup":
                        if (i < cmdParams.Length - 1)
                        {
                            Consts[TypeConst.pathBackup] = cmdParams[i + 1];
                            i++;
                        }
                        break;
                    case "--update":
                        if (i < cmdParams.Length - 1)
                        {
                            Consts[TypeConst.pathUpdate] = cmdParams[i + 1];
                            i++;
                        }
                        break;
                    case "--reports":
                        if (i < cmdParams.Length - 1)
                        {
                            Consts[TypeConst.pathReports] = cmdParams[i + 1];
                            i++;
                        }
                        break;
                }
            }

            // These calls must come after pathApp is set, since each default folder is built from
            // it. pathDB has no command-line flag, so it always takes its "db" default.
            verifyPath(TypeConst.pathConfig, Path.Combine((string)Consts[TypeConst.pathApp], "config"));
            verifyPath(TypeConst.pathLogs, Path.Combine((string)Consts[TypeConst.pathApp], "logs"));
            verifyPath(TypeConst.pathLangs, Path.Combine((string)Consts[TypeConst.pathApp], "localization"));
            verifyPath(TypeConst.pathBackup, Path.Combine((string)Consts[TypeConst.pathApp], "backup"));
            verifyPath(TypeConst.pathUpdate, Path.Combine((string)Consts[TypeConst.pathApp], "update"));
            verifyPath(TypeConst.pathReports, Path.Combine((string)Consts[TypeConst.pathApp], "reports"));
            verifyPath(TypeConst.pathDB, Path.Combine((string)Consts[TypeConst.pathApp], "db"));
        }

        // Проверка каталога на существование / указание себя, как блок else, если значения пусто
        private void verifyPath(TypeConst paramName, string directoryName)
        {
            // Only an empty or whitespace value is replaced, and the default is written back into
            // Consts so later readers see it. The check below then runs on whichever path was
            // chosen.
            string value = (string)Consts[paramName];
            if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(directoryName))
            {
                value = directoryName;
                Consts[paramName] = directoryName;
            }
            if (!(new DirectoryInfo(value).DirectoryExists(true)))
            {
                Log.Fatal("Path not found > " + value);
            }
        }
    }
}
