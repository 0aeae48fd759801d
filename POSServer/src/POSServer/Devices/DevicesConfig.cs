/*
 * Keeps the registered devices in an in-memory list, loaded once from fileConfig by the
 * constructor. Register and Remove change only that list; SaveConfig writes the whole list back.
 * Every access locks the list. Enums are read and written as names through StringEnumConverter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonClasses;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;

namespace POSServer.Devices
{
    /// <summary>
    /// The registered devices, kept in a JSON file in the config folder. Ids are matched without
    /// regard to case (WebSocket paths arrive lower-cased).
    /// </summary>
    public class DevicesConfig
    {
        public string fileConfig { get; }
        private readonly List<DeviceDTO> devices = new List<DeviceDTO>();

        private static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            Converters = new List<JsonConverter> { new StringEnumConverter() }
        };

        public DevicesConfig(string fileConfig)
        {
            this.fileConfig = fileConfig;
            try
            {
                // A missing file starts the server with no devices.
                if (File.Exists(fileConfig))
                    devices.AddRange(JsonConvert.DeserializeObject<DeviceDTO[]>(File.ReadAllText(fileConfig), jsonSettings) ?? new DeviceDTO[0]);
            }
            catch (Exception e)
            {
                // An unreadable or malformed file is logged, and the list stays empty because
                // AddRange never ran.
                Log.Fatal($"Devices config {fileConfig} > {e.Message}");
            }
            // No device is connected at startup, whatever the file recorded.
            foreach (var device in devices)
                device.connected = false;
        }

        public DeviceDTO[] GetDevices()
        {
            lock (devices)
            {
                // Returns a copy, so callers can enumerate it without the lock. The DeviceDTO
                // objects themselves are shared.
                return devices.ToArray();
            }
        }

        public DeviceDTO GetDeviceConfig(string id)
        {
            lock (devices)
            {
                return devices.FirstOrDefault(d => string.Equals(d.id, id, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Adds the device, or replaces the one with its id.
        /// </summary>
        public void Register(DeviceDTO device)
        {
            lock (devices)
            {
                // Remove then add: a replaced device moves to the end of the list and of the saved
                // file.
                devices.RemoveAll(d => string.Equals(d.id, device.id, StringComparison.OrdinalIgnoreCase));
                devices.Add(device);
            }
        }

        public bool Remove(string id)
        {
            lock (devices)
            {
                return devices.RemoveAll(d => string.Equals(d.id, id, StringComparison.OrdinalIgnoreCase)) > 0;
            }
        }

        public bool SaveConfig()
        {
            try
            {
                string json;
                lock (devices)
                {
                    // The list is serialized under the lock, and the file is written after the
                    // lock is released.
                    json = JsonConvert.SerializeObject(devices, jsonSettings);
                }
                File.WriteAllText(fileConfig, json);
                return true;
            }
            catch (Exception e)
            {
                Log.Fatal($"Save devices config {fileConfig} > {e.Message}");
                return false;
            }
        }
    }
}
