using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AltaBex.Controls;
using AltaBex.DialogWindow;
using AltaBex.Extensions;
using AltaBex.Interfaces;
using CommonClasses;
using Serilog;
using MessageBox = AltaBex.DialogWindow.MessageBox;

namespace AltaBex
{
    /// <summary>
    /// Main window: the Terminals, Reports and server settings tabs over MainWindowViewModel, and
    /// the links. It dims itself while a dialog is shown above it.
    /// </summary>
    public partial class MainWindow : Window, IDimControl
    {
        private readonly MainWindowViewModel viewModel;

        public Border Overlay => DarkOverlay;

        /// <summary>
        /// The view model reads App.settings and App.serverConfig, which App.OnStartup loads before
        /// this window is created. DataContext is set after InitializeData, whose values are
        /// written without change notifications.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            viewModel = new MainWindowViewModel();
            viewModel.InitializeData();
            viewModel.PropertyChanged += ViewModel_PropertyChanged;

            foreach (MenuItem item in viewModel.POSTerminalActionItems)
            {
                item.Click += POSTerminalAction_Click;
            }
            menuTerminalActions.ItemsSource = viewModel.POSTerminalActionItems;

            DataContext = viewModel;
            SelectMainButton(btn_POSTerminals);
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await ReloadTerminals();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            viewModel.Close();
        }

