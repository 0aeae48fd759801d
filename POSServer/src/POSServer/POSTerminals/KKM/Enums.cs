using System.ComponentModel;

namespace POSServer.POSTerminals.KKM
{
    /// <summary>
    /// Идентификаторы тегов для процессинга 102 KKM.dll
    /// </summary>
    internal enum TAG
    {
        /// <summary>
        /// The Description attribute on each tag holds the text key used on the wire, while the
        /// enum's own integer value is just its position in the list, starting at 0 for SessionNo.
        /// Inserting a member anywhere but the end shifts the integer of every later member, so any
        /// code that stores or compares these tags by number rather than by name or key would
        /// change meaning. The numeric keys run from "00" upward but with gaps, such as 08, 09 and
        /// 12 to 14, so the key cannot be derived from the position; for example CARD_NAME is the
        /// fifth member with integer 4 and key "04", yet FLAG is integer 8 with key "10".
        /// Two-character keys are kept zero-padded, so "00" and "0" are different keys.
        /// </summary>
        [DescriptionAttribute("00")] SessionNo,
        [DescriptionAttribute("01")] PAN, // номер карты
        [DescriptionAttribute("02")] CardHolder, // имя держателя карты
        [DescriptionAttribute("03")] OPER, // тип операции
        [DescriptionAttribute("04")] CARD_NAME, // платежная система карты
        [DescriptionAttribute("05")] AMOUNT, // запрашиваемая сумма
        [DescriptionAttribute("06")] RCODE, // код ответа
        [DescriptionAttribute("07")] ACODE, // код авторизации
        [DescriptionAttribute("10")] FLAG, // Флаги
        [DescriptionAttribute("11")] FlagAdd, // Дополнительные Флаги
        [DescriptionAttribute("15")] NEW_AMOUNT, // новая сумма при возврате
        [DescriptionAttribute("17")] CHEQUE_NO, // номер ЧЕКА a намере - номер специального ключа
        [DescriptionAttribute("18")] SessionNo_Orig,
        [DescriptionAttribute("43")] RRN, // RRN
        [DescriptionAttribute("44")] ACCNO,
        [DescriptionAttribute("49")] KKM_TermName, // Имя кассового компьютера и кассового программного обеспечения
        [DescriptionAttribute("50")] Term_Id, // Идентификатор терминала
        [DescriptionAttribute("51")] Merch_Id, // Идентификатор торговца
        [DescriptionAttribute("52")] Currency, // цифровой код валюты
        [DescriptionAttribute("53")] Currency_Name, // буквенный код валюты
        [DescriptionAttribute("54")] Sursh_Amt, // Баланас карты по результатам авторзиации 
        [DescriptionAttribute("55")] CountDown_AMT, // Доступный лимит по карте
        [DescriptionAttribute("56")] Bonus_AMT, // Баланас бонусной карты по результатам авторзиации 
        [DescriptionAttribute("57")] AUTH_AMT, // Сумма авторизации
        [DescriptionAttribute("58")] RRN_2, // Дополнительннй RRN
        [DescriptionAttribute("59")] DATE_TIME_TRANS, // Дата и время авторизации DD.MM.YYYY hh:mm:ss
        [DescriptionAttribute("60")] EXP_DATE, // Срок действия карты
        [DescriptionAttribute("61")] CHEQUE_CNT, // для свидетелства списка нужно дополнительно ставить CHEQUE = 0
        [DescriptionAttribute("62")] KKM_VER, // Версия интерфейса ККМ
        [DescriptionAttribute("63")] ККМ_INFO, // Информация по устройству
        [DescriptionAttribute("64")] TIME_WAIT_RESULT_OPER, // Время ожидания результата операции (в секундах)
        [DescriptionAttribute("65")] TERM_SERIAL_NO, // Серийный номер терминала
        [DescriptionAttribute("66")] TID_LIST, // Список TID когда в конфиге задается TID=*
        [DescriptionAttribute("67")] PMS_SERIAL_NO, // Серийный номер модуля шифрования
        [DescriptionAttribute("B2CODE")] B2CODE, // доplнительный код
        [DescriptionAttribute("BLV01")] PIN_ENTRY, // ПІН код вводилось
        [DescriptionAttribute("BLV02")] USED_CARD, //чіп карта читалася
        [DescriptionAttribute("BLV03")] SIG_CHECK, // чи була перевірка підпису
        [DescriptionAttribute("BLV04")] TERM_TOTALS, //додаткові дані по поточній банківській зміні (сума та кількість операцій),
        [DescriptionAttribute("BLV05")] APP_ID, //EMV AID
        [DescriptionAttribute("BLV06")] APP_LABEL, //EMV APP LABEL
        [DescriptionAttribute("BLV07")] APP_CRYPTOGRAM, //EMV CRYPTOGRAM
        [DescriptionAttribute("PRN1")] PRN1, // чек клиента, торговца
        [DescriptionAttribute("PRN2")] PRN2,
        [DescriptionAttribute("PRN3")] PRN3,
        [DescriptionAttribute("PRN4")] PRN4,
        [DescriptionAttribute("PRN5")] PRN5,
        [DescriptionAttribute("SRVS")] SRVS,
        //	(Pos -> CashReg) Запрос параметров для выполнения сервисной операции (см раздел 4.2).
        [DescriptionAttribute("SRVSRSP")] SRVSRSP,
        //	(CashReg -> Pos) Ответ с параметрами выполнения сервисной операции (см раздел 4.2).
        [DescriptionAttribute("RCPT:{Len}")] Receipt,
        //	(CashReg -> Pos) Бинарная копия операции Дневная сверка, контейнер и 9e36 контейнер.
        [DescriptionAttribute("MS3")] MS3,
        //	(CashReg -> Pos) Содержимое магнитной дорожки 3 в HEX формате.
        [DescriptionAttribute("CHID")] CHID,
        //	(CashReg -> Pos) Тип документа удостоверяющего личность держателя карты и его номер.
        [DescriptionAttribute("CHPC")] CHPC,
        //	(CashReg -> Pos) Переменная содержит данные от эмиттера.
        [DescriptionAttribute("AMM_APP")] AMM_APP,
        //	(CashReg -> Pos) Текстовая метка приложения (из данных EMV ICC карты).
        [DescriptionAttribute("EXT04")] TERM_TOTALS_OW,
        //	(CashReg -> Pos) Дополнительные данные по текущей банковской смене (сумма и количество операций).
        [DescriptionAttribute("DGS")] DGS, // полученные данные для идентификации пользователя
        /// <summary>
        /// Keys containing "{Len}", here and in RCPT and PRNDATA, are templates rather than literal
        /// tags: the placeholder has to be replaced with the length of the attached binary or print
        /// data before the key is written, and a reader has to match on the part before the colon,
        /// because the full key changes with every payload size.
        /// </summary>
        [DescriptionAttribute("BINDATA:{Len}")] BINDATA,
        //	(Pos -> CashReg) --- здесь идет инкапсуляция бинарных данных
        [DescriptionAttribute("IDAUTHRES")] IDAUTHRES, //результат идентификации и E2E (коды OK и FAIL)
        /// <summary>
        /// The tags from here through PRNLAST use mixed-case keys, for example "PosState",
        /// "ipayDocId" and "NBChPINreq", unlike the upper-case and numeric keys above. The PosState
        /// tag shares its name with the PosState enum below but is a separate type; the tag names
        /// the field, while the enum lists the values that field can carry.
        /// </summary>
        [DescriptionAttribute("AUTHDATA")] AUTHDATA, //код ответа системы авторизации
        [DescriptionAttribute("PosState")] PosState, //код состояния запроса
        [DescriptionAttribute("PosStateMsg")] PosStateMsg, //сообщение, которое надо вывести на экран POS
        [DescriptionAttribute("ipayDocId")] ipayDocId,
        [DescriptionAttribute("ipayStatus")] ipayStatus,
        [DescriptionAttribute("ipayResAuthCode")] ipayResAuthCode,
        [DescriptionAttribute("ipayAmount")] ipayAmount,
        [DescriptionAttribute("ipayInvoice")] ipayInvoice,
        [DescriptionAttribute("ipayPmtId")] ipayPmtId,
        [DescriptionAttribute("NBChPINreq")] NBChPINreq,
        [DescriptionAttribute("NBChPINrsp")] NBChPINrsp,
        [DescriptionAttribute("PRNDATA:{Len}")] PRNDATA,
        //	(CashReg -> Pos) Данные монохромной распечатки.
        [DescriptionAttribute("PRNLAST")] PRNLAST
        //	(Pos -> CashReg) Указатель конца передачи данных.
    }

