/*
 * Exposes the POS server's HTTP API for registering, connecting and driving payment terminals, and
 * turns each outcome into a JSON response. Most actions first check whether the request is a
 * WebSocket upgrade and, if so, hand the whole HttpContext to WebSocketHandler.Acceptor instead of
 * answering over HTTP. Otherwise they call a ServiceCommand method that returns a Result and write
 * it through either the local SetResponse, which maps the Result's payload type to a status code,
 * or PrepareData.SetResponse. Registered devices come from the shared Program.deviceConfig, and
 * live terminal objects are kept per device id in Program.deviceObject; within this controller,
 * DeviceConnect adds entries and sets the connected flag, and DeviceDisconnect removes them and
 * clears it. Several actions write bytes straight to Response.Body rather than returning an
 * IActionResult, so each of them sets its status code before the first write.
 */
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Text;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using CommonClasses;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Swashbuckle.AspNetCore.Filters;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;
using POSServer.Swagger;
using System.Text.Json;
using POSServer.Interface;
using POSServer.WebSocketService;
using Sentry;

namespace POSServer.Controllers
{
    /// <summary>
    /// POS-terminal API contract
    /// </summary>
    [ApiController]
    [Route("api/[controller]")]
    [Produces("application/json")]
    public class POSController : Controller
    {
        /// <summary>
        /// Set response data
        /// </summary>
        /// <param name="res"></param>
        /// <param name="controller"></param>
        /// <returns></returns>
        internal static bool SetResponse(Result res, ControllerContext controller)
        {
            // Chooses the status code from the Result's payload type, serializes only the payload
            // (_data) for the listed types, and writes the body itself rather than returning an
            // IActionResult. The switch cases are tried in order and each matches only the exact
            // Result<T> shown, so a Result of any other payload type falls to default. The
            // returned flag is false only when one of the exception handlers ran; a null or empty
            // payload still returns true even though it is answered with 503.
            var success = true;
            var httpContext = controller.HttpContext;
            // Content type and status are settled before the body is written because the first
            // byte written sends the headers, after which neither can change.
            httpContext.Response.ContentType = "application/json";
            var strContent = string.Empty;
            try
            {
                try
                {
                    // Mapping: the four success payload types give 200, HTTPValidationError gives
                    // 400, ValidationError gives 422 and ErrorResponse gives 503. For example, a
                    // Result<Merchants> yields 200 with just the Merchants JSON, without the
                    // Result wrapper around it.
                    switch (res)
                    {
                        case Result<BaseResponseDTO> r:
                            httpContext.Response.StatusCode = 200;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        case Result<ResponseDTO> r:
                            httpContext.Response.StatusCode = 200;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        case Result<Merchants> r:
                            httpContext.Response.StatusCode = 200;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        // An array payload matches only as Result<DeviceDTO[]>; a list or other
                        // collection of devices would fall through to the default case and be
                        // answered with 500.
                        case Result<DeviceDTO[]> r:
                            httpContext.Response.StatusCode = 200;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        case Result<HTTPValidationError> r:
                            httpContext.Response.StatusCode = 400;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        // ValidationError and HTTPValidationError are distinct payload types here
                        // and map to different codes, 422 and 400 respectively, so callers pick
                        // the status by the type they wrap.
                        case Result<ValidationError> r:
                            httpContext.Response.StatusCode = 422;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        // An ErrorResponse payload is the shape the service commands use for
                        // terminal and argument failures, and it is always answered with 503 by
                        // this method.
                        case Result<ErrorResponse> r:
                            httpContext.Response.StatusCode = 503;
                            strContent = JsonConvert.SerializeObject(r._data);
                            break;
                        default:
                            // A null res skips the 500 assignment, leaving the status as it was,
                            // and serializes to the text null, which the check below then turns
                            // into a 503. A non-null Result of an unlisted type gets 500 and is
                            // serialized whole, wrapper included, not just its _data.
                            if (res is not null)
                            {
                                httpContext.Response.StatusCode = 500;
                            }
                            strContent = JsonConvert.SerializeObject(res);
                            break;
                    }
                    // Newtonsoft renders a null object as the four-character text null, so this
                    // catches both a null res and a listed Result whose _data is null. Example: a
                    // Result<ResponseDTO> with null _data first sets 200 and the text null, then
                    // this block replaces them with 503 and a TerminalStatuses.Error body whose
                    // description ends with "Result is null".
                    if (strContent.Equals("null"))
                    {
                        httpContext.Response.StatusCode = 503;
                        strContent = JsonConvert.SerializeObject(new ErrorResponse()
                        {
                            success = false,
                            code = TerminalStatuses.Error.Code(),
                            description = $"{TerminalStatuses.Error.Description("ua")} => Result is null",
                            error = TerminalStatuses.Error.DescriptionAdditional("ua")
                        });
                    }
                }
                catch (Exception ex)
                {
                    // An exception while matching or serializing replaces whatever status and
                    // content were chosen with a 503 ErrorResponse carrying the exception message,
                    // and marks the call as failed through the success flag.
                    Log.Fatal(ex.Message ?? "");
                    httpContext.Response.StatusCode = 503;
                    strContent = JsonConvert.SerializeObject(new ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.Exception.Code(),
                        description = $"{TerminalStatuses.Exception.Description("ua")} => {ex.Message}",
                        error = TerminalStatuses.Exception.DescriptionAdditional("ua")
                    });
                    success = false;
                }
            }
            catch (Exception ex)
            {
                // Produces the same 503 ErrorResponse shape as the inner handler, so the client
                // sees an identical body whichever handler ran.
                Log.Fatal(ex.Message ?? "");
                httpContext.Response.StatusCode = 503;
                strContent = JsonConvert.SerializeObject(new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.Exception.Code(),
                    description = $"{TerminalStatuses.Exception.Description("ua")} => {ex.Message}",
                    error = TerminalStatuses.Exception.DescriptionAdditional("ua")
                });
                success = false;
            }
            // Writes the UTF-8 bytes of the chosen JSON synchronously to the response body; every
            // branch above assigns some JSON text, and the status code is already final at this
            // point.
            if (!string.IsNullOrEmpty(strContent))
            {
                var bytes = Encoding.UTF8.GetBytes(strContent);
                httpContext.Response.Body.Write(bytes, 0, bytes.Length);
            }
            // The log line carries the final status code and the whole body text, so the logged
            // content matches exactly what the client received.
            var strResult = $"Return: StatusCode {httpContext.Response.StatusCode}; Content > {strContent}";
            // Only a 200 is logged at Debug; every other status, including the 503 produced for
            // null results, is logged at Error.
            if (httpContext.Response.StatusCode == 200)
            {
                Log.Debug(strResult);
            }
            else
            {
                Log.Error(strResult);
            }
            return success;
        }

        /// <summary>
        /// Protocol Test
        /// GET api/test
        /// </summary>
        [HttpGet("/api/test")]
        [ProducesResponseType(200)]
        public IActionResult Test()
        {
            // Logs the request line and answers 200 with a fixed string; it reads and changes no
            // device state, so it only shows that routing works.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            return Ok($"This is an HTTP GET request");
        }

        /// <summary>
        /// Protocol Test
        /// GET api/test
        /// </summary>
        [NonAction]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task TestWebSocket()
        {
            // Marked NonAction, so MVC never routes to it; when called, a WebSocket upgrade is
            // handed to WebSocketHandler.Acceptor and any other request gets a bare 400 with no
            // body.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                // The action's task completes only when the task returned by Acceptor completes.
                await WebSocketHandler.Acceptor(HttpContext);
            }
            else
            {
                HttpContext.Response.StatusCode = 400;
            }
        }

        /// <summary>
        /// ПРОТОКОЛ ДЛЯ ЧЕКТЕСТА "Python PHP DelphiXE"
        /// </summary>
        /// <returns></returns>
        [HttpGet("/api/get")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task Get()
        {
            // Either accepts a WebSocket upgrade or writes a fixed success BaseResponseDTO with
            // status 200, so the same URL can check connectivity over both transports.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            if (HttpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(HttpContext);
                return;
            }

            // On a controller, ControllerContext.HttpContext and HttpContext are the same context;
            // the 200 is set before the write because the status cannot change once the body has
            // started.
            var context = ControllerContext.HttpContext;
            //main body
            context.Response.StatusCode = 200;
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new BaseResponseDTO()
            {
                success = true,
                msg = "The test is completed"
            }));
            context.Response.Body.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Exit application
        /// GET api/exit
        /// </summary>
        [HttpGet("/api/exit")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public string ExitApplication()
        {
            // Stops the whole process only while Program.devices is empty; with any device present
            // it replies with an abnormal-close text and keeps running. Environment.Exit does not
            // return, so the "Ok" text is never sent on the exit path.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var strResult = "Ok";
            try
            {
                if (Program.devices.Count == 0)
                {
                    Environment.Exit(0);
                }
                else
                {
                    strResult = "Abnormal close POS server.";
                }
            }
            catch (Exception ex)
            {
                // Any exception from the device count check or from Exit is returned to the caller
                // as the plain response text instead of propagating out of the action.
                strResult = ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// testprotocol
        /// POST /api/testprotocol/{protocol}
        /// {
        ///  "ip": "192.168.200.14",
        ///  "router": "1",
        ///  "tpdu": "6000010000",
        ///  "tcu": "1"
        /// }
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="protocolData"></param>
        /// <returns></returns>
        [HttpPost("/api/testprotocol/{protocol}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task testprotocol(ProtocolType protocol, [FromBody] object protocolData)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            // Builds a terminal object from POSTerminals with a null device config, runs
            // VerificationResponse on the body's string form, and lets PrepareData.SetResponse
            // write whatever Result that produces.
            await PrepareData.SetResponse(new POSTerminals.PrivatJSON(null).VerificationResponse(protocolData.ToString()), HttpContext);
        }

        /// <summary>
        /// URL='/api/GetInfo Local'
        /// Server respond for a URL 'http://192.168.43.104:9000/api/GetInfo?id=TEST_POST' 
        /// Function response send '{"success":true,"msg":"TEST_POST"}'
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet("/api/GetInfo/{id}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        [ProducesResponseType(200)]
        public JsonResult GetInfo(string id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            // The id comes from the path segment, not the query string: GET /api/GetInfo/TEST1
            // returns the JSON string "Test TEST1".
            return new JsonResult("Test " + id);
        }

        /// <summary>
        /// Get all devices
        ///  
        /// Returns a list of all devices
        /// <returns >A list of all devices</returns>
        /// <response code="200">Devices</response>
        /// GET /api/devices
        /// </summary>
        [HttpGet("/api/devices")]
        [ProducesResponseType(typeof(DeviceDTO), 200)]
        [SwaggerOperation(
            Summary = "Get all devices",
            Description = "Returns a list of all devices",
            OperationId = "GetAllValues",
            Tags = new[] { "Values" }
            )]
        public async Task GetDevices([FromQuery] string CodeRegistration)
        {
            // CodeRegistration is read from the query string and passed unchanged to
            // ServiceCommand.GetDevices, which decides which devices to list.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
                return;
            }
            // Success and failure are both written through PrepareData.SetResponse; the early
            // return on failure leads to the same call as the success path, so the status comes
            // from PrepareData alone.
            var res = ServiceCommand.GetDevices(CodeRegistration);
            if (!res.Success)
            {
                await PrepareData.SetResponse(res, HttpContext);
                return;
            }
            await PrepareData.SetResponse(res, HttpContext);
        }

        /// <summary>
        /// Get device config
        /// GET /api/devices/{device_id}
        /// </summary>
        /// <response code="200">list devices of threir connect params</response>
        /// <response code="404">POS terminal not found</response>
        [HttpGet("/api/devices/{device_id}")]
        [ProducesResponseType(typeof(DeviceDTO), 200)]
        [ProducesResponseType(typeof(ErrorResponse), 404)]
        public IActionResult GetDeviceConfig(string device_id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            // Looks the id up in the in-memory device configuration only; no live terminal object
            // is needed, so a registered but unconnected device is still returned. An unknown id
            // gives 404 with a ValidationError body.
            var dev = Program.deviceConfig.GetDeviceConfig(device_id);
            if (dev == null)
            {
                return NotFound(new ValidationError()
                {
                    msg = "POS terminal not found",
                    type = "POS terminal"
                });
            }
            JsonConvert.SerializeObject(dev, Formatting.None,
            new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() }
            });
            // Ok hands dev to MVC's configured output formatter, which decides how the config is
            // serialized on the wire.
            return Ok(dev);
        }

        /// <summary>
        /// Test connection POS terminal
        /// POST /api/device/{device_protocol}/basic_information
        /// 
        /// Protocol type: 'IngenicoBPOS' or 'PrivatJSON'
        ///
        /// Example IngenicoBPOS: 
        /// 
        ///     {
        ///     "SerialPortNumber": 1,
        ///     "BaudRate": 38400,
        ///     "DataBits": 8,
        ///     "Parity": 0,
        ///     "StopBits": 1,
        ///     "DtrEnable": true,
        ///     "RtsEnable": false
        ///     }
        ///
        /// Example Linux IngenicoBPOS: 
        /// 
        ///     {
        ///     "PortName": "COM1",
        ///     "BaudRate": 38400,
        ///     "DataBits": 8,
        ///     "Parity": 0,
        ///     "StopBits": 1,
        ///     "DtrEnable": true,
        ///     "RtsEnable": false
        ///     }
        ///
        /// Example PrivatJSON: 
        /// 
        ///     {
        ///     "ip": "192.168.200.14",
        ///     "router": "1",
        ///     "tpdu": "6000010000",
        ///     "tcu": "1"
        ///     }
        /// 
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="connectParamsDTO"></param>
        /// <response code="200">list devices of threir connect params</response>
        /// <response code="400">POS terminal not found</response>
        /// <returns></returns>
        [HttpPost("/api/device/{protocol}/information")]
        [Produces(typeof(ConnectProperties))]
        [SwaggerRequestExample(typeof(ConnectProperties), typeof(ExampleConnectProperties))]
        [ProducesResponseType(typeof(BaseResponseDTO), 200)]
        [ProducesResponseType(typeof(HTTPValidationError), 400)]
        public async Task GetTerminalInfo(ProtocolType protocol, [Swashbuckle.AspNetCore.Annotations.SwaggerRequestBody("Connect parameters", Description = "Allowed JSON data types: TCPConnectProperties, RS232ConnectProperties, LinuxRS232ConnectProperties", Required = true), FromBody] object connectParamsDTO)
        {
            // Probes a terminal that need not be registered: the body's connection parameters are
            // attached to a temporary DeviceDTO with empty id and name and the protocol from the
            // route, and ServiceCommand.GetTerminalInfo queries it. This method itself adds
            // nothing to Program.deviceConfig or Program.deviceObject.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
                return;
            }
            // The bound body object is serialized back to JSON with Newtonsoft and parsed again
            // with System.Text.Json, giving a JsonElement that ConnectParams.SetConnectParams can
            // inspect regardless of the concrete type the model binder produced.
            var InputStr = JsonConvert.SerializeObject(connectParamsDTO);
            Log.Information($"Body > {InputStr}");
            var result = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(InputStr);
            // Undefined is the kind of a default JsonElement; this branch answers with an
            // ArgumentError through the local SetResponse, so its status follows that method's
            // type mapping.
            if (result.ValueKind == JsonValueKind.Undefined)
            {
                var res = Result.Fail(new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.ArgumentError.Code(),
                    description = $"{TerminalStatuses.ArgumentError.Description("ua")} > mode params invalid",
                    error = TerminalStatuses.ArgumentError.DescriptionAdditional("ua"),
                });
                SetResponse(res, ControllerContext);
                return;
            }

            // Model-state errors are written raw: status 400 and the serialized ModelState
            // dictionary, bypassing SetResponse and the ErrorResponse shape that other failures
            // use.
            if (!ModelState.IsValid)
            {
                httpContext.Response.StatusCode = 400;
                var ValErrorbytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ModelState));
                httpContext.Response.Body.Write(ValErrorbytes, 0, ValErrorbytes.Length);
                return;
            }

            // Empty id and name mark this as a throwaway device description. Example: POST
            // /api/device/X/information yields a DeviceDTO with id "", name "" and protocol X,
            // plus whatever connection fields SetConnectParams fills in from the body.
            var device = new DeviceDTO()
            {
                id = "",
                name = "",
                protocol = protocol
            };
            // A false return from SetConnectParams is answered with the same ArgumentError as an
            // undefined body, and the terminal is not contacted at all.
            if (ConnectParams.SetConnectParams(device, result))
            {
                // ServiceCommand.GetTerminalInfo receives the temporary device, and its Result is
                // written through SetResponse's type-to-status mapping.
                var res = ServiceCommand.GetTerminalInfo(device);
                SetResponse(res, ControllerContext);
            }
            else
            {
                var res = Result.Fail(new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.ArgumentError.Code(),
                    description = $"{TerminalStatuses.ArgumentError.Description("ua")} > mode params invalid",
                    error = TerminalStatuses.ArgumentError.DescriptionAdditional("ua"),
                });
                SetResponse(res, ControllerContext);
            }
            return;
        }

        /// <summary>
        /// Determining the presence of an attached POS terminal
        ///
        /// Example request:
        ///
        ///     GET /api/devices/{id}/acquirers
        ///
        /// </summary>
        /// <param name="device_id"></param>
        /// <returns></returns>
        /// <remarks>
        /// </remarks>
        [HttpGet("/api/devices/{device_id}/acquirers")]
        [ProducesResponseType(typeof(ErrorResponse), 400)]
        public async Task GetAcquirers(string device_id)
        {
            // Unlike the SetResponse paths, this writes the Result itself: a failure sends
            // res.ToString() with 422, and a success sends the whole Result serialized with
            // Newtonsoft, wrapper included, with 200.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
                return;
            }

            var res = ServiceCommand.GetAcquirers(device_id);

            if (!res.Success)
            {
                httpContext.Response.StatusCode = 422;
                // The failure body is whatever Result.ToString produces; it is sent as-is, not as
                // an ErrorResponse.
                var bytes = Encoding.UTF8.GetBytes(res.ToString());
                httpContext.Response.Body.Write(bytes, 0, bytes.Length);
                return;
            }
            httpContext.Response.StatusCode = 200;
            var bytesOk = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(res));
            httpContext.Response.Body.Write(bytesOk, 0, bytesOk.Length);
        }

        /// <summary>
        /// Get all Merchants of one terminal
        ///
        /// Returns a list of all merchants associated with the specified terminal.
        ///
        /// Example request:
        ///
        ///     POST /api/devices/{bank}/{protocol}/merchants
        ///
        /// </summary>
        /// <param name="bank"></param>
        /// <param name="protocol"></param>
        /// <param name="connectParamsDTO"></param>
        /// <returns></returns>
        [HttpPost("/api/devices/{bank}/{protocol}/merchants")]
        [Produces(typeof(ConnectProperties))]
        [SwaggerRequestExample(typeof(ConnectProperties), typeof(ExampleConnectProperties))]
        [ProducesResponseType(typeof(Merchants), 200)]
        [ProducesResponseType(typeof(ErrorResponse), 400)]
        [SwaggerOperation(
            Summary = "Get all merchants of a terminal.",
            Description = "Returns a list of all merchants associated with the specified terminal.",
            OperationId = "GetMerchants",
            Tags = new[] { "Merchants" }
        )]
        public async Task GetMerchants(DeviceType bank, ProtocolType protocol,
            [Swashbuckle.AspNetCore.Annotations.SwaggerRequestBody("Connect parameters", Description = "Allowed JSON data types: TCPConnectProperties, RS232ConnectProperties, LinuxRS232ConnectProperties", Required = true), FromBody]
            object connectParamsDTO)
        {
            // Same probe pattern as GetTerminalInfo, but the temporary device also carries the
            // bank from the route as its type, and the body's ToString text is parsed directly
            // instead of being re-serialized with Newtonsoft first.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
                return;
            }
            var strBody = connectParamsDTO.ToString();
            Log.Information($"Body > {strBody}");
            var result = System.Text.Json.JsonSerializer.Deserialize<JsonElement>(strBody);
            // A default (Undefined) element is answered through PrepareData.SetResponse with an
            // ArgumentError, before model state is even checked.
            if (result.ValueKind == JsonValueKind.Undefined)
            {
                await PrepareData.SetResponse(Result.Fail(new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.ArgumentError.Code(),
                    description = $"{TerminalStatuses.ArgumentError.Description("ua")} > mode params invalid",
                    error = TerminalStatuses.ArgumentError.DescriptionAdditional("ua"),
                }), HttpContext);
                return;
            }

            // As in GetTerminalInfo, binding errors are written as a raw ModelState dictionary
            // with status 400.
            if (!ModelState.IsValid)
            {
                httpContext.Response.StatusCode = 400;
                var ValErrorbytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(ModelState));
                httpContext.Response.Body.Write(ValErrorbytes, 0, ValErrorbytes.Length);
                return;
            }

            var device = new DeviceDTO()
            {
                id = "",
                name = "",
                type = bank,
                protocol = protocol
            };

            // Here a rejected parameter set is written directly as an ErrorResponse with a fixed
            // 400, rather than through a Result as GetTerminalInfo does, so the same ArgumentError
            // gets a different status on the two routes.
            if (!ConnectParams.SetConnectParams(device, result))
            {
                httpContext.Response.StatusCode = 400;
                var ValErrorbytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.ArgumentError.Code(),
                    description = $"{TerminalStatuses.ArgumentError.Description("ua")} > mode params invalid",
                    error = TerminalStatuses.ArgumentError.DescriptionAdditional("ua"),
                }));
                httpContext.Response.Body.Write(ValErrorbytes, 0, ValErrorbytes.Length);
                return;
            }
            // Only a device whose connection parameters were accepted reaches the merchant query,
            // and its Result is written by PrepareData.SetResponse.
            await PrepareData.SetResponse(ServiceCommand.GetMerchants(device), HttpContext);
        }

        /// <summary>
        /// Disconnect POS terminal
        /// DELETE /api/device/{device_id}
        /// </summary>
        /// <param name="device_id"></param>
        /// <response code="200">The return will be empty</response>
        /// <response code="400">POS terminal not found</response>
        [HttpDelete("/api/device/{device_id}")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public IActionResult DeviceDisconnect(string device_id)
        {
            // Drops the live terminal object for the id and clears the config's connected flag, so
            // a later DeviceConnect builds a fresh object. An unknown id changes nothing yet still
            // gets 200 with a default BaseResponseDTO.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var result = new BaseResponseDTO();

            if (Program.deviceObject.TryGetValue(device_id, out POSServer.POSTerminals.POSInterfaceBase objectDevice))
            {
                Program.deviceObject[device_id] = null;
                Program.deviceObject.Remove(device_id);
                // The config lookup is independent of the object map, so an id may have a live
                // object but no config entry; the null check covers that case.
                var dev = Program.deviceConfig.GetDeviceConfig(device_id);
                if (dev != null)
                {
                    dev.connected = false;
                }
            }
            return Ok(result);
        }

        /// <summary>
        /// DeviceRegisterSocket
        /// GET /api/devices/register
        /// </summary>
        [HttpGet("/api/devices/register")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task DeviceRegisterSocket()
        {
            // The route accepts GET, so this serves WebSocket upgrades on the register path; a
            // plain GET gets 404 with a BaseResponseDTO naming the requested path. Registration
            // over HTTP is handled by the POST DeviceRegister action on the same path.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (HttpContext.Request.Method.Equals("GET"))
            {
                if (httpContext.WebSockets.IsWebSocketRequest)
                {
                    await WebSocketHandler.Acceptor(httpContext);
                    return;
                }
                else
                {
                    httpContext.Response.StatusCode = 404;
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new BaseResponseDTO()
                    {
                        success = false,
                        error = $"Method \"{HttpContext.Request.Path}\" not found"
                    }));
                    httpContext.Response.Body.Write(bytes, 0, bytes.Length);
                    return;
                }
            }

            var res = ServiceCommand.DeviceRegister(new DeviceDTO());
            if (!res.Success)
            {
                httpContext.Response.StatusCode = 422;
                var bytes = Encoding.UTF8.GetBytes(res.ToString());
                httpContext.Response.Body.Write(bytes, 0, bytes.Length);
                return;
            }
            httpContext.Response.StatusCode = 200;
            var bytesOk = Encoding.UTF8.GetBytes(res.ToString());
            httpContext.Response.Body.Write(bytesOk, 0, bytesOk.Length);
        }

        /// <summary>
        /// DeviceRegister
        /// POST /api/devices/register
        /// DeviceDTO
        ///         {
        ///         "id": "TEST_POST1",
        ///         "name": "name_TEST_POST1"
        ///         }
        /// </summary>
        /// <param name="deviceDTO"></param>
        [HttpPost("/api/devices/register")]
        [SwaggerRequestExample(typeof(DeviceDTO), typeof(ExampleDeviceDTO))]
        public IActionResult DeviceRegister([FromBody] DeviceDTO deviceDTO)
        {
            // A failed registration returns 422 with the Result object serialized by MVC. On
            // success the request DTO is sent back with enums written as names by
            // StringEnumConverter, so a protocol field appears as its enum name rather than its
            // number.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var res = ServiceCommand.DeviceRegister(deviceDTO);
            if (!res.Success)
            {
                return StatusCode(422, res);
            }

            var strContent = JsonConvert.SerializeObject(deviceDTO, Formatting.None,
            new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new StringEnumConverter() }
            });

            return Content(strContent, "application/json");
        }

        /// <summary>
        /// DeviceDelete
        /// DELETE /api/devices/{device_id}
        /// </summary>
        /// <param name="device_id"></param>
        [HttpDelete("/api/devices/{device_id}")]
        public async Task DeviceDelete(string device_id)
        {
            // Deletion logic and its outcome both come from ServiceCommand.DeviceDelete; this
            // action only forwards the route id and writes the Result through
            // PrepareData.SetResponse.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var res = ServiceCommand.DeviceDelete(device_id);
            var httpContext = ControllerContext.HttpContext;
            await PrepareData.SetResponse(res, httpContext);
        }

        /// <summary>
        /// Create connection object
        /// POST /api/device/connect/{device_id}
        /// </summary>
        /// <param name="device_id"></param>
        /// <returns></returns>
        [HttpPost("/api/device/connect/{device_id}")]
        [ProducesResponseType(typeof(DeviceDTO), 200)]
        [ProducesResponseType(typeof(ValidationError), 400)]
        [ProducesResponseType(typeof(ErrorResponse), 422)]
        public IActionResult DeviceConnect(string device_id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            // Creates on demand and pings the terminal object for a registered device; an id
            // missing from the config answers 422 with a ValidationError and never touches the
            // object map.
            var dev = Program.deviceConfig.GetDeviceConfig(device_id);
            if (dev == null)
            {
                return UnprocessableEntity(new ValidationError()
                {
                    msg = "POS terminal not found",
                    type = "POS terminal"
                });
            }
            POSServer.POSTerminals.POSInterfaceBase device = null;
            // The connect block runs when no object is stored for the id or the config is not
            // marked connected; an existing object is reused and pinged again. Example: after
            // DeviceDisconnect, TryGetValue fails, so a new object is built, stored and pinged. If
            // an object exists and connected is true, the method returns 200 at once without
            // contacting the terminal.
            if (!Program.deviceObject.TryGetValue(dev.id, out device) || !dev.connected)
            {
                try
                {
                    // The first two protocol values share one terminal class and the third has its
                    // own; any other protocol leaves connected unchanged and still falls through
                    // to a 200 with the config.
                    switch (dev.protocol)
                    {
                        case ProtocolType.IngenicoBPOS:
                        case ProtocolType.BPOS1_NO_CONFIRM:
                            if (device == null)
                            {
                                device = new POSTerminals.IngenicoBPOS(dev);
                                // The object is stored before the ping, so a failed ping leaves it
                                // in the map for reuse on the next attempt while connected stays
                                // false.
                                Program.deviceObject.Add(dev.id, device);
                            }
                            // The ping is the first contact with the terminal for a new object;
                            // its Success alone decides whether the config is marked connected.
                            var res0 = device.Ping();
                            if (res0.Success)
                            {
                                dev.connected = true;
                            }
                            else
                            {
                                // A failed ping answers 422 with the terminal's error text and
                                // returns before connected is set.
                                return UnprocessableEntity(new ValidationError()
                                {
                                    msg = res0.Error,
                                    type = "POS terminal"
                                });
                            }
                            break;
                        case ProtocolType.PrivatJSON:
                            if (device == null)
                            {
                                device = new POSTerminals.PrivatJSON(dev);
                                Program.deviceObject.Add(dev.id, device);
                            }
                            var res1 = device.Ping();
                            if (res1.Success)
                            {
                                dev.connected = true;
                            }
                            else
                            {
                                return UnprocessableEntity(new ValidationError()
                                {
                                    msg = res1.Error,
                                    type = "POS terminal"
                                });
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from constructing, storing or pinging the terminal become 400
                    // with the exception message; an object already added before the throw stays
                    // in the map.
                    var r = new ValidationError()
                    {
                        msg = ex.Message,
                        type = "POS terminal"
                    };
                    Log.Fatal(ex.Message);
                    return StatusCode(400, r);
                }
            }

            // Returns the device config, whose connected flag now reflects the ping above or its
            // earlier state when the block was skipped.
            return Ok(dev);
        }

        /// <summary>
        /// save config
        /// POST /api/pos/saveconfig
        /// </summary>
        [HttpPost("/api/pos/saveconfig")]
        public async Task SaveConfig()
        {
            // Persists the in-memory device configuration: on success the reply message is
            // Program.deviceConfig.fileConfig, or an empty string when that is null, and on
            // failure a DeviceConfigurationIsNotSaved ErrorResponse, both written by
            // PrepareData.SetResponse.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (HttpContext.Request.Method.Equals("GET"))
            {
                if (httpContext.WebSockets.IsWebSocketRequest)
                {
                    await WebSocketHandler.Acceptor(httpContext);
                    return;
                }
                else
                {
                    httpContext.Response.StatusCode = 404;
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.Exception.Code(),
                        description = $"{TerminalStatuses.Exception.Description("ua")} > Method \"{HttpContext.Request.Path}\" not found",
                        error = TerminalStatuses.Exception.DescriptionAdditional("ua")
                    }));
                    httpContext.Response.Body.Write(bytes, 0, bytes.Length);
                    return;
                }
            }
            // The boolean from SaveConfig alone decides between the two replies; an exception
            // thrown by it is not handled in this action.
            if (Program.deviceConfig.SaveConfig())
            {
                await PrepareData.SetResponse(Result.Ok(new BaseResponseDTO()
                {
                    success = true,
                    msg = Program.deviceConfig.fileConfig ?? ""
                }), HttpContext);
            }
            else
            {
                await PrepareData.SetResponse(Result.Fail(new ErrorResponse()
                {
                    success = false,
                    code = TerminalStatuses.DeviceConfigurationIsNotSaved.Code(),
                    description = TerminalStatuses.DeviceConfigurationIsNotSaved.Description("ua"),
                    error = TerminalStatuses.DeviceConfigurationIsNotSaved.DescriptionAdditional("ua")
                }), HttpContext);
            }
        }

        /// <summary>
        /// save config
        /// GET /api/pos/saveconfig
        /// </summary>
        [HttpGet("/api/pos/saveconfig")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task SaveConfigWebsocket()
        {
            // Handles GET on the save path: WebSocket upgrades go to the acceptor and a plain GET
            // gets 404 with a BaseResponseDTO naming the path; saving over HTTP is done by the
            // POST SaveConfig action.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (HttpContext.Request.Method.Equals("GET"))
            {
                if (httpContext.WebSockets.IsWebSocketRequest)
                {
                    await WebSocketHandler.Acceptor(httpContext);
                    return;
                }
                else
                {
                    httpContext.Response.StatusCode = 404;
                    var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new BaseResponseDTO()
                    {
                        success = false,
                        error = $"Method \"{HttpContext.Request.Path}\" not found"
                    }));
                    httpContext.Response.Body.Write(bytes, 0, bytes.Length);
                    return;
                }
            }

            if (!Program.deviceConfig.SaveConfig())
            {
                var resultErrors = new List<ValidationError>();
                resultErrors.Add(new ValidationError()
                {
                    msg = "Current config don`t save",
                    type = "Exception path"
                });
                httpContext.Response.StatusCode = 400;
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(resultErrors.ToArray()));
                httpContext.Response.Body.Write(bytes, 0, bytes.Length);
                return;
            }

            httpContext.Response.StatusCode = 200;
            var bytesOk = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new JsonResult(Program.deviceConfig.fileConfig)));
            httpContext.Response.Body.Write(bytesOk, 0, bytesOk.Length);
        }

        /// <summary>
        /// PosSocketPurchase
        /// GET /api/pos/{device_id}/purchase
        /// PerformPurchaseDTO
        ///         {
        ///         "Amount": 100000, -> post externalId = AmountExternalId + amount 
        ///         "Amount_Ext": 0,
        ///         "Amount_ExternalId": 0,
        ///         "Card": null,
        ///         "Cash_Amount": 0,
        ///         "Cash_Amount_Ext": 0,
        ///         "IsCheckRequired": false,
        ///         "ReceiptBuffer": null,
        ///         "RecnumRequest": 0,
        ///         "TisRequest": 0
        ///        }
        /// </summary>
        /// <param name="device_id"></param>
        [HttpGet("/api/pos/{device_id}/purchase")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task PurchaseSocket(string device_id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            // A plain GET runs a purchase with a default-constructed PerformPurchaseDTO, so every
            // field keeps its type's default; no request body is read.
            var value = new PerformPurchaseDTO();
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                // The Diagnostics object built from Program.GA4 spans the purchase call and the
                // response write, and is disposed right after SetResponse returns.
                using (var diagnostics = new Diagnostics(Program.GA4))
                {
                    // ServiceCommand.Purchase runs synchronously inside the async action, and its
                    // Result is written through the local SetResponse mapping.
                    var res = ServiceCommand.Purchase(device_id, value);
                    SetResponse(res, ControllerContext);
                }
            }
        }

        /// <summary>
        /// Cancel operation POS terminal
        /// GET /api/pos/{device_id}/cancel
        ///    { "Recnum":0 }
        /// </summary>
        /// <param name="device_id"></param>
        /// <returns></returns>
        [HttpGet("/api/pos/{device_id}/cancel")]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task CancelSocket(string device_id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            // Same shape as PurchaseSocket for cancel: a plain GET voids with a default
            // PerformVoidDTO, without the Diagnostics wrapper.
            var value = new PerformVoidDTO();
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                var res = ServiceCommand.Cancel(device_id, value);
                SetResponse(res, ControllerContext);
            }
        }

        /// <summary>
        /// POST /api/pos/{device_id}/purchase
        /// 
        /// PerformPurchaseDTO
        /// 
        /// Example Request purchase:
        /// 
        ///     {
        ///     "TisRequest": 12345,
        ///     "Amount": 5000, ? amount = Amount - CashAmount
        ///     "Amount_Ext": 0,
        ///     "Amount_ExternalId": 0,
        ///     "ReceiptBuffer": "",
        ///     "IsCheckRequired": false,
        ///     "CardInfo": {
        ///         "CardNumber": "",
        ///         "ExpireDate": "",
        ///         "SecurityCode": "",
        ///         "Pin": ""
        ///         },
        ///     "CashAmount": 0,
        ///     "ExternalID": 0,
        ///     "RequestRetailerInformation": [
        ///         "MerchantID"
        ///         ],
        ///     "orderId": "юиди чека магазин",
        ///     "RRN": "",
        ///     "flCancel": 0, ? необязательный параметр
        ///     "codeAuth": ""
        ///     }
        /// POS Windows response:
        /// 
        ///     {
        ///     success: true
        ///     code: 10000
        ///     description: "Success operation"
        ///     error: ""
        ///     data: {
        ///         purchaseID: 63454324
        ///         authCode: 607640
        ///         cardPAN: "0000000000259656"
        ///         maskedCardPAN: "****2596**AXES"
        ///         RRN: 
        ///         internalCode: 0
        ///         responseCode: 0
        ///         terminalId: "POS_004"
        ///         binCard: "538120"
        ///         issuerName: "AXES"
        ///         cardType: ""
        ///         cardStatus: ""
        ///         chequeNumber: 63454324
        ///         operDay: 221016
        ///         operTime: 153204
        ///         cardHolder: "Test Foreign Good Cipher"
        ///         transType: "Gжиди чека магазинJtSIбез CVV2"
        ///         }
        ///     }
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="jsonPurchaseDTO"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/purchase")]
        [Produces(typeof(PerformPurchaseDTO))]
        [SwaggerRequestExample(typeof(PerformPurchaseDTO), typeof(ExamplePerformPurchaseDTO))]
        [ProducesResponseType(typeof(BaseResponseDTO), 200)]
        [ProducesResponseType(typeof(HTTPValidationError), 400)]
        [SwaggerResponse(422, "Validation description", typeof(ValidationError))]
        [ProducesResponseType(500)]
        [ProducesResponseType(typeof(ErrorResponse), 503)]
        public async Task Purchase(string device_id, [Swashbuckle.AspNetCore.Annotations.SwaggerRequestBody("Purchase data")]
        [FromBody][SwaggerRequestBodyWithModel(typeof(PerformPurchaseDTO))] object jsonPurchaseDTO)
        {
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                // ControllerExecution reads the request body into bodyData; the using declaration
                // disposes it when the method ends, after the response has been written.
                using var controller = new ControllerExecution<PerformPurchaseDTO>(HttpContext);
                Result res;
                // When isDataReading is false no terminal is contacted and an ArgumentError
                // "Parameters is empty" is sent instead of a purchase result.
                if (controller.isDataReading)
                {
                    res = ServiceCommand.Purchase(device_id, controller.bodyData);
                }
                else
                {
                    res = Result.Fail(new ErrorResponse()
                    {
                        success = false,
                        code = TerminalStatuses.ArgumentError.Code(),
                        description = $"{TerminalStatuses.ArgumentError.Description("ua")} > Parameters is empty",
                        error = TerminalStatuses.ArgumentError.DescriptionAdditional("ua"),
                    });
                }
                httpContext = ControllerContext.HttpContext;
                // Both the purchase Result and the argument failure are written through
                // PrepareData.SetResponse, so they share one response format.
                await PrepareData.SetResponse(res, httpContext);
            }
        }

        /// <summary>
        /// Cancel operation POS terminal
        /// POST /api/pos/{device_id}/cancel
        ///    { "Recnum":0 }
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/cancel")]
        [ProducesResponseType(typeof(BaseResponseDTO), 200)]
        [ProducesResponseType(typeof(HTTPValidationError), 400)]
        [SwaggerResponse(422, "Validation description", typeof(ValidationError))]
        [ProducesResponseType(500)]
        [ProducesResponseType(typeof(ErrorResponse), 503)]
        public async Task Cancel(string device_id, [FromBody] PerformVoidDTO value)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                // The void request is bound by MVC straight into PerformVoidDTO and passed with
                // the route id to ServiceCommand.Cancel; the Result goes through the local
                // SetResponse mapping.
                var res = ServiceCommand.Cancel(device_id, value);
                SetResponse(res, ControllerContext);
            }
        }

        /// <summary>
        /// Ping POS terminal
        /// GET /api/pos/{device_id}/ping
        /// </summary>
        /// <param name="device_id"></param>
        [HttpGet("/api/pos/{device_id}/ping")]
        public async Task Ping(string device_id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                // The ping Result for the route id is written by PrepareData.SetResponse, so an
                // unknown or unreachable device is reported in that method's format.
                await PrepareData.SetResponse(ServiceCommand.Ping(device_id), httpContext);
            }
        }

        /// <summary>
        /// For receive a progress for operation performing
        ///
        /// Example request:
        ///
        ///     GET /api/pos/{device_id}/last-result
        ///
        /// </summary>
        /// <param name="device_id"></param>
        /// <returns></returns>
        [HttpGet("/api/pos/{device_id}/last-result")]
        [ProducesResponseType(typeof(BaseResponseDTO), 200)]
        [ProducesResponseType(typeof(HTTPValidationError), 400)]
        [SwaggerResponse(422, "Validation description", typeof(ValidationError))]
        [ProducesResponseType(500)]
        [ProducesResponseType(typeof(ErrorResponse), 503)]
        public async Task LastResultOperation(string device_id)
        {
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                // Both exception kinds below become an ErrorResponse inside a failed Result, so
                // the client gets JSON from PrepareData.SetResponse instead of an unhandled error.
                Result res;
                try
                {
                    res = ServiceCommand.LastResultOperation(device_id);
                }
                catch (ServiceCommandsExceptions se)
                {
                    // This typed handler must stay before the general one, as C# requires; it
                    // keeps the service's own error code, its message (empty when null) and its
                    // description.
                    res = Result.Fail(new ErrorResponse()
                    {
                        success = false,
                        code = se.ErrorCode,
                        description = se.ErrorMessage ?? "",
                        error = se.ErrorDescription,
                    });
                }
                catch (Exception e)
                {
                    // For any other exception the code, message and description come from the
                    // AdditionalData extension on the exception.
                    var additionalData = e.AdditionalData();
                    res = Result.Fail(new ErrorResponse()
                    {
                        success = false,
                        code = additionalData.ErrorCode,
                        description = additionalData.ErrorMessage,
                        error = additionalData.ErrorDescription,
                    });
                }
                await PrepareData.SetResponse(res, httpContext);
            }
        }

        /// <summary>
        /// Performs get batch totals
        /// 
        /// Example request:
        /// 
        ///     POST /pos/{id}/get_batch_totals
        /// 
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="merchant_id"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/get_batch_totals")]
        [HttpPost("/api/pos/{device_id}/get_batch_totals/{merchant_id}")]
        public async Task GetBatchTotals(string device_id, string merchant_id = "")
        {
            // Two routes share this action; when the shorter one matches, merchant_id keeps its
            // default empty string, e.g. POST /api/pos/D1/get_batch_totals passes D1 and "" to
            // ServiceCommand.GetBatchTotals.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                var res = ServiceCommand.GetBatchTotals(device_id, merchant_id);
                SetResponse(res, ControllerContext);
            }
        }

        /// <summary>
        /// Performs print batch totals
        /// 
        /// Example request:
        /// 
        ///     POST /pos/{id}/print_batch_totals
        /// 
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="merchant_id"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/print_batch_totals")]
        [HttpPost("/api/pos/{device_id}/print_batch_totals/{merchant_id}")]
        public async Task PrintBatchTotals(string device_id, string merchant_id = "")
        {
            // Same two-route pattern: POST /api/pos/D1/print_batch_totals/M7 passes D1 and M7,
            // while omitting the last segment passes an empty merchant id to
            // ServiceCommand.PrintBatchTotals.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                var res = ServiceCommand.PrintBatchTotals(device_id, merchant_id);
                SetResponse(res, ControllerContext);
            }
        }

        /// <summary>
        /// Performs print batch journal
        /// 
        /// Example request:
        /// 
        ///     POST /pos/{id}/print_batch_journal
        /// 
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="merchant_id"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/print_batch_journal")]
        [HttpPost("/api/pos/{device_id}/print_batch_journal/{merchant_id}")]
        public async Task PrintBatchJournal(string device_id, string merchant_id = "")
        {
            // The journal print follows the same routing; the merchant id is forwarded as given,
            // or as an empty string, and the Result goes through the local SetResponse mapping.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                var res = ServiceCommand.PrintBatchJournal(device_id, merchant_id);
                SetResponse(res, ControllerContext);
            }
        }

        /// <summary>
        /// Performs settlement
        /// 
        /// Example request:
        /// 
        ///     POST /pos/{id}/settlement
        /// 
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="merchant_id"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/settlement")]
        [HttpPost("/api/pos/{device_id}/settlement/{merchant_id}")]
        public async Task Settlement(string device_id, string merchant_id = "")
        {
            // Settlement uses the same device and optional merchant routing; its Result, whatever
            // its payload type, is written through the local SetResponse, so a
            // Result<ErrorResponse> failure arrives as 503.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                var res = ServiceCommand.Settlement(device_id, merchant_id);
                SetResponse(res, ControllerContext);
            }
        }

        /// <summary>
        /// Performs print last settle copy
        /// 
        /// Example request:
        /// 
        ///     POST /pos/{id}/print_last_settle_copy
        /// 
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="merchant_id"></param>
        /// <returns></returns>
        [HttpPost("/api/pos/{device_id}/print_last_settle_copy")]
        [HttpPost("/api/pos/{device_id}/print_last_settle_copy/{merchant_id}")]
        public async Task PrintLastSettleCopy(string device_id, string merchant_id = "")
        {
            // Printing the last settlement copy follows the same pattern: the route id and the
            // optional merchant id go to ServiceCommand.PrintLastSettleCopy, and the local
            // SetResponse writes the outcome.
            Log.Information($"{HttpContext.Request.Method} {HttpContext.Request.Scheme}://{HttpContext.Request.Host}{HttpContext.Request.Path}");
            var httpContext = ControllerContext.HttpContext;
            if (httpContext.WebSockets.IsWebSocketRequest)
            {
                await WebSocketHandler.Acceptor(httpContext);
            }
            else
            {
                var res = ServiceCommand.PrintLastSettleCopy(device_id, merchant_id);
                SetResponse(res, ControllerContext);
            }
        }
    }
}
