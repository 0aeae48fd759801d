/*
 * Queries an Ingenico terminal for its information through the POSTerminal driver and turns the
 * outcome into a Result. GetTerminalInfo needs a registered driver. It opens communication in the
 * configured mode, runs the info command, reads the reply through ReturnValues and closes the
 * channel. Failures are mapped through getStatusCode into localized error responses. GetAcquirers
 * only logs and returns an empty map.
 */
using System.Collections.Generic;
using SysThr = System.Threading;
using Serilog;
using POSServer.Interface;

namespace POSServer.POSTerminals
	{
		partial class IngenicoBPOS : POSInterfaceBase
			{
				public override Result GetTerminalInfo()
					{
						Log.Information("Start run command \"GetTerminalInfo\"");
						// Without a driver no call can be made, so the method fails at once with
						// DriverNotRegistered and never opens communication.
						if (POSTerminal == null)
							return Result.Fail( new CommonClasses.ErrorResponse
							                    {
								                    success     = false,
								                    code        = TerminalStatuses.DriverNotRegistered.Code(),
								                    description = TerminalStatuses.DriverNotRegistered.Description(lang),
								                    error       = TerminalStatuses.DriverNotRegistered.DescriptionAdditional(lang)
							                    } );
						
						if (CommOpenByType(config.mode))
							{
								POSTerminal.POSGetInfo();
								// ReturnValues reads the reply left by POSGetInfo, so it must
								// follow that call. On success only success and result are copied
								// into the new response.
								CommonClasses.BaseResponseDTO ret = ReturnValues();
								Result                        res;
								if (ret.success)
									res = Result.Ok( new CommonClasses.BaseResponseDTO {success = ret.success, result = ret.result} );
								else
									{
										// getStatusCode picks a known terminal status. Only
										// ResultCodeIsUnknown gets a description built from raw
										// driver fields.
										TerminalStatuses state = getStatusCode();
										if (state == TerminalStatuses.ResultCodeIsUnknown)
											{
												CommonClasses.ErrorResponse err = new CommonClasses.ErrorResponse();
												err.success = false;
												err.code    = TerminalStatuses.ResultCodeIsUnknown.Code();
												// When LastErrorCode is 4, the terminal's
												// ResponseCode is shown instead. Example:
												// LastErrorCode 7 with a blank LastErrorDescription
												// gives "ErrorCode=7 : Unknown description".
												string s1 = (POSTerminal.LastErrorCode != 4 ? "ErrorCode=" + POSTerminal.LastErrorCode : "ResponseCode=" + POSTerminal.ResponseCode) + " ";
												string s2 = !string.IsNullOrWhiteSpace(POSTerminal.LastErrorDescription) ? ": " + POSTerminal.LastErrorDescription : ": Unknown description";
												err.description = s1 + s2;
												err.error     = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(lang);
												res = Result.Fail( err );
											}
										else
											res = Result.Fail( new CommonClasses.ErrorResponse
											                   {
												                   success     = false,
												                   code        = state.Code(),
												                   description = state.Description(lang),
												                   error       = state.DescriptionAdditional(lang)
											                   } );
									}

								// The channel is closed after the reply has been read, on both the
								// success and the failure branch.
								POSTerminal.CommClose();
								return res;
							}
						else
							{
								// Opening failed, so the same status mapping as above is applied
								// without sending any command or closing the channel.
								TerminalStatuses state = getStatusCode();
								Result           res;
								if (state == TerminalStatuses.ResultCodeIsUnknown)
									{
										CommonClasses.ErrorResponse err = new CommonClasses.ErrorResponse();
										err.success = false;
										err.code    = TerminalStatuses.ResultCodeIsUnknown.Code();
										string s1 = (POSTerminal.LastErrorCode != 4 ? "ErrorCode=" + POSTerminal.LastErrorCode : "ResponseCode=" + POSTerminal.ResponseCode) + " ";
										string s2 = !string.IsNullOrWhiteSpace(POSTerminal.LastErrorDescription) ? ": " + POSTerminal.LastErrorDescription : ": Unknown description";
										err.description = s1 + s2;
										err.error     = TerminalStatuses.ResultCodeIsUnknown.DescriptionAdditional(lang);
										res = Result.Fail( err );

									}
									else
									res = Result.Fail( new CommonClasses.ErrorResponse
									                   {
										                   success     = false,
										                   code        = state.Code(),
										                   description = state.Description(lang),
										                   error       = state.DescriptionAdditional(lang)
									                   } );

								return res;
							}
					}


				/// <summary>
				/// Returns a new empty dictionary on each call; no acquirers are read from the
				/// terminal.
				/// </summary>
				public override Dictionary<int, string> GetAcquirers()
					{
						Log.Information("Start run command \"GetAcquirers\"");
						return new Dictionary<int, string>();
					}
			}
	}
