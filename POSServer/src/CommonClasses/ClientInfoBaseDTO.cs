using System;
using System.Runtime.InteropServices;

namespace CommonClasses
{
    /// <summary>
    /// Who writes the log: attached to every log event.
    /// </summary>
    public class ClientInfoBaseDTO
    {
        public string machineName = Environment.MachineName;
        public string userName = Environment.UserName;
        public string os = RuntimeInformation.OSDescription;
        public string application = System.Reflection.Assembly.GetEntryAssembly()?.GetName().Name;
    }
}
