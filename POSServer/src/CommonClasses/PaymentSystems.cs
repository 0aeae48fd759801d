/*
 * Holds the list of known payment systems and turns a free-text payment system name into one of
 * their short names. Each enum member carries an EnumMember display value, but the lookup compares
 * only against the member names.
 */
using System;
using System.Runtime.Serialization;

namespace CommonClasses
{
    class PaymentSystems
    {
        /// <summary>
        /// Declaration order matters: GetPaymentSystemName tests members in this order and stops at
        /// the first match, starting with None.
        /// </summary>
        public enum PaymentSystem
        {
            [EnumMember(Value = "None")]
            None,
            [EnumMember(Value = "Система електронних платежів (СЕП)")]
            SEP,
            [EnumMember(Value = "Visa")]
            Visa,
            [EnumMember(Value = "MasterCard")]
            MasterCard,
            [EnumMember(Value = "NovaPay")]
            NovaPay,
            [EnumMember(Value = "American Express")]
            AmericanExpress,
            [EnumMember(Value = "INTELEXPRESS")]
            INTELEXPRESS,
            [EnumMember(Value = "ТОВ \"ПОРТМОНЕ\"")]
            Portmone,
            [EnumMember(Value = "ТОВ \"УНІВЕРСАЛЬНИЙ ДАТА ЦЕНТР\"")]
            iPay,
            [EnumMember(Value = "ТОВ \"ПРИКЛАД ПРОЦЕСИНГ\"")]
            TELVITO,
            [EnumMember(Value = "ТОВ \"ЕЙАЙ ФІНТЕК\"")]
            EI_FINTEC,
            [EnumMember(Value = "ТОВ \"ІЗІТРАНСФЕР\"")]
            IZITRANSFER,
            [EnumMember(Value = "КОМПАНІЯ ПРОФІКС")]
            PROFIX,
            [EnumMember(Value = "ТОВ \"ФІБО ПЛЮС\"")]
            FIBO_PLUS
        }

        /// <summary>
        /// Returns an empty string for null or empty input. Otherwise it returns the name of the
        /// first enum member contained in the input, ignoring case, or the input unchanged if none
        /// matches. For example, "VISA CLASSIC" returns "Visa", "World Mastercard" returns
        /// "MasterCard", and "Cash" comes back as "Cash".
        /// </summary>
        public static string GetPaymentSystemName(string paymentSystemName)
        {
            if(string.IsNullOrEmpty(paymentSystemName))
            {
                return string.Empty;
            }
            string returnName = paymentSystemName;
            foreach (PaymentSystem value in Enum.GetValues(typeof(PaymentSystem)))
            {
                string paymentSystem = value.ToString();
                try
                {
                    if(returnName.IndexOf(paymentSystem, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        returnName = paymentSystem;
                        break;
                    }
                }
                catch(ArgumentNullException) { }
                catch(Exception) { }
            }
            return returnName;
        }
    }
}
