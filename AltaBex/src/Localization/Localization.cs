using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Microsoft.Extensions.Localization;
using Serilog;

namespace AltaBex.Localization
{
    /// <summary>
    /// Texts of the user interface, read from a .resx file: each &lt;data name="key"&gt; gives
    /// its &lt;value&gt;. A missing or unreadable file leaves every key missing.
    /// </summary>
    public class Localization
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();
        private readonly string resxFile;

        public Localization(string resxFile)
        {
            this.resxFile = resxFile;
            try
            {
                if (File.Exists(resxFile))
                {
                    foreach (XElement data in XDocument.Load(resxFile).Root.Elements("data"))
                    {
                        string name = (string)data.Attribute("name");
                        if (!string.IsNullOrEmpty(name))
                        {
                            texts[name] = (string)data.Element("value") ?? string.Empty;
                        }
                    }
                }
                else
                {
                    Log.Error("Localization file not found > " + resxFile);
                }
            }
            catch (Exception e)
            {
                Log.Error("Localization > " + e.Message);
            }
        }

        /// <summary>
        /// The text of the key; a missing key gives the key itself, marked ResourceNotFound.
        /// </summary>
        public LocalizedString this[string key] => this[key, key];

        /// <summary>
        /// The text of the key; a missing key gives the fallback as text (the key when the
        /// fallback is null), marked ResourceNotFound.
        /// </summary>
        public LocalizedString this[string key, object fallback]
        {
            get
            {
                if (key != null && texts.TryGetValue(key, out string text))
                {
                    return new LocalizedString(key, text, false, resxFile);
                }
                return new LocalizedString(key ?? string.Empty, fallback?.ToString() ?? key ?? string.Empty, true, resxFile);
            }
        }
    }
}
