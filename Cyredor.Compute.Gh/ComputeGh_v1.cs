using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Interop;
using Grasshopper;
using Grasshopper.Kernel;
using Cyredor.Compute.Connect;
using Cyredor.Compute.DesktopUtils;
using Cyredor.Compute.DotNetSdk;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Parameters;
using System.Threading.Tasks;
using Cyredor.Compute.Models;
using GH_IO.Serialization;
using Grasshopper.Kernel.Types;
using Newtonsoft.Json;
using Cyredor.Compute.Gh.CustomParams;

namespace Cyredor.Compute.Gh
{
	/// <summary>
	/// V1 of the Grasshopper component
	/// </summary>
	[Obsolete]
	public class ComputeGh_v1 : GH_TaskCapableComponent<List<object>>, IGH_VariableParameterComponent
	{
		protected Calc selectedCalc;
		bool _hasData = false;

		HashSet<string> _errors;
		HashSet<string> _warnings;
		HashSet<string> _remarks;
		List<object> _responses;
		Dictionary<string, LayerData> _layers;

		string topology;
		bool topologyOK;
		int datacount;

		public override GH_Exposure Exposure => GH_Exposure.hidden;

		#region Initialisation
		/// <summary>
		/// Each implementation of GH_Component must provide a public 
		/// constructor without any arguments.
		/// Category represents the Tab in which the component will appear, 
		/// Subcategory the panel. If you use non-existing tab or panel names, 
		/// new tabs/panels will automatically be created.
		/// </summary>
		public ComputeGh_v1()
		  : base("Compute", "Compute", "Run computations in the cloud", "Cyredor", "Compute")
		{
		}

		protected override void RegisterInputParams(GH_InputParamManager pManager)
		{
			// We'll overwrite these later
		}

		protected override void RegisterOutputParams(GH_OutputParamManager pManager)
		{
			// We'll overwrite these later
		}

		public bool CanInsertParameter(GH_ParameterSide side, int index) => false;
		public bool CanRemoveParameter(GH_ParameterSide side, int index) => false;
		public IGH_Param CreateParameter(GH_ParameterSide side, int index) => null;
		public bool DestroyParameter(GH_ParameterSide side, int index) => false;
		public void VariableParameterMaintenance() { }