    /// <summary>
    /// Типы данных для процессинга 102 KKM.dll
    /// </summary>
    internal enum TypeData : byte
    {
        /// <summary>
        /// These are ASCII control bytes used for framing, and the byte base type lets each one be
        /// written to the stream directly with a cast. Most carry their standard ASCII value, such
        /// as STX 0x02, ACK 0x06, CAN 0x18 and FS 0x1C, but DLE is given 0x0A here, which in ASCII
        /// is the line-feed value; the byte that is actually sent is 0x0A, whatever the name
        /// suggests. All members hold distinct values, so each byte maps back to exactly one name.
        /// </summary>
        STX = 0x02,
        EOT = 0x04,
        ACK = 0x06,
        BEL = 0x07,
        DLE = 0x0A,
        DC4 = 0x14,
        SYN = 0x16,
        ETB = 0x17,
        CAN = 0x18,
        SUB = 0x1A,
        FS = 0x1C,
        GS = 0x1D,
    }

    /// <summary>
    /// Операции для процессинга 102 KKM.dll
    /// </summary>
    internal enum OperationType
    {
        // DataMsgBankOperation
        // Запрос информации о пользователе.

        Info = 0,

        // DataMsgBankOperation
        // --- 
        // Используется для выдачи наличных средств со счета клиента.
        // 
        // Выдаваемый касиром документ – чек РРО. Номер чека в смене процессинговый.
        // При отсутствии связи с процессинговым центром PayCom.exe отображает
        // на экране информацию об отсутствии связи и выполняет операцию с фиксированной
        // комиссией. В случае, если корректно выполнить операцию с фиксированной
        // комиссией не удалось, PayCom.exe отображает на экране "Пожалуйста, выполните
        // корректировку в конце дня".

