using System;
using System.Collections.Generic;
using POSServer.Interface;
using POSServer.POSTerminals.SSI.ECR;

namespace POSServer.POSTerminals.SSI
{
    /// <summary>
    /// Methods of the SSI JSON protocol; the name is sent as "method".
    /// </summary>
    internal enum Action
    {
        GetTerminalInfo,
        Purchase,
        Sale,
        CashBack,
        Refund,
        Void,
        Preauthorization,
        SalePreauth,
        VoidPreauth,
        Cash,
        Deposit,
        Balance,
        Echo,
        XReport,
        ZReport,
        GetStatus,
        GetLastResult,
        GetLastReport,
        GetLastReportReceipt
    }

    /// <summary>
    /// Transaction type codes reported in ResponseDTO.txn_type.
    /// </summary>
    internal enum OperationType
    {
        Sale = 1,
        Refund = 2,
        Void = 3,
        XReport = 5,
        ZReport = 6,
        Deposit = 16,
        Cashback = 23,
        Preauthorization = 24,
        SalePreauth = 25,
        VoidPreauth = 26,
        Cash = 27,
        Balance = 28,
        Echo = 29,
        PartialVoid = 30
    }

    /// <summary>
    /// How the card was read, reported in ResponseDTO.entry_mode (the numbering SSI/ECR uses).
    /// </summary>
    internal enum Input_Mode
    {
        Non_Contact = 5,
        ManualEntry = 6,
        Magnetic_Stripe = 7,
        IC_Card = 8,
        Fallback = 10
    }

    /// <summary>
    /// The "params" of a command: name and value pairs.
    /// </summary>
    internal class Parameters : Dictionary<string, object>
    {
    }

    /// <summary>
    /// Maps the "status" a terminal reports to GetStatus.
    /// </summary>
    internal static class TerminalsStatus_SSI_JSON
    {
        private static readonly Dictionary<string, TerminalStatuses> statuses = new Dictionary<string, TerminalStatuses>(StringComparer.OrdinalIgnoreCase)
        {
            { "Standby", TerminalStatuses.StandbyMode },
            { "Busy", TerminalStatuses.DeviceBusy },
            { "InProgress", TerminalStatuses.InProgress },
            { "WaitingForCard", TerminalStatuses.WaitingForCard },
            { "CardRead", TerminalStatuses.CardWasRead },
            { "PinEntry", TerminalStatuses.PinEntryIsNeeded },
            { "Authorization", TerminalStatuses.AuthorizationInProgress },
            { "Online", TerminalStatuses.CommunicationWithBank },
            { "Printing", TerminalStatuses.PrintingReceipt },
            { "RemoveCard", TerminalStatuses.RequiresOutCardFromCardSlot },
            { "WaitingForCashier", TerminalStatuses.WaitingForCashierAction }
        };

        public static TerminalStatuses GetTerminalStatus(string status)
        {
            if (status != null && statuses.TryGetValue(status, out TerminalStatuses terminalStatus))
                return terminalStatus;
            return TerminalStatuses.StatusCodeIsNotAvailable;
        }
    }

    internal static class ErrorCodeExtensions
    {
        /// <summary>
        /// The terminal's "errorCode" is the bank's authorisation response code.
        /// </summary>
        public static TerminalStatuses GetErrorData(this string errorCode)
        {
            return ECR98TerminalStatus.GetTerminalStatus(errorCode);
        }
    }
}
