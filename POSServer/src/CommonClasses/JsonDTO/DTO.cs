/*
 * Data shapes the server reads and writes as JSON. A DeviceDTO describes one terminal, and its
 * properties field passes through ConnectPropertiesConverter, which builds the TCP, RS232 or Linux
 * serial subclass from the keys present. BaseResponseDTO wraps a ResponseDTO result.
 * PerformPurchaseDTO and PerformVoidDTO carry decimal amounts in major units, while ResponseDTO
 * uses unsigned minor units.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using POSServer.Interface;

namespace CommonClasses
{
    /// <summary>
    /// A registered terminal: its bank, protocol and connection parameters.
    /// </summary>
    public class DeviceDTO
    {
        public string id;
        public string name;
        public DeviceType type;
        /// <summary>
        /// The bank's name when type is Other.
        /// </summary>
        public string bankName;
        public ProtocolType protocol;
        public string codeRegistation;
        [JsonConverter(typeof(ConnectPropertiesConverter))]
        public ConnectProperties properties;
        public bool connected;
    }

    /// <summary>
    /// Connection parameters of a terminal; one of TCPConnectProperties, RS232ConnectProperties or
    /// LinuxRS232ConnectProperties.
    /// </summary>
    public class ConnectProperties
    {
    }

    public class TCPConnectProperties : ConnectProperties
    {
        public string host;
        public uint port;
    }

    public class RS232ConnectProperties : ConnectProperties
    {
        public uint port;
        /// <summary>
        /// Stays 115200 when the JSON has no baudrate, because the object is built with its
        /// initializers before the keys present are filled in.
        /// </summary>
        public uint baudrate = 115200;
        public string merchant_id;
    }

    public class LinuxRS232ConnectProperties : ConnectProperties
    {
        /// <summary>
        /// A string, so a quoted port such as "3" is read as a Linux device path, not as a COM
        /// number.
        /// </summary>
        public string port;
        public uint baudrate = 115200;
        public string merchant_id;
    }

    public class BaseResponseDTO
    {
        public bool success;
        /// <summary>
        /// Left out of the JSON when 0. With error, msg and result null as well, new
        /// BaseResponseDTO { success = true } writes only {"success":true}, provided terminalStatus
        /// is at its default.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public int code;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string error;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string msg;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public ResponseDTO result;
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public TerminalStatuses terminalStatus;
    }

    /// <summary>
    /// Transaction or report data returned by a terminal. Amounts are in minor units.
    /// </summary>
    public class ResponseDTO
    {
        /// <summary>
        /// Unsigned minor units: 12.34 in a two-decimal currency is 1234, and a negative amount
        /// cannot be held.
        /// </summary>
        public uint amount;
        public uint add_amount;
        public uint discountedAmount;
        public string currency_code;
        /// <summary>
        /// One byte, which fits TransactionType's byte values 0 to 3.
        /// </summary>
        public byte txn_type;
        public uint txn_num;
        public uint invoice_num;
        public string rrn;
        public string auth_code;
        public string date_time;
        public string pan;
        public string exp_date;
        public string card_holder;
        public ushort entry_mode;
        public string merchant_id;
        public string terminal_id;
        public string terminal_info;
        public string bank_name;
        public string bankAcquirer;
        public string payment_system;
        public string issuer_name;
        public string emv_aid;
        public string receipt;
        public uint totals_debit_num;
        public uint totals_debit_amt;
        public uint totals_credit_num;
        public uint totals_credit_amt;
        public uint totals_cancelled_num;
        public uint totals_cancelled_amt;
        /// <summary>
        /// Created empty, so entries can be added without a null check; it is written as a nested
        /// object.
        /// </summary>
        public Dictionary<string, object> AdditionalProperties = new Dictionary<string, object>();
    }

    public class ErrorResponse
    {
        public bool success;
        public int code;
        public string description;
        public string error;
        public object result;
    }

    public class ValidationError
    {
        public string msg;
        public string type;
    }

    public class HTTPValidationError
    {
        public ValidationError[] detail;
    }

    /// <summary>
    /// A purchase; amount is in major units (12.34).
    /// </summary>
    public class PerformPurchaseDTO
    {
        /// <summary>
        /// A decimal in major units, so 12.34 is held exactly.
        /// </summary>
        public decimal amount;
        public decimal discountedAmount;
        public string merchant_id;
    }

    /// <summary>
    /// A cancel: a refund of the transaction with the given RRN, or a void of the given invoice.
    /// </summary>
    public class PerformVoidDTO
    {
        public decimal amount;
        public string rrn;
        /// <summary>
        /// A string, unlike the uint invoice_num in ResponseDTO.
        /// </summary>
        public string invoicenum;
        public string merchant_id;
    }

    public class Merchant
    {
        public string id;
        public string name;
    }

    public class Merchants
    {
        public Merchant[] merchants;
    }
}