        /// <summary>
        /// The reports' file list follows the chosen terminal and day.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(MainWindowViewModel.SelectedPOSTerminal):
                case nameof(MainWindowViewModel.SelectedDateReports):
                    ReloadReports();
                    break;
            }
        }

        #region main buttons

        private void MainButton_Click(object sender, RoutedEventArgs e)
        {
            SelectMainButton(sender as CustomButton);
        }

        /// <summary>
        /// Opens the tab the button's Tag names; only that button of MainButtons stays active.
        /// </summary>
        private void SelectMainButton(CustomButton button)
        {
            if (button == null || !(FindName(button.Tag as string ?? string.Empty) is TabItem tab))
            {
                return;
            }

            tab.IsSelected = true;
            foreach (string name in viewModel.MainButtons)
            {
                if (FindName(name) is CustomButton mainButton)
                {
                    mainButton.IsActive = mainButton == button;
                }
            }
        }

        private void btn_AnyDesk_Click(object sender, RoutedEventArgs e)
        {
            App.openWebPage(App.UrlAnyDesk);
        }

        private void btn_Instruction_Click(object sender, RoutedEventArgs e)
        {
            App.openWebPage(App.UrlInstruction);
        }

        private void btn_Support_Click(object sender, RoutedEventArgs e)
        {
            App.openWebPage(App.UrlTelegramBot);
        }

        #endregion main buttons

        #region Terminals tab

        /// <summary>
        /// GET /api/devices through the view model (it waits for the server to answer and shows the
        /// count or the failure), then the Reports tab's terminal list is rebuilt from the result.
        /// </summary>
        private async Task ReloadTerminals()
        {
            loadTerminals.Visibility = Visibility.Visible;
            btnRefreshTerminals.IsEnabled = false;
            try
            {
                await viewModel.LoadPOSTerminalsAsync();
                viewModel.UpdateListPOSTerminals();
            }
            finally
            {
                loadTerminals.Visibility = Visibility.Collapsed;
                btnRefreshTerminals.IsEnabled = true;
            }
        }

        private async void btnRefreshTerminals_Click(object sender, RoutedEventArgs e)
        {
            await ReloadTerminals();
        }

        private async void btnAddTerminal_Click(object sender, RoutedEventArgs e)
        {
            await ShowDeviceParams(new DeviceParams.DeviceParams());
        }

        /// <summary>
        /// The wizard saves the terminal on the server itself; the list reloads only when it was
        /// closed by a successful save.
        /// </summary>
        private async Task ShowDeviceParams(DeviceParams.DeviceParams deviceParams)
        {
            deviceParams.Owner = this;
            this.ShowDialogAbove(deviceParams);

            if (deviceParams.SelectedButton == DialogWindow.DialogResult.OK)
            {
                await ReloadTerminals();
            }
        }

        /// <summary>
        /// The row actions of POSTerminalActionItems act on the selected terminal.
        /// </summary>
        private async void POSTerminalAction_Click(object sender, RoutedEventArgs e)
        {
            if (!(listTerminals.SelectedItem is DeviceDTO device))
            {
                return;
            }

            switch ((sender as MenuItem)?.Header as string)
            {
                case "Copy ID":
                    Clipboard.SetText(device.id ?? string.Empty);
                    break;
                case "Edit":
                    await ShowDeviceParams(new DeviceParams.DeviceParams(device));
                    break;
                case "Delete":
                    await DeleteTerminal(device);
                    break;
            }
        }

        /// <summary>
        /// After confirmation: DELETE /api/devices/{id} and saveconfig through the view model, off
        /// the UI thread, then the list reloads.
        /// </summary>
        private async Task DeleteTerminal(DeviceDTO device)
        {
            if (!ShowMessage($"Видалити термінал {device.name}?", "Видалення терміналу", null, MessageBoxButtons.OKCancel))
            {
                return;
            }

            bool success = await Task.Run(() => viewModel.DeleteTerminal(device.id));
            if (!success)
            {
                ShowMessage($"Не вдалося видалити термінал {device.name}.", (string)App._loc["Error", "Помилка"], "fail");
            }

            await ReloadTerminals();
        }

        #endregion Terminals tab

        #region Reports tab

        private async void btnXReport_Click(object sender, RoutedEventArgs e)
        {
            await RunReport(btnXReport, "X-звіт", device_id => viewModel.CreateXReport(device_id));
        }

        private async void btnZReport_Click(object sender, RoutedEventArgs e)
        {
            await RunReport(btnZReport, "Z-звіт", device_id => viewModel.CreateZReport(device_id));
        }

        /// <summary>
        /// Runs the report of the chosen terminal off the UI thread. The server writes its receipt
        /// under today's folder, so today's files are listed afterwards.
        /// </summary>
        private async Task RunReport(ButtonWithLoadingOperation button, string caption, Func<string, bool> createReport)
        {
            string device_id = viewModel.SelectedPOSTerminal?.value as string;
            if (button.RunningOperation)
            {
                return;
            }
            if (string.IsNullOrEmpty(device_id))
            {
                ShowMessage("Оберіть термінал.", caption, "fail");
                return;
            }

            bool success = false;
            button.RunningOperation = true;
            try
            {
                success = await Task.Run(() => createReport(device_id));
            }
            finally
            {
                button.RunningOperation = false;
            }

            viewModel.SelectedDateReports = DateTime.Today;
            ReloadReports();
            ShowMessage(success ? $"{caption} виконано." : $"{caption} не виконано. Перевірте підключення терміналу.", caption, success ? "success" : "fail");
        }

        /// <summary>
        /// Lists the report files of the chosen terminal and day and previews the first one.
        /// </summary>
        private void ReloadReports()
        {
            try
            {
                viewModel.ReloadReports();
            }
            catch (Exception ex)
            {
                Log.Error("Reports > " + ex.Message);
            }
        }

        private void listReportFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (listReportFiles.SelectedItem is ItemData file)
            {
                viewModel.PreviewReportData(file.value as string);
            }
        }

        #endregion Reports tab

        #region Server settings tab

        /// <summary>
        /// Values that fail their limits are not saved; the others go to server.json.
        /// </summary>
        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            if (Validation.GetHasError(tbFreqVerifyUpdate) || Validation.GetHasError(tbUpdateDay) || Validation.GetHasError(tbLimitDaysLogs))
            {
                ShowMessage("Перевірте значення налаштувань.", "Налаштування", "fail");
                return;
            }

            bool success = SaveServerConfig();
            ShowMessage(success ? "Налаштування збережено." : "Не вдалося зберегти налаштування.", "Налаштування", success ? "success" : "fail");
        }

        /// <summary>
        /// Copies the tab into App.serverConfig and writes it to server.json. The view model's
        /// numbers are always valid, since its setters keep only text that parses.
        /// </summary>
        private bool SaveServerConfig()
        {
            App.AppChannelUpdate = viewModel.SelectedChanelUpdate?.value as string ?? App.AppChannelUpdate;
            App.AppCorporateUpdate = viewModel.ChannelCorporateUpdate;
            App.CheckUpdatesFrequency = uint.Parse(viewModel.FreqVerifyUpdate);
            App.WaitUpdateDay = uint.Parse(viewModel.UpdateDay);
            App.serverConfig.limitDaysLogs = uint.Parse(viewModel.LimitDaysLogs);
            App.UpdateOnStartApplication = viewModel.UpdateOnStartApplication;
            App.StandartCloseApplication = viewModel.StandartCloseApplication;

            return App.serverConfig.Save();
        }

        #endregion Server settings tab

        /// <summary>
        /// Shows a message above this window with the success or fail image (none when image is
        /// null); true when it was closed with the first button.
        /// </summary>
        private bool ShowMessage(string text, string caption, string image, MessageBoxButtons buttons = MessageBoxButtons.OK)
        {
            Image messageImage = new Image();
            if (image != null)
            {
                messageImage.Source = new BitmapImage(new Uri($"pack://application:,,,/SelriVia;component/Resources/{image}.png"));
            }

            MessageBox messageBox = new MessageBox(
                text,
                caption,
                buttons,
                new string[] { (string)App._loc["Yes", "Так"], (string)App._loc["No", "Ні"] },
                messageImage);
            messageBox.Owner = this;
            messageBox.Width = 400;
            messageBox.Height = 200;

            return (this.ShowDialogAbove(messageBox) ?? false) && messageBox.SelectedButton == DialogWindow.DialogResult.OK;
        }
    }
}
