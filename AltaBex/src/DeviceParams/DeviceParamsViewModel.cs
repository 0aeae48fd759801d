using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using CommonClasses;
using CommonClasses.Drivers;
using CommonClasses.TerminalsData;
using POSServer.Interface;
using ProtocolType = CommonClasses.ProtocolType;

namespace AltaBex.DeviceParams
{
    /// <summary>
    /// View model of the device wizard: page 1 the name, registration code, bank, model and
    /// protocol; page 2 the connection (TCP, RS232 or a Linux serial device) with search and test;
    /// page 3 the merchant. It talks to the local terminal server over HTTP: terminal info and
    /// merchants with the connection parameters, then register and save the config.
    /// </summary>
    public class DeviceParamsViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The connection tabs (tab_TCP, tab_RS232, tab_Serial): the one named after the selected
        /// connection type is shown.
        /// </summary>
        public TabControl tab_ConnectParams { get; set; }

        /// <summary>
        /// The device being edited, or a new one without an id. A new device gets its id on the
        /// first successful registration, so saving again does not register it twice.
        /// </summary>
        public DeviceDTO deviceConfig { get; private set; }

        private int _currPage = 1;
        public int currPage
        {
            get => _currPage;
            set
            {
                if (_currPage != value)
                {
                    _currPage = value;
                    OnPropertyChanged(nameof(currPage));
                }
            }
        }

        /// <summary>
        /// The wizard's pages: the four tab pages of the window, as many as its progress bar counts.
        /// </summary>
        public int countPageWizard => 4;

        #region page 1: name, bank, model, protocol

        private string _configName = string.Empty;
        public string ConfigName
        {
            get => _configName;
            set
            {
                if (_configName != value)
                {
                    _configName = value;
                    OnPropertyChanged(nameof(ConfigName));
                }
            }
        }

        private string _codeRegistation = string.Empty;
        public string CodeRegistation
        {
            get => _codeRegistation;
            set
            {
                if (_codeRegistation != value)
                {
                    _codeRegistation = value;
                    OnPropertyChanged(nameof(CodeRegistation));
                }
            }
        }

        /// <summary>
        /// The bank's name the user types when the bank is Other; saved as the device's bankName.
        /// </summary>
        private string _userBankName = string.Empty;
        public string UserBankName
        {
            get => _userBankName;
            set
            {
                if (_userBankName != value)
                {
                    _userBankName = value;
                    OnPropertyChanged(nameof(UserBankName));
                }
            }
        }

        public ObservableCollection<BankItemData> ListBanks { get; private set; } = new ObservableCollection<BankItemData>();

        private BankItemData _selectedBank;
        /// <summary>
        /// A new bank gives a new model list; the window then selects its first model.
        /// </summary>
        public BankItemData SelectedBank
        {
            get => _selectedBank;
            set
            {
                if (_selectedBank != value)
                {
                    _selectedBank = value;
                    OnPropertyChanged(nameof(SelectedBank));
                    listModels = new ObservableCollection<ItemData>(_selectedBank == null ? new List<ItemData>() : GetModels(_selectedBank.value));
                    OnPropertyChanged(nameof(listModels));
                }
            }
        }

        /// <summary>
        /// Models of the selected bank; each one's value is the array of protocols it speaks.
        /// </summary>
        public ObservableCollection<ItemData> listModels { get; private set; } = new ObservableCollection<ItemData>();

        private ItemData _selectedModel;
        /// <summary>
        /// A new model gives a new protocol list; the window then selects its first protocol.
        /// </summary>
        public ItemData SelectedModel
        {
            get => _selectedModel;
            set
            {
                if (_selectedModel != value)
                {
                    _selectedModel = value;
                    OnPropertyChanged(nameof(SelectedModel));
                    ProtocolType[] protocols = _selectedModel?.value as ProtocolType[] ?? new ProtocolType[0];
                    listProtocols = new ObservableCollection<ItemData>(protocols.Select(p => new ItemData() { value = p, description = p.ToString() }));
                    OnPropertyChanged(nameof(listProtocols));
                    OnPropertyChanged(nameof(ListProtocols));
                }
            }
        }

        /// <summary>
        /// Protocols of the selected model; the value of each is its ProtocolType.
        /// </summary>
        public ObservableCollection<ItemData> listProtocols { get; private set; } = new ObservableCollection<ItemData>();

        /// <summary>
        /// The same list, for the window's binding.
        /// </summary>
        public ObservableCollection<ItemData> ListProtocols => listProtocols;

        private ItemData _selectedProtocol;
        public ItemData SelectedProtocol
        {
            get => _selectedProtocol;
            set
            {
                if (_selectedProtocol != value)
                {
                    _selectedProtocol = value;
                    OnPropertyChanged(nameof(SelectedProtocol));
                }
            }
        }

