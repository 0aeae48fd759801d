/*
 * Translates the terminal's numeric authorisation response codes into the shared TerminalStatuses
 * values used for results and messages. The uint overload holds the table: 0 is the only code that
 * gives Success, several codes share one status, and any code not listed becomes Error. The string
 * overload parses the code text that Connect reads from the terminal and falls back to Error when
 * the text is not a non-negative integer. Neither path ever returns None.
 */
using POSServer.Interface;

namespace POSServer.POSTerminals.SSI.ECR
{ 
    internal static class ECR98TerminalStatus
    {
        /// <summary>
        /// Codes that share a status: 15 and 31 give NoSuchIssuer, 33 and 54 give CardExpired, 38
        /// and 75 give NoMoreAttemptsEnterPINCode, and 57 and 58 give
        /// TransactionMeansOfPaymentIsNotAllowed.
        /// </summary>
        public static TerminalStatuses GetTerminalStatus(uint resp_code)
        {
            // Only a starting value; every case, including default, overwrites it.
            TerminalStatuses status = TerminalStatuses.None;
            switch (resp_code)
            {
                case 0:
                    status = TerminalStatuses.Success;
                    break;
                case 1:
                    status = TerminalStatuses.ContactIssuingBank;
                    break;
                case 2:
                    status = TerminalStatuses.NeedsTelephoneAuthorisation;
                    break;
                case 3:
                    status = TerminalStatuses.FormatError;
                    break;
                case 4:
                    status = TerminalStatuses.RetainCard;
                    break;
                case 5:
                    status = TerminalStatuses.AuthorisationDeclined;
                    break;
                case 8:
                    status = TerminalStatuses.ServiceWithIdentification;
                    break;
                case 12:
                    status = TerminalStatuses.InvalidTransaction;
                    break;
                case 13:
                    status = TerminalStatuses.EnteredIncorrectlyAmount;
                    break;
                case 14:
                    status = TerminalStatuses.InvalidCard;
                    break;
                case 15:
                    status = TerminalStatuses.NoSuchIssuer;
                    break;
                case 17:
                    status = TerminalStatuses.RefusalOfClient;
                    break;
                case 20:
                    status = TerminalStatuses.VerificationFault;
                    break;
                case 21:
                    status = TerminalStatuses.NoAction;
                    break;
                case 30:
                    status = TerminalStatuses.IncorrectFormat;
                    break;
                case 31:
                    status = TerminalStatuses.NoSuchIssuer;
                    break;
                case 32:
                    status = TerminalStatuses.PartiallyCompleted;
                    break;
                case 33:
                    status = TerminalStatuses.CardExpired;
                    break;
                case 37:
                    status = TerminalStatuses.CallIssuingBank;
                    break;
                case 38:
                    status = TerminalStatuses.NoMoreAttemptsEnterPINCode;
                    break;
                case 41:
                    status = TerminalStatuses.RemovePaymentMethodLost;
                    break;
                case 43:
                    status = TerminalStatuses.StolenCard;
                    break;
                case 51:
                    status = TerminalStatuses.InsufficientFundsOnAccount;
                    break;
                case 52:
                    status = TerminalStatuses.NonVerifyingAccount;
                    break;
                case 54:
                    status = TerminalStatuses.CardExpired;
                    break;
                case 55:
                    status = TerminalStatuses.IncorrectPINCode;
                    break;
                case 57:
                    status = TerminalStatuses.TransactionMeansOfPaymentIsNotAllowed;
                    break;
                case 58:
                    status = TerminalStatuses.TransactionMeansOfPaymentIsNotAllowed;
                    break;
                case 61:
                    status = TerminalStatuses.WithdrawalLimitHasBeenExceeded;
                    break;
                case 62:
                    status = TerminalStatuses.ProhibitedMeansOfPayment;
                    break;
                case 65:
                    status = TerminalStatuses.AccountTransactionLimitHasBeenExceeded;
                    break;
                case 66:
                    status = TerminalStatuses.ContactAcquiringBank;
                    break;
                case 67:
                    status = TerminalStatuses.MeansOfPaymentWasWithdrawnFromATM;
                    break;
                case 68:
                    status = TerminalStatuses.AnswerReceivedTooLate;
                    break;
                case 75:
                    status = TerminalStatuses.NoMoreAttemptsEnterPINCode;
                    break;
                case 76:
                    status = TerminalStatuses.PreviousMessageNotFound;
                    break;
                case 77:
                    status = TerminalStatuses.DataDoesNotMatchOriginal;
                    break;
                case 81:
                    status = TerminalStatuses.ErrorInPINCodeCipher;
                    break;
                case 82:
                    status = TerminalStatuses.InvalidCVV;
                    break;
                case 85:
                    status = TerminalStatuses.NoReasonToRefuse;
                    break;
                case 91:
                    status = TerminalStatuses.NoConnectionWithIssuingBank;
                    break;
                case 92:
                    status = TerminalStatuses.RequestFailed;
                    break;
                case 94:
                    status = TerminalStatuses.TransmissionDuplication;
                    break;
                case 96:
                    status = TerminalStatuses.SystemError;
                    break;
                // Codes not listed, such as 6 or 99, give the generic Error, so a code needs its
                // own case here to get a specific status.
                default:
                    status = TerminalStatuses.Error;
                    break;
            }
            return status;
        }

        /// <summary>
        /// Parses with uint.TryParse, which accepts surrounding whitespace. For example, "0" gives
        /// Success, " 05" gives AuthorisationDeclined, and "", "abc" or "-1" give Error.
        /// </summary>
        public static TerminalStatuses GetTerminalStatus(string resp_code)
        {
            // A null string also fails to parse and ends as Error.
            if (uint.TryParse(resp_code, out uint response))
            {
                return GetTerminalStatus(response);
            }
            return TerminalStatuses.Error;
        }

    }
}
