/*
 * Loads the add-in: on open it fetches the configured services and their libraries, then registers
 * one Excel worksheet function per calculation, each backed by its own ComputeUdf instance, and
 * finally starts IntelliSense. CreateFunctions refreshes each enabled service's library version
 * and gathers its calcs. For each calc it compiles a delegate bound to a ComputeUdf object and
 * builds argument attributes whose names are trimmed to fit a 255-character budget. It then hands
 * everything to ExcelDna and records the calc in Lookup.idToCalcs. A failure on one calc is logged
 * and skipped so the rest still register.
 */
using Cyredor.Compute.DesktopUtils;
using Cyredor.Compute.Excel.Models;
using Cyredor.Compute.Excel.Services;
using Cyredor.Compute.Models;
using ExcelDna.Integration;
using ExcelDna.IntelliSense;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Cyredor.Compute.Connect;
using Logging = Cyredor.Compute.DesktopUtils.Logging;
using Sentry;
using Serilog;

namespace Cyredor.Compute.Excel
{
    public class ExcelAddin : IExcelAddIn
    {
        /// <summary>
        /// Two separate try blocks: a failure in service loading or function creation is reported
        /// to Sentry and logged, but IntelliSense is still installed afterwards.
        /// </summary>
        public void AutoOpen()
        {
            Logging.Initialise(ClientApplication.Excel, Serilog.Events.LogEventLevel.Verbose);
            try
            {
                Logging.Logger.Information("Initialising");

                Logging.Logger.Information("Setting security protocol");
                // Set before any service or library request in this method so those connections
                // negotiate TLS 1.2.
                System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                Logging.Logger.Information("Finished security protocol");


                ExcelServices excelServices = new ExcelServices();

                Logging.Logger.Information("Start get services");
                var services = excelServices.GetServices();
                Logging.Logger.Information("End get services");
                // ExcelResources is initialised before its ExcelLibraryService is assigned.
                ExcelResources.Initialise();

                ExcelResources.ExcelLibraryService = new ExcelLibraryService(services);

                Logging.Logger.Information("Start create functions");
                CreateFunctions(services, excelServices);
                Logging.Logger.Information("End create functions");
            }
            catch (Exception ex)
            {
                Sentry.SentrySdk.CaptureException(ex);
                Logging.Logger.Error($"ex: {ex}");
            }

            try
            {
                Logging.Logger.Information("Start install intellisense");
                IntelliSenseServer.Install();
                Logging.Logger.Information("End install intellisense");
            }
            catch (Exception ex)
            {
                Logging.Logger.Error($"IntelliSense error: {ex}");
            }

            Logging.Logger.Information("Initialisation end");
        }

        public void AutoClose()
        {
            try
            {
                IntelliSenseServer.Uninstall();
            }
            catch (Exception ex)
            {
                Logging.Logger.Error(ex, "AutoClose problem");
                // Rethrows after logging so Excel-DNA still sees the failure.
                throw ex;
            }
        }

