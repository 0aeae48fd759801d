using System;
using System.IO;
using Newtonsoft.Json;
using Serilog;

namespace CommonClasses
{
    /// <summary>
    /// server.json: the address the server listens on and the manager connects to, update and log
    /// settings. A missing or unreadable file leaves the defaults.
    /// </summary>
    public class ServerConfig
    {
        public string server = "127.0.0.1";
        public uint port = 9020;
        public string channel = "stable";
        public string channelCorporate = "";
        public uint wait_update_day = 0;
        public uint check_updates_frequency = 24;
        public bool updateOnStartApplication = false;
        public bool standartCloseApplication = true;
        public uint limitDaysLogs = 31;
        /// <summary>
        /// Address of the logging service and of the analytics collector; empty sends nothing.
        /// </summary>
        public string loggingService = "";
        public string analytics = "";

        [JsonIgnore]
        public string fileConfig;

        public ServerConfig()
        {
        }

        public ServerConfig(string jsonPath)
        {
            fileConfig = jsonPath;
            try
            {
                if (File.Exists(jsonPath))
                    JsonConvert.PopulateObject(File.ReadAllText(jsonPath), this);
            }
            catch (Exception e)
            {
                Log.Fatal("ServerConfig > " + e.Message);
            }
        }

        /// <summary>
        /// Writes the settings back to the file they were read from.
        /// </summary>
        public bool Save()
        {
            try
            {
                File.WriteAllText(fileConfig, JsonConvert.SerializeObject(this, Formatting.Indented));
                return true;
            }
            catch (Exception e)
            {
                Log.Fatal("ServerConfig.Save > " + e.Message);
                return false;
            }
        }
    }
}