        CashWithdrawal = 1,

        // DataMsgBankOperation
        // Запрос баланса карты.

        Balance = 2,

        // DataMsgBankOperation
        // Запрос проверки введенного номера карты.

        CardCheck = 3,

        // DataMsgBankOperation

        Ping = 4,

        // DataMsgBankOperation
        // Пополнение карты 

        AccountReplenish = 5,

        // DataMsgBankOperation
        // --- 
        // Выполняет смену ПИН-кода

        ChangePin = 6,

        // DataMsgBankOperation

        SetPin = 7,

        // DataMsgBankOperation
        // --- 
        // Данная операция используется для покупки товаров/услуг при помощи пластиковых карт.
        // Выдаваемый касиром документ – чек РРО. Номер чека в смене процессинговый.
        // При отсутствии связи с процессинговым центром PayCom.exe отображает
        // на экране информацию об отсутствии связи и выполняет операцию с фиксированной
        // комиссией. В случае, если корректно выполнить операцию с фиксированной
        // комиссией не удалось, PayCom.exe отображает на экране "Пожалуйста, выполните
        // корректировку в конце дня".

        Payment = 8,

        // DataMsgBankOperation (с указанной даты TAG.CHEQUE_NO)
        // --- 
        // Данная операция используется для отмены предыдущей операции.
        // Параметры операции Отмена дня ввод в качестве кода операции
        // TAG.ACODE со значением 99 это синоним признака значения TAG.FLAG 2000
        // таким образом если TAG.FLAG = 8001, но присутствует TAG.ACODE 99 - 
        // DataMsgBankOperation
        // приходит, как отмена дня
        // Параметры операции Отмена дня с распечаткой всего журнала добавить в
        // TAG.FLAG значение 0x0040 или TAG.FlagAdd 40

