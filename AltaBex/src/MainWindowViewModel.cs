/*
 * Main-window view model for a WPF program that manages payment terminals through a local HTTP
 * server: it holds the bindable values of three tabs (terminals, general settings, reports) and
 * raises PropertyChanged when they change. The constructor builds the terminal context menu and
 * the report date, and InitializeData then copies values from App.settings and App.serverConfig.
 * Every server operation first calls IsServerRunning, which blocks its thread while polling the
 * host by ping and then by TCP, before sending a request to Server_IP:Server_Port. The shared
 * CancellationTokenSource ties Close to those waits and to pending terminal loads. The reports tab
 * lists terminals from the loaded devices, and report files from a folder chosen by terminal and
 * date.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Newtonsoft.Json;
using Serilog;
using Serilog.Filters;
using CommonClasses;
using CommonClasses.Consts;
using System.Net;
using System.Windows.Threading;
using System.Windows;

namespace AltaBex
{
	public class MyData
	{
		public string id { get; set; }
		public string name { get; set; }
	}
	public class MenuItemExtended
	{
		public string Text { get; set; }
		public string ImageSource { get; set; }
	}
	public class MainWindowViewModel : INotifyPropertyChanged
    {
		/// <summary>
		/// Created once in the constructor and never replaced, so after Close has cancelled it,
		/// IsServerRunning stops retrying and Task.Run rejects work that has not started.
		/// </summary>
		private CancellationTokenSource cancellationTokenSource;
		// How long a request waits for the server to answer before it gives up.
		private const int ServerWaitSeconds = 60;

		private string currentVersion = string.Empty;
        /// <summary>
        /// The MainButtons property hands out this same array instance.
        /// </summary>
        private readonly string[] mainButtons = { "btn_POSTerminals", "btn_POSReports", "btn_POSServer", "btn_Console", "btn_AnyDesk", "btn_Instruction", "btn_Support" };
        public string CurrentVersion
        {
            get => currentVersion;
            set
            {
                if (currentVersion != value)
                {
                    currentVersion = value;
                    OnPropertyChanged(nameof(CurrentVersion));
                }
            }
        }
        public string[] MainButtons => mainButtons;

        /// <summary>
        /// Backing field of SelectedChanelUpdate, filled by InitializeChannels.
        /// </summary>
        protected ItemData chanelUpdate;

		#region вкладка "Термінали"

		/// <summary>
		/// Placeholder address and port until InitializeData overwrites the fields from
		/// App.serverConfig.
		/// </summary>
		private string _Server_IP = "127.0.0.1";
        private uint _Server_Port = 9020;
		private string _POSTerminalsRefreshStatus;

		public string Server_IP
        {
            get => _Server_IP;
            set
            {
                if (_Server_IP != value)
                {
                    _Server_IP = value;
                    OnPropertyChanged(nameof(Server_IP));
                }
            }
        }
        /// <summary>
        /// Exposed as text for binding and stored as uint: "9021" becomes 9021, while text that
        /// uint.TryParse rejects (e.g. "abc" or "-1") is dropped without a notification.
        /// </summary>
        public string Server_Port
        {
            get => _Server_Port.ToString();
            set
            {
                if (_Server_Port.ToString() != value && uint.TryParse(value, out uint port))
                {
                    _Server_Port = port;
                    OnPropertyChanged(nameof(Server_Port));
                }

            }
        }

        public string POSTerminalsRefreshStatus
        {
            get => _POSTerminalsRefreshStatus;
            set
            {
                if (_POSTerminalsRefreshStatus != value)
                {
                    _POSTerminalsRefreshStatus = value;
                    OnPropertyChanged(nameof(POSTerminalsRefreshStatus));
                }

            }
        }

        /// <summary>
        /// LoadPOSTerminals replaces this collection as a whole instead of editing it, so the
        /// setter's notification is what refreshes bindings.
        /// </summary>
        private ObservableCollection<DeviceDTO> POSTerminals = new ObservableCollection<DeviceDTO>();
        public ObservableCollection<DeviceDTO> POSTerminalsData
        {
            get => POSTerminals;
            set
            {
                POSTerminals = value;
                OnPropertyChanged(nameof(POSTerminalsData));
            }
        }

        public ObservableCollection<MenuItem> POSTerminalActionItems { get; set; }

        #endregion

        #region вкладка "Загальні"

        /// <summary>
        /// Refilled by InitializeChannels; one entry per update channel, with the current one also
        /// put in SelectedChanelUpdate.
        /// </summary>
        public ObservableCollection<ItemData> listChanelsUpdate { get; set; } = new ObservableCollection<ItemData>();
        public ItemData SelectedChanelUpdate
        {
            get => chanelUpdate;
            set
            {
                if (chanelUpdate != value)
                {
                    chanelUpdate = value;
                    OnPropertyChanged(nameof(SelectedChanelUpdate));
                }
            }
        }
        private string _channelCorporateUpdate;
        /// <summary>
        /// The getter turns null into an empty string. The setter also assigns and notifies when
        /// the stored value is null or whitespace, even if the new value is the same.
        /// </summary>
        public string ChannelCorporateUpdate
        {
            get => _channelCorporateUpdate ?? string.Empty;
            set
            {
                if ( string.IsNullOrWhiteSpace(_channelCorporateUpdate) || !_channelCorporateUpdate.Equals(value) )
                {
					_channelCorporateUpdate = value;
                    OnPropertyChanged(nameof(ChannelCorporateUpdate));
                }
            }
        }

        /// <summary>
        /// Defaults to 60 until InitializeData loads the configured value. Like UpdateDay and
        /// LimitDaysLogs, it accepts only text that parses as uint and ignores the rest.
        /// </summary>
        private uint _freqVerifyUpdate = 60;
        public string FreqVerifyUpdate
        {
            get => _freqVerifyUpdate.ToString();
            set
            {
                if ( !_freqVerifyUpdate.ToString().Equals(value) && uint.TryParse(value, out uint frequency))
                {
                    _freqVerifyUpdate = frequency;
                    OnPropertyChanged(nameof(FreqVerifyUpdate));
                }
            }
        }
        private uint _updateDay;
        public string UpdateDay
        {
            get => _updateDay.ToString();
            set
            {
                if (! _updateDay.ToString().Equals(value) && uint.TryParse(value, out uint day))
                {
                    _updateDay = day;
                    OnPropertyChanged(nameof(UpdateDay));
                }
            }
        }
        private uint _limitDaysLogs;
        public string LimitDaysLogs
        {
            get => _limitDaysLogs.ToString();
            set
            {
                if (! _limitDaysLogs.ToString().Equals(value) && uint.TryParse(value, out uint days))
                {
                    _limitDaysLogs = days;
                    OnPropertyChanged(nameof(LimitDaysLogs));
                }
            }
        }
        private bool _updateOnStartApplication;
		public bool UpdateOnStartApplication
		{
			get => _updateOnStartApplication;
			set
			{
				if (_updateOnStartApplication != value)
				{
					_updateOnStartApplication = value;
					OnPropertyChanged(nameof(UpdateOnStartApplication));
				}
			}
		}
		private bool _standartCloseApplication;
		public bool StandartCloseApplication
		{
			get => _standartCloseApplication;
			set
			{
				if (_standartCloseApplication != value)
				{
					_standartCloseApplication = value;
					OnPropertyChanged(nameof(StandartCloseApplication));
				}
			}
		}
		#endregion

		#region вкладка "Звіти"
		/// <summary>
		/// Rebuilt from POSTerminalsData by UpdateListPOSTerminals. The value of each item is the
		/// device id, which ReloadReports uses as a folder name.
		/// </summary>
		public ObservableCollection<ItemData> listPOSTerminals { get; set; } = new ObservableCollection<ItemData>();
		protected ItemData _selectedPOSTerminal;
		public ItemData SelectedPOSTerminal 
		{
            get => _selectedPOSTerminal;
			set 
            {
				if (_selectedPOSTerminal != value)
				{
					_selectedPOSTerminal = value;
					OnPropertyChanged(nameof(SelectedPOSTerminal));
				}
			}
		}
		/// <summary>
		/// Only the date part matters: ReloadReports formats it as yyyyMMdd for the report folder.
		/// </summary>
		private DateTime _selectedDateReports;
		public DateTime SelectedDateReports
		{
            get => _selectedDateReports;
			set 
            {
				if (_selectedDateReports != value) 
                {
					_selectedDateReports = value;
					OnPropertyChanged(nameof(SelectedDateReports));
				}
            }
		}

		private ObservableCollection<ItemData> _POSFileReports = new ObservableCollection<ItemData>();
		public ObservableCollection<ItemData> POSFileReports 
		{ 
			get => _POSFileReports; 
			set 
			{
				_POSFileReports = value;
				OnPropertyChanged(nameof(POSFileReports));
			} 
		}

		/// <summary>
		/// Text of the report file being previewed, set by PreviewReportData; a null value is read
		/// as an empty string.
		/// </summary>
		private string _previewReport;
		public string PreviewReport
		{
			get => _previewReport ?? string.Empty;
			set
			{
				_previewReport = value;
				OnPropertyChanged(nameof(PreviewReport));
			}
		}

		#endregion

		public event PropertyChangedEventHandler PropertyChanged;

		public MainWindowViewModel()
        {
            // Initialize CancellationTokenSource
            cancellationTokenSource = new CancellationTokenSource();

            POSTerminalActionItems = new ObservableCollection<MenuItem>
            {
                new MenuItem { Header = "Copy ID", HorizontalContentAlignment= HorizontalAlignment.Left, VerticalContentAlignment= VerticalAlignment.Center},
                new MenuItem { Header = "Edit", HorizontalContentAlignment= HorizontalAlignment.Left, VerticalContentAlignment= VerticalAlignment.Center},
                new MenuItem { Header = "Delete", HorizontalContentAlignment= HorizontalAlignment.Left, VerticalContentAlignment= VerticalAlignment.Center },
            };

            // Assigned through the setter so the date picker starts on today; the time part is
            // carried along but never used.
            SelectedDateReports = DateTime.Now;
		}

        /// <summary>
        /// Reads App.settings and App.serverConfig, so it must run after both are loaded. Version,
        /// IP and port are written to their backing fields, so no PropertyChanged is raised for
        /// those three; the remaining values go through their setters and do notify.
        /// </summary>
        public void InitializeData()
        {
            #region инициализация данных

            Log.Information($"Initialize data ...");

			currentVersion = App.settings.Consts[TypeConst.appVersion]?.ToString();
			
			_Server_IP = App.serverConfig.server.Contains("localhost") ? "127.0.0.1" : App.serverConfig.server;
			_Server_Port = App.serverConfig.port;
            POSTerminalsRefreshStatus = "Завантаження параметрів";

			// каналы для обновления файлов
			InitializeChannels();

			ChannelCorporateUpdate = App.serverConfig.channelCorporate;
            // The numbers go through their text form so the setters' uint parsing applies, e.g. 60
            // becomes "60" and back to 60.
            FreqVerifyUpdate = App.serverConfig.check_updates_frequency.ToString();
            UpdateDay = App.serverConfig.wait_update_day.ToString();
            LimitDaysLogs = App.serverConfig.limitDaysLogs.ToString();
			UpdateOnStartApplication = App.serverConfig.updateOnStartApplication;
			StandartCloseApplication = App.serverConfig.standartCloseApplication;

			#endregion
		}

        public void Close()
        {
			// Cancels terminal loads that have not started yet and ends a wait for the server.
			cancellationTokenSource.Cancel();
		}
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A single synchronous ping with the default timeout. Any reply status other than Success,
        /// or a PingException, counts as not available.
        /// </summary>
        private static bool IsHostAvailable(string host)
        {
           
            using Ping pingSender = new Ping();

            try
            {
                PingReply reply = pingSender.Send(host);
                return reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts a synchronous TCP connect. The connection opened on success is closed by the
        /// using block, and a SocketException means closed.
        /// </summary>
        private static bool IsPortOpen(string host, int port)
        {
			using (TcpClient tcpClient = new TcpClient())
			{
				try
				{
					tcpClient.Connect(host, port);
					return true;
				}
				catch (SocketException)
				{
					return false;
				}
			}
        }

        /// <summary>
        /// Both loops share one deadline, so the whole wait lasts about ServerWaitSeconds plus the
        /// duration of the last ping or connect attempt. Example: ping succeeds at 10 s and the
        /// port opens at 15 s, giving true. If no ping succeeds within 60 s, isHost stays false,
        /// the port loop is skipped, and the result is false.
        /// </summary>
        private bool IsServerRunning(string host, int port)
        {
            bool isHost = false;
			bool isPort = false;

			Console.WriteLine($"Пошук сервера за адресою {host} ...");
            POSTerminalsRefreshStatus = $"Пошук сервера за адресою {host} ...";
            
            // Blocks the calling thread, retrying once a second until the host answers a ping and
            // then until the port accepts a TCP connection. It gives up with false after
            // ServerWaitSeconds, or when Close cancels.
            DateTime waitUntil = DateTime.Now.AddSeconds(ServerWaitSeconds);
            // The ping sits in the condition ahead of the deadline and cancel checks, so at least
            // one ping is sent even after Close.
            for (; (isHost = IsHostAvailable(host)) == false && DateTime.Now < waitUntil && !cancellationTokenSource.IsCancellationRequested;)
            {
                Console.WriteLine($"Адреса {host} недоступна. Очікування...");
                Thread.Sleep(1000);
            }

            Console.WriteLine($"Адреса {host} доступна в мережі.");
            Console.WriteLine($"Очікування відкритого порту...");
            POSTerminalsRefreshStatus = $"Спроба підключення до {host}:{port} ...";


            // Runs only when the host answered; the isHost check short-circuits the port attempt
            // otherwise.
            for (; isHost && (isPort = IsPortOpen(host, port)) == false && DateTime.Now < waitUntil && !cancellationTokenSource.IsCancellationRequested;)
            {
                Console.WriteLine($"Порт {port} на адресі {host} закритий. Очікування...");
                Thread.Sleep(1000);
            }

            return isHost & isPort;
        }

        #region Вкладка "Загальні"

        /// <summary>
        /// Leaves the list and the selection untouched when App.UpdateApp is null. Otherwise the
        /// list is cleared and rebuilt. When no channel name equals App.AppChannelUpdate, the
        /// selection stays as it was.
        /// </summary>
        private void InitializeChannels()
        {
            if (App.UpdateApp == null) return;

			Channel[] channels = App.UpdateApp.GetChannels();

            Log.Information("Load update channels");

			listChanelsUpdate.Clear();
			try
			{
                ItemData item = null;
				// With no channels reported, the configured channel becomes the single entry, so
				// the list is never left empty here.
				if (channels != null && channels.Count() > 0)
				{
					foreach (Channel channel in channels)
					{
                        item = new ItemData() { value = channel.name };
                        if (channel.name.Equals(App.AppChannelUpdate))
                        {
                            SelectedChanelUpdate = item;
                        }
						listChanelsUpdate.Add(item);
					}
				} 
                else
                {
                    item = new ItemData() { value = App.AppChannelUpdate };
                    SelectedChanelUpdate = item;
                    listChanelsUpdate.Add(item);
				}

			}
			catch (ArgumentNullException e)
			{
				Log.Fatal($"ArgumentNullException > {e.Message}");
			}

        }

        #endregion

        #region Вкладка "Термінали"

        /// <summary>
        /// Runs on a worker thread through LoadPOSTerminalsAsync and blocks in IsServerRunning for
        /// up to a minute. Results go into a fresh collection that is published only after the
        /// whole response has been read, so a failed load never shows a partial list.
        /// </summary>
        private void LoadPOSTerminals()
        {
            ObservableCollection<DeviceDTO> data = new ObservableCollection<DeviceDTO>();

			if (IsServerRunning(Server_IP, (int)_Server_Port))
			{
                POSTerminalsRefreshStatus = $"Завантаження даних...";
				try
				{
					//Отправляем запрос и читаем ответ
					var httpRequest = (HttpWebRequest)WebRequest.Create($"http://{Server_IP}:{Server_Port}/api/devices");
					using var httpResponse = httpRequest.GetResponse();
					using var stream = new StreamReader(httpResponse.GetResponseStream());
					var result = stream.ReadToEnd();
					// A body of "null" gives a null array, and the foreach below then throws; the
					// general catch turns that into an error status.
					DeviceDTO[] arrayObjects = JsonConvert.DeserializeObject<DeviceDTO[]>(result);
					
					foreach (DeviceDTO item in arrayObjects)
                    {
						data.Add(item);
                    }
				}
				catch (Exception ex)
				{
					// The list shown so far stays.
					Log.Error(ex, "Load terminals");
					POSTerminalsRefreshStatus = $"Помилка завантаження терміналів: {ex.Message}";
					return;
				}
			}
			else
			{
				POSTerminalsRefreshStatus = $"Сервер {Server_IP}:{Server_Port} недоступний";
				return;
			}

            POSTerminalsData = data;
            // The status reports the count, e.g. three devices give "Терміналів: 3".
            POSTerminalsRefreshStatus = $"Терміналів: {data.Count}";

		}

        /// <summary>
        /// LoadPOSTerminals returns normally on every handled failure, so callers learn the outcome
        /// only from POSTerminalsRefreshStatus and POSTerminalsData.
        /// </summary>
        public async Task LoadPOSTerminalsAsync()
        {
            try
            {
                // The token stops the work before it starts; IsServerRunning checks it too, so Close
                // also ends a wait already running there.
                await Task.Run(() => { LoadPOSTerminals(); }, cancellationTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                // Task was canceled
            }
        }

        /// <summary>
        /// Copies the devices currently in POSTerminalsData, so it gives fresh data only after a
        /// load has completed. It selects the first entry, or null when there are none. It returns
        /// false if an exception escapes the loop, and the list may then be partly filled.
        /// </summary>
        public bool UpdateListPOSTerminals()
        {
            bool result = false;
            try
            {
                listPOSTerminals.Clear();

                foreach (DeviceDTO device in POSTerminalsData)
                {
                    // The label is the name plus the registration code in parentheses: name "Shop"
                    // with code "A1" gives "Shop (A1)", and an empty code gives just "Shop".
                    listPOSTerminals.Add(new ItemData() { value = device.id, description = device.name + (string.IsNullOrWhiteSpace(device.codeRegistation) ? "" : $" ({device.codeRegistation})") });
                }

                // Raised by hand because listPOSTerminals is a plain auto-property with no
                // notifying setter.
                OnPropertyChanged(nameof(listPOSTerminals));
                SelectedPOSTerminal = listPOSTerminals.Count > 0 ? listPOSTerminals[0] : null;

				result = true;

			}
			catch (ArgumentNullException e)
			{
				Log.Fatal($"ArgumentNullException > {e.Message}");
			}
			catch (Exception e)
			{
				Log.Fatal($"Exception > {e.Message}");
			}

            return result;
		}

		/// <summary>
		/// Blocks the calling thread, first in IsServerRunning and then while waiting synchronously
		/// on the POST. A merchant id adds one path segment: device "7" with merchant "2" posts to
		/// /api/pos/7/print_batch_totals/2. It returns false for an empty device id, an unreachable
		/// server, a non-success status, or one of the caught exceptions.
		/// </summary>
		public bool CreateXReport(string device_id, string merchant_id = null)
        {
            if (string.IsNullOrEmpty(device_id)) return false;

            bool result = IsServerRunning(Server_IP, (int)_Server_Port);
            if (result)
            {
				using (HttpClient client = new HttpClient())
				{

					try
					{
                        HttpResponseMessage response = client.PostAsync($"http://{Server_IP}:{Server_Port}/api/pos/{device_id}/print_batch_totals{(string.IsNullOrWhiteSpace(merchant_id) ? "" : $"/{merchant_id}")}", null).GetAwaiter().GetResult();

						result = response.IsSuccessStatusCode;
						if (!result)
						{
							Log.Error($"Error > {response.StatusCode} - {response.ReasonPhrase}");
						}
					}
					catch (ArgumentNullException e)
					{
						Log.Fatal($"ArgumentNullException > {e.Message}");
					}
					catch (InvalidOperationException e)
					{
						Log.Fatal($"InvalidOperationException > {e.Message}");
					}
					catch (HttpRequestException e)
					{
						Log.Fatal($"HttpRequestException > {e.Message}");
					}
				}
			}
			return result;
        }

		/// <summary>
		/// Follows the same steps, URL shape and failure results as CreateXReport, but posts to the
		/// settlement endpoint.
		/// </summary>
		public bool CreateZReport(string device_id, string merchant_id = null)
		{
			if (string.IsNullOrEmpty(device_id)) return false;

			bool result = IsServerRunning(Server_IP, (int)_Server_Port);
			if (result)
			{
				using (HttpClient client = new HttpClient())
				{

					try
					{
						HttpResponseMessage response = client.PostAsync($"http://{Server_IP}:{Server_Port}/api/pos/{device_id}/settlement{(string.IsNullOrWhiteSpace(merchant_id) ? "" : $"/{merchant_id}")}", null).GetAwaiter().GetResult();

						result = response.IsSuccessStatusCode;
						if (!result)
						{
							Log.Error($"Error > {response.StatusCode} - {response.ReasonPhrase}");
						}
					}
					catch (ArgumentNullException e)
					{
						Log.Fatal($"ArgumentNullException > {e.Message}");
					}
					catch (InvalidOperationException e)
					{
						Log.Fatal($"InvalidOperationException > {e.Message}");
					}
					catch (HttpRequestException e)
					{
						Log.Fatal($"HttpRequestException > {e.Message}");
					}
				}
			}
			return result;
		}

        #endregion

        #region Вкладка "Звіти"

        /// <summary>
        /// Lists every file under pathReports/deviceId/yyyyMMdd, subfolders included. With no
        /// terminal selected the device segment is empty, which Path.Combine skips, so the search
        /// runs in pathReports/yyyyMMdd. A missing folder leaves the list empty and still returns
        /// true.
        /// </summary>
        public bool ReloadReports()
        {
			bool result = false;
            
            try
            {
                string device_id = (string)SelectedPOSTerminal?.value;
                string reportPath = Path.Combine((string)App.settings.Consts[TypeConst.pathReports], device_id ?? "", SelectedDateReports.ToString("yyyyMMdd"));

                // The list is cleared before the folder is checked, so a missing folder leaves
                // nothing from the previous terminal or date.
                POSFileReports.Clear();
                DirectoryInfo directoryInfo = new DirectoryInfo(reportPath);
                if (directoryInfo.Exists)
                {
                    foreach (var file in directoryInfo.GetFiles("*", SearchOption.AllDirectories))
                    {
                        POSFileReports.Add(new ItemData() { value = file.FullName, description = file.Name });
                    }
                }
                result = true;
            }
            finally
            {
                // There is no catch, so an exception propagates to the caller, but the preview is
                // still updated first: it shows the first file, or is cleared when none were
                // found.
                PreviewReportData(POSFileReports.Count > 0 ? (string)POSFileReports[0].value : null);
			}
 			return result;
        }

        /// <summary>
        /// Returns true both when the file was read and when it does not exist (including a null
        /// name), in which case the preview becomes empty. A read that throws returns false and
        /// also empties the preview, because the finally block writes whatever text was gathered.
        /// </summary>
        public bool PreviewReportData(string fileName)
        {
            bool result = false;
            string reportText = string.Empty;
			try
			{
				reportText = File.Exists(fileName) ? File.ReadAllText(fileName) : string.Empty;
				result = true;
			}
			catch (ArgumentException e)
			{
				Log.Fatal(e.Message ?? "");
			}
			catch (DirectoryNotFoundException e)
			{
				Log.Fatal(e.Message ?? "");
			}
			catch (IOException e)
			{
				Log.Fatal(e.Message ?? "");
			}
			catch (UnauthorizedAccessException e)
			{
				Log.Fatal(e.Message ?? "");
			}
			catch (NotSupportedException e)
			{
				Log.Fatal(e.Message ?? "");
			}
			catch (System.Security.SecurityException e)
			{
				Log.Fatal(e.Message ?? "");
			}
			catch (Exception ex)
			{
				Console.WriteLine("An exception occurred: " + ex.Message);
			}
			finally
			{
				PreviewReport = reportText;
			}

            return result;
		}

		/// <summary>
		/// Sends DELETE /api/devices/{id} and, only if that succeeds, POST /api/pos/saveconfig. The
		/// first step accepts any success status, but the second requires exactly 200 OK. If the
		/// delete succeeds and the save fails, the method returns false after the device is already
		/// gone from the server. It does not change POSTerminalsData; the list changes only on the
		/// next load.
		/// </summary>
		public bool DeleteTerminal(string id)
		{
			if (string.IsNullOrEmpty(id)) return false;

			bool result = IsServerRunning(Server_IP, (int)_Server_Port);
			if (result)
			{
				using (HttpClient client = new HttpClient())
				{

					try
					{
						HttpResponseMessage response = client.DeleteAsync($"http://{Server_IP}:{Server_Port}/api/devices/{id}").GetAwaiter().GetResult();

						result = response.IsSuccessStatusCode;
						if (result)
						{
							response = client.PostAsync($"http://{Server_IP}:{Server_Port}/api/pos/saveconfig", null).GetAwaiter().GetResult();
							result = (response.StatusCode == HttpStatusCode.OK);
							if (result) 
							{
								Log.Information($"Deleted terminal {id}");
							}
						}
						else
						{
							Log.Error($"Error > {response.StatusCode} - {response.ReasonPhrase}");
						}
					}
					catch (ArgumentNullException e)
					{
						Log.Fatal($"ArgumentNullException > {e.Message}");
					}
					catch (InvalidOperationException e)
					{
						Log.Fatal($"InvalidOperationException > {e.Message}");
					}
					catch (HttpRequestException e)
					{
						Log.Fatal($"HttpRequestException > {e.Message}");
					}
				}
			}
			return result;
		}

		#endregion

	}
}
