using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace CommonClasses
{
    /// <summary>
    /// One analytics event: a name and its parameters.
    /// </summary>
    public class Event
    {
        public string name;
        public Dictionary<string, object> @params;
    }

    /// <summary>
    /// Sends events to the analytics collector over HTTP. Delivery is fire-and-forget: a collector
    /// that cannot be reached only costs a log line.
    /// </summary>
    public class Analitics
    {
        private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        private readonly string collectorUrl;
        private readonly string clientId;

        public Analitics(string collectorUrl, string clientId)
        {
            this.collectorUrl = collectorUrl;
            this.clientId = clientId;
        }

        public void RegisterEvent(Event e)
        {
            if (string.IsNullOrEmpty(collectorUrl))
                return;
            var body = JsonConvert.SerializeObject(new { client_id = clientId, events = new[] { e } });
            Task.Run(async () =>
            {
                try
                {
                    await client.PostAsync(collectorUrl, new StringContent(body, Encoding.UTF8, "application/json"));
                }
                catch (Exception ex)
                {
                    Serilog.Log.Debug("Analitics > " + ex.Message);
                }
            });
        }
    }
}