        DayCancel = 9,

        // DataMsgBankOperation
        // --- 
        // Исключительная ситуация. Данная операция позволяет
        // отменить операцию, предназначенную для корректировок в конце дня
        // Касса при любом падении процесса пытается запустить Отмену.

        PostDayCancel = 10,

        // DataMsgBankOperation
        // --- 
        // Данная операция используется для возврата средств,
        // по реквизитам для возврата на карту плательщика.
        // Параметры операции Возврат - DataMsgBankOperation

        Refund = 11,

        // DataMsgBankOperation
        // --- 
        // Может являтся отменой, которая прошлая не удачно или xml протокол при вызове отмены не правильно работает

        DayCorrection = 12, // код возврата "01" - это же не ошибка, правильный сценарий - это отменить операцию вызвав другую отмену.

        // DataMsgBankOperation
        // --- 
        // При наличии, выполняет предварительную авторизацию с введенной суммой.

        PreAuthorization = 13,

        // DataMsgBankOperation
        // --- 
        // Выполняется до закрытия текущей банковской смены, при наличии PINPAD.

        PreAuthCompleteDay = 14,

        // DataMsgBankOperation
        // --- 
        // Выполняется после закрытия текущей банковской смены, при наличии PINPAD.

        PreAuthCompletePostDay = 15,

        // DataMsgBankOperation

        DayClose = 16,

        // DataMsgBankOperation
        // --- 
        // Переспользует данные чеков из базы

        ReceiptCopy = 17,

        // DataMsgBankOperation

        ReportCopy = 18,

        // DataMsgBankOperation
        // --- 
        // Выполняется для загрузки ключей шифрования при наличии PINPAD.

        LoadKeys = 19,

        // DataMsgBankOperation

        LoadParams = 20,

        // DataMsgBankOperation

        ServiceOperation = 21,

        // DataMsgBankOperation

        ShortReport = 22,

        // DataMsgBankOperation

        LastOperationCancel = 23,

        // DataMsgBankOperation

        GetTerminalID = 24,

        // DataMsgBankOperation
        LogIn = 25,

        // DataMsgBankOperation

        LogOut = 26,

        // DataMsgBankOperation

        ClientIdentify = 27,

        // DataMsgBankOperation

        IDCardRead = 28,

        // DataMsgBankOperation

        TransferToEcomCard = 29,

        // DataMsgBankOperation

        NonBankCardPinCheck = 30,

        // DataMsgBankOperation

        PrintData = 31,
    }

    /// <summary>
    /// Состояние операции для процессинга 102 KKM.dll
    /// </summary>
    internal enum PosState
    {
        /// <summary>
        /// The values run from 0 upward in declaration order, so StInit is 0 and StReadNotBankCard
        /// is 10. If these numbers are compared against state codes received from the terminal,
        /// inserting or reordering members would shift every later value and break that match; new
        /// states should be added at the end.
        /// </summary>
        StInit = 0, //	Подготовка к выполнению запроса
        StKKMCmd, //	Выполнение команды на кассовом компьютере
        StKKMProcess, //	обработка данных на кассовом компьютере
        StWaitCard, //	ожидание смачивания карты
        StWaitPin, //	ожиданиеввода пина
        StAuth, //	выполнение авторизации
        StAuthEnd, //	завершение авторизации (отправка данных на ПОС)
        StRetryAuth, //	Ретрай запроса
        StErr, //	Ошибка связанная с PINPAD
        StService, //	выполнение запроса SRVS
        StReadNotBankCard, //	чтение карты не из этого банка
    }
}