        /// <summary>
        /// Must run after GetServices. It blocks on each async call with GetAwaiter().GetResult(),
        /// so an exception surfaces as itself rather than wrapped in an AggregateException.
        /// </summary>
        public void CreateFunctions(List<Service> services, ExcelServices excelServices)
        {
            try
            {
                Log.Information("inside the fancy new task");

                Logging.Logger.Information("Start get libraries");
                Dictionary<int, Library> libraries =
                    excelServices.GetLibrariesAsDictionary().GetAwaiter().GetResult();
                Logging.Logger.Information("End get libraries");

                var calcs = new List<Calc>();
                Logging.Logger.Information("Start get libver data");
                foreach (var service in services)
                {
                    // Disabled services contribute no calcs. A null library version is skipped the
                    // same way.
                    if (service.Enabled)
                    {
                        LibraryVersion libraryVersion =
                                excelServices.RefreshLibraryVersion(service, libraries)
                                    .GetAwaiter()
                                    .GetResult();

                        if (libraryVersion != null)
                        {
                            // A warmup failure is only logged; the version's calcs are still
                            // registered.
                            try
                            {
                                Call.WarmupByLibraryVersion(Client.Connection, libraryVersion.LibraryVersionId);
                            }
                            catch (Exception e)
                            {
                                Logging.Logger.Error($"1. err: {e}");
                            }

                            calcs.AddRange(libraryVersion.Calcs);
                        }
                    }
                }

                Logging.Logger.Information($"End get libver data, calcs count: {calcs.Count}");
                // Stores the service list only after every enabled service has been refreshed.
                excelServices.SetServices(services);
                Logging.Logger.Information("Start gen Excel functions from calcs");
                foreach (var calc in calcs)
                {
                    // Per-calc try block: any exception registering one calc is logged and
                    // reported, and the loop moves on to the next calc.
                    try
                    {
                        var acInputs = new ACInputs(calc);
                        // A calc whose input count exceeds what ACInputs.InputsLeft() allows is
                        // reported as a warning and never registered.
                        if (calc.Inputs.Count > acInputs.InputsLeft())
                        {
                            SentrySdk.CaptureMessage($"Function with more than 97 inputs creation attempted. Calc ID: {calc.CalcId}.", SentryLevel.Warning);
                            continue;
                        }

                        var method = typeof(ComputeUdf).GetMethod("DynamicExcelFunction");
                        var dgs = new List<Delegate>();
                        var calcName = Helpers.ConstructCalculationName(calc);

                        var inputNames = calc.Inputs.OrderBy(x => x.Index).Select(i => i.Name).ToList();
                        // Each calc gets its own instance, holding its id, definition, name and
                        // input names in Index order.
                        ComputeUdf instance = new ComputeUdf(calc.CalcId, calc, calcName, inputNames);
                        try
                        {
                            Delegate dg = CreateDelegate(instance, method);
                            dgs.Add(dg);
                        }
                        catch (Exception e)
                        {
                            Logging.Logger.Error($"2. err: {e}");
                            SentrySdk.CaptureMessage($"Problem creating delegate for calc ID: {calc.CalcId}.", SentryLevel.Warning);
                            continue;
                        }

                        // atts holds the function-level attribute, and cellAtts the per-argument
                        // attributes. They are wrapped in lists because RegisterDelegates takes
                        // parallel lists, one entry per delegate.
                        var atts = new List<object>();
                        var cellAtts = new List<object>();
                        var allAtts = new List<List<object>>();
                        var fa = new ExcelFunctionAttribute();
                        fa.Name = calcName;
                        fa.Description = calc.Description;
                        fa.HelpTopic = $"https://calc-library.example/calcs/{calc.CalcId}";
                        atts.Add(fa);

                        // inputNameDictionary maps each Input object to its possibly shortened
                        // name. Lookups below use the same Input instances from calc.Inputs.
                        List<InputName> inputNameOverride = new List<InputName>();
                        Dictionary<Input, InputName> inputNameDictionary = new Dictionary<Input, InputName>();
                        foreach (var input in calc.Inputs)
                        {
                            InputName inputName = new InputName(input);
                            inputNameOverride.Add(inputName);
                            inputNameDictionary[input] = inputName;
                        }

                        var inputNamesJoined = string.Join<InputName>(",", inputNameOverride);
                        var inputNamesCharCount = string.Join<InputName>("", inputNameOverride).Length;
                        // Budget left after the comma-joined names, one more character and the
                        // ACInputs text. Example: 240 characters of joined names and a
                        // 20-character ACInputs string give 255 - 240 - 1 - 20 = -6, so the
                        // shorter ACInputs form is tried first.
                        int charsRemainingForNames = 255 - inputNamesJoined.Length - 1 -
                                                     acInputs.ToString().Length;
                        if (charsRemainingForNames < 0)
                        {
                            acInputs.ToggleShortName();
                            charsRemainingForNames = 255 - inputNamesJoined.Length - 1 -
                                                     acInputs.ToString().Length;
                            if (charsRemainingForNames < 0)
                            {

                                // Names are trimmed only if the short ACInputs form still leaves a
                                // negative budget.
                                int numCharsToDeduct = 0;
                                // Iterates over a copy so entries of the original dictionary can
                                // be reassigned inside the loop.
                                foreach (KeyValuePair<Input, InputName> pair in new
                                             Dictionary<Input, InputName>(inputNameDictionary))
                                {
                                    var inputName = pair.Value;
                                    inputNameDictionary[pair.Key] = inputName.RemoveCharsByPercentage(
                                        charsRemainingForNames, inputNamesCharCount, out var numCharsRemoved);
                                    numCharsToDeduct += numCharsRemoved;
                                }

                                // Removes one character at a time from the currently longest name,
                                // counting numCharsToDeduct down until it no longer exceeds
                                // charsRemainingForNames.
                                while (numCharsToDeduct > charsRemainingForNames)
                                {
                                    // Re-sorted by length on every pass so First() returns the
                                    // longest name after the previous removal.
                                    inputNameDictionary = inputNameDictionary.OrderByDescending(x =>
                                        x.Value.Length).ToDictionary(x => x.Key, x => x.Value);
                                    var biggestName = inputNameDictionary.First();
                                    inputNameDictionary[biggestName.Key] = biggestName.Value.RemoveOneChar();
                                    numCharsToDeduct -= 1;
                                }
                            }
                        }

                        // Argument attributes follow Index order, matching the inputNames order
                        // passed to ComputeUdf, with the ACInputs attributes appended after them.
                        foreach (var input in calc.Inputs.OrderBy(x => x.Index))
                        {
                            var inputAtt = inputNameDictionary[input].ToExcelArgumentAttribute();
                            cellAtts.Add(inputAtt);
                        }

                        cellAtts.AddRange(acInputs.ToListExcelArgumentAttribute());
                        allAtts.Add(cellAtts);
                        ExcelIntegration.RegisterDelegates(dgs, atts, allAtts);
                        // Only calcs that were registered successfully are recorded in the lookup.
                        Lookup.idToCalcs[calc.CalcId] = calc;
                    }
                    catch (Exception e)
                    {
                        Logging.Logger.Error($"3. err: {e}");
                        SentrySdk.CaptureException(e);
                    }
                }
                Logging.Logger.Information("End gen Excel functions from calcs");
            }
            catch (Exception e)
            {
                Logging.Logger.Error(e, "Function generation problem");
                throw e;
            }
            Logging.Logger.Information("exiting CreateFunctions");
        }

        /// <summary>
        /// Compiles a lambda with the same parameter types and names as method, whose body calls
        /// method on the fixed instance. Expression.Lambda infers the delegate type from those
        /// parameters and the return type.
        /// </summary>
        public static Delegate CreateDelegate(object instance, MethodInfo method)
        {
            ParameterExpression[] parameters = method.GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name))
                .ToArray();
            ConstantExpression constant = Expression.Constant(instance);
            MethodInfo methodInfo = method;
            Expression[] arguments = parameters;
            MethodCallExpression call = Expression.Call(constant, methodInfo, arguments);
            return Expression.Lambda(call, parameters).Compile();
        }
    }
}
