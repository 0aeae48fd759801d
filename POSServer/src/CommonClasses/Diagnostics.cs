/*
 * Times an operation from construction to disposal and, on disposal, reports the elapsed seconds
 * either as an event sent through an Analitics instance or, when none was given, as a line on the
 * console. Before disposal the caller may set ResultOperation and Device, because Dispose reads
 * both to add terminal details and the outcome fields to the event. Setting isRegisterOperation to
 * false turns off all reporting for that instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net.Http;
using POSServer;

namespace CommonClasses
{
    class Diagnostics : IDisposable
    {
        Stopwatch _stopwatch = null;
        public string OperationName = string.Empty;
        /// <summary>
        /// When false, Dispose still stops the stopwatch but then returns at once, with no event
        /// and no console output.
        /// </summary>
        public bool isRegisterOperation = true;
        Analitics _GA4 = null;
        Result result;
        /// <summary>
        /// Read only inside Dispose, so it must be assigned before the using block ends to have any
        /// effect on the event.
        /// </summary>
        public Result ResultOperation { get { return result; } set { result = value; } }
        DeviceDTO device;
        public DeviceDTO Device { get { return device; } set { device = value; } }
        public Diagnostics()
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        public Diagnostics(Analitics GA4)
        {
            _GA4 = GA4;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        public Diagnostics(string Operation, Analitics GA4)
        {
            OperationName = Operation;
            _GA4 = GA4;
            _stopwatch = new Stopwatch();
            _stopwatch.Start();
        }

        /// <summary>
        /// The event keeps its timing parameter even when no result is set; in that case device
        /// details are not added either, because they sit inside the result check.
        /// </summary>
        public void Dispose()
        {
            _stopwatch.Stop();
            if (!isRegisterOperation)
            {
                return;
            }
            TimeSpan elapsed = _stopwatch.Elapsed;
            if (_GA4 != null)
            {
                try
                {
                    Event _event = new Event();
                    // An empty OperationName does not fail; the event is named "timespan" instead.
                    _event.name = (string.IsNullOrEmpty(OperationName) ? "timespan" : OperationName);
                    _event.@params = new Dictionary<string, object>
                    {
                        { "timespan_sec", elapsed.TotalSeconds }
                    };

                    if(ResultOperation != null)
                    {
                        if (Device != null)
                        {
                            _event.@params.Add("Terminal_ID", Device.id);
                            _event.@params.Add("Terminal_Name", Device.name);
                            _event.@params.Add("Terminal_Protocol", Device.protocol.ToString());
                            _event.@params.Add("Terminal_Params", Newtonsoft.Json.JsonConvert.SerializeObject(Device));
                        }

                        // The pattern match picks fields by the Result's generic argument, and any
                        // Result type other than the three listed adds nothing beyond the timing
                        // and device details.
                        switch (ResultOperation)
                        {
                            case Result<BaseResponseDTO> ResultObject:
                                var baseResponse = ResultObject._data;
                                if (baseResponse != null)
                                {
                                    _event.@params.Add("success", (baseResponse.success ? "Успіх" : "Помилка"));
                                    _event.@params.Add("error", (baseResponse.success ? string.Empty : string.Format("({0}) {1}", baseResponse.code, baseResponse.error)));

                                    // A response without a result (a failed operation) sends these
                                    // as empty.
                                    _event.@params.Add("Terminal_Bank", baseResponse.result?.bank_name);
                                    _event.@params.Add("currency", "UAH");
                                    _event.@params.Add("transaction", baseResponse.result?.rrn);
                                    // The amount is divided by 100.0, so an amount of 12345 is
                                    // sent as 123.45; with no result object the value is null.
                                    _event.@params.Add("value", (baseResponse.result?.amount / 100.0));
                                }
                                break;
                            case Result<ValidationError> ResultObject:
                                var validationError = ResultObject._data;
                                if (validationError != null)
                                {
                                    _event.@params.Add("success", "Помилка");
                                    _event.@params.Add("error", validationError.msg);
                                }
                                break;
                            case Result<ErrorResponse> ResultObject:
                                var errorResponse = ResultObject._data;
                                if (errorResponse != null)
                                {
                                    _event.@params.Add("success", (errorResponse.success ? "Успіх" : "Помилка"));
                                    _event.@params.Add("error", (errorResponse.success ? string.Empty : string.Format("({0}) {1}", errorResponse.code, errorResponse.error)));
                                }
                                break;
                        }
                    }
                    _GA4.RegisterEvent(_event);
                }
                catch (Exception e)
                {
                    // Any failure while building or sending the event is swallowed here, and the
                    // timing is still printed so the measurement is not lost.
                    Console.WriteLine(string.Format("Running time: {0} sec.", elapsed.TotalSeconds));
                    Console.WriteLine("Exception > " + e.Message);
                }
            }
            else
            {
                Console.WriteLine(string.Format("Running time: {0} sec.", elapsed.TotalSeconds));
            }
        }
    }
}
