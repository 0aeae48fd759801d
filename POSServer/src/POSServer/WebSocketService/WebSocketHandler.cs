/*
 * Serves the POS WebSocket endpoints under /api/devices and /api/pos. Acceptor checks the request
 * path, accepts the socket, builds a WebSocketHandler from the lowercased URL and picks one
 * message handler from the path segments. Run then reads whole messages through Receive and raises
 * OnOpen, OnMessage and OnClose. Each message handler calls a service, sorts the returned Result
 * by its type into a JSON body, and hands that body to SendAsync. SendAsync lets one send at a
 * time through the semaphore, and Run takes the same semaphore before answering a client's close.
 */
using CommonClasses;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using POSServer.Controllers;
using POSServer.Decorators;
using POSServer.Interface;
using Sentry;
using Serilog;
using Serilog.Context;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace POSServer.WebSocketService
{
    /// <summary>
    /// One instance per accepted socket. The three events start as empty delegates, so Invoke never
    /// meets null, and anything added with += runs after the empty default.
    /// </summary>
    class WebSocketHandler
    {
        /// <summary>
        /// 10 * 1024 = 10240 bytes: the size of the read buffer in Receive and the
        /// ReceiveBufferSize given to the WebSocket middleware in Map.
        /// </summary>
        public const int BufferSize = 1024 *10;
        public Action<WebSocket> OnOpen { get; set; } = delegate(WebSocket webSocket) { };
        public Action<WebSocket> OnClose { get; set; } = delegate(WebSocket webSocket) { };
        public Action<WebSocket, string> OnMessage { get; set; } = delegate (WebSocket webSocket, string message) { };
        /// <summary>
        /// The socket that Run reads from and that every message handler below replies on.
        /// </summary>
        private readonly WebSocket _socket; 
        // One send at a time on the socket: the message handlers do not wait for their answers.
        private readonly SemaphoreSlim sending = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Left null by the one-argument constructor; Acceptor reads Uri.AbsolutePath and
        /// Uri.Segments, so it uses the string constructor.
        /// </summary>
        private readonly Uri Uri;
        /// <summary>
        /// Static, so one setting serves every connection; it picks the language of the
        /// TerminalStatuses texts in every error response built here.
        /// </summary>
        public static string Language { get; set; } = "ua";

        public WebSocketHandler(WebSocket socket)
        {
            _socket = socket;
        }
        public WebSocketHandler(WebSocket socket, string uri)
        {
            _socket = socket;
            // The Uri constructor throws UriFormatException if uri is not an absolute URI.
            Uri = new Uri(uri);
        }
        public WebSocketHandler(WebSocket socket, HttpContext context)
        {
            _socket = socket;
            // Unlike the URL built in Acceptor, this one keeps PathBase; it is lowercased too, so
            // later path and segment matches are case-folded.
            Uri = new Uri(string.Format("{0}://{1}{2}{3}", context.Request.Scheme, context.Request.Host, context.Request.PathBase, context.Request.Path).ToLower());
        }

        /// <summary>
        /// Sends message as UTF-8 text on socket, which need not be _socket. Every branch sets
        /// sendAnswer to false, so the loop body runs once. A socket that is not Open drops the
        /// message, and a failed send is written to the console and swallowed, so callers never see
        /// an exception from the send itself. The semaphore is held for the whole attempt and freed
        /// in finally, so a later caller is not left waiting after a failure.
        /// </summary>
        public async Task SendAsync(WebSocket socket, string message)
        {
            await sending.WaitAsync();
            try
            {
                bool sendAnswer = true;
                while (sendAnswer)
                {
                    if (socket.State == WebSocketState.Open)
                    {
                        Byte[] send_data = Encoding.UTF8.GetBytes(message);

                        try
                        {
                            // endOfMessage is true, so the whole text goes out as a single
                            // complete message.
                            await socket.SendAsync(new ArraySegment<byte>(send_data, 0, send_data.Length), WebSocketMessageType.Text, true, CancellationToken.None);
                            Console.WriteLine("Return : " + message);
                            // Prints the bytes as dash-separated hex pairs; for example, "OK"
                            // gives 4F-4B.
                            Console.WriteLine("HEX : " + BitConverter.ToString(send_data));
                            sendAnswer = false;
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Exception > " + ex.Message);
                            sendAnswer = false;
                        }
                    }
                    else
                    {
                        sendAnswer = false;
                    }                
                }
            }
            finally
            {
                sending.Release();
            }
        }

        /// <summary>
        /// Raises OnOpen, then reads until the socket leaves the Open state. Any exception out of
        /// Receive or a handler is logged as fatal through Serilog and reported through OnClose; it
        /// is not rethrown to Acceptor.
        /// </summary>
        private async Task Run()
        {
            OnOpen.Invoke(_socket);

            try
            {
                await Receive(_socket, (result, _buffer) =>
                {
                    switch (result.MessageType)
                    {
                        case WebSocketMessageType.Text:
                        {
                            // Receive hands over an array holding only the joined message, so
                            // result.Count equals its length.
                            string s = Encoding.UTF8.GetString(_buffer, 0, result.Count);
                            // The OnMessage delegates set up in Acceptor are void-returning async
                            // methods, so Invoke does not wait for any send awaited inside them
                            // before the next read.
                            OnMessage.Invoke(_socket, s);
                        }
                        break;
                        // A close frame reaches here with Count 0 and an empty array. After it the
                        // socket state is CloseReceived, so the Receive loop ends.
                        case WebSocketMessageType.Close:
                            OnClose.Invoke(_socket);
                            break;
                    }
                });
                // Answers the client's close frame after the answer being sent.
                if (_socket.State == WebSocketState.CloseReceived)
                {
                    // Taking the semaphore makes the close frame wait until any send in progress
                    // has ended.
                    await sending.WaitAsync();
                    await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                    sending.Release();
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.Fatal(ex, "Unhandled exception");
                OnClose.Invoke(_socket);
            }
        }
        /// <summary>
        /// Reuses one 10240-byte buffer for every read and copies each frame into a fresh
        /// MemoryStream until EndOfMessage. For example, a 25,000-byte text message needs at least
        /// three reads (10240, 10240, 4520), and handler receives one result with Count 25000 and
        /// EndOfMessage true. The message type is taken from the last frame read.
        /// </summary>
        private async Task Receive(WebSocket socket, Action<WebSocketReceiveResult, byte[]> handler)
        {
            Byte[] buffer = new Byte[BufferSize];
            while (socket.State == WebSocketState.Open)
            {   
                // A message may come in several frames; the handler gets it whole.
                using var message = new System.IO.MemoryStream();
                WebSocketReceiveResult bytesReceived;
                do
                {
                    bytesReceived = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    message.Write(buffer, 0, bytesReceived.Count);
                } while (!bytesReceived.EndOfMessage);
                // A new result replaces the last frame's, so Count covers all frames; the close
                // status of a close frame is not carried over.
                handler(new WebSocketReceiveResult((int)message.Length, bytesReceived.MessageType, true), message.ToArray());
            }
        }

        /// <summary>
        /// Request entry point for the POS WebSocket endpoints. Non-WebSocket requests, and paths
        /// that start with neither /api/devices nor /api/pos (case ignored), return before any
        /// socket is accepted.
        /// </summary>
        public async static Task Acceptor(HttpContext context)
        {
            if (context.WebSockets.IsWebSocketRequest == false) return;

            // A missing path becomes empty and so fails both prefix checks below.
            string uri = context.Request.Path.HasValue ? context.Request.Path.Value : string.Empty;
            if (!uri.StartsWith("/api/devices", StringComparison.OrdinalIgnoreCase)
                && !uri.StartsWith("/api/pos",     StringComparison.OrdinalIgnoreCase)) return;

            // Set to false only for an unknown device_id; the socket is then closed after the
            // error reply instead of running.
            bool acceptSocket = true;

            WebSocket socket = await context.WebSockets.AcceptWebSocketAsync();
            // Built without PathBase and lowercased, so the switch below matches lowercase paths
            // and device_id arrives in lowercase.
            WebSocketHandler handler = new WebSocketHandler(socket, string.Format("{0}://{1}{2}", context.Request.Scheme, context.Request.Host, context.Request.Path)  .ToLower());
            handler.OnOpen += delegate (WebSocket _socket)
            {
                Console.WriteLine("OnOpen");
            };
            handler.OnClose += delegate (WebSocket _socket)
            {
                Console.WriteLine("OnClose");
            };

        
            // A path that matches neither case leaves OnMessage as the empty default, so Run reads
            // and drops its messages.
            switch (handler.Uri.AbsolutePath)
            {
                case var path when path.StartsWith("/api/devices"):
                    // Segments keep their trailing slash: /api/devices/register gives "/", "api/",
                    // "devices/", "register". Any other count, such as bare /api/devices or a
                    // deeper path, selects "info".
                    string sub_endpoint = handler.Uri.Segments.Length == 4 ? handler.Uri.Segments[3].Replace("/", "") : "info";
                    switch (sub_endpoint)
                    {
                        // Each message body is passed on as the registration data.
                        case "register":
                            handler.OnMessage += async delegate (WebSocket _socket, string message)
                            {
                                handler.RegisterTerminalMessage(message);
                            };
                            break;
                        case "info":
                            // Each message, whatever its text, calls GetDeviceData with an empty
                            // argument; the text itself is not used.
                            handler.OnMessage += async delegate (WebSocket _socket, string message)
                            {
                                handler.GetTerminalMessage("");
                            };
                            break;
                        // Any other sub-endpoint echoes each message back with the prefix "Echo:
                        // ".
                        default:
                            handler.OnMessage += async delegate (WebSocket _socket, string message)
                            {
                                Console.WriteLine("OnMessage " + message);
                                await handler.SendAsync(socket, "Echo: " + message);
                            };
                            break;
                    }
                    break;

                case var path when path.StartsWith("/api/pos"):
                    // For example, /api/pos/t1/purchase has five segments, so device_id is "t1"
                    // and command is "purchase". /api/pos/saveconfig has four, so command is
                    // "saveconfig" and device_id stays empty, which fails the device lookups
                    // below.
                    string device_id = handler.Uri.Segments.Length == 5? handler.Uri.Segments[3].Replace("/", "") : "";
                    string command = handler.Uri.Segments.Length == 5 ? handler.Uri.Segments[4].Replace("/", "") :
                                     handler.Uri.Segments.Length == 4 ? handler.Uri.Segments[3].Replace("/", "") : "";

                    switch (command)
                    {
                        // saveconfig ignores the message text and needs no device_id.
                        case "saveconfig":
                            handler.OnMessage += async delegate (WebSocket _socket, string message)
                            {
                                handler.SaveConfigMessage();
                            };
                            break;
                        case "purchase":
                            // The lookup uses the lowercased id. The socket is passed to the
                            // device entry's AddConnection before any message is read.
                            if (Program.devices.ContainsKey(device_id))
                            {
                                Program.devices[device_id].AddConnection(socket);

                                handler.OnMessage += async delegate (WebSocket _socket, string message)
                                {
                                    handler.PurchaseTerminalMessage(device_id, message);
                                };
                            }
                            else
                            {
                                // The error is sent on the open socket, and Acceptor then closes
                                // the socket's output instead of calling Run.
                                acceptSocket = false;
                                CommonClasses.ErrorResponse error = new CommonClasses.ErrorResponse()
                                {
                                    success = false,
                                    code = TerminalStatuses.DeviceIdNotFound.Code(),
                                    description = TerminalStatuses.DeviceIdNotFound.Description(Language),
                                    error = TerminalStatuses.DeviceIdNotFound.DescriptionAdditional(Language)
                                };
                                await handler.SendAsync(socket, Newtonsoft.Json.JsonConvert.SerializeObject(error));
                            }
                        break;

                        // Same flow as purchase; each message goes to CancelledTerminalMessage.
                        case "cancel":
                            if (Program.devices.ContainsKey(device_id))
                            {
                                Program.devices[device_id].AddConnection(socket);

                                handler.OnMessage += async delegate (WebSocket _socket, string message)
                                {
                                    handler.CancelledTerminalMessage(device_id, message);
                                };
                            }
                            else
                            {
                                acceptSocket = false;
                                CommonClasses.ErrorResponse error = new CommonClasses.ErrorResponse()
                                {
                                    success = false,
                                    code = TerminalStatuses.DeviceIdNotFound.Code(),
                                    description = TerminalStatuses.DeviceIdNotFound.Description(Language),
                                    error = TerminalStatuses.DeviceIdNotFound.DescriptionAdditional(Language)
                                };
                                await handler.SendAsync(socket, Newtonsoft.Json.JsonConvert.SerializeObject(error));
                            }
                        break;

                        // Same flow again; LastResultTerminalMessage does not use the message
                        // text.
                        case "last-result":
                            if (Program.devices.ContainsKey(device_id))
                            {
                                Program.devices[device_id].AddConnection(socket);

                                handler.OnMessage += async delegate (WebSocket _socket, string message)
                                {
                                    handler.LastResultTerminalMessage(device_id, message);
                                };
                            }
                            else
                            {
                                acceptSocket = false;
                                CommonClasses.ErrorResponse error = new CommonClasses.ErrorResponse()
                                {
                                    success = false,
                                    code = TerminalStatuses.DeviceIdNotFound.Code(),
                                    description = TerminalStatuses.DeviceIdNotFound.Description(Language),
                                    error = TerminalStatuses.DeviceIdNotFound.DescriptionAdditional(Language)
                                };
                                await handler.SendAsync(socket, Newtonsoft.Json.JsonConvert.SerializeObject(error));
                            }
                        break;


                        default:
                            handler.OnMessage += async delegate (WebSocket _socket, string message)
                            {
                                Console.WriteLine("OnMessage " + message);
                                await handler.SendAsync(socket, "Echo: " + message);
                            };
                            break;
                    }
                    break;
            }

            // Run is awaited here, so the request does not finish until the socket leaves the Open
            // state or fails.
            if (acceptSocket) await handler.Run();
            else await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }

        /// <summary>
        /// Turns on the ASP.NET Core WebSocket middleware with a 60-second keep-alive interval and
        /// a receive buffer of BufferSize bytes; it does not itself route requests to Acceptor.
        /// </summary>
        public static void Map(Microsoft.AspNetCore.Builder.IApplicationBuilder app)
        {
            var webSocketOptions = new Microsoft.AspNetCore.Builder.WebSocketOptions()
            {
                KeepAliveInterval = TimeSpan.FromSeconds(60),
                ReceiveBufferSize = BufferSize
            };
            app.UseWebSockets(webSocketOptions);
        }

        /// <summary>
        /// The message handlers below share a pattern. Each calls a service, then tests the Result
        /// against the success type first, then HTTPValidationError, ValidationError and
        /// ErrorResponse, and serializes the matching _data. A null Result, or one of any other
        /// type, becomes a ResultCodeIsUnknown error, and an exception becomes an error filled from
        /// ex.AdditionalData(). Sends are started and not awaited.
        /// </summary>
        protected void GetTerminalMessage(string data)
        {
            try
            {
                Result result = POSWebService.GetDeviceData(data);

                // The success type here is an array of DeviceDTO; a Result carrying a single
                // DeviceDTO falls to the unknown branch.
                if (result is Result<CommonClasses.DeviceDTO[]> responseOK) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseOK._data));
                else
                if (result is Result<CommonClasses.HTTPValidationError> responseHTTPValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseHTTPValidationError._data));
                else
                if (result is Result<CommonClasses.ValidationError> responseValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseValidationError._data));
                else
                if (result is Result<CommonClasses.ErrorResponse> responseError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseError._data));
                else
                {
                    CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                        description = TerminalStatuses.ResultCodeIsUnknown.Description(Language),
                        error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language)
                    };
                    // Appends the unmatched Result as JSON after " => ", so the client sees what
                    // came back.
                    if (result != null) response.description += " => " + Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                // An extension call on the exception; its ErrorCode, ErrorMessage and
                // ErrorDescription fill the reply.
                var info = ex.AdditionalData();

                CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                {
                    success = false,
                    code = info.ErrorCode,
                    description = info.ErrorMessage,
                    error = info.ErrorDescription
                };
                SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
        }
        protected void RegisterTerminalMessage(string data)
        {
            try
            {
                // The parsed value is discarded. Malformed JSON throws here and goes to the catch
                // before RegisterDevice is called.
                Newtonsoft.Json.JsonConvert.DeserializeObject(data);

                Result result = POSWebService.RegisterDevice(data);

                // Success here is a single DeviceDTO.
                if (result is Result<CommonClasses.DeviceDTO> responseOK) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseOK._data));
                else
                if (result is Result<CommonClasses.HTTPValidationError> responseHTTPValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseHTTPValidationError._data));
                else
                if (result is Result<CommonClasses.ValidationError> responseValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseValidationError._data));
                else
                if (result is Result<CommonClasses.ErrorResponse> responseError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseError._data));
                else
                {
                    CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                        description = TerminalStatuses.ResultCodeIsUnknown.Description(Language),
                        error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language)
                    };
                    if (result != null) response.description += " => " + Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                var info = ex.AdditionalData();

                CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                {
                    success = false,
                    code = info.ErrorCode,
                    description = info.ErrorMessage,
                    error = info.ErrorDescription
                };
                SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
        }
        protected void SaveConfigMessage()
        {
            try
            {
                // Calls the service with no input; the success type is BaseResponseDTO.
                Result result = POSWebService.SaveConfig();

                if (result is Result<CommonClasses.BaseResponseDTO> responseOK) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseOK._data));
                else
                if (result is Result<CommonClasses.HTTPValidationError> responseHTTPValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseHTTPValidationError._data));
                else
                if (result is Result<CommonClasses.ValidationError> responseValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseValidationError._data));
                else
                if (result is Result<CommonClasses.ErrorResponse> responseError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseError._data));
                else
                {
                    CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                        description = TerminalStatuses.ResultCodeIsUnknown.Description(Language),
                        error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language)
                    };
                    if (result != null) response.description += " => " + Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                var info = ex.AdditionalData();

                CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                {
                    success = false,
                    code = info.ErrorCode,
                    description = info.ErrorMessage,
                    error = info.ErrorDescription
                };
                SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
        }
        /// <summary>
        /// Unlike the others, this method collects the reply in stringData and sends once at the
        /// end, so the try and catch paths share one send.
        /// </summary>
        protected void PurchaseTerminalMessage(string device_id, string data)
        {
            string stringData = string.Empty;
            try
            {
                Result result = null;
                // ControllerExecution is given the raw text. When isDataReading is true, its
                // bodyData goes to ServiceCommand.Purchase. Otherwise its errorResponse is wrapped
                // with Result.Fail and answered like a service error. The using block disposes it
                // before the Result is examined.
                using (var context = new ControllerExecution<CommonClasses.PerformPurchaseDTO>(data))
                    if (context.isDataReading)
                    {
                        Console.WriteLine("Purchase > " + data);
                        result = ServiceCommand.Purchase(device_id, context.bodyData);
                    }
                    else result = Result.Fail<CommonClasses.ErrorResponse>(context.errorResponse);

                if (result is Result<CommonClasses.BaseResponseDTO> responseOK) stringData = Newtonsoft.Json.JsonConvert.SerializeObject(responseOK._data);
                else
                if (result is Result<CommonClasses.HTTPValidationError> responseHTTPValidationError) stringData = Newtonsoft.Json.JsonConvert.SerializeObject(responseHTTPValidationError._data);
                else
                if (result is Result<CommonClasses.ValidationError> responseValidationError) stringData = Newtonsoft.Json.JsonConvert.SerializeObject(responseValidationError._data);
                else
                if (result is Result<CommonClasses.ErrorResponse> responseError) stringData = Newtonsoft.Json.JsonConvert.SerializeObject(responseError._data);
                else
                {
                    CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                        description = TerminalStatuses.ResultCodeIsUnknown.Description(Language),
                        error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language)
                    };
                    if (result != null) response.description += " => " + Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    stringData = Newtonsoft.Json.JsonConvert.SerializeObject(response);
                }
            }
            catch (Exception ex)
            {
                var info = ex.AdditionalData();

                CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                {
                    success = false,
                    code = info.ErrorCode,
                    description = info.ErrorMessage,
                    error = info.ErrorDescription
                };
                stringData = Newtonsoft.Json.JsonConvert.SerializeObject(response);
            }

            if (!string.IsNullOrWhiteSpace(stringData))
                SendAsync(_socket, stringData);
        }
        protected void CancelledTerminalMessage(string device_id, string data)
        {
            try
            {
                Console.WriteLine("Cancel/Refund > " + data);
                // Malformed JSON throws here into the catch, and Cancel is not called.
                CommonClasses.PerformVoidDTO incoming = Newtonsoft.Json.JsonConvert.DeserializeObject<CommonClasses.PerformVoidDTO>(data);
                Result result = ServiceCommand.Cancel(device_id, incoming);

                if (result is Result<CommonClasses.BaseResponseDTO> responseOK) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseOK._data));
                else
                if (result is Result<CommonClasses.HTTPValidationError> responseHTTPValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseHTTPValidationError._data));
                else
                if (result is Result<CommonClasses.ValidationError> responseValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseValidationError._data));
                else
                if (result is Result<CommonClasses.ErrorResponse> responseError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseError._data));
                else
                {
                    CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                        description = TerminalStatuses.ResultCodeIsUnknown.Description(Language),
                        error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language)
                    };
                    if (result != null) response.description += " => " + Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                var info = ex.AdditionalData();

                CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                { 
                    success = false,
                    code = info.ErrorCode,
                    description = info.ErrorMessage,
                    error = info.ErrorDescription
                };
                SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }

        }

        /// <summary>
        /// data is not read; each message just asks ServiceCommand.LastResultOperation about
        /// device_id.
        /// </summary>
        protected void LastResultTerminalMessage(string device_id, string data)
        {
            try
            {
                Console.WriteLine("Get last result terminal");

                Result result = ServiceCommand.LastResultOperation(device_id);

                if (result is Result<CommonClasses.BaseResponseDTO> responseOK) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseOK._data));
                else
                if (result is Result<CommonClasses.HTTPValidationError> responseHTTPValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseHTTPValidationError._data));
                else
                if (result is Result<CommonClasses.ValidationError> responseValidationError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseValidationError._data));
                else
                if (result is Result<CommonClasses.ErrorResponse> responseError) SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(responseError._data));
                else
                {
                    CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ResultCodeIsUnknown.Code(),
                        description = TerminalStatuses.ResultCodeIsUnknown.Description(Language),
                        error = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(Language)
                    };
                    if (result != null) response.description += " => " + Newtonsoft.Json.JsonConvert.SerializeObject(result);
                    SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
                }
            }
            catch (Exception ex)
            {
                var info = ex.AdditionalData();

                CommonClasses.ErrorResponse response = new CommonClasses.ErrorResponse()
                {
                    success = false,
                    code = info.ErrorCode,
                    description = info.ErrorMessage,
                    error = info.ErrorDescription
                };
                SendAsync(_socket, Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
        }
    }
}
