/*
 * Backs an Excel worksheet function for one calculation. DynamicExcelFunction takes up to 100 cell
 * arguments. The positions right after the calculation's named inputs hold three command
 * arguments: a message-cell address, an output option and a file path. It parses these, checks a
 * memory cache keyed by calc id and the joined inputs, and otherwise runs the calculation through
 * RunComputeUdfGeneric and Run, either synchronously or through Excel's async framework.
 * HandleResultAndSideEffects turns the result into a cell value, a written file or a downloaded
 * file. WriteOrClearEWR, queued as a macro, writes or clears error, warning and remark text in the
 * message cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Cyredor.Compute.Models;
using ExcelDna.Integration;
using Cyredor.Compute.Connect;
using static Cyredor.Compute.DesktopUtils.Logging;
using Cyredor.Compute.DotNetSdk;
using Cyredor.Compute.Excel.XMLSettings;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.IO;
using System.Text.RegularExpressions;
using Cyredor.Compute.DesktopUtils;
using Cyredor.Compute.Excel.Exceptions;
using Cyredor.Compute.Excel.Properties;

namespace Cyredor.Compute.Excel
{
	using Excel = Microsoft.Office.Interop.Excel;

	public class ComputeUdf
	{
		/// <summary>
		/// Output kinds a user can pick. Results asks the server for the Mini result type; every
		/// other kind asks for Full.
		/// </summary>
		public enum UserWants
		{
			Results = 0,
			PlainTextReport = 1,
			HtmlReport = 2,
			Json = 3
		}

		/// <summary>
		/// Keys are lower-case because WhatDoesUserWant lower-cases and trims the option first. The
		/// empty-string entry makes a blank option mean Results.
		/// </summary>
		private static readonly Dictionary<string, UserWants> ResultOptionMappings =
			new Dictionary<string, UserWants>
			{
				{ "report", UserWants.PlainTextReport },
				{ "report_html", UserWants.HtmlReport },
				{ "json", UserWants.Json },
				{ "results", UserWants.Results },
				{ string.Empty, UserWants.Results }
				
			};

		private int _calcId;
		private readonly Calc _calc;
		private string _name;
		private List<string> _inputNames;
		private int _ewrPosition;
		private int _argsPosition;
		private int _filePathPosition;
		/// <summary>
		/// Marks messages about bad inputs. It is passed to TypeHelpers.CheckInputCell, and
		/// WriteOrClearEWR uses it to decide which cell text it may overwrite.
		/// </summary>
		private readonly string _prependInputErrorMessage = "Error, inputs";
		/// <summary>
		/// Shared across calls; it tags each call with a number from 1000 to 9998 so that log lines
		/// from one run can be grouped.
		/// </summary>
		private static Random _rand = new Random();

		public ComputeUdf(int calcId, Calc calc, string name, List<string> inputNames)
		{
			_calcId = calcId;
			_name = name;
			_inputNames = inputNames;
			_calc = calc;

			// The command arguments sit directly after the named inputs. With three input names,
			// EWR is index 3 (o4), Output is index 4 (o5) and Filepath is index 5 (o6).
			_ewrPosition = _inputNames.Count;
			_argsPosition = _ewrPosition + 1;
			_filePathPosition = _argsPosition + 1;
		}

		/// <summary>
		/// Pairs each input with the input name at the same position and runs the calculation. The
		/// synchronous path parses the returned JSON; the async path goes through
		/// Common.CallController with CallInputId set to id. Exceptions are returned as the result
		/// rather than thrown, so HandleResultAndSideEffects receives them as an Exception object,
		/// drops the cache entry and shows the text.
		/// </summary>
		private async Task<object> Run(List<object> inputs, object userWants, string currentFolder, int id, string fullId, bool synchronous)
		{
			try
			{
				Common.BeforeEachCall(currentFolder, synchronous);

				Dictionary<string, object> argsDictionary = new Dictionary<string, object>();
				
				// By this point inputs has been cut to _inputNames.Count, so both lists have the
				// same length. A repeated name keeps the last value.
				for (int i = 0; i < inputs.Count; i++)
				{
					object inputNameObject = _inputNames[i];
					string inputName = inputNameObject as string;
					object input = inputs[i];
					argsDictionary[inputName] = inputs[i];					
				}
				
				// Only the plain Results option asks for ResultType.Mini; every other output
				// option asks for Full.
				Call.ResultType resultType = (UserWants)userWants == ComputeUdf.UserWants.Results ?
					Call.ResultType.Mini :
					Call.ResultType.Full;

				object result;

				if (synchronous)
				{
					var syncResult = await Cyredor.Compute.Connect.Call.ExecuteCalculationAsync(Client.Connection,
						Lookup.idToCalcs[_calcId],
						batch: false,
						inputs: argsDictionary,
						resultType);
					result = Json.ParseResultJson(syncResult.Output);
				}
				else
				{
					var par = new CallInput(Lookup.idToCalcs[_calcId], argsDictionary,
						resultType)
					{
						CallInputId = id
					};
					var res = await Common.CallController.ExecuteCalculation(par);
					result = res.Result;
				}
				
				Logger.Information($"{fullId} res got");				
				return result;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Run function problem");
				return ex;
			}
		}

		/// <summary>
		/// Places the report HTML into the resource template where the ***HTML*** marker is.
		/// </summary>
		public static string AddHTMLToTemplate(string content)
		{
			return Resources.DrameZoTemplate.Replace("***HTML***", content);
		}
		
		/// <summary>
		/// Writes ewrValue into the cell at address ewrs, or clears that cell when ewrValue is
		/// null. The text is prefixed with the calling cell's address, e.g. "C5 Error: ...", so
		/// later calls can tell whose message it is. Every caller in this class reaches it through
		/// ExcelAsyncUtil.QueueAsMacro. It does nothing if no message cell is given, if the cell is
		/// empty and there is nothing to write, if the cell already shows the message, or if the
		/// text belongs to another cell.
		/// </summary>
		public void WriteOrClearEWR(string ewrs, string wbwsName, string cell, string ewrValue = null,
			EWR_CLEAR_SETTING ewrSetting = EWR_CLEAR_SETTING.ALL)
		{		
			if (string.IsNullOrEmpty(ewrs))
			{
				return;
			}
			
			// Matches a leading cell address: in "B7 Warning: low" it matches "B7".
			string cellRegex = "^[A-Z]+[0-9]+";// can't use verbatim strings because of Excel add in restrictions
			(string wbName, string wsName) = FileSystem.SplitWbWsName(wbwsName);
			Excel.Workbook wb = FileSystem.GetWorkBookByName(wbName);
			Excel.Range c = ((Excel.Worksheet)wb.Sheets[wsName]).Range[ewrs];			
			dynamic currentValue = c.Value;
			bool writeEWR = true;

			// From here on, writeEWR means "the cell currently holds something".
			if (currentValue == null || currentValue is ExcelEmpty)
			{
				writeEWR = false;				
			}

			// want to write to cell if its empty or if its going to be overwritten with EWR value
			if (String.IsNullOrEmpty(ewrValue) && !writeEWR)
			{
				return;
			}

			// nothing to do if the cell already shows this message
			if (writeEWR && currentValue is String && (currentValue == ewrValue || currentValue == cell + " " + ewrValue))
			{
				return;
			}

			// An empty cell is always written. Non-empty cells are written only if the checks
			// below allow it.
			bool overwrite = !writeEWR;
			
			// Originally if the currentValue was an Error, Warning or Remark then overwrite them. We now only overwrite them if they start with the above and EWR_CLEAR_SETTING is ALL
			if (writeEWR && currentValue is String)
			{
				// With calling cell C5, the text "C5 Warning: low" becomes "Warning: low" and is
				// checked further. The text "D9 Error: x" makes the method return, leaving D9's
				// message in place. Text with no address prefix is checked as it is.
				Match m = Regex.Match(currentValue, cellRegex);
		
				if (m.Success)
				{
					if (m.Value != cell)
					{
						return;
					}
					else
					{
						//remove the old index and trim any white space
						currentValue = Regex.Replace(currentValue, cellRegex, string.Empty).TrimStart();
					}
				}
				
				// With ALL, any Error:, Warning:, Remark: or input-error text may be replaced.
				// With INPUTS, only input-error text may be replaced. So the pre-run clear in
				// DynamicExcelFunction removes an old "Error, inputs..." message but leaves
				// "Error: x".
				if (((currentValue.StartsWith("Error:") || 
				    currentValue.StartsWith("Warning:") || 
				    currentValue.StartsWith("Remark:") || 
				    currentValue.StartsWith(_prependInputErrorMessage)) 
				    && ewrSetting == EWR_CLEAR_SETTING.ALL)
				    || (currentValue.StartsWith(_prependInputErrorMessage) && ewrSetting == EWR_CLEAR_SETTING.INPUTS)) 
				{
					overwrite = true;
				}				     
			}

			if (overwrite)
			{
				if (ewrValue == null)
				{
					// A merged message cell is cleared through its whole merge area.
					if ((bool)c.MergeCells)
					{
						c.MergeArea.ClearContents();
						return;
					}
					
					c.ClearContents();
				}
				else
				{
					// This prefix is what the cell-address regex reads back on the next call.
					c.Value = cell + " " + ewrValue;
				}
			}
		}

		/// <summary>
		/// Unknown options fall back to Results. Lower-casing lets "report_HTML", as shown in the
		/// messages below, match "report_html".
		/// </summary>
		public static UserWants WhatDoesUserWant(string option)
		{
			option = option.ToLower().Trim();

			if (ResultOptionMappings.TryGetValue(option, out var output))
			{
				return output;
			}
			
			return UserWants.Results;
		}

	    /// <summary>
	    /// Builds one line per message, with errors first, then warnings, then remarks; null lists
	    /// are skipped. These prefixes are ones WriteOrClearEWR treats as replaceable.
	    /// </summary>
	    private static string PopulateErrWarnRem(DrameZoResult result)
	    {
	        StringBuilder sb = new StringBuilder();
            result.Errors?.ForEach(error => sb.AppendLine("Error: " + error));
            result.Warnings?.ForEach(warning => sb.AppendLine("Warning: " + warning));
            result.Remarks?.ForEach(remark => sb.AppendLine("Remark: " + remark));
	        return sb.ToString();
	    }

		/// <summary>
		/// Builds a fresh instance for each call. The async path invokes it from the lambda given
		/// to ExcelAsyncUtil.Run.
		/// </summary>
		public static Task<object> RunComputeUdfGeneric(int calcId, Calc calc, string name, List<string> inputNames, List<object> inputs, object userWants, string currentFolder, int id, string fullId, bool synchronous)
		{
			ComputeUdf x = new ComputeUdf(calcId, calc, name, inputNames);			
			return x.Run(inputs, userWants, currentFolder, id, fullId, synchronous);		
		}

		/// <summary>
		/// Excel entry point for the calculation. It returns the result value, an error or message
		/// string, a file path, or Excel's getting-data error while an async run is pending. Any
		/// unexpected exception becomes "Error: message".
		/// </summary>
		public object DynamicExcelFunction(object o1,  object o2,  object o3,  object o4,  object o5,  object o6,  object o7,  object o8,  object o9,  object o10,  object o11,  object o12,  object o13,  object o14,  object o15,  object o16,  object o17,  object o18,  object o19,  object o20,  object o21,  object o22,  object o23,  object o24,  object o25,  object o26,  object o27,  object o28,  object o29,  object o30,  object o31,  object o32,  object o33,  object o34,  object o35,  object o36,  object o37,  object o38,  object o39,  object o40,  object o41,  object o42,  object o43,  object o44,  object o45,  object o46,  object o47,  object o48,  object o49,  object o50,  object o51,  object o52,  object o53,  object o54,  object o55,  object o56,  object o57,  object o58,  object o59,  object o60,  object o61,  object o62,  object o63,  object o64,  object o65,  object o66,  object o67,  object o68,  object o69,  object o70,  object o71,  object o72,  object o73,  object o74,  object o75,  object o76,  object o77,  object o78,  object o79,  object o80,  object o81,  object o82,  object o83,  object o84,  object o85,  object o86,  object o87,  object o88,  object o89,  object o90,  object o91,  object o92,  object o93,  object o94,  object o95,  object o96,  object o97,  object o98,  object o99,  object o100)
		{
		    List<object> inputs;
		    int _functionRunThroughId;
		    string id;
				try
				{
					//Pass in up to 100 arguments, I don't think it's possible to set that number dynamically, so we'll just have to plan on users not needing to pass more than 100 structured args (which I think is very unlikely).
				inputs = new List<object>
					{
						o1,
						o2,
						o3,
						o4,
						o5,
						o6,
						o7,
						o8,
						o9,
						o10,
						o11,
						o12,
						o13,
						o14,
						o15,
						o16,
						o17,
						o18,
						o19,
						o20,
						o21,
						o22,
						o23,
						o24,
						o25,
						o26,
						o27,
						o28,
						o29,
						o30,
						o31,
						o32,
						o33,
						o34,
						o35,
						o36,
						o37,
						o38,
						o39,
						o40,
						o41,
						o42,
						o43,
						o44,
						o45,
						o46,
						o47,
						o48,
						o49,
						o50,
						o51,
						o52,
						o53,
						o54,
						o55,
						o56,
						o57,
						o58,
						o59,
						o60,
						o61,
						o62,
						o63,
						o64,
						o65,
						o66,
						o67,
						o68,
						o69,
						o70,
						o71,
						o72,
						o73,
						o74,
						o75,
						o76,
						o77,
						o78,
						o79,
						o80,
						o81,
						o82,
						o83,
						o84,
						o85,
						o86,
						o87,
						o88,
						o89,
						o90,
						o91,
						o92,
						o93,
						o94,
						o95,
						o96,
						o97,
						o98,
						o99,
						o100
					};

				// RowFirst is zero-based, hence the +1. The id joins the sheet name, the cell
				// address, the random tag and the calc name, and it prefixes every log line of
				// this call.
				ExcelReference caller = XlCall.Excel(XlCall.xlfCaller) as ExcelReference;
				_functionRunThroughId = _rand.Next(1000, 9999);
				object wbws = XlCall.Excel(XlCall.xlSheetNm, caller);
				string cellName = $"{Helpers.ColumnNumberToLetter(caller.ColumnFirst)}{caller.RowFirst + 1}";
				string cellRef = $"({wbws}-{cellName})";
			
				id = $"'{cellRef} {_functionRunThroughId} {_calc.Name}'"; 
				Logger.Information($"{id} Entering function");
			
				string currentFolder = FileSystem.TryGetCurrentFolder();
				string wbwsname = FileSystem.GetWorkbookWorksheetNameOfRunningCell(); // gets the wb and ws that calls the add in

				string ewrArg=null;
				string outputArg = null;
				string filepathArg = null;
			
				try
				{
					// With throwOnMissing left false, a blank command argument becomes "". Any
					// non-text value throws ArgumentException, which is handled below.
					ewrArg = ParseCommandInput(
						inputs[_ewrPosition],
						new Input()
						{
							Name = "EWR"
						}
					);
					outputArg = ParseCommandInput(
						inputs[_argsPosition],
						new Input()
						{
							Name = "Output"
						}
					);
					filepathArg = ParseCommandInput(
						inputs[_filePathPosition],
						new Input()
						{
							Name = "Filepath"
						}
					);

					// get rid of command inputs
					inputs = inputs.Take(_inputNames.Count).ToList();

					// Each input is checked against the calc input with the same position once
					// ordered by Index. Run pairs values with _inputNames by that same position.
					inputs = ParseInputs(
						inputs,
						_calc.Inputs.OrderBy(i => i.Index).ToList());

					// clear cells
					ExcelAsyncUtil.QueueAsMacro(delegate
					{
						WriteOrClearEWR(ewrArg, wbwsname, cellName, null, EWR_CLEAR_SETTING.INPUTS);
					});
				} // for GettingDataExceptions
				catch (GettingDataException)
				{
					// write $$$ = GETTING_DATA
					return (ExcelError) ExcelError.ExcelErrorGettingData;
				}
				catch (ArgumentException ex)
				{
					Logger.Information($"{id} Arguments errors: {ex.Message}");

					// clear cell and write this
					ExcelAsyncUtil.QueueAsMacro(delegate
					{
						WriteOrClearEWR(ewrArg, wbwsname, cellName, ex.Message);
					});

					return ex.Message;
				}


				// outputArg is never null here, because ParseCommandInput returns a string or
				// throws.
				UserWants userWants = WhatDoesUserWant(outputArg);

				// For calc id 7 and inputs 2.5, empty, "[1,2]", the key is "7-2.5-null-[1,2]", and
				// the report key is "7-2.5-null-[1,2]-report".
				string concatInput = string.Join("-", inputs.Select(x => x != null ? x.ToString() : "null"));

				string cacheKey = $"{_calcId}-{concatInput}";
				string cacheReportKey = cacheKey + "-report";

				// The report key is checked for every option, because a Full result can also serve
				// value and JSON options. The plain key holds Mini results, which carry no
				// reports, so it is skipped for report options.
				object report = Common.MemCache.Get(cacheReportKey);

				if (report != null)
				{
					Logger.Information($"{id} Return cached result");
					return HandleResultAndSideEffects(cacheReportKey, report, wbwsname, ewrArg, outputArg, filepathArg, userWants, currentFolder, _calc, cellName);
				}

				if (userWants != UserWants.HtmlReport && userWants != UserWants.PlainTextReport)
				{
					object cachedResult = Common.MemCache.Get(cacheKey);

					if (cachedResult != null)
					{
						Logger.Information($"{id} Return cached result");
						return HandleResultAndSideEffects(cacheKey, cachedResult, wbwsname, ewrArg, outputArg, filepathArg, userWants, currentFolder, _calc, cellName);
					}
				}

				Logger.Information($"{id} Launching / collecting calculation");

				object asyncResponse;

				// In synchronous mode the Task is returned directly, and task.Result below waits
				// for it. In async mode Excel-DNA tracks the call by the name and parameter array.
				// The Task comes back only once it has finished; before that, the other branch
				// returns getting-data.
				if (ConfigXML.SynchronousSetting.Value)
				{
					asyncResponse = RunComputeUdfGeneric(_calcId, _calc, _name, _inputNames, inputs, userWants, currentFolder,
						_functionRunThroughId, id, true);
				}
				else
				{
					asyncResponse = ExcelAsyncUtil.Run(
						"RunComputeUdfGeneric", // this is required by Excel async framework to track the function execution
						new object[]
						{
							_calcId, 
							_name,
							_inputNames.ToArray(),
							inputs.ToArray(),
							userWants,
							currentFolder,
						},
						() => RunComputeUdfGeneric(_calcId, _calc, _name, _inputNames, inputs, userWants, currentFolder,
							_functionRunThroughId, id, false));
				}
				
				if (asyncResponse is Task<object> task)
				{
					// A faulted task is reported by the message of its first inner exception.
					if (task.Status == TaskStatus.Faulted)
					{
						return $"Error: {task.Exception.InnerException.Message}";
					}

					var result = task.Result;
					
					// add to cache, a report under the report key that is checked first
					var resultKey = userWants == UserWants.HtmlReport || userWants == UserWants.PlainTextReport ? cacheReportKey : cacheKey;
					// AddOrGetExisting leaves an existing entry in place. An Exception result is
					// stored too, and HandleResultAndSideEffects removes it again.
					Common.MemCache.AddOrGetExisting(resultKey, task.Result, Common.CachePolicy);

					Logger.Information($"{id} Returning calculated results");
					return HandleResultAndSideEffects(resultKey, result, wbwsname, ewrArg, outputArg, filepathArg, userWants, currentFolder, _calc, cellName);
				}
				else
				{
					// return GETTING_DATA
					Logger.Information($"{id} GETTING_DATA");
					return (ExcelError) ExcelError.ExcelErrorGettingData;
				}

			}
			catch (Exception x)
			{
				Logger.Error("Excel error: " + x);
				return $"Error: {x.Message}";
			}
		}

		/// <summary>
		/// Handles the result in this order: exceptions, download links for calcs with file
		/// outputs, then DrameZoResult (messages, reports, JSON, then the chosen value or file).
		/// Other result objects get only reports-unsupported, JSON or plain parsing.
		/// </summary>
		public object HandleResultAndSideEffects(string cacheKey, object result, string wbwsName, string ewrArg, string outputArg, string filepathArg,
			UserWants userWants, string currentFolder, Calc calc, string cellName)
		{
			var exception = result as Exception;

			// Without removal, a failed run would keep returning the same error for these inputs.
			if (exception != null)
			{
				// remove from cache or an error in processing a calc stays with that calc
				Common.MemCache.Remove(cacheKey);
				return exception.ToString();
			}
			
			try
			{
				if (calc.HasFileOutputs == true)
				{ // you need to monitor, get call result etc
					if (result is string downloadLink)
					{
						return DownloadFile(downloadLink, filepathArg);
					}
				}

				if (result is DrameZoResult acr)
				{
					// Messages are queued to the message cell whatever output option is chosen.
					if (acr.Errors?.Any() == true || acr.Warnings?.Any() == true || acr.Remarks?.Any() == true)
					{
						try
						{
							ExcelAsyncUtil.QueueAsMacro(delegate
							{
								WriteOrClearEWR(ewrArg, wbwsName, cellName, PopulateErrWarnRem(acr));
							});
						}
						catch (Exception e)
						{
							return "Writing messages to cell failed - is the cell reference correct?";
						}
					}

				    if (userWants == UserWants.PlainTextReport)
				    {
				        if (acr.DrameZoReport == null)
				        {
				            return "The calculation has not returned a plain text report";       
				        }
				        return acr.DrameZoReport;
	                }
	                else if (userWants == UserWants.HtmlReport)
	                {                    
	                    if (acr.DrameZoReport_HTML == null)
	                    {
	                        return "The calculation has not returned a HTML report";
	                    }
	                    string html = AddHTMLToTemplate(acr.DrameZoReport_HTML);
	                    
	                    // The HTML report is written to a file, and the cell shows the path or a
	                    // file error text.
	                    return WriteFile(filepathArg, html, UserWants.HtmlReport, currentFolder);
	                }
	                else if (userWants == UserWants.Json)
	                {
	                    return WriteJsonFile(acr, filepathArg, currentFolder);
	                }
	                else if (acr.Errors?.Any() == true || acr.Warnings?.Any() == true || acr.Remarks?.Any() == true)
	                {
                        if (string.IsNullOrEmpty(ewrArg))
						{
							return PopulateErrWarnRem(acr);
						}
						else
						{
							try
							{
								if (acr.Errors?.Any() == true)
								{
									return PopulateErrWarnRem(acr);
								}
							}
							catch
							{
								return "Writing messages to cell failed - is the cell reference correct?";
							}
						}
					}
					else
					{
						// No messages, so the message cell is cleared with the ALL setting.
						ExcelAsyncUtil.QueueAsMacro(delegate
						{
							WriteOrClearEWR(ewrArg, wbwsName, cellName, null);
						});
					}

					// The "results" option gives the first result, as no option does.
					if (string.IsNullOrEmpty(outputArg) || outputArg.Trim().ToLower() == "results")
					{
						// The first value item comes before any file item.
						if (acr.DrameZoResultItems?.Count >= 1)
						{
							var intermediateResult = acr.DrameZoResultItems.First().Value;
							return Helpers.ParseResult(intermediateResult);
						}
						else if (acr.DrameZoResultFileItems?.Count >= 1)
						{
							//Download File
							return DownloadFile(acr.DrameZoResultFileItems.First().FileLink, filepathArg);
						}
						else
						{
							return "This calculation returns no results";
						}
					}
					
					// An option such as "file_plot" selects the file whose FileName is exactly
					// "plot". Replace removes every "file_" in the text.
					if (outputArg.StartsWith("file_"))
					{
						// Return File
						string key = outputArg.Replace("file_", "");

						var arrItems = acr.DrameZoResultFileItems.Where(x => x.FileName.Equals(key));

						if (arrItems == null || arrItems.Count() == 0)
						{
							return $"No file identified by symbol '{outputArg}' could be found. Valid options are: 'report', 'report_HTML', {string.Join(", ", acr.DrameZoResultFileItems.Select(x => "'file_" + x.FileName + "'"))}";	
						}

						return DownloadFile(arrItems.First().FileLink, filepathArg);
					}
					else
					{
						// Matched exactly and case-sensitively against each Symbol, using the
						// option as typed rather than lower-cased.
						var arrItems = acr.DrameZoResultItems.Where(x => x.Symbol.Equals(outputArg));
						if (arrItems == null || arrItems.Count() == 0)
						{
							return $"No data identified by symbol '{outputArg}' could be found. Valid options are: 'report', 'report_HTML', {string.Join(", ", acr.DrameZoResultItems.Select(x => "'" + x.Symbol + "'"))}";
						}

						var intermediateResult = arrItems.First().Value;
						return Helpers.ParseResult(intermediateResult);
					}
				}
				else if (userWants == UserWants.HtmlReport || userWants == UserWants.PlainTextReport)
				{
					return "Error: Report output not supported by this library";
				}
				else if (userWants == UserWants.Json)
				{
					return WriteJsonFile(result, filepathArg, currentFolder);
				}
				else
				{
					return Helpers.ParseResult(result);
				}
			}
			catch (FileOutputException err)
			{
				ExcelAsyncUtil.QueueAsMacro(delegate
				{
					WriteOrClearEWR(ewrArg, wbwsName, cellName, err.Message);
				});

				return err.Message;
			}
		}

		public static string DownloadFile(string response, string userFilePath)
		{
			return DownloadFile(new Uri(response), userFilePath);
		}
		
		/// <summary>
		/// Keeps the user's directory and file name stem, takes the extension from the link's path,
		/// and lets FileNameController form the final name. For C:\out\plot.txt and a link ending
		/// "a.png", the name is built from "plot" and ".png" in C:\out. Returns the path written.
		/// </summary>
		public static string DownloadFile(Uri responseUri, string userFilePath)
		{
			if (string.IsNullOrEmpty(userFilePath))
			{
				throw new FileOutputException("Error: file path cannot be null when using file outputs");
			}
			
			var fnc = new Cyredor.Compute.Connect.Internal.FileNameController(false);
			
			string fileNameExUser = Path.GetFileNameWithoutExtension(userFilePath);
			string fileExtension = Path.GetExtension(responseUri.LocalPath);
			string directory = Path.GetDirectoryName(userFilePath);
			
			string fileName = fnc.GetFileName(fileNameExUser, extension: fileExtension);
			string pathCombined = Path.Combine(directory, fileName);

			// Waits for the download before the file is written.
			byte[] bytes = Cyredor.Compute.Connect.FileIO.GetFileFromBlobAsync(responseUri.OriginalString).Result;

			File.WriteAllBytes(pathCombined, bytes);

			return pathCombined;

		}

		/// <summary>
		/// Serializes the whole result object with Json.NET, then writes it like the HTML report.
		/// </summary>
		public static string WriteJsonFile(object obj, string filePath, string currentFolder)
		{
			string json = JsonConvert.SerializeObject(obj);
			return WriteFile(filePath, json, UserWants.Json, currentFolder);
		}

		/// <summary>
		/// Turns file errors into short messages in the cell instead of exceptions.
		/// ArgumentOutOfRangeException is caught before ArgumentException because it derives from
		/// it. An empty path, rejected by CheckFilePath with ArgumentException, comes back as
		/// "Filepath is invalid".
		/// </summary>
		public static string WriteFile(string filePath, string contents, UserWants userWants, string currentFolder)
		{
			try
			{
				filePath = CheckFilePath(userWants, currentFolder, filePath);
				DesktopUtils.Helpers.SafeWriteAllText(filePath, contents);
				return filePath;
			}
			catch (ArgumentOutOfRangeException)
			{
				return "No filepath entered";
			}
			catch (ArgumentException)
			{
				return "Filepath is invalid";
			}
			catch (PathTooLongException)
			{
				return "Filepath is too long";
			}
			catch (UnauthorizedAccessException)
			{
				return "Unauthorized access to that filepath";
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "WriteFile problem");
				return $"Unexpected error - full message: {ex.Message}";
			}
		}

		public static string CheckFilePath(UserWants userWants, string currentFolder, string filePath)
		{
			// JSON output uses json; every other kind, meaning the HTML report, uses html.
			string extension = "html";
            if (userWants == UserWants.Json)
			{
				extension = "json";
			}

			if (String.IsNullOrEmpty(filePath))
			{
				throw new ArgumentException("No filepath entered for " + extension.ToUpper() + " to be written to");
			}

			// ValidPath receives the extension and the current folder along with the user's path.
			return DesktopUtils.Helpers.ValidPath(filePath, extension, currentFolder);
		}

		/// <summary>
		/// Each one-row or one-column range becomes a JSON list string, read row by row; a range
		/// over 2 by 2 or larger is rejected. Single values are checked against the calc input at
		/// the same position, missing optional values become null, and list inputs without brackets
		/// are wrapped.
		/// </summary>
		public List<object> ParseInputs(List<object> excelInputs, List<Input> calcInputs)
		{
			List<object> procInputs = new List<object>();

			// take the first n inputs
			for (int i = 0; i < excelInputs.Count; i++)
			{
				object excelInput = excelInputs[i];
                object[,] range = excelInput as object[,];
				if (range != null)
				{
					// A 3-by-1 or 1-by-3 range passes; a 2-by-2 range throws, which appears as an
					// argument error in the cell.
					if (range.GetLength(0) > 1 && range.GetLength(1) > 1)
					{
						throw new ArgumentException("Can only handle lists, not 2d ranges as inputs");
					}

					List<object> stringParts = new List<object>();

					for (int j = 0; j < range.GetLength(0); j++)
					{
						for (int k = 0; k < range.GetLength(1); k++)
						{
							stringParts.Add(range[j, k]);
						}
					}

					string trueList = JSON.ToJsonList(stringParts.ToArray(), true, false);

					procInputs.Add(trueList);
				}
				else
				{
					Input calcInput = calcInputs[i];

					bool allowEmptyCells = calcInput.IsOptional;

					// will do exception validation
					excelInput = ParseInput(excelInput, calcInput, !allowEmptyCells);

					// if an input is a list, but the user hasn't entered as a string, bracket the obj
					if (TypeHelpers.IsInputList(calcInput) && excelInput != null && !TypeHelpers.IsStringInListFormat(excelInput.ToString()))
					{
						// For a list input, 5 becomes "[5]"; for a text list input, a becomes
						// ["a"].
						excelInput = TypeHelpers.IsInputTextList(calcInput) ? $"[\"{excelInput}\"]" : $"[{excelInput}]";
					}

					procInputs.Add(excelInput);
				}
			}

			return procInputs;
		}

		/// <summary>
		/// A cell reference is replaced by its value before checking. CheckInputCell may throw on a
		/// missing value when throwOnMissing is true, and missing or empty values come back as
		/// null.
		/// </summary>
		public object ParseInput(object excelInput, Input input, bool throwOnMissing = true)
		{
			ExcelReference temp = excelInput as ExcelReference;
			if (temp != null)
			{
				excelInput = temp.GetValue();
			} // was a cell

			TypeHelpers.CheckInputCell(excelInput, input, throwOnMissing, _prependInputErrorMessage);
			// deal with normalized types

			// can;t cope with missing / empties as GetValue() , but this suits as we'll be using
			if (excelInput is ExcelMissing || excelInput is ExcelEmpty)
			{
				return null;
			}

			return excelInput;
		}


	    /// <summary>
	    /// Reads a command argument as text. A missing or empty value becomes "" unless
	    /// throwOnMissing is true. A non-text value, such as the number 5 in the Output argument,
	    /// throws "Error, inputs: (Output) You must enter text".
	    /// </summary>
	    public string ParseCommandInput(object excelInput, Input input,
			bool? throwOnMissing = false, string exceptionMessage = "")
		{
			StringBuilder error = new StringBuilder($"Error, inputs: ({input.Name}) ");
			if (String.IsNullOrEmpty(exceptionMessage))
			{
				error.Append("You must enter text");
			}
			else
			{
				error.Append(exceptionMessage);
			}


			if (excelInput is ExcelMissing || excelInput is ExcelEmpty)
			{
				if (throwOnMissing ?? false)
				{
					throw new ArgumentException(error.ToString());
				}

				excelInput = string.Empty;
			}

            // will do exception validation
            excelInput = ParseInput(excelInput, input, false);

            string options = excelInput as string;

			if (options != null)
			{
				return options;
			}

			throw new ArgumentException(error.ToString());
		}

	}
}
