// Stand-in for an SSI JSON card terminal. Frames both ways: 02 66 01, the JSON's length
// (big-endian), the UTF-8 JSON and its LRC (XOR of the JSON bytes); one reply per request, a
// request with a wrong header or LRC gets errorCode "30". The terminal keeps its open batch,
// invoice counter and last results across connections (the server opens one per request).
// - Purchase answers at once with the transaction. Refund, Void, XReport and ZReport answer
//   {"error":false}; the outcome is read with GetStatus ("Standby" once done) and then
//   GetLastResult (Refund, Void) or GetLastReport (reports).
// - Amounts come as major units ("12.34" or "12,34") and are answered the same way; report
//   totals are in minor units. Sale totals count the purchases not voided, refund totals the
//   refunds. ZReport closes the batch (of the merchant asked for, or all) and keeps its receipt
//   for GetLastReportReceipt.
// - Failures: an amount ending in .51 is declined with bank code "51" (insufficient funds); a
//   refund ending in .28 finds the terminal busy (GetStatus "error":true, status "Busy"); a bad
//   amount gives "13", a void of an invoice not in the batch "12", an unknown method "12".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

namespace TerminalSimulator
{
    /// <summary>
    /// The SSI JSON terminal and its batch.
    /// </summary>
    internal class SsiTerminal
    {
        private readonly object sync = new object();
        private readonly List<Transaction> batch = new List<Transaction>();
        private int lastInvoice;
        private JsonObject lastResult;
        private JsonObject lastReport;
        private string lastSettlementReceipt;
        private bool busy;

        public string TerminalId { get; set; }
        public bool BadLrc { get; set; }

        private string MerchantId => "M" + TerminalId.Substring(1);

        private class Transaction
        {
            public int Invoice;
            public string Name;
            public long Amount;
            public string Merchant;
            public string Rrn;
            public string AuthCode;
            public bool Voided;
        }

        public void Serve(Stream stream)
        {
            while (true)
            {
                var header = Simulator.ReadExactly(stream, 5);
                if (header == null)
                    return;
                int length = header[3] << 8 | header[4];
                var body = Simulator.ReadExactly(stream, length + 1);
                if (body == null)
                    return;
                JsonObject reply;
                if (header[0] != 0x02 || header[1] != 0x66 || header[2] != 0x01 || Simulator.Lrc(body, length) != body[length])
                    reply = Error("30", "Format error");
                else
                {
                    try
                    {
                        lock (sync)
                            reply = Answer(JsonNode.Parse(Encoding.UTF8.GetString(body, 0, length)).AsObject());
                    }
                    catch (Exception ex) when (ex is System.Text.Json.JsonException || ex is InvalidOperationException)
                    {
                        reply = Error("30", "Format error");
                    }
                }
                var frame = Simulator.SsiFrame(Encoding.UTF8.GetBytes(reply.ToJsonString()), BadLrc);
                stream.Write(frame, 0, frame.Length);
            }
        }

        private JsonObject Answer(JsonObject request)
        {
            var p = request["params"] as JsonObject ?? new JsonObject();
            string merchant = Text(p, "merchantId");
            switch ((string)request["method"])
            {
                case "GetTerminalInfo":
                    return Ok(new JsonObject
                    {
                        ["terminalId"] = TerminalId,
                        ["merchantId"] = MerchantId,
                        ["terminalModel"] = "SSI-SIM",
                        ["terminalSerialNumber"] = "SN" + TerminalId.Substring(1)
                    });
                case "Purchase":
                    {
                        var amount = Amount(p);
                        if (amount.error != null)
                            return amount.error;
                        var purchase = Add("Purchase", amount.minor, merchant);
                        var result = Params(purchase);
                        if (Text(p, "discountedAmount") != null)
                            result["discountedAmount"] = Major(Minor(Text(p, "discountedAmount")) ?? 0);
                        return Ok(result);
                    }
                case "Refund":
                    {
                        var amount = Amount(p);
                        busy = amount.error == null && amount.minor % 100 == 28;
                        if (!busy)
                            lastResult = amount.error ?? Ok(Params(Add("Refund", amount.minor, merchant)));
                        return Ok(null);
                    }
                case "Void":
                    {
                        var original = batch.FirstOrDefault(t => t.Name == "Purchase" && !t.Voided && t.Invoice.ToString(CultureInfo.InvariantCulture) == Text(p, "invoiceNum"));
                        if (original == null)
                        {
                            lastResult = Error("12", "Invalid transaction");
                            return Ok(null);
                        }
                        original.Voided = true;
                        var cancel = Add("Void", original.Amount, original.Merchant);
                        cancel.Rrn = original.Rrn;
                        lastResult = Ok(Params(cancel));
                        return Ok(null);
                    }
                case "XReport":
                case "ZReport":
                    lastReport = Report((string)request["method"], merchant, (bool?)p["isDetailReport"] ?? false);
                    return Ok(null);
                case "GetStatus":
                    if (busy)
                    {
                        busy = false;
                        var status = Error("", "Terminal is busy");
                        status["status"] = "Busy";
                        return status;
                    }
                    var standby = Ok(null);
                    standby["status"] = "Standby";
                    return standby;
                case "GetLastResult":
                    return lastResult ?? Error("21", "No transaction");
                case "GetLastReport":
                    return lastReport ?? Error("21", "No report");
                case "GetLastReportReceipt":
                    return lastSettlementReceipt == null ? Error("21", "No settlement") : Ok(new JsonObject { ["receipt"] = lastSettlementReceipt });
                default:
                    return Error("12", "Unknown method");
            }
        }