		/// <summary>
		/// The selector dialog opens only for a new component with no calculation. Components
		/// loaded from a file already have one from Read. Cancelling the dialog removes the
		/// component from the document.
		/// </summary>
		public override void AddedToDocument(GH_Document document)
		{
			try
			{
				if (selectedCalc == null)
				{
					var methodSelectorMain = new Cyredor.Compute
							  .DesktopUtils
							  .MethodSelectorMain("Grasshopper", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, new Cyredor.Compute.DesktopUtils.Services.DrameZoLibraryService(), string.Empty);
					var helper = new WindowInteropHelper(methodSelectorMain);
					// Parenting to the first open form lets the WPF dialog centre over the host
					// window.
					helper.Owner = Application.OpenForms[0].Handle;
					methodSelectorMain.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
					if ((bool)methodSelectorMain.ShowDialog())
					{
						selectedCalc = methodSelectorMain.SelectedCalc;

						// Inputs must exist before SetOptions, which places each drop-down at its
						// input's Y position.
						SetInputs();
						this.ExpireSolution(true);
						SetOptions(document);

						base.AddedToDocument(document);

					}
					else
					{
						document.RemoveObject(this.Attributes, true);
					}

				}
				else
				{
					base.AddedToDocument(document);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		public void SetInputs()
		{
			if (selectedCalc == null)
				return;

			// Set the component name
			this.Name = this.NickName = selectedCalc.Name;

			// First remove existing inputs
			foreach (var input in Params.ToArray())
			{
				Params.UnregisterParameter(input);
			}

			// Generate inputs based on the selected calculation
			foreach (var input in selectedCalc.Inputs.OrderBy(x => x.Index))
			{
				Params.RegisterInputParam(new Param_GenericObject
				{
					NickName = $"{input.Name}",
					Name = $"{input.Name} ({input.Type})",
					Description = string.IsNullOrEmpty(input.Units) ? input.Description : input.Description + $" ({input.Units})",
					Access = GH_ParamAccess.list
				});
			}

			// add the report field to the end no matter what
			var reportOption = new Param_Boolean
			{
				NickName = $"Report?",
				Name = "Generate report?",
				Description = "Whether to generate reports or just return results? Report generation incurs a signficant overhead and should not be done for more than one calculation at a time.",
				Access = GH_ParamAccess.item,
				Optional = true
			};
			Params.RegisterInputParam(reportOption);

			Params.OnParametersChanged();
		}

		/// <summary>
		/// Populates option dropdown lists
		/// </summary>
		private void SetOptions(GH_Document document)
		{
			var spare = 0;
			// Generate inputs based on the selected calculation
			foreach (var input in selectedCalc.Inputs.OrderBy(x => x.Index))
			{
				if (input.Values != null && input.Values.Any())
				{
					// spare counts inputs in the same Index order used by SetInputs, so it points
					// at the matching input parameter.
					GH_ValueList valueList = Utils.CreateDropDown(input.Name, input.Values, Attributes.Bounds.X, Params.Input[spare].Attributes.Bounds.Y);
					document.AddObject(valueList, false, Int32.MaxValue);
					Params.Input[spare].AddSource(valueList);
				}
				spare++;
			}
		}
		#endregion

		#region Output Handling
		// Gets all of the raw output layer data from the responses from the API
		private void GetLayers()
		{
			try
			{
				_layers = new Dictionary<string, LayerData>();
				if (_responses == null)
					return;

				foreach (var response in _responses)
				{
					if (response is DrameZoResult)
					{
						var r = response as DrameZoResult;

						if (r.DrameZoResultItems != null)
						{
							foreach (DrameZoResultItem item in r.DrameZoResultItems)
							{
								AddLayerItem(item.Symbol, item.Value, item.Description);
							}
						}

						if (r.DrameZoResultFileItems != null)
						{
							foreach (DrameZoResultFileItem item in r.DrameZoResultFileItems)
							{
								AddLayerItem(item.FileName, new GH_FileResult(new FileResult(item)), item.Description);
							}
						}

						if (r.Errors != null)
							_errors.UnionWith(r.Errors);

						if (r.Warnings != null)
							_warnings.UnionWith(r.Warnings);

						if (r.Remarks != null)
							_remarks.UnionWith(r.Remarks);

						// Attach report first
						string reportString = r.DrameZoReport == null ? string.Empty : r.DrameZoReport;
						AddLayerItem("Report", reportString, "Calculation report");

						// Attach report (HTML) second
						string reportStringHTML = r.DrameZoReport_HTML == null ? string.Empty : r.DrameZoReport_HTML;
						AddLayerItem("ReportHTML", reportStringHTML, "Calculation report in HTML");

					}
					else if (response is Dictionary<string, object>)
					{
						var parserResponse = response as Dictionary<string, object>;
						foreach (var kvp in parserResponse)
						{
							// errors, remarks, warnings
							if (kvp.Key.ToLower() == "errors")
								_errors.UnionWith(ObjToLS(kvp.Value));
							else if (kvp.Key.ToLower() == "warnings")
								_warnings.UnionWith(ObjToLS(kvp.Value));
							else if (kvp.Key.ToLower() == "remarks")
								_remarks.UnionWith(ObjToLS(kvp.Value));
							else
								AddLayerItem(kvp.Key, kvp.Value, "No description is available for this result");
						}
					}
					else if (response.GetType().IsValueType || IsEnumerable(response))
						AddLayerItem("Result", response, "No description is available for this result");
				}
			}
			catch (Exception)
			{
				// Intentional no-op
			}
		}

		private List<string> ObjToLS(object obj)
		{
			try
			{
				// Anything that isn't a List<object> becomes a single placeholder message instead
				// of failing the whole result.
				return ((List<object>)obj).Select(s => s.ToString()).ToList();
			}
			catch (Exception)
			{
				return new List<string> { "Could not decode messages" };
			}
		}

		/// <summary>
		/// The first value added under a name fixes that output's parameter and its type label.
		/// Later values are only appended, in response order.
		/// </summary>
		private void AddLayerItem(string name, object value, string description)
		{
			value = ParseResult(value);

			if (!_layers.ContainsKey(name))
			{
				_layers[name] = new LayerData();
				_layers[name].Param = GetParam(name, value, description);
			}

			_layers[name].Data.Add(value);
		}

		private static object ParseResult(object result)
		{
			// return any recognised types without parsing
			if (GrasshopperCanHandle(result))
				return result;

			// if we have an enumerable of recognised types, return that
			if (result is IEnumerable<object> enumerable && enumerable.All(x => GrasshopperCanHandle(x)))
				return result;

			// otherwise return a serialised version
			return JsonConvert.SerializeObject(result);
		}

		private static bool GrasshopperCanHandle(object o)
		{
			// a null value is kept as an empty item
			if (o == null)
				return true;
			var res = o.GetType();
			if (res.IsValueType || res == typeof(string) || o is IGH_Goo)
				return true;

			return false;
		}

		private Param_GenericObject GetParam(string key, object value, string description)
		{
			string type = "";
			try
			{
				type = value.GetType().ToString().Replace("System.", "");
			}
			catch
			{ }

			string name = key;
			string nickname = $"{name} ({type})";
			return new Param_GenericObject
			{
				NickName = name,
				Name = nickname,
				Description = description,
				Access = GH_ParamAccess.list,
			};
		}

		private bool IsEnumerable(object o)
		{
			var res = o.GetType();
			if (o is System.Collections.IEnumerable && res != typeof(string))
				return true;
			return false;
		}

		/// <summary>
		/// Rebuilds each output's tree from the topology string. Each space-separated entry is
		/// "path-count". For example, with "0;0-2 0;1-3 ", results 0 and 1 go to {0;0} and results
		/// 2 to 4 go to {0;1}. Results must be in the same order and number as the flattened
		/// inputs.
		/// </summary>
		private void RestoreTopology(IGH_DataAccess DA)
		{
			foreach (var layer in _layers)
			{
				string layerNickname = layer.Value.Param.NickName;
				int layerIndex = Params.Output.Select((x, index) => (x.NickName, index)).Where(y => y.NickName == layerNickname).Select(z => z.index).First();

				// An empty topology means no input paths, so the data is written as a flat list.
				if (topology == "" || layer.Value.Param.Access == GH_ParamAccess.item)
				{
					DA.SetDataList(layerIndex, layer.Value.Data);
				}
				else
				{
					var tree = new DataTree<object>();
					var splitTop = topology.Split(' ');
					int counter = 0;
					for (int i = 0; i < splitTop.Length; i++)
					{
						if (splitTop[i] != "")
						{
							var path = splitTop[i].Split('-')[0].Split(';');
							var listPath = new List<int>();
							foreach (var j in path)
							{
								listPath.Add(Convert.ToInt32(j));
							}

							var count = Convert.ToInt32(splitTop[i].Split('-')[1]);

							// The first item decides the mode for the whole layer. When results
							// are collections, each one gets its own sub-branch, with the item
							// index appended to the input path, e.g. {0;1;2}.
							if (IsEnumerable(layer.Value.Data[0]))
							{
								for (int j = 0; j < count; j++)
								{
									var item = ((IEnumerable)layer.Value.Data[counter + j]).Cast<object>().ToList();
									var listPath2 = new List<int>();
									listPath2.AddRange(listPath);
									listPath2.Add(j);
									var path2 = new GH_Path(listPath2.ToArray());
									tree.EnsurePath(path2).AddRange(item);
								}
							}
							else
							{
								var path2 = new GH_Path(listPath.ToArray());
								for (int j = 0; j < count; j++)
								{
									tree.EnsurePath(path2).Add(layer.Value.Data[counter + j]);
								}
							}
							// counter tracks the position in the flat result list across branches.
							counter = counter + count;
						}
					}
					DA.SetDataTree(layerIndex, tree);
				}
			}
		}

		/// <summary>
		/// Removal runs from the last output to the first so the indices still to be visited aren't
		/// shifted. Report outputs are never removed here. Removal matches outputs by NickName, but
		/// adding matches them by Name.
		/// </summary>
		private void SetOutputs()
		{
			// remove extra outputs that aren't in the current result
			// iterate backwards from last to first to ensure the right outputs are removed
			var i = Params.Output.Count() - 1;
			while (i >= 0)
			{
				if (Params.Output[i].NickName.ToLowerInvariant() != "report" && Params.Output[i].NickName.ToLowerInvariant() != "reporthtml")
				{
					if (!_layers.Keys.Any(x => x == Params.Output[i].NickName))
						Params.UnregisterOutputParameter(Params.Output[i]);
				}

				i--;
			}

			// add new outputs
			// matched by NickName, as the outputs kept above and RestoreTopology are
			var paramNames = Params.Output.Select(x => x.NickName).ToList();
			for (int index = 0; index < _layers.Count; index++)
			{
				var param = _layers.ElementAt(index).Value.Param;

				if (!paramNames.Contains(param.NickName))
				{
					Params.RegisterOutputParam(param);
				}
			}

			Params.OnParametersChanged();
		}
		#endregion

		#region Error Handling
		//  Gets and displays errors, warnings and remarks in canvas
		void HandleMessages()
		{
			ClearRuntimeMessages();

			HandleErrors();
			HandleWarnings();
			HandleRemarks();
		}

		/// <summary>
		/// Get errors from calculation result and display message in canvas
		/// </summary>
		private void HandleErrors()
		{
			// errors
			foreach (string error in _errors)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Error, error);
		}

		/// <summary>
		/// Get warnings from calculation result and display message in canvas
		/// </summary>
		private void HandleWarnings()
		{
			// warnings
			foreach (string warning in _warnings)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, warning);
		}

		/// <summary>
		/// Get reminders from calculation result and display message in canvas
		/// </summary>
		private void HandleRemarks()
		{
			// remarks
			foreach (string remark in _remarks)
				AddRuntimeMessage(GH_RuntimeMessageLevel.Blank, remark);
		}
		#endregion

		#region Solution
		/// <summary>
		/// Grasshopper calls this twice per solution. In the pre-solve pass one task is queued for
		/// all data items, and in the second pass its results are collected. Later iterations
		/// return early, so only one batch of calls is ever made.
		/// </summary>
		protected override void SolveInstance(IGH_DataAccess DA)
		{
			if (selectedCalc == null) 
				return;

			if (DA.Iteration > 0) 
				return;

			try
			{
				if (this.InPreSolve)
				{
					_errors = new HashSet<string>(); _warnings = new HashSet<string>(); _remarks = new HashSet<string>();
					var inputData = GetFlattenedData();
					GetTopology();

					if (!topologyOK)
						return;

					// Create an empty list to store calls
					var callData = new List<CallData>();

					// The first input sets the number of calls. GetTopology has already required
					// every input except "Report?" to match it in shape and count, so indexing the
					// others by i stays in range.
					for (int i = 0; i < inputData.First().Value.Count; i++)
					{
						Call.ResultType resultType = Call.ResultType.Mini;

						// Create a dictionary to store parameters for the current call
						var paramsList = new Dictionary<string, object>();

						foreach (var inputPair in inputData)
						{
							if (inputPair.Key == "Report?")
							{
								if (inputPair.Value != null && inputPair.Value.Count > 0)
								{
									// Clamping lets a single "Report?" value apply to every call.
									// For example, one flag with 5 data items reads index 0 for
									// all 5 calls, while 5 flags are read one per call.
									int dataIndex = Math.Min(i, inputPair.Value.Count - 1);
									var reportFlag = inputPair.Value[dataIndex];

									if (reportFlag is Boolean)
									{
										var flag = (Boolean)reportFlag;
										if (flag)
											resultType = Call.ResultType.Full;
									}
								}
							}
							else
							{
								// Parameters are keyed by the input NickName, so the nicknames set
								// in SetInputs are the names sent with each call.
								paramsList[inputPair.Key] = inputPair.Value[i];
							}
						}

						// Create a CallData object for the current call and add it to the list
						var call = new CallData(selectedCalc.CalcId, paramsList, resultType);
						callData.Add(call);
					}

					// run the calcs
					TaskList.Add(Task.Run(() => CallAPI(callData), CancelToken));
				}

				List<object> responses = new List<object>();
				try
				{
					if (!(this.GetSolveResults(DA, out responses)))
					{
						this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "This component is not supporting a non Parallel execution");
					}
				}
				catch (Exception ex)
				{
					this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Failed to run the Calculaiton, " + ex.StackTrace);
					throw;
				}

				// handle results from the API call, which come in the second pass
				if (!this.InPreSolve && topologyOK)
				{
					_responses = responses;
					GetLayers();
					SetOutputs();
					HandleMessages();
				}

				// Data is written only in the second pass, and only when the inputs share one
				// structure.
				if (!this.InPreSolve && topologyOK)
				{
					RestoreTopology(DA);
				}
				
			}
			catch (Exception e)
			{
				this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, e.Message);
			}
		}

