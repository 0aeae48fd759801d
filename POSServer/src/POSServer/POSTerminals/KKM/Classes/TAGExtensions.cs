/*
 * Maps each TAG value to its text identifier through a single switch. The early tags get two-digit
 * numeric codes, and the rest get named identifiers, some with a length placeholder. Unknown tags
 * get an empty string rather than an exception, unlike OperationTypeExtensions.GetSymbol.
 */
namespace POSServer.POSTerminals.KKM.Classes
{
    internal static class TAGExtensions
    {
        public static string GetOperation(this TAG tag, object value)
        {
            switch (tag)
            {
                // Numeric codes are not contiguous: 00 to 07, then 10, 11, 15, 17 and 18, then a
                // run from 43 to 67. The enum order therefore does not give the code.
                case TAG.SessionNo:
                    return "00";
                case TAG.PAN:
                    return "01";
                case TAG.CardHolder:
                    return "02";
                case TAG.OPER:
                    return "03";
                case TAG.CARD_NAME:
                    return "04";
                case TAG.AMOUNT:
                    return "05";
                case TAG.RCODE:
                    return "06";
                case TAG.ACODE:
                    return "07";
                case TAG.FLAG:
                    return "10";
                case TAG.FlagAdd:
                    return "11";
                case TAG.NEW_AMOUNT:
                    return "15";
                case TAG.CHEQUE_NO:
                    return "17";
                case TAG.SessionNo_Orig:
                    return "18";
                // RRN maps to 43, while RRN_2 is a separate tag with its own code, 58.
                case TAG.RRN:
                    return "43";
                case TAG.ACCNO:
                    return "44";
                case TAG.KKM_TermName:
                    return "49";
                case TAG.Term_Id:
                    return "50";
                case TAG.Merch_Id:
                    return "51";
                case TAG.Currency:
                    return "52";
                case TAG.Currency_Name:
                    return "53";
                case TAG.Sursh_Amt:
                    return "54";
                case TAG.CountDown_AMT:
                    return "55";
                case TAG.Bonus_AMT:
                    return "56";
                case TAG.AUTH_AMT:
                    return "57";
                case TAG.RRN_2:
                    return "58";
                case TAG.DATE_TIME_TRANS:
                    return "59";
                case TAG.EXP_DATE:
                    return "60";
                case TAG.CHEQUE_CNT:
                    return "61";
                case TAG.KKM_VER:
                    return "62";
                // This enum member's name starts with Cyrillic letters, not Latin K, so it matches
                // only references spelled with the same characters. KKM_INFO typed in Latin
                // letters names a different member.
                case TAG.ККМ_INFO:
                    return "63";
                case TAG.TIME_WAIT_RESULT_OPER:
                    return "64";
                case TAG.TERM_SERIAL_NO:
                    return "65";
                case TAG.TID_LIST:
                    return "66";
                case TAG.PMS_SERIAL_NO:
                    return "67";
                // From here on the identifiers are names rather than numbers, and each is returned
                // exactly as written.
                case TAG.B2CODE:
                    return "B2CODE";
                // PIN_ENTRY through APP_CRYPTOGRAM take the consecutive identifiers BLV01 to
                // BLV07, in the order of these cases.
                case TAG.PIN_ENTRY:
                    return "BLV01";
                case TAG.USED_CARD:
                    return "BLV02";
                case TAG.SIG_CHECK:
                    return "BLV03";
                case TAG.TERM_TOTALS:
                    return "BLV04";
                case TAG.APP_ID:
                    return "BLV05";
                case TAG.APP_LABEL:
                    return "BLV06";
                case TAG.APP_CRYPTOGRAM:
                    return "BLV07";
                case TAG.PRN1:
                    return "PRN1";
                case TAG.PRN2:
                    return "PRN2";
                case TAG.PRN3:
                    return "PRN3";
                case TAG.PRN4:
                    return "PRN4";
                case TAG.PRN5:
                    return "PRN5";
                case TAG.SRVS:
                    return "SRVS";
                case TAG.SRVSRSP:
                    return "SRVSRSP";
                // The string is not interpolated: the returned text literally contains {Len}, so
                // this method does not fill in any length. BINDATA and PRNDATA work the same way.
                case TAG.Receipt:
                    return "RCPT:{Len}";
                case TAG.MS3:
                    return "MS3";
                case TAG.CHID:
                    return "CHID";
                case TAG.CHPC:
                    return "CHPC";
                case TAG.AMM_APP:
                    return "AMM_APP";
                // TERM_TOTALS_OW shares the 04 suffix with TERM_TOTALS (BLV04) but uses the EXT
                // prefix instead.
                case TAG.TERM_TOTALS_OW:
                    return "EXT04";
                case TAG.DGS:
                    return "DGS";
                case TAG.BINDATA:
                    return "BINDATA:{Len}";
                case TAG.IDAUTHRES:
                    return "IDAUTHRES";
                case TAG.AUTHDATA:
                    return "AUTHDATA";
                case TAG.PosState:
                    return "PosState";
                case TAG.PosStateMsg:
                    return "PosStateMsg";
                case TAG.ipayDocId:
                    return "ipayDocId";
                case TAG.ipayStatus:
                    return "ipayStatus";
                case TAG.ipayResAuthCode:
                    return "ipayResAuthCode";
                case TAG.ipayAmount:
                    return "ipayAmount";
                case TAG.ipayInvoice:
                    return "ipayInvoice";
                case TAG.ipayPmtId:
                    return "ipayPmtId";
                case TAG.NBChPINreq:
                    return "NBChPINreq";
                case TAG.NBChPINrsp:
                    return "NBChPINrsp";
                case TAG.PRNDATA:
                    return "PRNDATA:{Len}";
                case TAG.PRNLAST:
                    return "PRNLAST";
                // Tags without a case, and values outside the enum, quietly yield an empty string,
                // so a missing mapping does not fail here.
                default:
                    return string.Empty;
            }
        }
    }
}
