/*
 * Enumerations shared by the DTOs. ProtocolType and DeviceType carry StringEnumConverter, so they
 * travel as their names, for example "IngenicoBPOS", and an unknown name fails to read.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CommonClasses
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProtocolType
    {
        IngenicoBPOS,
        BPOS1_NO_CONFIRM,
        PrivatJSON,
        Verifone,
        Viva,
        UPT,
        UTTP,
        Pax,
        SSI,
        KKM
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum DeviceType
    {
        Other,
        privatbank,
        Anywhere,
        MonoBank
    }

    public enum ConnectType
    {
        TCP,
        RS232,
        Serial
    }

    /// <summary>
    /// Byte-sized, so its values fit ResponseDTO.txn_type; 0 marks an unset type.
    /// </summary>
    public enum TransactionType : byte
    {
        undefined = 0,
        Purchase = 1,
        Refund = 2,
        Void = 3
    }

    public enum OSFamily
    {
        win_x86,
        linux_x86_64
    }

    public enum typeOS
    {
        unknown,
        win,
        linux,
        mac
    }
}

namespace CommonClasses.JsonDTO
{
}