		private async Task<List<object>> CallAPI(List<CallData> callData)
		{
			// Authentication must happen before the connection is used. The job number comes from
			// user settings for each run.
			AcquireToken.WithEnvVarClientSecretFallbackIntegrated("COMPUTE_CLIENTID", "COMPUTE_CLIENTSECRET");
			DesktopUtils.Client.Connection.JobNumber = UserSettings.Get("jobNumber");
			DesktopUtils.Client.Connection.ClientName = "grasshopper";
			
			return (await Call.ExecuteCalculationAsync(DesktopUtils.Client.Connection, callData, null)).Select(x => x.Result).ToList();
		}

		public Dictionary<string, List<Object>> GetFlattenedData()
		{
			Dictionary<string, List<object>> inputData = new Dictionary<string, List<object>>();

			// Get the value from each ghpath in each slot of the list, update the dictionary
			foreach (IGH_Param input in Params.Input)
			{
				List<object> tempList = new List<object>();

				// Data is flattened in path order. This is the same order GetParamTopology lists
				// the paths in, so RestoreTopology can map results back.
				foreach (var item in input.VolatileData.AllData(false))
				{
					tempList.Add(item);
				}

				tempList = tempList.Select(obj =>
				{
					try
					{
						// Reads the goo's Value property by reflection. Any item without one
						// becomes null and is still sent, so positions stay aligned.
						return obj.GetType().GetProperty("Value").GetValue(obj);
					}
					catch
					{
						return null;
					}
				}).ToList();

				inputData.Add(input.NickName, tempList);
			}
			return inputData;
		}

