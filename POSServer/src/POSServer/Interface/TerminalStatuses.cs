using System.ComponentModel;
using System.Linq;

namespace POSServer.Interface
{
    /// <summary>
    /// Код результата выполнения запроса
    /// </summary>
    public enum TerminalStatuses
    {
        /// <summary>
        /// Код отсутствует.
        /// </summary>
        [Description("None")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутній код виконання операції. Зверніться в службу підтримки Tillora." })]
        None = 0,

        /// <summary>
        /// Операция успешно выполнена.
        /// </summary>
        [Description("Success")]
        [DescriptionAdditional(new string[] { "[ua]=Операція виконана успішно." })]
        Success = 1,

        /// <summary>
        /// Передано неправильный идентификатор терминала.
        /// </summary>
        [Description("Device ID not found")]
        [DescriptionAdditional(new string[] { "[ua]=Вказано помилковий ідентифікатор терміналу. Перевірте налаштування фронт-системи і вкажіть вірний ідентифікатор терміналу, який зареєстрований в PayLink." })]
        DeviceIdNotFound = 100,

        /// <summary>
        /// Общая ошибка ввода/вывода.
        /// </summary>
        [Description("Input/Output exception")]
        [DescriptionAdditional(new string[] { "[ua]=Загальна помилка вводу-виводу." })]
        IOException = 1000,
        /// <summary>
        /// Ошибка ввода/вывода. Потеря связи с  устройством.
        /// </summary>
        [Description("Input/Output exception")]
        [DescriptionAdditional(new string[] { "[ua]=Помилка вводу-виводу. Перевірте, чи не втрачений зв'язок з пристроєм." })]
        IOExceptionTerminal = 1001,
        /// <summary>
        /// Ошибка подключения к сетевому терминалу.
        /// </summary>
        [Description("Host unreachable")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка підключення до мережевого терміналу. Перевірте його IP-адресу та доступність в мережі." })]
        HostUnreachable = 1002,

        /// <summary>
        /// Полученно пустое значение данных.
        /// </summary>
        [Description("Value is null")]
        [DescriptionAdditional(new string[] { "[ua]=Отримано пусте значення даних." })]
        ValueIsNullOrEmpty = 9000,
        /// <summary>
        /// Драйвер не зарегистрирован.
        /// </summary>
        [Description("Driver not registered")]
        [DescriptionAdditional(new string[] { "[ua]=Драйвер не зареєстрований. Потрібно зареєструвати драйвер для роботи з терміналом." })]
        DriverNotRegistered = 9001,
        /// <summary>
        /// Отсутствует конфигурация терминала.
        /// </summary>
        [Description("Device config not found")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутні налаштування підключення до терміналу. Перевірте, чи вірно передається ідентифікатор терміналу." })]
        DeviceConfigNotFound = 9002,
        /// <summary>
        /// Конфигурация не сохранена.
        /// </summary>
        [Description("Device configuration is not saved")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка при збережені налаштуаань підключення до терміналу. Спробуйте повторити спробу." })]
        DeviceConfigurationIsNotSaved = 9003,
        /// <summary>
        /// Неподдерживаемый банк.
        /// </summary>
        [Description("The bank is not supported")]
        [DescriptionAdditional(new string[] { "[ua]=Передано помилкове значення банку. Перевірте параметри запиту." })]
        BankIsNotSupported = 9004,
        /// <summary>
        /// Неподдерживаемый POS-терминал.
        /// </summary>
        [Description("POS terminal is not supported")]
        [DescriptionAdditional(new string[] { "[ua]=Передано помилкове значення моделі терміналу. Перевірте параметри запиту." })]
        POSTerminalIsNotSupported = 9005,
        /// <summary>
        /// Метод недоступен.
        /// </summary>
        [Description("The method is not supported")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла спроба виклику команди, яка не підтримується. Перевірте назву команди, яку відправляєте на сервер." })]
        MethodIsNotSupported = 9006,
        /// <summary>
        /// POS-терминал не подключен.
        /// </summary>
        [Description("The POS terminal is not connected")]
        [DescriptionAdditional(new string[] { "[ua]=Платіжний термінал не під'єднаний. Перевірте з'єднання з терміналом." })]
        POSTerminalNotConnected = 9007,
        /// <summary>
        /// Описание ошибки выполнения операции на POS-терминале.
        /// </summary>
        [Description("Command execution description")]
        [DescriptionAdditional(new string[] { "[ua]=Помилка виконання операції на терміналі." })]
        CommandExecutionError = 9008,

        /// <summary>
        /// Устройство занято
        /// </summary>
        [Description("Device is busy")]
        [DescriptionAdditional(new string[] { "[ua]=Пристрій вже зайнятий виконанням команди. Потрібно зачекати декілька секунд та повторити спробу." })]
        DeviceBusy = 9009,

        /// <summary>
        /// Модуль работы с устройством работает некорректно
        /// </summary>
        [Description("Device manager is not initialized")]
        [DescriptionAdditional(new string[] { "[ua]=Не вдалося ініціалізувати модуль роботи з терміналом. Зверніться в службу підтримки Tillora." })]
        DeviceManagerIsNotInitialized = 9010,

        /// <summary>
        /// Драйвер не установлен
        /// </summary>
        [Description("Driver not installed")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка під час встановлення драйвера. Перевірте дозволи користувача на встановлення драйверів." })]
        DriverNotInstalled = 9011,

        /// <summary>
        /// Устройство не найдено
        /// </summary>
        [Description("Device not found")]
        [DescriptionAdditional(new string[] { "[ua]=Пристрій не знайдено. Перевірте підключення пристрою до ПК чи локальної мережі." })]
        DeviceNotFound = 9012,

        /// <summary>
        /// Устройство отклонило соединение
        /// </summary>
        [Description("Connection refused")]
        [DescriptionAdditional(new string[] { "[ua]=Пристрій відхилив з'єднання. Перевірте параметри підключення до терміналу. В разі потреби зверніться до служби підтримки банку для перевірки налаштувань терміналу в режимі роботи з касою." })]
        ConnectionRefused = 9013,

        /// <summary>
        /// Не удалось подключиться к устройству
        /// </summary>
        [Description("Host not found")]
        [DescriptionAdditional(new string[] { "[ua]=Не вдалося під'єднатися до терміналу. Перевірте параметри підключення до терміналу." })]
        HostNotFound = 9014,

        /// <summary>
        /// Сеть или хост недоступен
        /// </summary>
        [Description("Network unreachable")]
        [DescriptionAdditional(new string[] { "[ua]=Не можливо досягти мережі або хоста. Перевірте доступність терміналу в мережі." })]
        NetworkUnreachable = 9015,

        /// <summary>
        /// Устройство не ответило вовремя
        /// </summary>
        [Description("Timed out")]
        [DescriptionAdditional(new string[] { "[ua]=Вичерпано час очікування відповіді від терміналу. Перевірте параметри підключення до терміналу та сам термінал." })]
        TimedOut = 9016,

        /// <summary>
        /// Ошибка при попытке открытия COM порта
        /// </summary>
        [Description("Error opening COM port")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка підключення до терміналу через USB/COM з'єднання. Перевірте нралаштування порту в операційній системі." })]
        ErrorOpenComPort = 9017,

        [Description("Need to open COM port")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка при спробі відкриття COM порту." })]
        NeedOpenComPort = 9018,
        /// <summary>
        /// ComExConst.ERROR_ACCESS_DENIED - Нет доступа к COM-порту
        /// </summary>
        [Description("Unauthorized access")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутній доступ до COM-порта. Перевірте, чи порт не зайнятий іншою програмою." })]
        UnauthorizedAccess = 9019,

        /// <summary>
        /// ComExConst.ERROR_INVALID_PARAMETER - Ошибка ввода-вывода.Ошибочные параметры.
        /// </summary>
        [Description("Input/Output description")]
        [DescriptionAdditional(new string[] { "[ua]=Помилка вводу-виводу при роботі з COM-портом. Перевірте кабель, яким термінал під'єднаний до ПК." })]
        InputOutputError = 9020,

        /// <summary>
        /// ComExConst.ERROR_INVALID_PARAMETER - Неправильно указанные параметры порта
        /// </summary>
        [Description("Argument description")]
        [DescriptionAdditional(new string[] { "[ua]=Неправильно вказані параметри COM-порту." })]
        ArgumentError = 9021,

        /// <summary>
        /// Протокол не поддерживается устройством
        /// </summary>
        [Description("The protocol is not supported")]
        [DescriptionAdditional(new string[] { "[ua]=Термінал не підтримує поточний тип протоколу. Потрібно звернутися в банк." })]
        ProtocolIsNotSupported = 9022,

        /// <summary>
        /// Неизвестный код результата
        /// </summary>
        [Description("The result code is unknown")]
        [DescriptionAdditional(new string[] { "[ua]=Термінал повернув невідомий раніше код відповіді. Зверніться в службу підтримки Tillora." })]
        ResultCodeIsUnknown = 9023,
        
        /// <summary>
        /// Общая ошибка.
        /// </summary>
        [Description("Error")]
        [DescriptionAdditional(new string[] { "[ua]=Загальна помилка. Зверніться в службу підтримки Tillora." })]
        Error = 9024,
        
        /// <summary>
        /// Код результата операции - Break, операция была отменена POS-терминалом.
        /// </summary>
        [Description("Break")]
        [DescriptionAdditional(new string[] { "[ua]=Операція була перервана платіжним терміналом. Потрібно звернутися до підтримки банку." })]
        Break = 9025,
        
        /// <summary>
        /// Код результата операции - Decline, отказ POS-терминала или процессингового центра.
        /// </summary>
        [Description("Decline")]
        [DescriptionAdditional(new string[] { "[ua]=Операція була відхилена платіжним терміналом або процесинговим центром. Потрібно звернутися до підтримки банку." })]
        Decline = 9026,
        
        /// <summary>
        /// Код результата операции - Message, отображено статусное сообщение на терминале.
        /// </summary>
        [Description("Message")]
        [DescriptionAdditional(new string[] { "[ua]=Відображено статусне повідомлення на терміналі." })]
        Message = 9027,
        
        /// <summary>
        /// Код результата операции - KeepAlive, POS-терминал продолжает выполнять запрос кассы.
        /// </summary>
        [Description("Keep alive")]
        [DescriptionAdditional(new string[] { "[ua]=Платіжний термінал продовжує виконувати запит каси. Потрібно зачекати завершення попередньої операції." })]
        KeepAlive = 9028,
        
        /// <summary>
        /// На терминал было передано неверное поле MAC.
        /// </summary>
        [Description("Wrong MAC")]
        [DescriptionAdditional(new string[] { "[ua]=На термінал було передано невірне поле MAC. Зверніться до служби підтримки Tillora." })]
        WrongMAC = 9029,

        /// <summary>
        /// Статусный код недоступен.
        /// </summary>
        [Description("TerminalStatuses code is not available")]
        [DescriptionAdditional(new string[] { "[ua]=Недоступний код статусу. Зверніться до служби підтримки Tillora." })]
        StatusCodeIsNotAvailable = 9030,
        
        /// <summary>
        /// Карта была прочитана.
        /// </summary>
        [Description("Card was read")]
        [DescriptionAdditional(new string[] { "[ua]=Картка була прочитана." })]
        CardWasRead = 9031,
        
        /// <summary>
        /// Использована чип-карта.
        /// </summary>
        [Description("Used a chip card")]
        [DescriptionAdditional(new string[] { "[ua]=Використано чіп-картку." })]
        UsedChipCard = 9032,
        
        /// <summary>
        /// Идет авторизация.
        /// </summary>
        [Description("Authorization in progress")]
        [DescriptionAdditional(new string[] { "[ua]=Триває авторизація." })]
        AuthorizationInProgress = 9033,
        
        /// <summary>
        /// Терминал ждет действия кассира.
        /// </summary>
        [Description("Waiting for cashier action")]
        [DescriptionAdditional(new string[] { "[ua]=Термінал очікує дії касира." })]
        WaitingForCashierAction = 9034,
        
        /// <summary>
        /// Печать квитанции.
        /// </summary>
        [Description("Printing receipt")]
        [DescriptionAdditional(new string[] { "[ua]=Виконується друк квитанції." })]
        PrintingReceipt = 9035,
        
        /// <summary>
        /// Необходимо ввести PIN-код.
        /// </summary>
        [Description("Pin entry is needed")]
        [DescriptionAdditional(new string[] { "[ua]=Необхідно ввести ПІН-код." })]
        PinEntryIsNeeded = 9036,
        
        /// <summary>
        /// Карта была удалена.
        /// </summary>
        [Description("Card was removed")]
        [DescriptionAdditional(new string[] { "[ua]=Картку видалено з терміналу." })]
        CardWasRemoved = 9037,
        
        /// <summary>
        /// Мультидопомога EMV.
        /// </summary>
        [Description("EMV multi aid’s")]
        [DescriptionAdditional(new string[] { "[ua]=Мультидопомога EMV." })]
        EMVMultiAids = 9038,
        
        /// <summary>
        /// Терминал ждет карту.
        /// </summary>
        [Description("Waiting for card")]
        [DescriptionAdditional(new string[] { "[ua]=Термінал очікує картку." })]
        WaitingForCard = 9039,
        
        /// <summary>
        /// На терминале запущен процесс.
        /// </summary>
        [Description("In progress")]
        [DescriptionAdditional(new string[] { "[ua]=На терміналі запущений процес." })]
        InProgress = 9040,
        
        /// <summary>
        /// Операция выполнена успешно.
        /// </summary>
        [Description("Correct transaction")]
        [DescriptionAdditional(new string[] { "[ua]=Операція на терміналі виконана успішно." })]
        CorrectTransaction = 9041,
        
        /// <summary>
        /// Pin Input wait key.
        /// </summary>
        [Description("Pin input wait key")]
        [DescriptionAdditional(new string[] { "[ua]=Клавіша очікування введення ПІН-коду." })]
        PinInputWaitKey = 9042,
        
        /// <summary>
        /// Нажатие на клавишу ввода Backspace.
        /// </summary>
        [Description("Pin input backspace pressed")]
        [DescriptionAdditional(new string[] { "[ua]=Натиснуто введення Backspace." })]
        PinInputBackspacePressed = 9043,
        
        /// <summary>
        /// Нажатие клавиши ввода Pin.
        /// </summary>
        [Description("Pin input key pressed")]
        [DescriptionAdditional(new string[] { "[ua]=Натиснута клавіша введення Pin." })]
        PinInputKeyPressed = 9044,
        
        /// <summary>
        /// Терминал в режиме ожидания.
        /// </summary>
        [Description("The terminal is in standby mode")]
        [DescriptionAdditional(new string[] { "[ua]=Термінал знаходиться в режимі очікування." })]
        StandbyMode = 9045,
        
        /// <summary>
        /// Идет связь с банком.
        /// </summary>
        [Description("Communication with the bank")]
        [DescriptionAdditional(new string[] { "[ua]=Виконується зв’язок з банком." })]
        CommunicationWithBank = 9046,
        
        /// <summary>
        /// Терминал требует вытянуть карту из картоприемника.
        /// </summary>
        [Description("The terminal requires you to pull out the card from the card slot")]
        [DescriptionAdditional(new string[] { "[ua]=Термінал вимагає витягнути картку з картоприймача." })]
        RequiresOutCardFromCardSlot = 9047,

        /// <summary>
        /// Состояние ещё не определено.
        /// </summary>
        [Description("Unknown")]
        [DescriptionAdditional(new string[] { "[ua]=Стан ще не визначено." })]
        Unknown = 9048,

        /// <summary>
        /// Устройство найдено и готово к проверке связи.
        /// </summary>
        [Description("Device found")]
        [DescriptionAdditional(new string[] { "[ua]=Пристрій знайдено. Перевірте зв'язок з ним." })]
        DeviceFound = 9049,

        /// <summary>
        /// Транзакция была прервана пользователем.
        /// </summary>
        [Description("Transaction canceled by user")]
        [DescriptionAdditional(new string[] { "[ua]=Операція була перервана користувачем." })]
        TransactionCanceledByUser = 9201,
        
        /// <summary>
        /// EMV Decline.
        /// </summary>
        [Description("EMV Decline")]
        EMVDecline = 9202,
        
        /// <summary>
        /// Лог транзакций на терминале нужно закрыть.
        /// </summary>
        [Description("Transaction log is full. Need close batch")]
        [DescriptionAdditional(new string[] { "[ua]=Переповнений журнал операцій на терміналі. Потрібно закрити банківську зміну на терміналі." })]
        TransactionLogIsFull = 9203,
        
        /// <summary>
        /// Отсутствует связь с POS-терминалом.
        /// </summary>
        [Description("No connection with host")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутній зв'язок з платіжним терміналом. Перевірте доступність терміналу в локальній мережі та відповідного банківського ПЗ на ньому." })]
        NoConnectionWithHost = 9204,
       
        /// <summary>
        /// Отсутствует бумага на терминале.
        /// </summary>
        [Description("No paper in printer")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутній папір в терміналі. Зверніться до служби підтримки банку." })]
        NoPaperInPrinter = 9205,
       
        /// <summary>
        /// Ошибка ключей шифрования.
        /// </summary>
        [Description("Error Crypto keys")]
        [DescriptionAdditional(new string[] { "[ua]=Помилка ключів шифрування. Зверніться до служби підтримки банку." })]
        ErrorCryptoKeys = 9206,

        /// <summary>
        /// Не подключен считыватель карт.
        /// </summary>
        [Description("Card reader is not connected")]
        [DescriptionAdditional(new string[] { "[ua]=Не під'єднаний зчитувач карт. Перевірте, чи під'єднаний зчитувач карт до терміналу. В разі потреби зверніться в службу підтримки банку." })]
        CardReaderIsNotConnected = 9207,
        
        /// <summary>
        /// Операция уже была выполнена ранее.
        /// </summary>
        [Description("Transaction is already complete")]
        [DescriptionAdditional(new string[] { "[ua]=Операція на терміналі вже була раніше виконана." })]
        TransactionIsAlreadyComplete = 9208,

        /// <summary>
        /// Ошибка контрольной суммы.
        /// </summary>
        [Description("Checksum description")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка контрольної суми. Зверніться в службу підтримки Tillora." })]
        ChecksumError = 9300,
        
        /// <summary>
        /// Неправильный формат json.
        /// </summary>
        [Description("Json message format description")]
        [DescriptionAdditional(new string[] { "[ua]=Було отримано невірний формат JSON повідомлення. Зверніться в службу підтримки Tillora." })]
        JsonFormatError = 9301,
        
        /// <summary>
        /// Не хватает обязательного поля в запросе на терминал.
        /// </summary>
        [Description("Required fields are missing")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутні обов’язкові поля в запиті до терміналу. Зверніться в службу підтримки Tillora." })]
        RequiredFieldsAreMissing = 9302,
        
        /// <summary>
        /// Не найден мерчант с указанным Merchant ID.
        /// </summary>
        [Description("Merchant Id is not found")]
        [DescriptionAdditional(new string[] { "[ua]=Не знайдено торговця з вказаним Merchant ID. Перевірте в параметрах підключення до терміналу значення Merchant ID. В разі потреби зверніться до служби підтримки банку." })]
        MerchantIdIsNotFound = 9303,
        
        /// <summary>
        /// Прерывание запрещено.
        /// </summary>
        [Description("Interrupt prohibited")]
        [DescriptionAdditional(new string[] { "[ua]=Переривання операції заборонене. Очікуйте її завершення." })]
        InterruptProhibited = 9304,
        
        /// <summary>
        /// Ошибка верификации PIN.
        /// </summary>
        [Description("Verification description")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка верифікації (ПІН-код, підпису). Перевірте ПІН-код. В разі потреби зверніться в службу підтримки банку." })]
        VerificationErrorPIN = 9305,
        
        /// <summary>
        /// Ошибка по ключам.
        /// </summary>
        [Description("Key description")]
        [DescriptionAdditional(new string[] { "[ua]=На терміналі відсутні ключі. Зверніться до служби підтримки банку." })]
        KeyError = 9306,
        
        /// <summary>
        /// Нужно провести Z отчет.
        /// </summary>
        [Description("Need Z report")]
        [DescriptionAdditional(new string[] { "[ua]=Потрібно виконати звірку з процесинговим центром банку. Виконайте закриття банківської зміни." })]
        NeedZReport = 9307,
        
        /// <summary>
        /// Ошибка по карте.
        /// </summary>
        [Description("Card description")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка зчитування карти. Перевірте картку на ушкодження та спробуйте повторити операцію." })]
        CardError = 9308,

        /// <summary>
        /// Обратитесь в банк-эмитент.
        /// </summary>
        [Description("Contact the issuing bank")]
        [DescriptionAdditional(new string[] { "[ua]=Потрібно звернутися до банку-емітента." })]
        ContactIssuingBank = 9400,
        
        /// <summary>
        /// Необходимо выполнить авторизацию по телефону.
        /// </summary>
        [Description("Needs telephone authorisation")]
        [DescriptionAdditional(new string[] { "[ua]=Потрібно виконати авторизацію по телефону." })]
        NeedsTelephoneAuthorisation = 9401,
        
        /// <summary>
        /// Ошибка формата.
        /// </summary>
        [Description("Format description")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка формату." })]
        FormatError = 9402,
        
        /// <summary>
        /// Удержать карту.
        /// </summary>
        [Description("Retain card")]
        [DescriptionAdditional(new string[] { "[ua]=Потрібно утримати карту. Зверніться до служби підтримки банку без інформування покупця." })]
        RetainCard = 9403,
        
        /// <summary>
        /// Авторизация отклонена.
        /// </summary>
        [Description("Authorisation declined")]
        [DescriptionAdditional(new string[] { "[ua]=Авторизація відхилена. Повторіть спробу. В разі потреби зверніться в службу підтримки банку." })]
        AuthorisationDeclined = 9404,
        
        /// <summary>
        /// Выполняется обслуживанняам с идентификацией.
        /// </summary>
        [Description("Service with identification")]
        [DescriptionAdditional(new string[] { "[ua]=Виконується ослуговувамння з ідентифікацією." })]
        ServiceWithIdentification = 9405,
        
        /// <summary>
        /// Недействительная транзакция.
        /// </summary>
        [Description("Invalid transaction")]
        [DescriptionAdditional(new string[] { "[ua]=Недійсна транзакція." })]
        InvalidTransaction = 9406,
        
        /// <summary>
        /// Неправильно введена сумма.
        /// </summary>
        [Description("The amount was entered incorrectly")]
        [DescriptionAdditional(new string[] { "[ua]=Було неправильно введено суму. Потрібно повторити спробу з вказанням вірної суми." })]
        EnteredIncorrectlyAmount = 9407,
        
        /// <summary>
        /// Недействительная карта.
        /// </summary>
        [Description("Invalid Card")]
        [DescriptionAdditional(new string[] { "[ua]=Використана недійсна картка." })]
        InvalidCard = 9408,
        
        /// <summary>
        /// Такого эмитента нет.
        /// </summary>
        [Description("There is no such issuer")]
        [DescriptionAdditional(new string[] { "[ua]=Немає такого емітента." })]
        NoSuchIssuer = 9409,
        
        /// <summary>
        /// Отказ клиента.
        /// </summary>
        [Description("Refusal of the client")]
        [DescriptionAdditional(new string[] { "[ua]=Відмова клієнта." })]
        RefusalOfClient = 9410,
        
        /// <summary>
        /// Ошибка проверки.
        /// </summary>
        [Description("Verification fault")]
        [DescriptionAdditional(new string[] { "[ua]=Виникла помилка перевірки." })]
        VerificationFault = 9411,
        
        /// <summary>
        /// Отсутствие действий (не совпадают данные).
        /// </summary>
        [Description("No action (data does not match)")]
        [DescriptionAdditional(new string[] { "[ua]=Відсутність дій (не збігаються дані)." })]
        NoAction = 9412,
        
        /// <summary>
        /// Неверный формат.
        /// </summary>
        [Description("Incorrect format")]
        [DescriptionAdditional(new string[] { "[ua]=Невірний формат." })]
        IncorrectFormat = 9413,
        
        /// <summary>
        /// Операцию частично завершено.
        /// </summary>
        [Description("Partially completed")]
        [DescriptionAdditional(new string[] { "[ua]=Операцію частково завершено." })]
        PartiallyCompleted = 9414,
        
        /// <summary>
        /// Закончился срок карты.
        /// </summary>
        [Description("Card expired")]
        [DescriptionAdditional(new string[] { "[ua]=Закінчився строк дії платіжного засобу." })]
        CardExpired = 9415,
        
        /// <summary>
        /// Позвоните в банк-эмитент.
        /// </summary>
        [Description("Call the issuing bank")]
        [DescriptionAdditional(new string[] { "[ua]=Потрібно зателефонувати до банку-емітента." })]
        CallIssuingBank = 9416,
        
        /// <summary>
        /// Не осталось попыток ввода PIN.
        /// </summary>
        [Description("There are no more attempts to enter the PIN code")]
        [DescriptionAdditional(new string[] { "[ua]=Не залишилося спроб введення ПІН-коду." })]
        NoMoreAttemptsEnterPINCode = 9417,
        
        /// <summary>
        /// Удержать карту(потеряна), изъять.
        /// </summary>
        [Description("Remove payment method (lost)")]
        [DescriptionAdditional(new string[] { "[ua]=Загублена карта. Потрібно вилучити платіжний засіб." })]
        RemovePaymentMethodLost = 9418,
        
        /// <summary>
        /// Удержать карту(украдена), изъять.
        /// </summary>
        [Description("Stolen Card, pick up")]
        [DescriptionAdditional(new string[] { "[ua]=Викрадена карта. Потрібно вилучити платіжний засіб." })]
        StolenCard = 9419,
        
        /// <summary>
        /// На счету недостаточно средств.
        /// </summary>
        [Description("There are insufficient funds on the account")]
        [DescriptionAdditional(new string[] { "[ua]=Недостатньо коштів на рахунку." })]
        InsufficientFundsOnAccount = 9420,
        
        /// <summary>
        /// Используется не проверяющийся счет.
        /// </summary>
        [Description("Non-verifying account")]
        [DescriptionAdditional(new string[] { "[ua]=Використовується рахунок, що не перевіряється." })]
        NonVerifyingAccount = 9421,
        
        /// <summary>
        /// Введен неправильный PIN-код.
        /// </summary>
        [Description("Incorrect PIN code")]
        [DescriptionAdditional(new string[] { "[ua]=Введено невірний ПІН-код." })]
        IncorrectPINCode = 9422,
        
        /// <summary>
        /// Транзакция по платежному средству не разрешается.
        /// </summary>
        [Description("Transaction by means of payment is not allowed")]
        [DescriptionAdditional(new string[] { "[ua]=Транзакцію за платіжним засобом не дозволено." })]
        TransactionMeansOfPaymentIsNotAllowed = 9423,
        
        /// <summary>
        /// Превышен лимит снятия средств.
        /// </summary>
        [Description("The withdrawal limit has been exceeded")]
        [DescriptionAdditional(new string[] { "[ua]=Перевищено ліміт зняття коштів." })]
        WithdrawalLimitHasBeenExceeded = 9424,
        
        /// <summary>
        /// Запрещенное платежное средство.
        /// </summary>
        [Description("Prohibited means of payment")]
        [DescriptionAdditional(new string[] { "[ua]=Заборонений платіжний засіб." })]
        ProhibitedMeansOfPayment = 9425,
        
        /// <summary>
        /// Превышен лимит операций по счету.
        /// </summary>
        [Description("The account transaction limit has been exceeded")]
        [DescriptionAdditional(new string[] { "[ua]=Перевищено ліміт операцій за рахунком." })]
        AccountTransactionLimitHasBeenExceeded = 9426,
        
        /// <summary>
        /// Обратитесь в банк-эквайер.
        /// </summary>
        [Description("Contact the acquiring bank")]
        [DescriptionAdditional(new string[] { "[ua]=Потрібно зв'язатися з банком-еквайрером." })]
        ContactAcquiringBank = 9427,
        
        /// <summary>
        /// Платежное средство изъято в банкомате.
        /// </summary>
        [Description("The means of payment was withdrawn from the ATM")]
        [DescriptionAdditional(new string[] { "[ua]=Платіжний засіб вилучено в банкоматі." })]
        MeansOfPaymentWasWithdrawnFromATM = 9428,
        
        /// <summary>
        /// Слишком поздно получен ответ.
        /// </summary>
        [Description("Answer received too late")]
        [DescriptionAdditional(new string[] { "[ua]=Занадто пізно одержано відповідь." })]
        AnswerReceivedTooLate = 9429,
        
        /// <summary>
        /// Предыдущее сообщение не найдено.
        /// </summary>
        [Description("Previous message not found")]
        [DescriptionAdditional(new string[] { "[ua]=Попереднє повідомлення не знайдено." })]
        PreviousMessageNotFound = 9430,
        
        /// <summary>
        /// Данные не совпадают с оригиналом.
        /// </summary>
        [Description("The data does not match the original")]
        [DescriptionAdditional(new string[] { "[ua]=Дані не збігаються з оригіналом." })]
        DataDoesNotMatchOriginal = 9431,
        
        /// <summary>
        /// Ошибка в шифре PIN-кода.
        /// </summary>
        [Description("Error in PIN code cipher")]
        [DescriptionAdditional(new string[] { "[ua]=Помилка в шифрі ПІН-коду." })]
        ErrorInPINCodeCipher = 9432,
        
        /// <summary>
        /// Неправильный CVV введный.
        /// </summary>
        [Description("Invalid CVV")]
        [DescriptionAdditional(new string[] { "[ua]=Введено неправильний CVV." })]
        InvalidCVV = 9433,
        
        /// <summary>
        /// Нет причины для отказа.
        /// </summary>
        [Description("No reason to refuse")]
        [DescriptionAdditional(new string[] { "[ua]=Немає причини для відмови." })]
        NoReasonToRefuse = 9434,
        
        /// <summary>
        /// Нету связи с банком-эмитентом.
        /// </summary>
        [Description("There is no connection with the issuing bank")]
        [DescriptionAdditional(new string[] { "[ua]=Немає зв'язку з банком-емітентом." })]
        NoConnectionWithIssuingBank = 9435,
        
        /// <summary>
        /// Неудачный запрос.
        /// </summary>
        [Description("Request failed")]
        [DescriptionAdditional(new string[] { "[ua]=Невдалий запит." })]
        RequestFailed = 9436,
        
        /// <summary>
        /// Дублирование передачи.
        /// </summary>
        [Description("Transmission duplication")]
        [DescriptionAdditional(new string[] { "[ua]=Дублювання передачі." })]
        TransmissionDuplication = 9437,
        
        /// <summary>
        /// Ошибка системы.
        /// </summary>
        [Description("System description")]
        [DescriptionAdditional(new string[] { "[ua]=Помилка системи." })]
        SystemError = 9499,

        /// <summary>
        /// Общая ошибка.
        /// </summary>
        [Description("Exception description")]
        [DescriptionAdditional(new string[] { "[ua]=Загальна помилка. Зверніться в службу підтримки Tillora." })]
        Exception = 9999
    }
}
