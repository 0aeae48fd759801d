/*
 * Carries terminal errors as a status code plus two texts and maps any exception to the same three
 * values. GetServiceCommandException builds the exception from a TerminalStatuses value, with
 * texts in Language. AdditionalData is what callers use to fill an ErrorResponse. It first unwraps
 * AggregateException layers, such as those from Wait or Result, then returns a
 * ServiceCommandsExceptions' own values. Any other exception gets the status that StatusOf picks
 * by its type.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace POSServer.Interface
{
    /// <summary>
    /// An error of a terminal command, with its TerminalStatuses code and texts.
    /// </summary>
    public class ServiceCommandsExceptions : Exception
    {
        public int ErrorCode { get; }
        public string ErrorMessage { get; }
        public string ErrorDescription { get; }

        public ServiceCommandsExceptions(int code, string message, string description) : base(message)
        {
            ErrorCode = code;
            ErrorMessage = message;
            ErrorDescription = description;
        }

        /// <summary>
        /// A null inner still works: AdditionalData maps it to TerminalStatuses.Exception with an
        /// empty message detail.
        /// </summary>
        public ServiceCommandsExceptions(Exception inner) : base(inner?.Message, inner)
        {
            var data = inner.AdditionalData();
            ErrorCode = data.ErrorCode;
            ErrorMessage = data.ErrorMessage;
            ErrorDescription = data.ErrorDescription;
        }
    }

    public class ExceptionAdditionalData
    {
        public int ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public string ErrorDescription { get; set; }
    }

    public static class ExceptionExtension
    {
        /// <summary>
        /// Shared by every text built in this class.
        /// </summary>
        public static string Language { get; set; } = "ua";

        public static ServiceCommandsExceptions GetServiceCommandException(TerminalStatuses status, string details = "")
        {
            // Gives "<description> => <details>", or just the description when details is empty.
            var message = status.Description(Language) + (string.IsNullOrEmpty(details) ? "" : " => " + details);
            return new ServiceCommandsExceptions(status.Code(), message, status.DescriptionAdditional(Language));
        }

        /// <summary>
        /// Code and texts of any exception: a ServiceCommandsExceptions keeps its own, other kinds
        /// are mapped to the closest status.
        /// </summary>
        public static ExceptionAdditionalData AdditionalData(this Exception e)
        {
            // Descends through nested AggregateExceptions to the first inner exception that is not
            // one.
            while (e is AggregateException && e.InnerException != null)
                e = e.InnerException;
            if (e is ServiceCommandsExceptions sce)
            {
                return new ExceptionAdditionalData { ErrorCode = sce.ErrorCode, ErrorMessage = sce.ErrorMessage, ErrorDescription = sce.ErrorDescription };
            }
            var status = StatusOf(e);
            return new ExceptionAdditionalData
            {
                ErrorCode = status.Code(),
                ErrorMessage = $"{status.Description(Language)} => {e?.Message}",
                ErrorDescription = status.DescriptionAdditional(Language)
            };
        }

        private static TerminalStatuses StatusOf(Exception e)
        {
            switch (e)
            {
                // Socket error codes that are not listed map to HostUnreachable.
                case SocketException socket:
                    switch (socket.SocketErrorCode)
                    {
                        case SocketError.ConnectionRefused: return TerminalStatuses.ConnectionRefused;
                        case SocketError.HostNotFound: return TerminalStatuses.HostNotFound;
                        case SocketError.NetworkUnreachable: return TerminalStatuses.NetworkUnreachable;
                        case SocketError.TimedOut: return TerminalStatuses.TimedOut;
                        default: return TerminalStatuses.HostUnreachable;
                    }
                case TimeoutException _:
                    return TerminalStatuses.TimedOut;
                case UnauthorizedAccessException _:
                    return TerminalStatuses.UnauthorizedAccess;
                // Must stay above the plain IOException case. Network streams wrap socket failures
                // in IOException, and these are mapped by their socket code.
                case IOException io when io.InnerException is SocketException inner:
                    return StatusOf(inner);
                case IOException _:
                    return TerminalStatuses.IOExceptionTerminal;
                // This also covers derived kinds such as ArgumentNullException.
                case ArgumentException _:
                    return TerminalStatuses.ArgumentError;
                // Newtonsoft's reader and serialization exceptions derive from this type.
                case Newtonsoft.Json.JsonException _:
                    return TerminalStatuses.JsonFormatError;
                default:
                    return TerminalStatuses.Exception;
            }
        }
    }
}
