/*
 * Binds a native Linux payment library to managed code. The constructor loads the library through
 * DllLoadUtilsLinux. Reflection then walks every public delegate-typed field and points it at the
 * exported function named "BPOSLib_" followed by the field's name. If binding completes, the
 * library's InitializeBPOS entry point is called at once and its result is kept in
 * initializeStatus, and the finalizer later calls UninitializeBPOS if that export was found.
 * Callers invoke native functions through the public fields, each of which stays null when its
 * export is absent, so a field must be checked for null before it is called. The library handle is
 * static and shared by every instance.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using POSServer.DllLoadUtils;

namespace POSServer.POSTerminals.Ingenico_linux
{
    class CBPOSLib_Delegate
    {
        #region delegate definitions

        /// <summary>
        /// Every delegate here uses the Cdecl convention, which GetDelegateForFunctionPointer
        /// applies when LinkDelegateWithNativeMethods wraps an exported pointer. Parameter and
        /// return types must match the native export exactly, since nothing checks them at binding
        /// time.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _AddAmount();
        /// <summary>
        /// An Ansi delegate with an LPStr StringBuilder passes a writable, null-terminated char
        /// buffer sized from the StringBuilder's Capacity. The native side fills it, and the text
        /// is copied back after the call, so callers must give the StringBuilder enough capacity
        /// for the longest value the library writes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _AddData([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Amount();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _AuthCode([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Balance(byte bMerchIdx, [MarshalAs(UnmanagedType.LPStr)] StringBuilder bsCurrCode, byte bAccNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Cancel();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _CardHolder([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _CashAdvance(byte bMerchIdx, UInt32 ulAmount, [MarshalAs(UnmanagedType.LPStr)] StringBuilder sCurrCode, byte bAccNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _CheckConnection(byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _CheckTerminal();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _CloseApp();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _CommClose();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _CommOpen([MarshalAs(UnmanagedType.LPStr)] string sPort, UInt32 nBaudRate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _CommOpenAuto(UInt32 nBaudRate);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _CommOpenTCP([MarshalAs(UnmanagedType.LPStr)] string sIP, [MarshalAs(UnmanagedType.LPStr)] string sPort);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Completion(byte bMerchIdx, UInt32 ulAmount, [MarshalAs(UnmanagedType.LPStr)] StringBuilder bsRRN, UInt32 ulInvoiceNum);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Confirm();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _CorrectTransaction(UInt32 ulAmount, UInt32 ulAddAmount);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _CryptedData([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Currency([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _CurrencyCode([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _DataFile([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _DateTime([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Deposit(byte bMerchIdx, UInt32 ulAmount, [MarshalAs(UnmanagedType.LPStr)] StringBuilder bsCurrCode, byte bAccNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _DiscountAttribute();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _DiscountName([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _DisplayText(byte bBeep);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _ECRDataTM([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _EntryMode();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ExchangeStatuses(byte bECRStatus);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _ExpDate([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _ExtraCardData([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _FlagAcquirer();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _GetBatchTotals(byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _GetTxnDataByInv(UInt32 ulInvoiceNum, byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _GetTxnDataByOrder(UInt32 ulOrderNum);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _GetTxnNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _IdentifyCard(byte bMerchIdx, [MarshalAs(UnmanagedType.LPStr)] string bsCurrCode, byte bAccNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _InitializeBPOS();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _InvoiceNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _IssueName([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Key();
        /// <summary>
        /// LastErrorCode, LastResult, SignVerif and TxnType return a single byte rather than an
        /// int, so their return type must stay byte for the value to be read at that width.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate byte _LastErrorCode();
        /// <summary>
        /// Unlike its neighbours, this StringBuilder has no MarshalAs attribute, so the delegate's
        /// Ansi CharSet decides its marshalling, which again yields an ANSI char buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _LastErrorDescription(StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate byte _LastResult();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _LastStatMsgCode();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _LastStatMsgDescription(StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _LibraryVersion([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _MerchantID([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _PAN([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _POSExTransaction();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _POSGetInfo();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _PanHash([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Ping();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _PrintBatchJournal(byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _PrintBatchTotals(byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _PrintLastSettleCopy(byte bMerchIdx);
        /// <summary>
        /// Purchase and Refund take 64-bit amounts, while CashAdvance, Deposit, Completion and
        /// PurchaseService take 32-bit ones. Each width has to match the exported C signature,
        /// because the marshaller passes exactly the widths declared here.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Purchase(UInt64 ulAmount, UInt64 ulAddAmount, byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _PurchaseService(byte bMerchIdx, UInt32 ulAmount, [MarshalAs(UnmanagedType.LPStr)] string bsServiceParams);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _RNK([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _RRN([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ReadBankCard();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ReadCard();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ReadKey(byte bTimeOut);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Receipt([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Refund(UInt64 ulAmount, UInt64 ulAddAmount, byte bMerchIdx, [MarshalAs(UnmanagedType.LPStr)] string bsRRN);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ReqCurrReceipt();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ReqDataFile();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ReqReceiptByInv(UInt32 ulInvoiceNum, byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _ResponseCode();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _ScenarioData([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _SelectApp([MarshalAs(UnmanagedType.LPStr)] StringBuilder bsAppName, UInt32 ulAppIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _SendFile([MarshalAs(UnmanagedType.LPStr)] StringBuilder bsFullPath, byte bECRDataType, byte bECRCommand);
        /// <summary>
        /// A bool parameter without MarshalAs is marshalled as a 4-byte BOOL holding 0 or 1, not as
        /// a one-byte C bool.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _SetControlMode(bool isCtrlMode);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _SetErrorLang(byte bErrorLanguage);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _SetExtraPrintData([MarshalAs(UnmanagedType.LPStr)] StringBuilder bsExtraPrintData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _SetExtraXmlData([MarshalAs(UnmanagedType.LPStr)] StringBuilder bsExtraXmlData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _SetLine(byte bRow, byte bCol, [MarshalAs(UnmanagedType.LPStr)] StringBuilder bsText, byte bInvert);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _SetScreen(UInt32 ulScreenNumber);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Settlement(byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate byte _SignVerif();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _SlipPrinted();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _StartScenario(UInt32 ulScenarioID, [MarshalAs(UnmanagedType.LPStr)] StringBuilder bsScenarioData);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TermStatus();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _TerminalID([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _TerminalInfo([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TotalsCancelledAmt();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TotalsCancelledNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TotalsCreditAmt();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TotalsCreditNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TotalsDebitAmt();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TotalsDebitNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _Track3([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TrnBatchNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TrnStatus();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _TxnNum();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate byte _TxnType();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _UninitializeBPOS();
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _UseMac(byte type, [MarshalAs(UnmanagedType.LPStr)] string sKey);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _Void(UInt32 ulInvoiceNum, byte bMerchIdx);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _emvAID([MarshalAs(UnmanagedType.LPStr)] StringBuilder sVal);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate int _useLogging(byte bLoggingLevel, [MarshalAs(UnmanagedType.LPStr)] string bsFilePath);

        #endregion

        #region fields

        #region Static fields

        //dll LIB handle
        private static IDllLoadUtils dllLoadUtils = new DllLoadUtilsLinux();
        /// <summary>
        /// Static, so each constructor overwrites it and each finalizer resets it, and all
        /// instances see one value. IntPtr.Zero means no library is loaded.
        /// </summary>
        private static IntPtr dllHandle = IntPtr.Zero;
        #endregion
        /// <summary>
        /// Each public delegate field is filled by LinkDelegateWithNativeMethods from the export
        /// "BPOSLib_" plus the field name, for example AddAmount from BPOSLib_AddAmount, so
        /// renaming a field changes the symbol looked up. A field stays null when its export is
        /// missing or the library did not load.
        /// </summary>
        public _AddAmount AddAmount = null; 
        public _AddData AddData = null;
        public _Amount Amount = null;
        public _AuthCode AuthCode = null;
        public _Balance Balance = null;
        public _Cancel Cancel = null;
        public _CardHolder CardHolder = null;
        public _CashAdvance CashAdvance = null;
        public _CheckConnection CheckConnection = null;
        public _CheckTerminal CheckTerminal = null;
        public _CloseApp CloseApp = null;
        public _CommClose CommClose = null;
        public _CommOpen CommOpen = null;
        public _CommOpenAuto CommOpenAuto = null;
        public _CommOpenTCP CommOpenTCP = null;
        public _Completion Completion = null;
        public _Confirm Confirm = null;
        public _CorrectTransaction CorrectTransaction = null;
        public _CryptedData CryptedData = null;
        public _Currency Currency = null;
        public _CurrencyCode CurrencyCode = null;
        public _DataFile DataFile = null;
        /// <summary>
        /// This field named DateTime hides System.DateTime inside the class, so code here that
        /// needs the system type must write System.DateTime.
        /// </summary>
        public _DateTime DateTime = null;
        public _Deposit Deposit = null;
        public _DiscountAttribute DiscountAttribute = null;
        public _DiscountName DiscountName = null;
        public _DisplayText DisplayText = null;
        public _ECRDataTM ECRDataTM = null;
        public _EntryMode EntryMode = null;
        public _ExchangeStatuses ExchangeStatuses = null;
        public _ExpDate ExpDate = null;
        public _ExtraCardData ExtraCardData = null;
        public _FlagAcquirer FlagAcquirer = null;
        public _GetBatchTotals GetBatchTotals = null;
        public _GetTxnDataByInv GetTxnDataByInv = null;
        public _GetTxnDataByOrder GetTxnDataByOrder = null;
        public _GetTxnNum GetTxnNum = null;
        public _IdentifyCard IdentifyCard = null;
        public _InitializeBPOS InitializeBPOS = null;
        public _InvoiceNum InvoiceNum = null;
        public _IssueName IssueName = null;
        public _Key Key = null;
        public _LastErrorCode LastErrorCode = null;
        public _LastErrorDescription LastErrorDescription = null;
        public _LastResult LastResult = null;
        public _LastStatMsgCode LastStatMsgCode = null;
        public _LastStatMsgDescription LastStatMsgDescription = null;
        public _LibraryVersion LibraryVersion = null;
        public _MerchantID MerchantID = null;
        public _PAN PAN = null;
        public _POSExTransaction POSExTransaction = null;
        public _POSGetInfo POSGetInfo = null;
        public _PanHash PanHash = null;
        public _Ping Ping = null;
        public _PrintBatchJournal PrintBatchJournal = null;
        public _PrintBatchTotals PrintBatchTotals = null;
        public _PrintLastSettleCopy PrintLastSettleCopy = null;
        public _Purchase Purchase = null;
        public _PurchaseService PurchaseService = null;
        public _RNK RNK = null;
        public _RRN RRN = null;
        public _ReadBankCard ReadBankCard = null;
        public _ReadCard ReadCard = null;
        public _ReadKey ReadKey = null;
        public _Receipt Receipt = null;
        public _Refund Refund = null;
        public _ReqCurrReceipt ReqCurrReceipt = null;
        public _ReqDataFile ReqDataFile = null;
        public _ReqReceiptByInv ReqReceiptByInv = null;
        public _ResponseCode ResponseCode = null;
        public _ScenarioData ScenarioData = null;
        public _SelectApp SelectApp = null;
        public _SendFile SendFile = null;
        public _SetControlMode SetControlMode = null;
        public _SetErrorLang SetErrorLang = null;
        public _SetExtraPrintData SetExtraPrintData = null;
        public _SetExtraXmlData SetExtraXmlData = null;
        public _SetLine SetLine = null;
        public _SetScreen SetScreen = null;
        public _Settlement Settlement = null;
        public _SignVerif SignVerif = null;
        public _SlipPrinted SlipPrinted = null;
        public _StartScenario StartScenario = null;
        public _TermStatus TermStatus = null;
        public _TerminalID TerminalID = null;
        public _TerminalInfo TerminalInfo = null;
        public _TotalsCancelledAmt TotalsCancelledAmt = null;
        public _TotalsCancelledNum TotalsCancelledNum = null;
        public _TotalsCreditAmt TotalsCreditAmt = null;
        public _TotalsCreditNum TotalsCreditNum = null;
        public _TotalsDebitAmt TotalsDebitAmt = null;
        public _TotalsDebitNum TotalsDebitNum = null;
        public _Track3 Track3 = null;
        public _TrnBatchNum TrnBatchNum = null;
        public _TrnStatus TrnStatus = null;
        public _TxnNum TxnNum = null;
        public _TxnType TxnType = null;
        public _UninitializeBPOS UninitializeBPOS = null;
        public _UseMac UseMac = null;
        public _Void Void = null;
        public _emvAID emvAID = null;
        public _useLogging useLogging = null;
        /// <summary>
        /// Holds what InitializeBPOS returned. It stays 0 when the library failed to load or
        /// binding threw, so 0 alone does not show whether initialization ran. Being an int, it
        /// fails the delegate test in LinkDelegateWithNativeMethods and is never bound.
        /// </summary>
        public int initializeStatus = 0;
        #endregion/////////////////////////////////////////////////////

        /// <summary>
        /// Loading, binding and initializing all happen here, so a constructed object is already
        /// initialized. Load and binding failures are not thrown; they leave some or all delegates
        /// null and initializeStatus at 0.
        /// </summary>
        public CBPOSLib_Delegate(string libraryName)
        {
            // A zero handle from LoadLibrary is treated as failure by the check below.
            dllHandle = dllLoadUtils.LoadLibrary(libraryName);

            // Without a library nothing is bound: every delegate stays null, initializeStatus
            // stays 0, and no message is written.
            if (dllHandle == IntPtr.Zero)
                return;

            if (LinkDelegateWithNativeMethods())
            {
                // Requires that BPOSLib_InitializeBPOS was exported, because binding leaves a
                // missing export as a null field and invoking a null delegate throws
                // NullReferenceException out of the constructor.
                initializeStatus = InitializeBPOS();
                return;
            }

            // Reached only when reflection or marshalling threw during binding. The object is
            // still constructed, possibly with some delegates already set.
            Console.WriteLine("Exception load delegates");
        }
        //destructor
        ~CBPOSLib_Delegate()
        {
            // Guarded because the field is null when the library never loaded or lacks the export.
            // The finalizer runs on the GC finalizer thread, so the native uninitialize call
            // happens there, at a time the GC chooses.
            if (UninitializeBPOS != null)
                UninitializeBPOS();

            // Because dllHandle is static, this resets the handle for all instances, not only this
            // one.
            dllHandle = IntPtr.Zero;
        }

        /// <summary>
        /// Links delegate fields with the native library functions
        /// </summary>
        private bool LinkDelegateWithNativeMethods()
        {
            // Starts false, so an exception before the loop completes reports failure.
            bool ret = false;
            try
            {
                // GetMembers() without binding flags returns only public members, instance and
                // static. Only public fields can therefore be bound, and the private static fields
                // are never considered.
                foreach (var memberItem in this.GetType().GetMembers())
                {
                    // Nested delegate types, constructors and methods are members too, and are
                    // skipped here; only fields are bound.
                    if (memberItem.MemberType == System.Reflection.MemberTypes.Field)
                    {
                        var fieldItem = memberItem as System.Reflection.FieldInfo;

                        // Types declared with the delegate keyword derive from MulticastDelegate,
                        // so the second test is what matches these fields. initializeStatus, an
                        // int, fails both tests.
                        if (fieldItem.FieldType.BaseType == typeof(Delegate) || fieldItem.FieldType.BaseType == typeof(MulticastDelegate))
                        {
                            //Get name of method as described in del
                            string method = fieldItem.Name;

                            //Get type of method to link
                            Type typeMethodToLink = fieldItem.FieldType;

                            // For example, the field Purchase is looked up as BPOSLib_Purchase.
                            // emvAID and useLogging become BPOSLib_emvAID and BPOSLib_useLogging,
                            // keeping the field's casing.
                            IntPtr ptr = dllLoadUtils.GetProcAddress(dllHandle, @"BPOSLib_" + method);

                            // A missing export is not an error: the field keeps its null and the
                            // loop moves on.
                            if (ptr != IntPtr.Zero)
                            {
                                // Wraps the raw pointer in an instance of the field's delegate
                                // type, whose attributes set the calling convention and string
                                // marshalling for every call.
                                Delegate delegate_method = Marshal.GetDelegateForFunctionPointer(ptr, typeMethodToLink);
                                if (delegate_method != null)
                                    fieldItem.SetValue(this, delegate_method);
                            }
                        }
                    }
                }//end of fields
                // Success only means no exception was thrown; it is true even when none of the
                // exports were found.
                ret = true;
            }
            catch (Exception)
            {
                // Any exception ends the whole loop, so fields after the failing one stay unbound.
                ret = false;
            }
            return ret;
        }
    }
}