        #endregion

        #region page 2: connection

        public ObservableCollection<ItemData> ListTypeConnect { get; private set; } = new ObservableCollection<ItemData>();

        private ItemData _selectedTypeConnect;
        /// <summary>
        /// Never null once initialized: a null selection is ignored. Shows the connection tab
        /// named after the type.
        /// </summary>
        public ItemData SelectedTypeConnect
        {
            get => _selectedTypeConnect;
            set
            {
                if (value == null || _selectedTypeConnect == value)
                {
                    return;
                }

                _selectedTypeConnect = value;
                if (tab_ConnectParams != null)
                {
                    foreach (object item in tab_ConnectParams.Items)
                    {
                        if (item is TabItem tab && tab.Name == $"tab_{value.value}")
                        {
                            tab.IsSelected = true;
                        }
                    }
                }
                OnPropertyChanged(nameof(SelectedTypeConnect));
            }
        }

        private string _selectedTerminalTCPIP = string.Empty;
        public string SelectedTerminalTCPIP
        {
            get => _selectedTerminalTCPIP;
            set
            {
                if (_selectedTerminalTCPIP != value)
                {
                    _selectedTerminalTCPIP = value;
                    OnPropertyChanged(nameof(SelectedTerminalTCPIP));
                }
            }
        }

        private string _selectedTerminalTCPPort = string.Empty;
        public string SelectedTerminalTCPPort
        {
            get => _selectedTerminalTCPPort;
            set
            {
                if (_selectedTerminalTCPPort != value)
                {
                    _selectedTerminalTCPPort = value;
                    OnPropertyChanged(nameof(SelectedTerminalTCPPort));
                }
            }
        }

        /// <summary>
        /// COM ports: value is the port number as uint, description "COMn". COM1-COM32 and any
        /// higher port this computer has.
        /// </summary>
        public ObservableCollection<ItemData> listRS232 { get; private set; } = new ObservableCollection<ItemData>();

        private ItemData _selectedPortRS232;
        public ItemData SelectedPortRS232
        {
            get => _selectedPortRS232;
            set
            {
                if (_selectedPortRS232 != value)
                {
                    _selectedPortRS232 = value;
                    OnPropertyChanged(nameof(SelectedPortRS232));
                }
            }
        }

        /// <summary>
        /// Baud rates: value is the rate as int. Shared by the RS232 and the serial tab.
        /// </summary>
        public ObservableCollection<ItemData> listBaudrate { get; private set; } = new ObservableCollection<ItemData>();

        private ItemData _selectedPortBaudrate;
        public ItemData SelectedPortBaudrate
        {
            get => _selectedPortBaudrate;
            set
            {
                if (_selectedPortBaudrate != value)
                {
                    _selectedPortBaudrate = value;
                    OnPropertyChanged(nameof(SelectedPortBaudrate));
                }
            }
        }

        private string _selectedSerialPort = string.Empty;
        /// <summary>
        /// The serial device path on Linux, such as /dev/ttyACM0.
        /// </summary>
        public string SelectedSerialPort
        {
            get => _selectedSerialPort;
            set
            {
                if (_selectedSerialPort != value)
                {
                    _selectedSerialPort = value;
                    OnPropertyChanged(nameof(SelectedSerialPort));
                }
            }
        }

        #endregion

        #region page 3: merchant

        private ObservableCollection<ItemData> _listMerchants = new ObservableCollection<ItemData>();
        /// <summary>
        /// The terminal's merchants: value is the merchant id.
        /// </summary>
        public ObservableCollection<ItemData> ListMerchants
        {
            get => _listMerchants;
            private set
            {
                _listMerchants = value;
                OnPropertyChanged(nameof(ListMerchants));
            }
        }

        private ItemData _selectedMerchant;
        /// <summary>
        /// Saved as merchant_id of an RS232 or serial connection. A TCP connection has no field
        /// for it, so there it is not saved.
        /// </summary>
        public ItemData SelectedMerchant
        {
            get => _selectedMerchant;
            set
            {
                if (_selectedMerchant != value)
                {
                    _selectedMerchant = value;
                    OnPropertyChanged(nameof(SelectedMerchant));
                }
            }
        }

        #endregion

        /// <summary>
        /// A new device.
        /// </summary>
        public DeviceParamsViewModel()
        {
            deviceConfig = new DeviceDTO();
        }