        /// <summary>
        /// Totals of the batch (of one merchant if one is named); a Z report also closes it.
        /// </summary>
        private JsonObject Report(string name, string merchant, bool detail)
        {
            var transactions = batch.Where(t => string.IsNullOrEmpty(merchant) || t.Merchant == merchant).ToList();
            var sales = transactions.Where(t => t.Name == "Purchase" && !t.Voided).ToList();
            var refunds = transactions.Where(t => t.Name == "Refund").ToList();
            var receipt = new StringBuilder($"{name} {TerminalId}\n");
            if (detail)
                foreach (var t in transactions)
                    receipt.Append($"{t.Invoice} {t.Name} {Major(t.Amount)}{(t.Voided ? " voided" : "")}\n");
            receipt.Append($"SALE {sales.Count} {Major(sales.Sum(t => t.Amount))}\n");
            receipt.Append($"REFUND {refunds.Count} {Major(refunds.Sum(t => t.Amount))}\n");
            if (name == "ZReport")
            {
                batch.RemoveAll(transactions.Contains);
                lastSettlementReceipt = receipt.ToString();
            }
            return Ok(new JsonObject
            {
                ["terminalId"] = TerminalId,
                ["merchantId"] = string.IsNullOrEmpty(merchant) ? MerchantId : merchant,
                ["originalTrnName"] = name,
                ["totalSaleCount"] = sales.Count.ToString(CultureInfo.InvariantCulture),
                ["totalSaleAmount"] = sales.Sum(t => t.Amount).ToString(CultureInfo.InvariantCulture),
                ["totalRefundCount"] = refunds.Count.ToString(CultureInfo.InvariantCulture),
                ["totalRefundAmount"] = refunds.Sum(t => t.Amount).ToString(CultureInfo.InvariantCulture),
                ["receipt"] = receipt.ToString()
            });
        }

        private Transaction Add(string name, long amount, string merchant)
        {
            int invoice = ++lastInvoice;
            var transaction = new Transaction
            {
                Invoice = invoice,
                Name = name,
                Amount = amount,
                Merchant = string.IsNullOrEmpty(merchant) ? MerchantId : merchant,
                Rrn = (100000000000L + invoice * 7919L + amount % 1000).ToString(CultureInfo.InvariantCulture),
                AuthCode = ((invoice * 104729L + amount) % 1000000).ToString("D6", CultureInfo.InvariantCulture)
            };
            batch.Add(transaction);
            return transaction;
        }

        private JsonObject Params(Transaction t)
        {
            return new JsonObject
            {
                ["transAmount"] = Major(t.Amount),
                ["transCurrency"] = "980",
                ["merchantId"] = t.Merchant,
                ["terminalId"] = TerminalId,
                ["invoiceNum"] = t.Invoice.ToString(CultureInfo.InvariantCulture),
                ["rrn"] = t.Rrn,
                ["authCode"] = t.AuthCode,
                ["pan"] = "4111********1111",
                ["posEntryMode"] = "CONTACTLESS",
                ["originalTrnName"] = t.Name,
                ["receipt"] = $"{t.Name} {Major(t.Amount)} UAH\nRRN {t.Rrn}\nAUTH {t.AuthCode}\nINVOICE {t.Invoice}\n"
            };
        }

        /// <summary>
        /// The request's transAmount in minor units, or the terminal's refusal.
        /// </summary>
        private (long minor, JsonObject error) Amount(JsonObject p)
        {
            var minor = Minor(Text(p, "transAmount"));
            if (minor == null || minor <= 0)
                return (0, Error("13", "Invalid amount"));
            if (minor % 100 == 51)
                return (0, Error("51", "Insufficient funds"));
            return (minor.Value, null);
        }

        private static long? Minor(string major)
        {
            if (major != null && decimal.TryParse(major.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value))
                return (long)(value * 100);
            return null;
        }

        private static string Major(long minor)
        {
            return (minor / 100m).ToString("0.00", CultureInfo.InvariantCulture);
        }

        private static string Text(JsonObject p, string name)
        {
            return p[name]?.ToString();
        }

        private static JsonObject Ok(JsonObject parameters)
        {
            var reply = new JsonObject { ["error"] = false };
            if (parameters != null)
                reply["params"] = parameters;
            return reply;
        }

        private static JsonObject Error(string code, string description)
        {
            return new JsonObject { ["error"] = true, ["errorCode"] = code, ["errorDescription"] = description };
        }
    }
}
