// Stand-in for the Verifone/Printec vendor library `CardPay.PosApi` and the card terminal behind it.
// The real library talks to a terminal at `host:port` or `COMn`; this one keeps an in-process
// terminal per connect path. Each answer is computed from what was set with posSet and sent with
// posSend: transactions are numbered, get an RRN and an approval code, and are kept in the open
// batch, which the report (X) totals and the batch close (Z) totals and empties.
// Reachable failures, chosen by the amount's minor units: ...51 is declined (OP_DECLINE) and ...28
// finds the terminal busy (OP_KEEPALIVE); a refund of an RRN the batch does not hold is declined,
// and a command sent while another is still answering gets OP_KEEPALIVE. A payment first answers
// "Insert card" (OP_MESSAGE) and takes 300 ms, as the cardholder would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace CardPay
{
    public class PosApi
    {
        public enum Action
        {
            POS_FUNCTION_CHECK,
            POS_INIT_PARAMS,
            POS_HOST_PARAM,
            POS_GET_HOSTS_COUNT,
            POS_REPEAT_LAST_TRANS,
            POS_PURCHASE,
            POS_REFUND,
            POS_PRINT_REPORT,
            POS_BATCH_CLOSE
        }

        public enum Response
        {
            OP_ERROR = 0,
            OP_TIMEOUT,
            OP_OK,
            OP_DECLINE,
            OP_MESSAGE,
            OP_PENDING,
            OP_BREAK,
            OP_KEEPALIVE,
            OP_REVERSAL,
            OP_PRINT
        }

        public class PosParam
        {
            public string name { get; set; }
            public string value { get; set; }
        }

        public const string POS_AMOUNT = "Amount";
        public const string POS_CURRENCY = "Currency";
        public const string POS_TRANS_ID = "TransId";
        public const string POS_TRANS_CODE = "TransCode";
        public const string POS_TRANS_RECEIPT = "TransReceipt";
        public const string POS_TRANS_APPROVAL = "TransApproval";
        public const string POS_DATE_TIME = "DateTime";
        public const string POS_CARD_PAN = "CardPan";
        public const string POS_CARD_EXPIRY = "CardExpiry";
        public const string POS_CARD_HOLDER = "CardHolder";
        public const string POS_CARD_TRACK1 = "CardTrack1";
        public const string POS_CARD_TRACK2 = "CardTrack2";
        public const string POS_CARD_TRACK3 = "CardTrack3";
        public const string POS_PRINT = "Print";
        public const string POS_MERCHANT_ID = "MerchantId";
        public const string POS_TERMINAL_ID = "TerminalId";
        public const string POS_SOFT_VER = "SoftVer";
        public const string POS_BANK_ACQUIRER = "BankAcquirer";
        public const string POS_CARD_PAYMENT_SYS = "CardPaymentSys";
        public const string POS_CARD_EMV_AID = "CardEmvAid";
        public const string POS_LICENSE = "License";
        public const string POS_SERIAL_NUMBER = "SerialNumber";
        public const string POS_DEBIT_NUMBER = "DebitNumber";
        public const string POS_DEBIT_AMOUNT = "DebitAmount";
        public const string POS_CREDIT_NUMBER = "CreditNumber";
        public const string POS_CREDIT_AMOUNT = "CreditAmount";
        public const string POS_CANCELLED_NUMBER = "CancelledNumber";
        public const string POS_CANCELLED_AMOUNT = "CancelledAmount";
        public const string POS_MSG_BREAK = "MsgBreak";
        public const string POS_MSG_TITLE = "MsgTitle";
        public const string POS_MSG_BODY = "MsgBody";
        public const string POS_HOST_RECORD = "HostRecord";
        public const string POS_HOST_NAME = "HostName";
        public const string POS_DATA = "Data";
        public const string POS_REPORT = "Report";

        private static readonly string[] Settable =
        {
            POS_AMOUNT, POS_CURRENCY, POS_MERCHANT_ID, POS_TRANS_CODE, POS_TRANS_ID, POS_HOST_RECORD, POS_REPORT
        };

        private static readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>(StringComparer.OrdinalIgnoreCase);

        private Terminal _terminal;
        private string _logFile;
        private readonly Dictionary<string, string> _set = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Queue<KeyValuePair<Response, List<PosParam>>> _replies = new Queue<KeyValuePair<Response, List<PosParam>>>();
        private List<PosParam> _current = new List<PosParam>();

        public bool posOpen(string connectPath, string logFile)
        {
            if (string.IsNullOrWhiteSpace(connectPath))
                return false;
            lock (Terminals)
            {
                if (!Terminals.TryGetValue(connectPath, out _terminal))
                {
                    _terminal = new Terminal(connectPath);
                    Terminals.Add(connectPath, _terminal);
                }
            }
            _logFile = logFile;
            WriteLog($"open {connectPath}");
            return true;
        }

        public void posClose()
        {
            WriteLog("close");
            if (_terminal != null && _replies.Count > 0)
                _terminal.Busy = false;
            _replies.Clear();
            _terminal = null;
        }

        public bool posSet(string name, string value)
        {
            if (_terminal == null || !Settable.Contains(name, StringComparer.OrdinalIgnoreCase))
                return false;
            _set[name] = value;
            WriteLog($"set {name}={value}");
            return true;
        }

        public bool posSend(Action action)
        {
            if (_terminal == null)
                return false;
            WriteLog($"send {action}");
            _replies.Clear();
            lock (_terminal)
            {
                if (_terminal.Busy)
                {
                    _replies.Enqueue(Reply(Response.OP_KEEPALIVE));
                }
                else
                {
                    _terminal.Busy = true;
                    foreach (var reply in _terminal.Execute(action, _set))
                        _replies.Enqueue(reply);
                }
            }
            _set.Clear();
            return true;
        }

        public Response posReceive(int timeoutMs)
        {
            if (_replies.Count == 0)
            {
                _current = new List<PosParam>();
                return Response.OP_TIMEOUT;
            }
            var reply = _replies.Dequeue();
            // A message such as "Insert card" stands for the time the cardholder takes.
            if (reply.Key == Response.OP_MESSAGE)
                System.Threading.Thread.Sleep(Math.Min(timeoutMs, 300));
            _current = reply.Value;
            if (_replies.Count == 0 && _terminal != null)
                _terminal.Busy = false;
            WriteLog($"receive {reply.Key}");
            return reply.Key;
        }

        public IEnumerable<PosParam> posGetAll()
        {
            return _current;
        }

        private void WriteLog(string line)
        {
            if (string.IsNullOrEmpty(_logFile))
                return;
            try
            {
                File.AppendAllText(_logFile, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {line}{Environment.NewLine}");
            }
            catch (Exception)
            {
            }
        }

        private static KeyValuePair<Response, List<PosParam>> Reply(Response code, params (string name, string value)[] fields)
        {
            return new KeyValuePair<Response, List<PosParam>>(code, fields.Select(f => new PosParam { name = f.name, value = f.value }).ToList());
        }

        private class Transaction
        {
            public uint Number;
            public bool Refund;
            public uint Amount;
            public string Currency;
            public string Rrn;
            public string Approval;
            public string Merchant;
            public string DateTime;
        }

        private class Terminal
        {
            private readonly string _terminalId;
            private readonly string[] _merchants;
            private uint _lastNumber;
            private readonly List<Transaction> _batch = new List<Transaction>();
            private readonly List<Transaction> _journal = new List<Transaction>();
            public bool Busy;

            public Terminal(string connectPath)
            {
                uint hash = 2166136261;
                foreach (char c in connectPath)
                    hash = (hash ^ c) * 16777619;
                _terminalId = "T" + (hash % 10000000).ToString("D7");
                _merchants = new[] { "M" + (hash % 100000).ToString("D5"), "M" + ((hash / 7) % 100000).ToString("D5") };
            }

            public IEnumerable<KeyValuePair<Response, List<PosParam>>> Execute(Action action, Dictionary<string, string> set)
            {
                set.TryGetValue(POS_MERCHANT_ID, out var merchant);
                if (string.IsNullOrEmpty(merchant))
                    merchant = _merchants[0];
                switch (action)
                {
                    case Action.POS_FUNCTION_CHECK:
                        return new[] { Reply(Response.OP_OK) };
                    case Action.POS_INIT_PARAMS:
                        return new[] { Reply(Response.OP_OK, (POS_TERMINAL_ID, _terminalId), (POS_MERCHANT_ID, _merchants[0]),
                            (POS_SERIAL_NUMBER, _terminalId.Substring(1)), (POS_SOFT_VER, "1.0"), (POS_LICENSE, "standalone")) };
                    case Action.POS_GET_HOSTS_COUNT:
                        return new[] { Reply(Response.OP_OK, (POS_DATA, _merchants.Length.ToString())) };
                    case Action.POS_HOST_PARAM:
                        if (!set.TryGetValue(POS_HOST_RECORD, out var record) || !int.TryParse(record, out int index) || index < 1 || index > _merchants.Length)
                            return new[] { Reply(Response.OP_ERROR) };
                        return new[] { Reply(Response.OP_OK, (POS_MERCHANT_ID, _merchants[index - 1]), (POS_HOST_NAME, $"Merchant {index}")) };
                    case Action.POS_PURCHASE:
                    case Action.POS_REFUND:
                        return Payment(action == Action.POS_REFUND, set, merchant);
                    case Action.POS_REPEAT_LAST_TRANS:
                        var wanted = set.TryGetValue(POS_TRANS_ID, out var id) && uint.TryParse(id, out uint number) ? number : _lastNumber;
                        var found = _journal.FirstOrDefault(t => t.Number == wanted);
                        return new[] { found == null ? Reply(Response.OP_ERROR) : Reply(Response.OP_OK, Fields(found)) };
                    case Action.POS_PRINT_REPORT:
                        return new[] { Reply(Response.OP_OK, Totals("X-REPORT", set.ContainsKey(POS_REPORT) ? merchant : null)) };
                    case Action.POS_BATCH_CLOSE:
                        var totals = Totals("Z-REPORT", set.ContainsKey(POS_MERCHANT_ID) ? merchant : null);
                        _batch.RemoveAll(t => !set.ContainsKey(POS_MERCHANT_ID) || t.Merchant == merchant);
                        return new[] { Reply(Response.OP_OK, totals) };
                    default:
                        return new[] { Reply(Response.OP_ERROR) };
                }
            }

            private IEnumerable<KeyValuePair<Response, List<PosParam>>> Payment(bool refund, Dictionary<string, string> set, string merchant)
            {
                if (!set.TryGetValue(POS_AMOUNT, out var text) || !decimal.TryParse((text ?? "").Replace(',', '.'), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out decimal major) || major <= 0)
                    return new[] { Reply(Response.OP_ERROR) };
                uint amount = (uint)Math.Round(major * 100);
                var insertCard = Reply(Response.OP_MESSAGE, (POS_MSG_TITLE, refund ? "Refund" : "Purchase"), (POS_MSG_BODY, "Insert card"));
                if (amount % 100 == 28)
                    return new[] { insertCard, Reply(Response.OP_KEEPALIVE) };
                if (amount % 100 == 51)
                    return new[] { insertCard, Reply(Response.OP_DECLINE, (POS_AMOUNT, amount.ToString()), (POS_MERCHANT_ID, merchant)) };
                if (refund)
                {
                    set.TryGetValue(POS_TRANS_CODE, out var rrn);
                    var original = _batch.FirstOrDefault(t => !t.Refund && t.Rrn == rrn);
                    var refunded = _batch.Where(t => t.Refund && t.Rrn == rrn).Sum(t => (long)t.Amount);
                    if (original == null || refunded + amount > original.Amount)
                        return new[] { insertCard, Reply(Response.OP_DECLINE, (POS_AMOUNT, amount.ToString()), (POS_TRANS_CODE, rrn ?? "")) };
                }
                var number = ++_lastNumber;
                var transaction = new Transaction
                {
                    Number = number,
                    Refund = refund,
                    Amount = amount,
                    Currency = set.TryGetValue(POS_CURRENCY, out var currency) ? currency : "980",
                    Rrn = refund ? set[POS_TRANS_CODE] : $"{DateTime.Now:yyMMdd}{_terminalId.Substring(5)}{number % 1000:D3}",
                    Approval = ((number * 7919 + amount) % 1000000).ToString("D6"),
                    Merchant = merchant,
                    DateTime = DateTime.Now.ToString("yyyyMMddHHmmss")
                };
                _batch.Add(transaction);
                _journal.Add(transaction);
                return new[] { insertCard, Reply(Response.OP_OK, Fields(transaction)) };
            }

            private (string, string)[] Fields(Transaction t)
            {
                var receipt = $"{(t.Refund ? "REFUND" : "PURCHASE")}\nTID {_terminalId} MID {t.Merchant}\nAMOUNT {t.Amount / 100}.{t.Amount % 100:D2} {t.Currency}\nRRN {t.Rrn} AUTH {t.Approval}";
                return new[]
                {
                    (POS_AMOUNT, t.Amount.ToString()), (POS_CURRENCY, t.Currency), (POS_TRANS_ID, t.Number.ToString()),
                    (POS_TRANS_CODE, t.Rrn), (POS_TRANS_APPROVAL, t.Approval), (POS_TRANS_RECEIPT, t.Number.ToString()),
                    (POS_DATE_TIME, t.DateTime), (POS_CARD_PAN, "4111********1111"), (POS_CARD_PAYMENT_SYS, "Visa"),
                    (POS_MERCHANT_ID, t.Merchant), (POS_TERMINAL_ID, _terminalId), (POS_PRINT, receipt)
                };
            }

            private (string, string)[] Totals(string title, string merchant)
            {
                var batch = _batch.Where(t => merchant == null || t.Merchant == merchant).ToList();
                var debit = batch.Where(t => !t.Refund).ToList();
                var credit = batch.Where(t => t.Refund).ToList();
                uint debitAmount = (uint)debit.Sum(t => (long)t.Amount);
                uint creditAmount = (uint)credit.Sum(t => (long)t.Amount);
                var receipt = $"{title}\nTID {_terminalId}\nPURCHASES {debit.Count} {debitAmount / 100}.{debitAmount % 100:D2}\nREFUNDS {credit.Count} {creditAmount / 100}.{creditAmount % 100:D2}";
                return new[]
                {
                    (POS_TERMINAL_ID, _terminalId),
                    (POS_DEBIT_NUMBER, debit.Count.ToString()), (POS_DEBIT_AMOUNT, debitAmount.ToString()),
                    (POS_CREDIT_NUMBER, credit.Count.ToString()), (POS_CREDIT_AMOUNT, creditAmount.ToString()),
                    (POS_CANCELLED_NUMBER, "0"), (POS_CANCELLED_AMOUNT, "0"), (POS_PRINT, receipt)
                };
            }
        }
    }
}
