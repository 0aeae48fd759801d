// Stand-in for the AxECR98 COM driver (ProgID "AxECR98.AxECRClass98"), which exists only on Windows.
// It carries just the members SSI/ECR/CommandBlock.cs uses. Nothing reaches SSI/ECR (the code names
// none of its operations), so this keeps the idle state of a terminal: it answers a ping with
// message code "0" and holds the values last set or reported.
namespace AXECR98Lib
{
    public interface IAxECRClass98
    {
    }

    public class AxECRClass98 : IAxECRClass98
    {
        private bool _opened;
        private string _msgCode = "";

        public int TransportType { get; set; }
        public string PosIP { get; set; } = "";
        public ushort PosPort { get; set; }

        public void CommOpenTCP(string host, short port)
        {
            PosIP = host;
            PosPort = (ushort)port;
            _opened = !string.IsNullOrEmpty(host) && port > 0;
        }

        public void PosOpen(int comPort)
        {
            _opened = true;
        }

        public void PosPing()
        {
            _msgCode = _opened ? "0" : "91";
        }

        public string Get_MsgCode() => _msgCode;

        public void PosClose()
        {
            _opened = false;
        }

        public void PosGetMultiCurrencyReportByIndex(byte index)
        {
        }

        public string TrxRRN() => "";
        public string TrxPAN() => "";
        public string get_NameBank() => "";

        public string ApprovalCode { get; set; } = "";
        public string TransactionDateTime { get; set; } = "";
        public string IssuerName { get; set; } = "";
        public string MerchantId { get; set; } = "";
        public string CardName { get; set; } = "";
        public string TerminalID { get; set; } = "";
        public string RNK { get; set; } = "";
        public string ProductCode { get; set; } = "";
        public string Receipt { get; set; } = "";

        public int CurrencyCode { get; set; } = 980;
        public double LastTrxAmount { get; set; }
        public double LastTrxAddAmount { get; set; }
        public int ProcessingCode { get; set; }
        public uint SalesCount { get; set; }
        public uint RefundsCount { get; set; }
        public int CardExpireYear { get; set; }
        public int CardExpireMonth { get; set; }
        public int InvoceNumber { get; set; }
        public int TransactionDateYear { get; set; }
        public int TransactionDateMonth { get; set; }
        public int TransactionDateDay { get; set; }
        public int TransactionTimeHours { get; set; }
        public int TransactionTimeMinutes { get; set; }
        public int TransactionTimeSeconds { get; set; }
        public int PosEntryMode { get; set; }

        public object LastTrxTotalAmount { get; set; } = 0;
        public object TotalTrxCount { get; set; } = 0;
        public object EcrNum { get; set; } = 0;
        public object EcrReceiptNum { get; set; } = 0;
        public object PosConditionCode { get; set; } = 0;
        public object CaptureReference { get; set; } = "";
        public object LineSignature { get; set; } = "";
        public object BatchId { get; set; } = 0;
    }
}
