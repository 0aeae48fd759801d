/*
 * A WPF wizard window that creates a payment terminal configuration, or edits one passed in as a
 * DeviceDTO, over numbered pages: a first page, a connection page, and a last page that needs the
 * merchant list. It builds a DeviceParamsViewModel as its DataContext and copies some view-model
 * changes back into controls by hand, while the controls' selection handlers chain defaults: a
 * bank picks the first model, a model picks the first protocol, a protocol sets a default TCP
 * port, and a connection type fills in a missing port or baud rate. The handlers added by
 * AddSelectionChangedEvents are attached only in Window_Loaded, so the constructors run that chain
 * themselves where it is wanted. Terminal search, connection test and driver installation run
 * through Task.Run with listed controls disabled, and every outcome is shown in a modal MessageBox
 * owned by this window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Extensions.Localization;
using AltaBex.DialogWindow;
using AltaBex.Interfaces;
using System.ComponentModel;
using CommonClasses.Drivers;
using System.Windows.Media;
using System.Windows.Media.Animation;
using AltaBex.Extensions;
using CommonClasses.TerminalsData;
using System.Net;
using POSServer.Interface;
using MessageBox = AltaBex.DialogWindow.MessageBox;

namespace AltaBex.DeviceParams
{
    public partial class DeviceParams : Window, IDimControl
    {
        // Поддержка модального окна
        public DialogResult SelectedButton { get; private set; }

        /// <summary>
        /// Exposes DarkOverlay for IDimControl; btnSearch_Click also shows and hides the same
        /// border directly while a terminal driver installs.
        /// </summary>
        public Border Overlay => DarkOverlay;

        /// <summary>
        /// Created once in a constructor and shared by every handler; some of its methods
        /// (SearchTerminal, TestConnect, InstallDriverProtocol, InstallDriverTerminal) are called
        /// from Task.Run, off the UI thread.
        /// </summary>
        private readonly DeviceParamsViewModel viewModel;
        /// <summary>
        /// Replaced each time InitializeRotationStoryboard finds the image, so it holds the
        /// storyboard created most recently.
        /// </summary>
        private Storyboard rotationStoryboard;

        /// <summary>
        /// Constructor for a new configuration: after the view model initializes, it runs the bank,
        /// port, model and connection-type steps itself, because the selection handlers are not
        /// attached yet and would not fill in the defaults.
        /// </summary>
        public DeviceParams()
            : base()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            viewModel = new DeviceParamsViewModel();
            // Subscribed before Initializing, so any change notifications raised during
            // initialization already reach ViewModel_PropertyChanged.
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            // Needs InitializeComponent to have run first, because the named field
            // tab_ConnectParams is only assigned there.
            viewModel.tab_ConnectParams = tab_ConnectParams;
            DataContext = viewModel;
            viewModel.Initializing();
            setLocalization();
            // Shows the page stored in currPage; SelectWizardPage ignores a page outside
            // 1..countPageWizard.
            SelectWizardPage(viewModel.currPage);
            // Bank step picks the first model; SetTCP_Port then applies the port for the protocol
            // selected at this point, before Model_SelectionChanged picks the first protocol of
            // the list.
            Bank_SelectionChanged();
            SetTCP_Port();
            Model_SelectionChanged();
            TypeConnect_SelectionChanged();
        }

        /// <summary>
        /// Constructor for editing a saved device: it leaves out the default chain so the values
        /// loaded from deviceDTO are not replaced by the first model, the first protocol or a
        /// default port, and only sets whether the search button is available.
        /// </summary>
        public DeviceParams(CommonClasses.DeviceDTO deviceDTO)
            : base()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            InitializeComponent();
            viewModel = new DeviceParamsViewModel(deviceDTO);
            viewModel.PropertyChanged += ViewModel_PropertyChanged;
            viewModel.tab_ConnectParams = tab_ConnectParams;
            DataContext = viewModel;
            viewModel.Initializing();
            setLocalization();
            SelectWizardPage(viewModel.currPage);
            ApplySearchButtonIsEnabled();
        }

        /// <summary>
        /// Добавление событий при изменении параметров, после инициализации ViewModel
        /// </summary>
        private void AddSelectionChangedEvents()
        {
            // Each call adds another subscription, so it is run once, from Window_Loaded, after
            // the constructor has set the starting values.
            Protocol.SelectionChanged += Protocol_SelectionChanged;
            Model.SelectionChanged += Model_SelectionChanged;
            Bank.SelectionChanged += Bank_SelectionChanged;
            TypeConnect.SelectionChanged += TypeConnect_SelectionChanged;
        }

        #region evens of changed params

        /// <summary>
        /// Pushes view-model changes into controls whose values are not fully carried by the
        /// bindings, such as TCP_IP.Address and the two baudrate combo boxes that share one
        /// property.
        /// </summary>
        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names not listed here are ignored and left to the XAML bindings.
            switch (e.PropertyName)
            {
                case "SelectedBank":
                    // The column for a user-typed bank name is shown, 200 wide, only when a bank
                    // is selected and its value casts to DeviceType.Other; with no bank or any
                    // other type its width is 0.
                    if (viewModel.SelectedBank == null || (CommonClasses.DeviceType)viewModel.SelectedBank.value != CommonClasses.DeviceType.Other)
                    {
                        column_UserBankName.Width = new GridLength(0);
                    }
                    else
                    {
                        column_UserBankName.Width = new GridLength(200);
                    }
                    break;
                case "SelectedTypeConnect":
                    TypeConnect.SelectedItem = viewModel.SelectedTypeConnect; // синхронизация элемента управления TypeConnect
                    break;
                case "SelectedTerminalTCPIP":
                    TCP_IP.Address = viewModel.SelectedTerminalTCPIP;
                    break;
                case "SelectedTerminalTCPPort":
                    TCP_Port.Text = viewModel.SelectedTerminalTCPPort;
                    break;
                case "SelectedPortRS232":
                    RS232_Port.SelectedItem = viewModel.SelectedPortRS232;
                    break;
                case "SelectedPortBaudrate":
                    RS232_Baudrate.SelectedItem = viewModel.SelectedPortBaudrate;
                    // The RS232 page and the Serial page each have a baud-rate list, and both
                    // mirror the single SelectedPortBaudrate.
                    Serial_Baudrate.SelectedItem = viewModel.SelectedPortBaudrate;
                    break;
                case "SelectedMerchant":
                    Merchant.SelectedItem = viewModel.SelectedMerchant;
                    break;
                case "ListProtocols":
                    // The protocol chooser is shown only when there is a choice: with 0 or 1
                    // protocols it is collapsed.
                    Protocol.Visibility = viewModel.ListProtocols.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
                    break;
            }
        }

        #endregion evens of changed params

        /// <summary>
        /// Replaces the texts set in XAML with localized ones; each lookup passes the current XAML
        /// value as the second argument to App._loc.
        /// </summary>
        private void setLocalization()
        {
            // Picks the title key from the mode: a missing or whitespace deviceConfig id means a
            // new configuration, otherwise the edit title is used.
            string deviceParamsKey = string.IsNullOrWhiteSpace(viewModel.deviceConfig?.id) ? "FormDeviceParams" : "FormDeviceParamsEdit";
            Title = $"{App._loc[deviceParamsKey, Title]}";

            ChangeElementContent(btn_Instruction, "Instruction");
            ChangeElementContent(btn_Support, "Support");
            ChangeElementContent(btnBack, "Back");
            ChangeElementContent(btnNext, "Next");
            ChangeElementContent(btnSave, "Save");

            // btnSearch.ButtonContent задается в файле *.xaml
            ChangeElementContent(btnSearch, "PortSearch");
            // Read after ChangeElementContent, so the second argument is the ButtonContent that
            // has just been localized.
            btnSearch.ButtonContentOnLoading = (string)App._loc["Search", btnSearch.ButtonContent];

            // btnTestConnect.ButtonContent задается в файле *.xaml
            ChangeElementContent(btnTestConnect, "TestConnect");
            // Same order as for btnSearch: the text shown while the test runs is looked up after
            // ButtonContent is localized.
            btnTestConnect.ButtonContentOnLoading = (string)App._loc["Connect", btnTestConnect.ButtonContent];

            ConfigName.Tag = App._loc["ConfigName", ConfigName.Tag];
            CodeRegistation.Tag = App._loc["CodeRegistation", CodeRegistation.Tag];

            // tab_Page2 - Подключение
            ChangeElementContent(TypeConnect, "TypeConnect");
            Bank.Caption = App._loc["Bank", Bank.Caption];
            UserBankName.Tag = App._loc["BankName", UserBankName.Tag];
            Model.Caption = App._loc["Model", Model.Caption];
            Protocol.Caption = App._loc["Protocol", Protocol.Caption];
            VerificationPaymentSystem.Text = App._loc["VerifyPaymentSystem", VerificationPaymentSystem.Text];

            // TCP_IP.Address задается в файле *.xaml
            TCP_IP.Caption = App._loc["IP", TCP_IP.Caption];
            TCP_IP.ErrorCaption = App._loc["IpError", TCP_IP.ErrorCaption];
            TCP_Port.Tag = App._loc["Port", TCP_Port.Tag];
            ChangeElementContent(RS232_Port, "Port");
            ChangeElementContent(RS232_Baudrate, "Baudrate");
            Serial_Port.Tag = App._loc["Port", Serial_Port.Tag];
            ChangeElementContent(Serial_Baudrate, "Baudrate");

            // tab_Page3 - Проверка
            ChangeElementContent(Merchant, "MerchantID");

            // для устройства форма Подключение c Tab для выбора Банка, Модели, Протокола
            var prefixList = App._loc["Choose", Bank.PrefixForExpandedList];
            Bank.PrefixForExpandedList = (string)prefixList;
            Model.PrefixForExpandedList = (string)prefixList;
            Protocol.PrefixForExpandedList = (string)prefixList;
        }

        /// <summary>
        /// Устанавливает значение свойства Text элемента типа <see cref="TextBlock"/> или
        /// значение свойства Content элемента типа <see cref="Button"/> или
        /// значение свойства ButtonContent элемента типа <see cref="AltaBex.Controls.ButtonWithLoadingOperation"/>
        /// </summary>
        /// <param name="_obj"></param>
        /// <param name="_key">Ключ для получения перевода</param>
        /// <returns></returns>
        private bool ChangeElementContent(object _obj, string _key)
        {
            // Returns true only when some string was actually replaced; a null object or empty key
            // returns false, and any exception is caught and the current success value returned.
            bool success = false;

            try
            {
                if (_obj == null || string.IsNullOrEmpty(_key))
                {
                    return success;
                }

                // Non-string content is searched recursively: for a Button whose Content is a
                // StackPanel holding an Image and a TextBlock, the Button branch recurses into the
                // panel, the Image matches no branch, and the TextBlock gets the text, so the call
                // returns true.
                if (_obj is TextBlock tb)
                {
                    tb.Text = App._loc[_key, tb.Text];
                    success = true;
                }
                else if (_obj is Button btn)
                {
                    if (btn.Content != null)
                    {
                        if (btn.Content is string)
                        {
                            btn.Content = App._loc[_key, btn.Content];
                            success = true;
                        }
                        else
                        {
                            return ChangeElementContent(btn.Content, _key);
                        }
                    }
                }
                else if (_obj is StackPanel sp)
                {
                    // Children are tried in order and the loop stops at the first one that accepts
                    // the text, so only one child of a panel is localized.
                    foreach (var item in sp.Children)
                    {
                        if (ChangeElementContent(item, _key))
                        {
                            success = true;
                            break;
                        }
                    }
                }
                else if (_obj is AltaBex.Controls.ButtonWithLoadingOperation bwl)
                {
                    if (bwl.ButtonContent != null)
                    {
                        if (bwl.ButtonContent is string)
                        {
                            bwl.ButtonContent = App._loc[_key, bwl.ButtonContent];
                            success = true;
                        }
                        else
                        {
                            return ChangeElementContent(bwl.ButtonContent, _key);
                        }
                    }
                }
                else if (_obj is ClassesExtension.ComboBoxCustom cb)
                {
                    if (cb.Caption != null)
                    {
                        cb.Caption = App._loc[_key, cb.Caption];
                        success = true;
                    }
                    else
                    {
                        return ChangeElementContent(cb.Caption, _key);
                    }
                }
            }
            catch (Exception)
            {
            }

            return success;
        }

        /// <summary>
        /// Инициализация вращения кнопки
        /// </summary>
        private void InitializeRotationStoryboard()
        {
            // Looks up the image in btnTestConnect's template, which exists only once the template
            // is applied, hence the calls from Loaded handlers; if the image is not found nothing
            // changes.
            Image rotatedElementTestConnect = btnTestConnect.Template.FindName("waitTestConnect", btnTestConnect) as Image;
            if (rotatedElementTestConnect != null)
            {
                rotationStoryboard = new Storyboard();
                // One full turn every 5 seconds, repeated without end and started straight away.
                DoubleAnimation rotationAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 360,
                    Duration = TimeSpan.FromSeconds(5),
                    RepeatBehavior = RepeatBehavior.Forever
                };
                // The angle belongs to the image's rotate transform, turning about its centre.
                rotatedElementTestConnect.RenderTransformOrigin = new Point(0.5, 0.5);
                // A fresh RotateTransform is installed first so the property path below has a
                // RotateTransform.Angle to animate.
                rotatedElementTestConnect.RenderTransform = new RotateTransform();
                Storyboard.SetTarget(rotationAnimation, rotatedElementTestConnect);
                Storyboard.SetTargetProperty(rotationAnimation, new PropertyPath("(UIElement.RenderTransform).(RotateTransform.Angle)"));
                rotationStoryboard.Children.Add(rotationAnimation);

                rotationStoryboard.Begin();
            }
        }

        /// <summary>
        /// Event adapter; the parameterless overload is also called directly from the constructor.
        /// </summary>
        private void Bank_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Bank_SelectionChanged();
        }

        /// <summary>
        /// Selects the first model in viewModel.listModels after a bank change; with a null or
        /// empty list the current model is kept.
        /// </summary>
        private void Bank_SelectionChanged()
        {
            if (viewModel.listModels == null || viewModel.listModels.Count == 0)
            {
                return;
            }

            // после изменения Bank регестрируем событие - SelectionChangedEvent / Model - выбираем первое значение
            viewModel.SelectedModel = viewModel.listModels?.FirstOrDefault();
            // Setting the control as well can, once the handlers are attached, fire
            // Model_SelectionChanged, which moves the chain on to the protocol.
            Model.SelectedItem = viewModel.SelectedModel;
        }

        private void Model_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Model_SelectionChanged();
        }

        /// <summary>
        /// Same step one level down: the first entry of listProtocols becomes the protocol, and a
        /// null or empty list leaves it as it is.
        /// </summary>
        private void Model_SelectionChanged()
        {
            if (viewModel.listProtocols == null || viewModel.listProtocols.Count == 0)
            {
                return;
            }

            // после изменения модели регестрируем событие - SelectionChangedEv / Protocol - выбираем первое значение
            viewModel.SelectedProtocol = viewModel.listProtocols?.FirstOrDefault();
            // Setting Protocol.SelectedItem can fire Protocol_SelectionChanged and so SetTCP_Port.
            Protocol.SelectedItem = viewModel.SelectedProtocol;
        }

        private void Protocol_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Every protocol change reapplies the default port for the new protocol, overwriting any
        /// port typed before.
        /// </summary>
        private void Protocol_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetTCP_Port();
        }

        /// <summary>
        /// Writes a default TCP port through viewModel.SelectedTerminalTCPPort according to the
        /// protocol; returns early when no protocol is selected.
        /// </summary>
        private void SetTCP_Port()
        {
            if( viewModel.SelectedProtocol == null)
            {
                return;
            }

            // Each listed protocol gets a fixed port, e.g. UPT gives "5001" and UTTP gives "3000";
            // the first case also reads SelectedBank, which must be set then, and picks "2000",
            // "2001" or "3000" by the bank's DeviceType.
            switch ((CommonClasses.ProtocolType)viewModel.SelectedProtocol?.value)
            {
                case CommonClasses.ProtocolType.Viva:
                    viewModel.SelectedTerminalTCPPort = (CommonClasses.DeviceType)viewModel.SelectedBank.value == CommonClasses.DeviceType.Anywhere ? "2000"
                        : (CommonClasses.DeviceType)viewModel.SelectedBank.value == CommonClasses.DeviceType.MonoBank ? "2001" : "3000";
                    break;

                case CommonClasses.ProtocolType.Verifone:
                    viewModel.SelectedTerminalTCPPort = "2000";
                    break;

                case CommonClasses.ProtocolType.UPT:
                    viewModel.SelectedTerminalTCPPort = "5001";
                    break;

                case CommonClasses.ProtocolType.UTTP:
                    viewModel.SelectedTerminalTCPPort = "3000";
                    break;

                case CommonClasses.ProtocolType.Pax:
                    viewModel.SelectedTerminalTCPPort = "2000";
                    break;

                default: // оставляем на выбор пользователя
                    break;
            }
        }

        private void TypeConnect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TypeConnect_SelectionChanged();
        }

        /// <summary>
        /// Fills in missing connection defaults for the chosen type and then updates the search
        /// button; it assumes SelectedTypeConnect is set, since its value is cast directly.
        /// </summary>
        private void TypeConnect_SelectionChanged()
        {
            CommonClasses.ConnectType connectType = (CommonClasses.ConnectType)viewModel.SelectedTypeConnect.value;

            switch (connectType)
            {
                case CommonClasses.ConnectType.TCP:
                    // An existing port, loaded or typed, is kept; only an empty one is filled from
                    // the protocol.
                    if (string.IsNullOrEmpty(viewModel.SelectedTerminalTCPPort))
                    {
                        SetTCP_Port();
                    }
                    break;

                case CommonClasses.ConnectType.RS232:
                    // Назначаем по умолчанию COM1,115200
                    if (viewModel.SelectedPortRS232?.value == null)
                    {
                        // Entries are matched by Equals on their value, so the runtime types must
                        // agree: ports are compared with a uint 1 here; when nothing matches,
                        // FirstOrDefault leaves the selection null.
                        viewModel.SelectedPortRS232 = viewModel.listRS232.Where(x => x.value.Equals((uint)1)).FirstOrDefault();
                    }

                    if (viewModel.SelectedPortBaudrate?.value == null)
                    {
                        // Baud-rate entries are compared with an int 115200.
                        viewModel.SelectedPortBaudrate = viewModel.listBaudrate.Where(x => x.value.Equals(115200)).FirstOrDefault();
                    }
                    break;

                case CommonClasses.ConnectType.Serial:
                    // Назначаем по умолчанию 115200
                    if (viewModel.SelectedPortBaudrate?.value == null)
                    {
                        // Serial gets only a default baud rate; its port is entered in the
                        // Serial_Port text box.
                        viewModel.SelectedPortBaudrate = viewModel.listBaudrate.Where(x => x.value.Equals(115200)).FirstOrDefault();
                    }

                    break;
            }

            ApplySearchButtonIsEnabled();
            // TCP gives the "IPSearch" label; RS232 and Serial give "PortSearch".
            var keyPortSearch = connectType == CommonClasses.ConnectType.TCP ? "IPSearch" : "PortSearch";
            btnSearch.ButtonContent = App._loc[keyPortSearch, btnSearch.ButtonContent];
        }

        /// <summary>
        /// Задает доступность кнопки btnSearch
        /// </summary>
        private void ApplySearchButtonIsEnabled()
        {
            // для Serial поиск недоступен
            CommonClasses.ConnectType connectType = (CommonClasses.ConnectType)viewModel.SelectedTypeConnect.value;
            // Search is available for every connection type except Serial.
            btnSearch.IsEnabled = connectType != CommonClasses.ConnectType.Serial;
        }

        /// <summary>
        /// Moves the wizard to pageNum when that page's checks pass. Page 1 always passes; page 2
        /// requires the protocol's driver, offering to install it; page 3 requires LoadMerchants to
        /// succeed; any other page in range passes. Being async void, callers return at the first
        /// await while an install is still running.
        /// </summary>
        private async void SelectWizardPage(int pageNum)
        { // ко всем страницам добавлять переход на предыдущую или следующую
            // Worked example: with countPageWizard 3 and currPage 3, Next asks for page 4, which
            // fails the range check and changes nothing.
            if (viewModel.countPageWizard == 0 || pageNum < 1 || pageNum > viewModel.countPageWizard)
            {
                return;
            }

            // Gets its message from InstallDriverProtocol, LoadMerchants, or the "driver must be
            // installed" text when the user declines.
            string resultOperation = string.Empty;

            switch (pageNum)
            {
                case 1:
                    viewModel.currPage = pageNum;
                    break;

                case 2:
                    // An empty or whitespace driver name means the protocol needs no driver and
                    // the page opens at once; SelectedProtocol must be set, as its value is cast.
                    Drivers drivers = new Drivers();
                    string driverName = drivers.GetDriverName((CommonClasses.ProtocolType)viewModel.SelectedProtocol.value);
                    if (string.IsNullOrWhiteSpace(driverName))
                    {
                        viewModel.currPage = pageNum;
                    }
                    else
                    {
                        object driver = drivers.CreateDriver(driverName);
                        if (driver == null)
                        {
                            // The {0} placeholder in the localized text is filled with the
                            // protocol enum value, which string.Format writes as its name.
                            string msg = $"{App._loc["msgSearchDriverProtocolNotInstalled", "The {0} protocol driver must be installed."]}";

                            msg = string.Format(msg, (CommonClasses.ProtocolType)viewModel.SelectedProtocol.value);

                            var image = new Image();
                            var messageBox = new MessageBox(
                                msg,
                                (string)App._loc["LoadDriver", "Load driver"],
                                MessageBoxButtons.OK,
                                new string[] { (string)App._loc["DownloadAndInstall", "Download and install"] },
                                image
                            );
                            messageBox.Owner = this;
                            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                            messageBox.Width = 400;
                            messageBox.Height = 200;
                            // Installs only when the dialog returns true and OK was pressed; a
                            // null result counts as declined.
                            if ((this.ShowDialogAbove(messageBox) ?? false) && messageBox.SelectedButton == DialogWindow.DialogResult.OK)
                            {
                                bool success = false;
                                // The page-1 fields and navigation buttons are disabled by name
                                // during the install so the selection cannot change while the
                                // driver for it is being installed.
                                string[] elements = { "tab_Page1", "ConfigName", "Bank", "Model", "Protocol", "Buttons" };

                                try
                                {
                                    SetElementsAvailability(elements, false);

                                    // The install runs on a worker thread; the finally re-enables
                                    // the fields even if it throws.
                                    await Task.Run(() =>
                                    {
                                        success = viewModel.InstallDriverProtocol(out resultOperation);
                                    });
                                }
                                finally
                                {
                                    SetElementsAvailability(elements, true);
                                }

                                if (success)
                                {
                                    // The driver is created again after a successful install to
                                    // confirm it can now be loaded.
                                    driver = drivers.CreateDriver(driverName);
                                }
                            }
                            else
                            {
                                resultOperation = string.Format(
                                    $"{App._loc["msgSearchDriverProtocolNotInstalled", "The {0} protocol driver must be installed."]}",
                                    (CommonClasses.ProtocolType)viewModel.SelectedProtocol.value);
                            }

                            // Still null when the user declined, the install failed, or the new
                            // driver could not be created; the error is shown and currPage keeps
                            // its old value.
                            if (driver == null)
                            {
                                // Reuses the Image object from the first dialog, now showing the
                                // fail icon.
                                image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SelriVia;component/Resources/fail.png"));
                                messageBox = MessageBox.CreateAdapted(
                                     resultOperation,
                                    (string)App._loc["LoadDriverMsgLoadDriver", "Can not load driver"]
                                   ,
                                    MessageBoxButtons.OK,
                                    new string[] { (string)App._loc["Yes", "Yes"] },
                                    image
                                   );
                                messageBox.Owner = this;
                                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                                messageBox.Width = 400;
                                messageBox.Height = 250;
                                this.ShowDialogAbove(messageBox);
                            }
                            else
                            {
                                viewModel.currPage = pageNum;
                            }
                        }
                        else
                        {
                            viewModel.currPage = pageNum;
                        }
                    }

                    break;

                case 3: // Переход на последнюю вкладку - загружаем список мерчантов, если есть
                    // Page 3 opens only if the merchant list loads; otherwise resultOperation is
                    // shown and the wizard stays where it was.
                    if (viewModel.LoadMerchants(out resultOperation))
                    {
                        viewModel.currPage = pageNum;
                    }
                    else
                    {
                        var image = new Image();

                        var messageBox = new MessageBox(
                            resultOperation,
                            (string)App._loc["TestConnect", "Test connection"]
                           ,
                            MessageBoxButtons.OK,
                            new string[] { (string)App._loc["Yes", "Yes"] },
                            image
                           );
                        messageBox.Owner = this;
                        messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                        messageBox.Width = 400;
                        messageBox.Height = 200;
                        this.ShowDialogAbove(messageBox);
                    }
                    break;

                // Pages past 3 that are still within countPageWizard open without checks.
                default:
                    viewModel.currPage = pageNum;
                    break;
            }

            // currPage differs from pageNum when a check refused the move, so the tab, buttons and
            // progress are updated only for a page actually entered.
            if (viewModel.currPage == pageNum)
            { // если страница не определяется или она не найдена, то отображаем ту же страницу
                // Tabs are found by the name pattern tab_Page1, tab_Page2 and so on; a missing tab
                // leaves the selected tab unchanged.
                TabItem tabItem = (TabItem)tab_MainSections.FindName($"tab_Page{viewModel.currPage}");
                if (tabItem != null)
                {
                    tabItem.IsSelected = true;
                }

                // Back is off on page 1 and Next is off on the last page, e.g. page 2 of 3 enables
                // both.
                btnBack.IsEnabled = viewModel.currPage > 1;
                btnNext.IsEnabled = viewModel.currPage < viewModel.countPageWizard;
                ProgressStep.Value = viewModel.currPage;
            }
        }

        #region events button of Navigation

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Relative moves; the target page is checked inside SelectWizardPage.
            SelectWizardPage(viewModel.currPage - 1);
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            SelectWizardPage(viewModel.currPage + 1);
        }

        /// <summary>
        /// Saves synchronously on the UI thread, shows the outcome, and closes the window only on
        /// success.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            string resultOperation = string.Empty;
            bool success = viewModel.SaveConfig(out resultOperation);

            var image = new Image();
            // The icon is "success.png" or "fail.png", chosen by the save result.
            image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SelriVia;component/Resources/" + (success ? "success" : "fail") + ".png"));
            var messageBox = new MessageBox(
                resultOperation,
                (string)(success ? App._loc["SaveConfig", "Save config"] : App._loc["Error", "Error"]),
                MessageBoxButtons.OK,
                new string[] { (string)App._loc["Yes", "Yes"] },
                image
               );
            messageBox.Owner = this;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.Width = 400;
            messageBox.Height = 280;
            this.ShowDialogAbove(messageBox);

            if (success)
            {
                // Setting DialogResult requires the window to have been opened with ShowDialog;
                // SelectedButton gives callers the same outcome as a DialogWindow value.
                DialogResult = true;
                SelectedButton = DialogWindow.DialogResult.OK;
                Close();
            }
            else
            {
                SelectedButton = DialogWindow.DialogResult.Cancel;
            }

            // When the button still has focus, focus is cleared both in its focus scope and from
            // the keyboard.
            if (btnSave.IsFocused)
            {
                FocusManager.SetFocusedElement(FocusManager.GetFocusScope(btnSave), null);
                Keyboard.ClearFocus();
            }
        }

        #endregion events button of Navigation

        private void btnSearch_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the spinner on the image in btnTestConnect's template, the only element
            // InitializeRotationStoryboard looks up.
            InitializeRotationStoryboard();
        }

        /// <summary>
        /// Задает значение доступности визуальных элементов формы
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="isEnabled"></param>
        private void SetElementsAvailability(string[] elements, bool isEnabled)
        {
            // Names are resolved with FindName; a missing name or one that is not a UIElement is
            // skipped without error. Disabling a panel also disables its children, as IsEnabled
            // passes down in WPF.
            foreach (var element in elements)
            {
                if (this.FindName(element) is UIElement uiElement)
                {
                    uiElement.IsEnabled = isEnabled;
                }
            }
        }

        /// <summary>
        /// Searches for the terminal on a worker thread. When the search reports a missing USB
        /// driver, it offers to install it. When a device is found, its address or port is stored
        /// and tested. Either way, the outcome is shown. RunningOperation guards against a second
        /// search while one is running.
        /// </summary>
        private async void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is AltaBex.Controls.ButtonWithLoadingOperation btn) || btn.RunningOperation)
            {
                return;
            }
            btn.RunningOperation = true;
            // Connection-type, connection parameters, the test button and the navigation buttons
            // stay disabled until the driver step below is done.
            string[] elements = { "TypeConnect", "tab_ConnectParams", "btnTestConnect", "Buttons" };
            SetElementsAvailability(elements, false);
            // Set by the driver install or by TestConnect; it stays false when the status is
            // neither case, and the message then comes from SearchTerminal.
            bool success = false;
            TerminalStatuses statusSearch = TerminalStatuses.Unknown;
            string resultOperation = string.Empty;
            object devices = null;
            try
            {
                await Task.Run(() =>
                {
                    statusSearch = viewModel.SearchTerminal(out devices, out resultOperation);
                });
            }
            finally
            {
                btn.RunningOperation = false;
            }

            if (statusSearch == TerminalStatuses.DriverNotInstalled)
            {
                // For this status devices is expected to be a list of USB device data; only its
                // first entry is used, and with no entry the texts fall back to "Unknown" and
                // "None".
                var foundDevices = devices as List<DeviceDataUSB>;
                DeviceDataUSB deviceData = foundDevices != null && foundDevices.Count > 0 ? foundDevices[0] : null; // Берем 1-е устройство

                string descriptionDevice = deviceData?.DeviceDescription ?? "Unknown";
                string portDevice = deviceData?.Port ?? "None";

                // The RS232 entry is matched by its description against the device port text, e.g.
                // a device on "COM3" selects the entry described as "COM3"; with no device "COM1"
                // is used.
                viewModel.SelectedPortRS232 = viewModel.listRS232.Where(x => x.description.Equals(deviceData?.Port ?? "COM1")).FirstOrDefault();

                var image = new Image();
                image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SelriVia;component/Resources/success.png"));
                var messageBox = MessageBox.CreateAdapted(
                   string.Format(
                        $"{App._loc["msgSearchDriverNotInstalledInstalling", "Found terminal {0} on com port {1}.\nNeed to install driver."]}",
                        descriptionDevice,
                        portDevice),
                    (string)App._loc["Search", "Search"],
                    MessageBoxButtons.OKCancel,
                    new string[] { (string)App._loc["DownloadAndInstall", "Download and install"], (string)App._loc["No", "No"] },
                     image
                   );
                messageBox.Owner = this;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Width = 450;
                messageBox.Height = 280;
                if ((this.ShowDialogAbove(messageBox) ?? false) && messageBox.SelectedButton == DialogWindow.DialogResult.OK)
                {
                    try
                    {
                        // The dark overlay and the install panel cover the window while
                        // InstallDriverTerminal runs, and the finally hides them even if the
                        // install throws.
                        DarkOverlay.Visibility = Visibility.Visible;
                        DownloadAndInstallDriver.Visibility = Visibility.Visible;
                        
                        await Task.Run(() =>
                        {
                            // если драйвер установлен, то его установка выведет только первый COM порт.
                            // если не установлен и в процессе установки получаем OK, то выбрав COM порт с драйвером, 
                            // при новом поиске получим несколько тех же устройств.
                            // проблема определения устройства использующего COM порт зависит от USB устройства 
                            // больше может появится компортов с других USB устройств.
                            success = viewModel.InstallDriverTerminal(deviceData, out resultOperation);
                        });
                    }
                    finally
                    {
                        DarkOverlay.Visibility = Visibility.Collapsed;
                        DownloadAndInstallDriver.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // A declined install leaves success false and turns resultOperation into the
                    // "driver is missing" text shown in the error box.
                    resultOperation = string.Format(
                        $"{App._loc["msgSearchDriverNotInstalledCanceled", "The device driver is missing.\nInstall the driver for terminal {0}."]}",
                        descriptionDevice);
                }
            }

            SetElementsAvailability(elements, true);

            if (statusSearch == TerminalStatuses.DeviceFound)
            {
                // The result type tells which search ran: a list of IPAddress puts the first
                // address into the TCP field, and an empty list leaves the field as it is.
                if (devices is List<IPAddress> addresses)
                {
                    // выбираем первый адрес
                    if (addresses.Count > 0)
                    {
                        viewModel.SelectedTerminalTCPIP = addresses[0].ToString();
                    }
                }
                else if (devices is CommonClasses.RS232ConnectProperties rs232)
                {
                    // A null result or port falls back to port 1, kept as uint so that Equals
                    // matches the port entries.
                    viewModel.SelectedPortRS232 = viewModel.listRS232.Where(x => x.value.Equals(rs232?.port ?? (uint)1)).FirstOrDefault();
                }

                // тестируем найденное устройство
                success = viewModel.TestConnect(out resultOperation);
            }

            var _image = new Image();
            // Both are built from the message before the dialog and are used only in the failure
            // branch.
            Dictionary<DialogResult, Action> menuActions = GetDialogActions(resultOperation);
            string[] buttonLabel = GetButtonsLabels(resultOperation); // null - используются стандартные кнопки

            if (success)
            {
                _image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SelriVia;component/Resources/success.png"));
                var messageBox = new MessageBox(
                     resultOperation,
                    (string)App._loc["Search", "Search"]
                   ,
                    MessageBoxButtons.OK,
                    new string[] { (string)App._loc["Yes", "Yes"] },
                    _image
                   );
                messageBox.Owner = this;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Width = 400;
                messageBox.Height = 280;
                this.ShowDialogAbove(messageBox);
            }
            else
            {
                _image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SelriVia;component/Resources/fail.png"));
                // On failure the dialog gets the special button labels and the action map, so the
                // "no IP found" case gets an Instruction button whose OK action opens the
                // instructions page.
                var messageBox = MessageBox.CreateAdapted(
                     resultOperation,
                    (string)App._loc["Error", "Error"]
                    ,
                    MessageBoxButtons.OK,
                    (buttonLabel == null ? new string[] { (string)App._loc["Yes", "Yes"] } : buttonLabel)
                    ,
                    _image
                    ,
                    null
                    ,
                    menuActions
                   );

                messageBox.Owner = this;
                messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                messageBox.Width = 400;
                messageBox.Height = 280;
                this.ShowDialogAbove(messageBox);
            }
        }

        /// <summary>
        /// Matches the message against the localized "msgSearchNotResultIP" text; only that message
        /// gets an OK action, and any other returns an empty map.
        /// </summary>
        private Dictionary<DialogResult, Action> GetDialogActions(string resultOperation)
        {
            Dictionary<DialogResult, Action> menuActions = new Dictionary<DialogResult, Action>();

            if (resultOperation == (string)App._loc["msgSearchNotResultIP"])
            {
                menuActions.Add(DialogWindow.DialogResult.OK, () => // ДА
                {
                    App.openWebPage(App.UrlInstruction);
                }
                );
            }

            return menuActions;
        }

        /// <summary>
        /// Uses the same match as GetDialogActions so the button label and its action stay paired;
        /// null means the caller falls back to a single "Yes" button.
        /// </summary>
        private string[] GetButtonsLabels(string resultOperation)
        {
            if (resultOperation == (string)App._loc["msgSearchNotResultIP"])
            {
                return new string[] { (string)App._loc["Instruction", "Instruction"] };
            }

            return null;
        }

        private void btnTestConnect_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the spinner on this button's own image once its template is applied.
            InitializeRotationStoryboard();
        }

        /// <summary>
        /// Runs the connection test on a worker thread, with RunningOperation guarding against a
        /// second start, and then shows the result.
        /// </summary>
        private async void btnTestConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is AltaBex.Controls.ButtonWithLoadingOperation btn) || btn.RunningOperation)
            {
                return;
            }
            btn.RunningOperation = true;
            string[] elements = { "TypeConnect", "tab_ConnectParams", "btnSearch", "Buttons" };
            SetElementsAvailability(elements, false);
            bool success = false;
            string resultOperation = string.Empty;
            try
            {
                await Task.Run(() =>
                {
                    success = viewModel.TestConnect(out resultOperation);
                });
            }
            finally
            {
                btn.RunningOperation = false;
                SetElementsAvailability(elements, true);
                CommonClasses.ConnectType connectType = (CommonClasses.ConnectType)viewModel.SelectedTypeConnect.value;
                // Re-enabling the listed names also turns btnSearch on, so its Serial rule is
                // applied again straight after.
                btnSearch.IsEnabled = connectType != CommonClasses.ConnectType.Serial;
            }

            var image = new Image();
            image.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/SelriVia;component/Resources/" + (success ? "success" : "fail") + ".png"));
            var messageBox = new MessageBox(
                 resultOperation,
                (string)(success ? App._loc["TestConnect", "Test connection"] : App._loc["Error", "Error"]),
                MessageBoxButtons.OK,
                new string[] { (string)App._loc["Yes", "Yes"] },
                image
               );
            messageBox.Owner = this;
            messageBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            messageBox.Width = 400;
            messageBox.Height = 250;
            this.ShowDialogAbove(messageBox);
        }

        /// <summary>
        /// Returns true when every character is a digit, and also for an empty string; char.IsDigit
        /// accepts any Unicode decimal digit, not only 0 to 9, e.g. "12a" gives false.
        /// </summary>
        private static bool AreAllValidNumericChars(string str)
        {
            foreach (char c in str)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }

            return true;
        }

        private void TCP_Port_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed input that is not all digits is marked handled, so it never reaches the text
            // box.
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        private void TCP_Port_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void TCP_Port_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the instruction page whose address App provides.
        /// </summary>
        private void btn_Instruction_Click(object sender, RoutedEventArgs e)
        {
            App.openWebPage(App.UrlInstruction);
        }

        /// <summary>
        /// Opens the support address provided by App.
        /// </summary>
        private void btn_Support_Click(object sender, RoutedEventArgs e)
        {
            App.openWebPage(App.UrlTelegramBot);
        }

        #region для modalPanel

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Attaches the selection handlers once the window has loaded, after the constructor
            // has set the starting values.
            AddSelectionChangedEvents();
        }

        #endregion для modalPanel

        private void CodeRegistation_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Same digits-only filter as the TCP port field, here for the registration code.
            e.Handled = !AreAllValidNumericChars(e.Text);
        }

        private void CodeRegistation_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void CodeRegistation_KeyDown(object sender, KeyEventArgs e)
        {
        }
    }
}
