/*
 * Translates each OperationType value into the one-character code that identifies that operation,
 * through a single switch. Values without a case throw ArgumentOutOfRangeException rather than
 * yielding a default code.
 */
using System;

namespace POSServer.POSTerminals.KKM.Classes
{
    internal static class OperationTypeExtensions
    {
        /// <summary>
        /// Codes are case-sensitive: several pairs share a letter and differ only in case, so the
        /// returned char must be compared and sent exactly as returned.
        /// </summary>
        public static char GetSymbol(this OperationType operationType)
        {
            switch (operationType)
            {
                case OperationType.Info:
                    return '?';
                case OperationType.CashWithdrawal:
                    return 'H';
                case OperationType.Balance:
                    return 'B';
                case OperationType.CardCheck:
                    return 'V';
                case OperationType.Ping:
                    return 'v';
                case OperationType.AccountReplenish:
                    return 'D';
                case OperationType.ChangePin:
                    return 'p';
                case OperationType.SetPin:
                    return 's';
                case OperationType.Payment:
                    return 'S';
                // Upper-case C is the same-day cancel and lower-case c the post-day cancel. F and
                // f split the same way for pre-authorization completion, while other pairs such as
                // Q/q, V/v and I/i map to unrelated operations.
                case OperationType.DayCancel:
                    return 'C';
                case OperationType.PostDayCancel:
                    return 'c';
                case OperationType.Refund:
                    return 'R';
                case OperationType.DayCorrection:
                    return 'A';
                case OperationType.PreAuthorization:
                    return 'P';
                case OperationType.PreAuthCompleteDay:
                    return 'F';
                case OperationType.PreAuthCompletePostDay:
                    return 'f';
                case OperationType.DayClose:
                    return 'L';
                case OperationType.ReceiptCopy:
                    return 'Q';
                case OperationType.ReportCopy:
                    return 'q';
                case OperationType.LoadKeys:
                    return 'K';
                case OperationType.LoadParams:
                    return 'N';
                case OperationType.ServiceOperation:
                    return 'E';
                case OperationType.ShortReport:
                    return 'X';
                case OperationType.LastOperationCancel:
                    return 'r';
                case OperationType.GetTerminalID:
                    return 'T';
                case OperationType.LogIn:
                    return 'I';
                case OperationType.LogOut:
                    return 'O';
                case OperationType.ClientIdentify:
                    return 'i';
                case OperationType.IDCardRead:
                    return 'U';
                case OperationType.TransferToEcomCard:
                    return 'G';
                case OperationType.NonBankCardPinCheck:
                    return 'g';
                case OperationType.PrintData:
                    return 'J';
                // An OperationType value with no case here, including an integer cast to the enum,
                // throws instead of producing a code.
                default:
                    throw new ArgumentOutOfRangeException(nameof(operationType), operationType, null);
            }
        }
    }
}
