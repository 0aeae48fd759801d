/*
 * Base class for terminal drivers. Each driver must implement GetTerminalInfo, and every other
 * operation has a default that a driver may override. Ping defaults to GetTerminalInfo.
 * GetAcquirers and GetMerchants throw a MethodIsNotSupported service command exception. The
 * BaseResponseDTO operations return the failed answer that NotSupported builds.
 * BreakCurrentCommand wraps that same answer in a failed Result.
 */
using System.Collections.Generic;
using CommonClasses;
using POSServer.Interface;

namespace POSServer.POSTerminals
{
    /// <summary>
    /// A terminal driver. Every driver reports its terminal; an operation a driver does not
    /// override answers MethodIsNotSupported.
    /// </summary>
    public abstract class POSInterfaceBase
    {
        protected POSInterfaceBase()
        {
        }

        public abstract Result GetTerminalInfo();

        /// <summary>
        /// A driver that does not override Ping tests its link with a full terminal info request.
        /// </summary>
        public virtual Result Ping()
        {
            return GetTerminalInfo();
        }

        /// <summary>
        /// Unlike the BaseResponseDTO operations below, these two throw instead of returning a
        /// failed answer, so callers have to catch.
        /// </summary>
        public virtual Dictionary<int, string> GetAcquirers()
        {
            throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.MethodIsNotSupported, "GetAcquirers");
        }

        public virtual Merchants GetMerchants()
        {
            throw ExceptionExtension.GetServiceCommandException(TerminalStatuses.MethodIsNotSupported, "GetMerchants");
        }

        public virtual BaseResponseDTO TransactionStatus(uint idTransaction, TransactionType transactionType = TransactionType.Purchase)
        {
            return NotSupported("TransactionStatus");
        }

        public virtual BaseResponseDTO Purchase(PerformPurchaseDTO value)
        {
            return NotSupported("Purchase");
        }

        public virtual BaseResponseDTO Refund(PerformVoidDTO value)
        {
            return NotSupported("Refund");
        }

        public virtual BaseResponseDTO Void(PerformVoidDTO value)
        {
            return NotSupported("Void");
        }

        public virtual BaseResponseDTO GetBatchTotals(string merchant_id = "")
        {
            return NotSupported("GetBatchTotals");
        }

        public virtual BaseResponseDTO PrintBatchTotals(string merchant_id = "")
        {
            return NotSupported("PrintBatchTotals");
        }

        public virtual BaseResponseDTO PrintBatchJournal(string merchant_id = "")
        {
            return NotSupported("PrintBatchJournal");
        }

        public virtual BaseResponseDTO Settlement(string merchant_id = "")
        {
            return NotSupported("Settlement");
        }

        public virtual BaseResponseDTO PrintLastSettleCopy(string merchant_id = "")
        {
            return NotSupported("PrintLastSettleCopy");
        }

        public virtual Result BreakCurrentCommand()
        {
            var answer = NotSupported("BreakCurrentCommand");
            // Fields are crossed on purpose: answer.error goes to description and answer.msg goes
            // to error. Result.Fail then maps description to Error and error to Description, so
            // Error ends up as the "... => BreakCurrentCommand" text and Description as the
            // additional text.
            return Result.Fail(new ErrorResponse { success = false, code = answer.code, description = answer.error, error = answer.msg });
        }

        /// <summary>
        /// The texts are always in "ua". For example, Purchase gives error
        /// "&lt;MethodIsNotSupported description&gt; =&gt; Purchase" and msg the additional
        /// description.
        /// </summary>
        private static BaseResponseDTO NotSupported(string method)
        {
            return new BaseResponseDTO
            {
                success = false,
                code = TerminalStatuses.MethodIsNotSupported.Code(),
                error = $"{TerminalStatuses.MethodIsNotSupported.Description("ua")} => {method}",
                msg = TerminalStatuses.MethodIsNotSupported.DescriptionAdditional("ua")
            };
        }
    }
}