		/// <summary>
		/// The first non-report input is the reference. Every other input must have the same
		/// path/count string and the same total item count, or no calls are made.
		/// </summary>
		public void GetTopology()
		{
			topology = null;
			datacount = 0;

			foreach (IGH_Param input in Params.Input)
			{
				if (input.NickName != "Report?")
				{
					if (topology == null)
					{
						topology = GetParamTopology(input);
						datacount = input.VolatileDataCount;
					}
					else if (topology != GetParamTopology(input) || datacount != input.VolatileDataCount)
					{
						this.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "All inputs must have the same data structure!");
						topologyOK = false;
						return;
					}
				}
			}
			topologyOK = true;
		}

		public string GetParamTopology(IGH_Param param)
		{
			string topology = "";
			foreach (GH_Path path in param.VolatileData.Paths)
			{
				// path.ToString(false) gives the path without braces, e.g. "0;1", which
				// RestoreTopology later splits on ';'.
				topology = topology + path.ToString(false) + "-" + (param.VolatileData.get_Branch(path).Count).ToString() + " ";
			}
			return topology;
		}
		#endregion

		#region Serialise
		/// <summary>
		/// Store selected calc in grasshopper file
		/// </summary>
		public override bool Write(GH_IWriter writer)
		{
			// Without a selected calculation nothing is written and false is returned.
			if (selectedCalc == null)
				return false;

			writer.SetString("calc", JsonConvert.SerializeObject(selectedCalc));

			return base.Write(writer);
		}

		/// <summary>
		/// Load selected calc from grasshopper file
		/// </summary>
		public override bool Read(GH_IReader reader)
		{
			try
			{
				// If the stored calc is missing or unreadable, selectedCalc keeps its prior value,
				// and base.Read still runs.
				selectedCalc = JsonConvert.DeserializeObject<Calc>(reader.GetString("calc"));
			}
			catch
			{
				// Intentional no-op
			}

			return base.Read(reader);
		}
		#endregion

		/// <summary>
		/// Provides an Icon for every component that will be visible in the User Interface.
		/// Icons need to be 24x24 pixels.
		/// </summary>
		protected override System.Drawing.Bitmap Icon => Cyredor.Compute.Gh.Properties.Resources.compute_24;

		/// <summary>
		/// Each component must have a unique Guid to identify it. It is vital this Guid doesn't change otherwise old ghx files 
		/// that use the old ID will partially fail during loading.
		/// </summary>
		public override Guid ComponentGuid => new Guid("0997b0d4-7065-4aff-a548-1ac3b857334b");
	}
}
