/*
 * Runs the single-instance startup for the app: it exits at once if another process with the same
 * name is running, builds settings from the command-line arguments, sets up logging, culture,
 * localization and server configuration, then configures the update component and may apply a
 * pending update before any window opens. Static fields share this state across the app. The
 * server-config properties pass straight through to serverConfig, so they hold ServerConfig
 * defaults until Initialize loads server.json. OnExit later runs a ready update that was not meant
 * to run at start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.IO;
using CommonClasses;
using CommonClasses.Consts;
using Serilog;
using System.Globalization;
using System.Threading;
using System.Linq;
using AltaBex.Localization;

namespace AltaBex
{
	/// <summary>
	/// Логика взаимодействия для App.xaml
	/// </summary>
	public partial class App : Application
	{
		private static string urlAnyDesk = @"https://anydesk.com/en/downloads/windows?dv=win_exe";
		public static string UrlAnyDesk { get { return urlAnyDesk; } }
		private static string urlInstruction = @"https://wiki.vendor.example/uk/app/pc/portal_acquiring";
		public static string UrlInstruction { get { return urlInstruction; } }
		private static string urlTelegramBot = @"https://t.me/vendor_support_bot";
		public static string UrlTelegramBot { get { return urlTelegramBot; } }
		private static string urlSite = @"https://vendor.example/";
		public static string UrlSite { get { return urlSite; } }
		public static ProgramSettings settings;

		public static string AppName = "SelriVia";

		public static string namePOSServer = "POSServer";

		public static bool isWin = true;

		public static bool useMono = false;

		#region Properties server config
		/// <summary>
		/// Holds default values only until Initialize replaces it with the instance loaded from
		/// server.json.
		/// </summary>
		public static ServerConfig serverConfig = new ServerConfig();

		public static string AppChannelUpdate
		{
			get { return serverConfig.channel; }
			set { serverConfig.channel = value; }
		}

		public static string AppCorporateUpdate
		{
			get { return serverConfig.channelCorporate; }
			set { serverConfig.channelCorporate = value; }
		}

		public static uint WaitUpdateDay
		{
			get { return serverConfig.wait_update_day; }
			set { serverConfig.wait_update_day = value; }
		}

		public static uint CheckUpdatesFrequency
		{
			get { return serverConfig.check_updates_frequency; }
			set { serverConfig.check_updates_frequency = value; }
		}

		public static bool UpdateOnStartApplication
		{
			get { return serverConfig.updateOnStartApplication; }
			set { serverConfig.updateOnStartApplication = value; }
		}

		public static bool StandartCloseApplication
		{
			get { return serverConfig.standartCloseApplication; }
			set { serverConfig.standartCloseApplication = value; }
		}

		#endregion

		/// <summary>
		/// Set to true only on the startup update path; OnExit and RunUpdate both read it.
		/// </summary>
		public static bool ApplyUpdateAndRestartApplication = false;

		public static Localization.Localization _loc;
		public static CommonClasses.Update UpdateApp;

		/// <summary>
		/// Reads settings.Consts throughout, so settings must be assigned before this is called.
		/// </summary>
		public static void Initialize()
		{
			var UrlLogSentry = "https://<sentry-key>@api.vendor.example/sentry/17";

			// The first logger keeps a fixed 31 days of logs because the configured limit is only
			// known once server.json is read.
			Log.Logger = CommonClasses.Logs.loggerConfiguration(Path.Combine((string)settings.Consts[TypeConst.pathLogs], "poscnt_.log"), 31, UrlLogSentry).CreateLogger();

			Log.Information((string)settings.Consts[TypeConst.strStart]);

			try
			{
				// Takes the first culture whose name matches either spelling; if none matches, the
				// thread cultures stay unchanged. Any exception is logged and startup continues.
				CultureInfo culture = CultureInfo.GetCultures(CultureTypes.AllCultures)
					.FirstOrDefault(c => c.Name.Equals("ua", StringComparison.OrdinalIgnoreCase) || c.Name.Equals("uk-UA", StringComparison.OrdinalIgnoreCase));

				if (culture != null)
				{
					if (!Thread.CurrentThread.CurrentCulture.Equals(culture))
					{
						Thread.CurrentThread.CurrentCulture = culture;
					}

					if (!Thread.CurrentThread.CurrentUICulture.Equals(culture))
					{
						Thread.CurrentThread.CurrentUICulture = culture;
					}
				}
			}
			catch (Exception fatal)
			{
				Log.Fatal(fatal.Message);
			}

			_loc = new Localization.Localization(Path.Combine((string)settings.Consts[TypeConst.pathLangs], "uk-UA.resx"));

			serverConfig = new ServerConfig(Path.Combine((string)settings.Consts[TypeConst.pathConfig], "server.json"));

			// Flushes and closes the first logger before it is replaced by one using
			// limitDaysLogs.
			Log.CloseAndFlush();

			Log.Logger = CommonClasses.Logs.loggerConfiguration(Path.Combine((string)settings.Consts[TypeConst.pathLogs], "poscnt_.log"), (int)serverConfig.limitDaysLogs, UrlLogSentry).CreateLogger();

			// The cutoff is today minus limitDaysLogs days; for example, a limit of 31 gives a
			// cutoff 31 days before today.
			CommonClasses.Logs.StartDeleteLogs((string)settings.Consts[TypeConst.pathLogs], "poscnt_*_*", DateTime.Now.Date.AddDays(-(int)serverConfig.limitDaysLogs));
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// The returned list includes this process, so a count above 1 means another instance
			// is already running.
			if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
			{
				System.Environment.Exit(0);
			}

			settings = new ProgramSettings(e.Args);

			Initialize();

			UpdateApp = new CommonClasses.Update
			{
				Server = "api.vendor.example",
				Service = "update-service",
				APIVersion = "api/v1",
				Component = "pos_srv"
			};

			UpdateApp.CurrentVersion = settings.Consts[TypeConst.appVersion]?.ToString();

			// A non-blank corporate channel takes priority over the normal channel.
			UpdateApp.Channel = string.IsNullOrWhiteSpace(AppCorporateUpdate) ? AppChannelUpdate : AppCorporateUpdate;

			UpdateApp.WaitUpdateDay = WaitUpdateDay;

			UpdateApp.PathApplication = (string)settings.Consts[TypeConst.strStart];
			UpdateApp.PathBackup = (string)settings.Consts[TypeConst.pathBackup];
			UpdateApp.PathUpdate = (string)settings.Consts[TypeConst.pathUpdate];

			UpdateApp.UpdateOnStartApplication = UpdateOnStartApplication;

			// Updating at start needs all three conditions: UpdateNow, the start-up option, and
			// isGreateVersion applied to the last loaded and current versions.
			bool NeedUpdate = UpdateApp.UpdateNow && UpdateApp.UpdateOnStartApplication && UpdateApp.isGreateVersion(UpdateApp.LastLoadedVersion, UpdateApp.CurrentVersion);

			if (NeedUpdate)
			{
				// The form stays visible only while isVersionLoaded runs on this thread.
				FormUpdate formDialog = new FormUpdate();

				formDialog.Show();

				UpdateApp.isVersionLoaded(UpdateApp.LastLoadedVersion);

				formDialog.Close();
			}

			if (NeedUpdate && UpdateApp.UpdateIsReady)
			{
				ApplyUpdateAndRestartApplication = true;

				// On this path UpdateOnStartApplication is true, so when Shutdown raises Exit,
				// OnExit skips its own RunUpdate call.
				UpdateApp.RunUpdate(ApplyUpdateAndRestartApplication);

				Current.Shutdown();
				return;
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			base.OnExit(e);

			if (UpdateApp.UpdateNow || ApplyUpdateAndRestartApplication)
			{
				// Runs only when the update was not already applied on the startup path.
				if (UpdateApp.UpdateIsReady && !UpdateApp.UpdateOnStartApplication)
				{
					UpdateApp.RunUpdate(ApplyUpdateAndRestartApplication);
				}
			}
		}

		/// <summary>
		///		Открыть ссылку в браузере
		/// </summary>
		public static bool openWebPage(string urlWebPage)
		{
			// Failures are logged at Fatal level and reported by returning false; nothing is
			// thrown to the caller.
			bool Result = false;

			try
			{
				// With UseShellExecute, the operating system opens the URL with its default
				// handler.
				Process.Start(new ProcessStartInfo(urlWebPage) { UseShellExecute = true });
				Result = true;
			}
			catch (Exception ex)
			{
				Log.Fatal("Error open Web-page " + urlWebPage + " => " + ex.Message);
			}

			return Result;
		}
	}
}