        /// <summary>
        /// Edits a registered device: Initializing shows its settings.
        /// </summary>
        public DeviceParamsViewModel(DeviceDTO deviceDTO)
        {
            deviceConfig = deviceDTO ?? new DeviceDTO();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Fills the lists and the selections: the device's settings when it is edited; otherwise
        /// the first bank, model and protocol and a TCP connection (the window then sets the
        /// protocol's port and the RS232 defaults).
        /// </summary>
        public void Initializing()
        {
            Log.Information($"Initialize device params {deviceConfig.id} ...");

            ListBanks = new ObservableCollection<BankItemData>(Enum.GetValues(typeof(DeviceType)).Cast<DeviceType>()
                .Select(bank => new BankItemData() { value = bank, description = bank.ToString() }));
            OnPropertyChanged(nameof(ListBanks));

            ListTypeConnect = new ObservableCollection<ItemData>()
            {
                new ItemData() { value = ConnectType.TCP, description = "TCP/IP" },
                new ItemData() { value = ConnectType.RS232, description = "RS232 (COM)" },
                new ItemData() { value = ConnectType.Serial, description = "Serial (Linux)" },
            };
            OnPropertyChanged(nameof(ListTypeConnect));

            listRS232 = new ObservableCollection<ItemData>(Enumerable.Range(1, 32).Select(n => (uint)n).Union(GetComPorts()).OrderBy(n => n)
                .Select(n => new ItemData() { value = n, description = $"COM{n}" }));
            OnPropertyChanged(nameof(listRS232));

            listBaudrate = new ObservableCollection<ItemData>(new[] { 9600, 19200, 38400, 57600, 115200 }
                .Select(rate => new ItemData() { value = rate, description = rate.ToString() }));
            OnPropertyChanged(nameof(listBaudrate));

            if (string.IsNullOrWhiteSpace(deviceConfig.id))
            {
                SelectedBank = ListBanks.FirstOrDefault();
                SelectedModel = listModels.FirstOrDefault();
                SelectedProtocol = listProtocols.FirstOrDefault();
                SelectedTypeConnect = ListTypeConnect[0];
            }
            else
            {
                ConfigName = deviceConfig.name ?? string.Empty;
                CodeRegistation = deviceConfig.codeRegistation ?? string.Empty;
                SelectedBank = ListBanks.FirstOrDefault(b => b.value == deviceConfig.type);
                UserBankName = deviceConfig.bankName ?? string.Empty;

                // A protocol the bank's models do not list gets a model of its own.
                ItemData model = listModels.FirstOrDefault(m => ((ProtocolType[])m.value).Contains(deviceConfig.protocol));
                if (model == null)
                {
                    model = Model(deviceConfig.protocol.ToString(), deviceConfig.protocol);
                    listModels.Add(model);
                }
                SelectedModel = model;
                SelectedProtocol = listProtocols.FirstOrDefault(p => (ProtocolType)p.value == deviceConfig.protocol);

                SetConnectProperties(deviceConfig.properties);
            }

            currPage = 1;
        }

        /// <summary>
        /// Shows saved connection parameters; none gives an empty TCP connection.
        /// </summary>
        private void SetConnectProperties(ConnectProperties properties)
        {
            string merchant_id = null;

            switch (properties)
            {
                case RS232ConnectProperties rs232:
                    SelectedTypeConnect = ListTypeConnect[(int)ConnectType.RS232];
                    SelectedPortRS232 = listRS232.FirstOrDefault(x => x.value.Equals(rs232.port));
                    if (SelectedPortRS232 == null)
                    {
                        listRS232.Add(new ItemData() { value = rs232.port, description = $"COM{rs232.port}" });
                        SelectedPortRS232 = listRS232.Last();
                    }
                    SelectedPortBaudrate = GetBaudrateItem(rs232.baudrate);
                    merchant_id = rs232.merchant_id;
                    break;

                case LinuxRS232ConnectProperties serial:
                    SelectedTypeConnect = ListTypeConnect[(int)ConnectType.Serial];
                    SelectedSerialPort = serial.port ?? string.Empty;
                    SelectedPortBaudrate = GetBaudrateItem(serial.baudrate);
                    merchant_id = serial.merchant_id;
                    break;

                case TCPConnectProperties tcp:
                    SelectedTypeConnect = ListTypeConnect[(int)ConnectType.TCP];
                    SelectedTerminalTCPIP = tcp.host ?? string.Empty;
                    SelectedTerminalTCPPort = tcp.port.ToString();
                    break;

                default:
                    SelectedTypeConnect = ListTypeConnect[(int)ConnectType.TCP];
                    break;
            }

            // The saved merchant stays selected until the merchants are loaded again.
            if (!string.IsNullOrWhiteSpace(merchant_id))
            {
                ListMerchants = new ObservableCollection<ItemData>() { new ItemData() { value = merchant_id, description = merchant_id } };
                SelectedMerchant = ListMerchants[0];
            }
        }

        private ItemData GetBaudrateItem(uint baudrate)
        {
            ItemData item = listBaudrate.FirstOrDefault(x => x.value.Equals((int)baudrate));
            if (item == null)
            {
                item = new ItemData() { value = (int)baudrate, description = baudrate.ToString() };
                listBaudrate.Add(item);
            }
            return item;
        }

        /// <summary>
        /// Models a bank offers and the protocols each speaks there, the first being the default.
        /// Other offers every model.
        /// </summary>
        private static List<ItemData> GetModels(DeviceType bank)
        {
            switch (bank)
            {
                case DeviceType.privatbank:
                    return new List<ItemData>()
                    {
                        Model("Ingenico", ProtocolType.IngenicoBPOS, ProtocolType.BPOS1_NO_CONFIRM, ProtocolType.PrivatJSON),
                        Model("Verifone", ProtocolType.Verifone, ProtocolType.PrivatJSON),
                    };
                case DeviceType.Anywhere:
                case DeviceType.MonoBank:
                    return new List<ItemData>()
                    {
                        Model("PAX", ProtocolType.Viva),
                    };
                default:
                    return new List<ItemData>()
                    {
                        Model("Ingenico", ProtocolType.IngenicoBPOS, ProtocolType.BPOS1_NO_CONFIRM),
                        Model("Verifone", ProtocolType.Verifone),
                        Model("PAX", ProtocolType.Pax, ProtocolType.Viva, ProtocolType.UPT, ProtocolType.UTTP),
                        Model("SSI", ProtocolType.SSI),
                        Model("KKM", ProtocolType.KKM),
                    };
            }
        }

        private static ItemData Model(string name, params ProtocolType[] protocols)
        {
            return new ItemData() { value = protocols, description = name };
        }

        /// <summary>
        /// Numbers of the COM ports this computer has (COM3 gives 3).
        /// </summary>
        private static IEnumerable<uint> GetComPorts()
        {
            try
            {
                return SerialPort.GetPortNames()
                    .Select(name => uint.TryParse(name.ToUpperInvariant().Replace("COM", ""), out uint n) ? n : 0)
                    .Where(n => n > 0).Distinct().ToList();
            }
            catch (Exception e)
            {
                Log.Error($"Get COM ports > {e.Message}");
                return new uint[0];
            }
        }

        #region server requests

        /// <summary>
        /// The server's address from server.json, "localhost" read as 127.0.0.1.
        /// </summary>
        private static string ServerUrl
        {
            get
            {
                string server = App.serverConfig.server.Contains("localhost") ? "127.0.0.1" : App.serverConfig.server;
                return $"http://{server}:{App.serverConfig.port}";
            }
        }

        /// <summary>
        /// Posts JSON to the server. The answer is the response body, or the failure's text when
        /// the server could not be reached (status then 0).
        /// </summary>
        private static HttpStatusCode Post(string route, string body, out string answer)
        {
            string url = ServerUrl + route;
            Log.Information($"POST {url} > {body}");

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpContent content = body == null ? null : new StringContent(body, Encoding.UTF8, "application/json");
                    HttpResponseMessage response = client.PostAsync(url, content).GetAwaiter().GetResult();
                    answer = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Error($"Error > {response.StatusCode} - {answer}");
                    }
                    return response.StatusCode;
                }
                catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is InvalidOperationException || e is UriFormatException)
                {
                    Log.Fatal($"{e.GetType().Name} > {e.Message}");
                    answer = ((string)App._loc["msgServerNotAvailable", "The server {0} does not answer."]).Replace("{0}", ServerUrl) + $"\n{e.Message}";
                    return 0;
                }
            }
        }

        /// <summary>
        /// The text of a failed answer: its description, error and message fields, or the status.
        /// </summary>
        private static string ErrorText(HttpStatusCode status, string answer)
        {
            if (status == 0)
            {
                return answer;
            }

            try
            {
                if (JToken.Parse(answer) is JObject json)
                {
                    string text = string.Join("\n", new[] { "description", "error", "msg", "title" }
                        .Select(name => json[name]?.Type == JTokenType.String ? (string)json[name] : null)
                        .Where(s => !string.IsNullOrWhiteSpace(s)).Distinct());
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        return text;
                    }
                }
            }
            catch (JsonException)
            {
            }

            return $"{(int)status} {status}";
        }

        /// <summary>
        /// The code of a failed answer (an ErrorResponse), or 0.
        /// </summary>
        private static int ErrorCode(string answer)
        {
            try
            {
                return JToken.Parse(answer) is JObject json && json["code"]?.Type == JTokenType.Integer ? (int)json["code"] : 0;
            }
            catch (JsonException)
            {
                return 0;
            }
        }

        private static string ToJson(object value)
        {
            return JsonConvert.SerializeObject(value, new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore });
        }

        /// <summary>
        /// Connection parameters of the selected connection type, by the server's rule: TCP
        /// {"host","port"}, RS232 {"port": number, "baudrate"}, serial {"port": device path,
        /// "baudrate"}. False with a message when they are incomplete.
        /// </summary>
        private bool GetConnectProperties(string merchant_id, out ConnectProperties properties, out string msg)
        {
            properties = null;
            msg = string.Empty;
            uint baudrate = SelectedPortBaudrate?.value is int rate ? (uint)rate : 115200;

            switch ((ConnectType)SelectedTypeConnect.value)
            {
                case ConnectType.TCP:
                    if (!IPAddress.TryParse(SelectedTerminalTCPIP?.Trim() ?? string.Empty, out IPAddress ip) || ip.AddressFamily != AddressFamily.InterNetwork)
                    {
                        msg = (string)App._loc["IpError", "Invalid IP address"];
                        return false;
                    }
                    if (!uint.TryParse(SelectedTerminalTCPPort, out uint port) || port == 0 || port > 65535)
                    {
                        msg = (string)App._loc["msgPortError", "Invalid port"];
                        return false;
                    }
                    properties = new TCPConnectProperties() { host = ip.ToString(), port = port };
                    return true;

                case ConnectType.RS232:
                    if (!(SelectedPortRS232?.value is uint comPort))
                    {
                        msg = (string)App._loc["msgPortError", "Invalid port"];
                        return false;
                    }
                    properties = new RS232ConnectProperties() { port = comPort, baudrate = baudrate, merchant_id = merchant_id };
                    return true;

                default:
                    if (string.IsNullOrWhiteSpace(SelectedSerialPort))
                    {
                        msg = (string)App._loc["msgPortError", "Invalid port"];
                        return false;
                    }
                    properties = new LinuxRS232ConnectProperties() { port = SelectedSerialPort.Trim(), baudrate = baudrate, merchant_id = merchant_id };
                    return true;
            }
        }

        /// <summary>
        /// Asks the terminal for its info through the server
        /// (POST /api/device/{protocol}/information with the connection parameters). The message
        /// is the terminal's info, or why it failed.
        /// </summary>
        public bool TestConnect(out string msg)
        {
            if (SelectedProtocol == null)
            {
                msg = (string)App._loc["msgProtocolNotSelected", "Choose the protocol."];
                return false;
            }
            if (!GetConnectProperties(null, out ConnectProperties properties, out msg))
            {
                return false;
            }

            return GetTerminalInfo((ProtocolType)SelectedProtocol.value, properties, out msg);
        }

        private static bool GetTerminalInfo(ProtocolType protocol, ConnectProperties properties, out string msg)
        {
            HttpStatusCode status = Post($"/api/device/{protocol}/information", ToJson(properties), out string answer);
            if (status != HttpStatusCode.OK)
            {
                msg = ErrorText(status, answer);
                return false;
            }

            // The info is the answer's result, or the answer itself when a driver returns it bare.
            msg = string.Empty;
            try
            {
                JObject json = JObject.Parse(answer);
                JObject info = json["result"] as JObject ?? json;
                msg = string.Join("\n", new[]
                    {
                        (string)info["terminal_info"],
                        string.IsNullOrWhiteSpace((string)info["terminal_id"]) ? null : $"TID: {info["terminal_id"]}",
                        string.IsNullOrWhiteSpace((string)info["merchant_id"]) ? null : $"MID: {info["merchant_id"]}",
                        (string)info["bank_name"],
                        (string)json["msg"],
                    }.Where(s => !string.IsNullOrWhiteSpace(s)));
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is InvalidCastException)
            {
                Log.Error($"Terminal info > {e.Message}");
            }
            if (string.IsNullOrWhiteSpace(msg))
            {
                msg = (string)App._loc["msgTestConnectSuccess", "The terminal answered."];
            }
            return true;
        }

        /// <summary>
        /// Loads the terminal's merchants through the server
        /// (POST /api/devices/{bank}/{protocol}/merchants with the connection parameters). The
        /// merchant chosen before stays selected when the terminal still has it.
        /// </summary>
        public bool LoadMerchants(out string msg)
        {
            if (SelectedBank == null || SelectedProtocol == null)
            {
                msg = (string)App._loc["msgProtocolNotSelected", "Choose the protocol."];
                return false;
            }
            if (!GetConnectProperties(null, out ConnectProperties properties, out msg))
            {
                return false;
            }

            HttpStatusCode status = Post($"/api/devices/{SelectedBank.value}/{(ProtocolType)SelectedProtocol.value}/merchants", ToJson(properties), out string answer);
            // A terminal that keeps no merchant list answers MethodIsNotSupported: it has none to choose.
            bool noList = status != HttpStatusCode.OK && ErrorCode(answer) == (int)TerminalStatuses.MethodIsNotSupported;
            if (status != HttpStatusCode.OK && !noList)
            {
                msg = ErrorText(status, answer);
                return false;
            }

            Merchants merchants;
            try
            {
                merchants = noList ? null : JsonConvert.DeserializeObject<Merchants>(answer);
            }
            catch (JsonException e)
            {
                Log.Error($"Merchants > {e.Message}");
                msg = e.Message;
                return false;
            }

            string selected = SelectedMerchant?.value as string;
            ListMerchants = new ObservableCollection<ItemData>((merchants?.merchants ?? new Merchant[0])
                .Select(m => new ItemData() { value = m.id, description = string.IsNullOrWhiteSpace(m.name) ? m.id : $"{m.id} {m.name}" }));
            SelectedMerchant = ListMerchants.FirstOrDefault(m => (string)m.value == selected) ?? ListMerchants.FirstOrDefault();
            Log.Information($"Merchants > {ListMerchants.Count}");
            return true;
        }

        /// <summary>
        /// Registers the device (POST /api/devices/register with the DeviceDTO), then has the
        /// server write its config (POST /api/pos/saveconfig, which must answer 200). An edited
        /// device keeps its id; a new one gets a new GUID.
        /// </summary>
        public bool SaveConfig(out string msg)
        {
            if (string.IsNullOrWhiteSpace(ConfigName))
            {
                msg = (string)App._loc["msgConfigNameEmpty", "Enter the config name."];
                return false;
            }
            if (SelectedBank == null || SelectedProtocol == null)
            {
                msg = (string)App._loc["msgProtocolNotSelected", "Choose the protocol."];
                return false;
            }
            if (!GetConnectProperties(SelectedMerchant?.value as string, out ConnectProperties properties, out msg))
            {
                return false;
            }

            DeviceDTO device = new DeviceDTO()
            {
                id = string.IsNullOrWhiteSpace(deviceConfig.id) ? Guid.NewGuid().ToString() : deviceConfig.id,
                name = ConfigName.Trim(),
                type = SelectedBank.value,
                bankName = SelectedBank.value == DeviceType.Other ? UserBankName?.Trim() : null,
                protocol = (ProtocolType)SelectedProtocol.value,
                codeRegistation = CodeRegistation?.Trim() ?? string.Empty,
                properties = properties,
            };

            HttpStatusCode status = Post("/api/devices/register", ToJson(device), out string answer);
            if (status != HttpStatusCode.OK)
            {
                msg = ErrorText(status, answer);
                return false;
            }
            deviceConfig = device;

            status = Post("/api/pos/saveconfig", null, out answer);
            if (status != HttpStatusCode.OK)
            {
                msg = ErrorText(status, answer);
                return false;
            }

            Log.Information($"Saved terminal {device.id}");
            msg = ((string)App._loc["msgConfigSaved", "Config \"{0}\" saved."]).Replace("{0}", device.name);
            return true;
        }

        #endregion

        #region search

        /// <summary>
        /// Looks for the terminal. TCP: the hosts of this computer's local networks that accept a
        /// connection on the port (the protocol's), as List&lt;IPAddress&gt;. RS232: the first of
        /// this computer's COM ports on which the terminal answers through the server, as
        /// RS232ConnectProperties. Both give DeviceFound. When no port answers but a USB device
        /// has no driver, DriverNotInstalled with those devices. Nothing found gives DeviceNotFound
        /// and the msgSearchNotResultIP text.
        /// </summary>
        public TerminalStatuses SearchTerminal(out object devices, out string msg)
        {
            devices = null;
            msg = string.Empty;

            try
            {
                switch ((ConnectType)SelectedTypeConnect.value)
                {
                    case ConnectType.TCP:
                        if (!uint.TryParse(SelectedTerminalTCPPort, out uint port) || port == 0 || port > 65535)
                        {
                            msg = (string)App._loc["msgPortError", "Invalid port"];
                            return TerminalStatuses.ArgumentError;
                        }
                        List<IPAddress> hosts = SearchHosts((int)port);
                        Log.Information($"Search > port {port}: {string.Join(", ", hosts)}");
                        if (hosts.Count > 0)
                        {
                            devices = hosts;
                            return TerminalStatuses.DeviceFound;
                        }
                        break;

                    case ConnectType.RS232:
                        if (SelectedProtocol == null)
                        {
                            msg = (string)App._loc["msgProtocolNotSelected", "Choose the protocol."];
                            return TerminalStatuses.ArgumentError;
                        }
                        uint baudrate = SelectedPortBaudrate?.value is int rate ? (uint)rate : 115200;
                        foreach (uint comPort in GetComPorts().OrderBy(n => n))
                        {
                            RS232ConnectProperties properties = new RS232ConnectProperties() { port = comPort, baudrate = baudrate };
                            if (GetTerminalInfo((ProtocolType)SelectedProtocol.value, properties, out string info))
                            {
                                Log.Information($"Search > terminal on COM{comPort}");
                                devices = properties;
                                return TerminalStatuses.DeviceFound;
                            }
                        }

                        List<DeviceDataUSB> usbDevices = GetUSBDevicesWithoutDriver();
                        if (usbDevices.Count > 0)
                        {
                            Log.Information($"Search > USB devices without driver: {string.Join(", ", usbDevices.Select(d => d.DeviceDescription))}");
                            devices = usbDevices;
                            return TerminalStatuses.DriverNotInstalled;
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                Log.Fatal($"Search > {e.Message}");
                msg = e.Message;
                return TerminalStatuses.Exception;
            }

            msg = (string)App._loc["msgSearchNotResultIP"];
            return TerminalStatuses.DeviceNotFound;
        }

        /// <summary>
        /// Hosts of this computer's IPv4 networks (at most the 254 around its own address in each)
        /// that accept a TCP connection on the port within half a second, in address order.
        /// </summary>
        private static List<IPAddress> SearchHosts(int port)
        {
            List<uint> targets = new List<uint>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation unicast in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily != AddressFamily.InterNetwork || unicast.IPv4Mask == null)
                    {
                        continue;
                    }

                    uint address = ToUInt(unicast.Address);
                    uint mask = ToUInt(unicast.IPv4Mask) | 0xFFFFFF00;
                    uint network = address & mask;
                    uint broadcast = network | ~mask;
                    for (uint host = network + 1; host < broadcast; host++)
                    {
                        targets.Add(host);
                    }
                }
            }

            ConcurrentBag<uint> found = new ConcurrentBag<uint>();
            Parallel.ForEach(targets.Distinct(), new ParallelOptions() { MaxDegreeOfParallelism = 64 }, host =>
            {
                if (IsPortOpen(FromUInt(host), port, 500))
                {
                    found.Add(host);
                }
            });

            return found.OrderBy(host => host).Select(FromUInt).ToList();
        }

        private static bool IsPortOpen(IPAddress host, int port, int timeout)
        {
            using (TcpClient tcpClient = new TcpClient())
            {
                try
                {
                    return tcpClient.ConnectAsync(host, port).Wait(timeout) && tcpClient.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
            }
        }

        private static uint ToUInt(IPAddress address)
        {
            byte[] bytes = address.GetAddressBytes();
            return (uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]);
        }

        private static IPAddress FromUInt(uint address)
        {
            return new IPAddress(new[] { (byte)(address >> 24), (byte)(address >> 16), (byte)(address >> 8), (byte)address });
        }

        /// <summary>
        /// USB devices Windows has no driver for (none installed, or its install failed or is
        /// pending), from the device registry: the description and, when the device has one, its
        /// COM port.
        /// </summary>
        private static List<DeviceDataUSB> GetUSBDevicesWithoutDriver()
        {
            const int CONFIGFLAG_REINSTALL = 0x20;
            const int CONFIGFLAG_FAILEDINSTALL = 0x40;
            List<DeviceDataUSB> result = new List<DeviceDataUSB>();

            using (RegistryKey usb = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\USB"))
            {
                if (usb == null)
                {
                    return result;
                }

                foreach (string hardwareId in usb.GetSubKeyNames())
                {
                    using (RegistryKey device = usb.OpenSubKey(hardwareId))
                    {
                        foreach (string instance in device?.GetSubKeyNames() ?? new string[0])
                        {
                            using (RegistryKey key = device.OpenSubKey(instance))
                            {
                                int flags = key?.GetValue("ConfigFlags") is int value ? value : 0;
                                if (key == null || (key.GetValue("Driver") != null && (flags & (CONFIGFLAG_REINSTALL | CONFIGFLAG_FAILEDINSTALL)) == 0))
                                {
                                    continue;
                                }

                                // DeviceDesc may be "@file.inf,%key%;Text": the text follows the last ';'.
                                string description = (key.GetValue("FriendlyName") ?? key.GetValue("DeviceDesc"))?.ToString() ?? hardwareId;
                                using (RegistryKey parameters = key.OpenSubKey("Device Parameters"))
                                {
                                    result.Add(new DeviceDataUSB()
                                    {
                                        DeviceDescription = description.Substring(description.LastIndexOf(';') + 1),
                                        Port = parameters?.GetValue("PortName") as string,
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        #region drivers

        /// <summary>
        /// Installs the selected protocol's driver, a COM class (Drivers names its ProgID): the
        /// newest package of the component with that name from the update service, its DLLs
        /// registered with regsvr32 as administrator. True when the driver can then be created.
        /// </summary>
        public bool InstallDriverProtocol(out string msg)
        {
            msg = string.Empty;
            if (SelectedProtocol == null)
            {
                msg = (string)App._loc["msgProtocolNotSelected", "Choose the protocol."];
                return false;
            }

            Drivers drivers = new Drivers();
            string driverName = drivers.GetDriverName((ProtocolType)SelectedProtocol.value);
            if (string.IsNullOrWhiteSpace(driverName))
            {
                return true;
            }

            try
            {
                string folder = LoadDriverPackage(driverName, out msg);
                if (folder == null)
                {
                    return false;
                }

                string[] libraries = Directory.GetFiles(folder, "*.dll", SearchOption.AllDirectories)
                    .Concat(Directory.GetFiles(folder, "*.ocx", SearchOption.AllDirectories)).ToArray();
                if (libraries.Length > 0)
                {
                    RunAsAdministrator("cmd.exe", "/c " + string.Join(" & ", libraries.Select(file => $"regsvr32 /s \"{file}\"")));
                }
            }
            catch (Exception e)
            {
                Log.Fatal($"Install driver {driverName} > {e.Message}");
                msg = e.Message;
                return false;
            }

            bool success = drivers.CreateDriver(driverName) != null;
            Log.Information($"Install driver {driverName} > {success}");
            msg = success
                ? ((string)App._loc["msgDriverInstalled", "Driver {0} installed."]).Replace("{0}", driverName)
                : ((string)App._loc["msgDriverNotInstalled", "Driver {0} was not installed."]).Replace("{0}", driverName);
            return success;
        }

        /// <summary>
        /// Installs the USB driver of the terminal found by the search: the newest package of the
        /// component "usb_{protocol}" from the update service, added to Windows with pnputil as
        /// administrator. It runs on a worker thread, so it changes no property the window shows.
        /// </summary>
        public bool InstallDriverTerminal(DeviceDataUSB deviceData, out string msg)
        {
            msg = string.Empty;
            if (SelectedProtocol == null)
            {
                msg = (string)App._loc["msgProtocolNotSelected", "Choose the protocol."];
                return false;
            }

            string component = $"usb_{(ProtocolType)SelectedProtocol.value}";
            string device = deviceData?.DeviceDescription ?? "Unknown";
            bool success = false;
            try
            {
                string folder = LoadDriverPackage(component, out msg);
                if (folder == null)
                {
                    return false;
                }

                // 3010: installed, restart needed.
                int exitCode = RunAsAdministrator("pnputil.exe", $"/add-driver \"{Path.Combine(folder, "*.inf")}\" /subdirs /install");
                success = exitCode == 0 || exitCode == 3010;
                Log.Information($"Install driver {component} for {device} > pnputil {exitCode}");
            }
            catch (Exception e)
            {
                Log.Fatal($"Install driver {component} > {e.Message}");
                msg = e.Message;
                return false;
            }

            msg = success
                ? ((string)App._loc["msgDriverInstalled", "Driver {0} installed."]).Replace("{0}", device)
                : ((string)App._loc["msgDriverNotInstalled", "Driver {0} was not installed."]).Replace("{0}", device);
            return success;
        }

        /// <summary>
        /// Downloads the newest version of a component from the update service the program uses
        /// (its server, service, API version and channel) into drivers/{component} under the update
        /// folder and unpacks it there. The unpacked folder, or null with a message.
        /// </summary>
        private static string LoadDriverPackage(string component, out string msg)
        {
            msg = string.Empty;
            if (App.UpdateApp == null)
            {
                msg = ((string)App._loc["msgDriverNotLoaded", "Driver {0} could not be loaded."]).Replace("{0}", component);
                return null;
            }

            string folder = Path.Combine(App.UpdateApp.PathUpdate, "drivers", component);
            Update update = new Update()
            {
                Server = App.UpdateApp.Server,
                Service = App.UpdateApp.Service,
                APIVersion = App.UpdateApp.APIVersion,
                Component = component,
                Channel = App.UpdateApp.Channel,
                CurrentVersion = "0",
                PathUpdate = folder,
            };

            string version = update.LastLoadedVersion;
            string package = update.isVersionLoaded(version) ? Directory.GetFiles(folder, $"*_{version}.zip").FirstOrDefault() : null;
            if (package == null)
            {
                msg = ((string)App._loc["msgDriverNotLoaded", "Driver {0} could not be loaded."]).Replace("{0}", component);
                return null;
            }

            string target = Path.Combine(folder, version);
            ZipFile.ExtractToDirectory(package, target, true);
            Log.Information($"Driver {component} {version} unpacked into {target}");
            return target;
        }

        /// <summary>
        /// Runs a program as administrator (Windows asks the user) and waits for it; its exit code.
        /// </summary>
        private static int RunAsAdministrator(string fileName, string arguments)
        {
            Log.Information($"Run as administrator > {fileName} {arguments}");
            using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = true, Verb = "runas", WindowStyle = ProcessWindowStyle.Hidden }))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        #endregion
    }
}
