/*
 * Turns a request body into a T through Newtonsoft deserialization. The HTTP constructor rewinds
 * and reads the whole body, logs it, and then runs the same Read as the string constructor. Read
 * sets bodyData, isDataReading and errorResponse together. A parse exception becomes the
 * exception's mapped code and texts. Empty input becomes ArgumentError with "Parameters is empty".
 */
using System;
using System.IO;
using CommonClasses;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using POSServer.Interface;
using Serilog;

namespace POSServer.Controllers
{
    /// <summary>
    /// Reads a request body (HTTP or a WebSocket message) as T. When it cannot, isDataReading is
    /// false and errorResponse says why.
    /// </summary>
    public class ControllerExecution<T> : IDisposable where T : class
    {
        public bool isDataReading { get; private set; }
        public T bodyData { get; private set; }
        public ErrorResponse errorResponse { get; private set; }

        public ControllerExecution(HttpContext context)
        {
            string body = string.Empty;
            try
            {
                // Rewinding lets the body be read again after something earlier consumed it. A
                // stream that cannot seek throws here; that is ignored, and reading starts from
                // the current position.
                context.Request.Body.Position = 0;
            }
            catch (Exception)
            {
            }
            // Disposing the StreamReader also disposes the request body stream.
            using (var reader = new StreamReader(context.Request.Body))
            {
                body = reader.ReadToEndAsync().Result;
            }
            Log.Information($"Body > {body}");
            Read(body);
        }

        public ControllerExecution(string json)
        {
            Read(json);
        }

        private void Read(string json)
        {
            try
            {
                // Whitespace gives null without calling the parser. The JSON literal null also
                // deserializes to null.
                bodyData = string.IsNullOrWhiteSpace(json) ? null : JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                bodyData = null;
                var data = ex.AdditionalData();
                errorResponse = new ErrorResponse() { success = false, code = data.ErrorCode, description = data.ErrorMessage, error = data.ErrorDescription };
            }
            isDataReading = bodyData != null;
            // errorResponse is still null only when no exception occurred, that is, the input was
            // empty or deserialized to null.
            if (!isDataReading && errorResponse == null)
            {
                errorResponse = new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.ArgumentError.Code(),
                    description = $"{TerminalStatuses.ArgumentError.Description("ua")} > Parameters is empty",
                    error = TerminalStatuses.ArgumentError.DescriptionAdditional("ua")
                };
            }
        }

        public void Dispose()
        {
        }
    }
}
