using ExcelDna.Integration.CustomUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.Forms.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using System.Threading.Tasks;
using Cyredor.Compute.DesktopUtils;
using static Cyredor.Compute.DesktopUtils.Logging;
using System.Diagnostics;
using ExcelDna.Integration;

namespace Cyredor.Compute.Excel
{
  public class Ribbon
  {
#if !DEBUG
    [ComVisible(true)]
#endif
    public class RibbonController : ExcelDna.Integration.CustomUI.ExcelRibbon
    {
      public override void OnBeginShutdown(ref Array custom)
      {
        // cleanup
        Common.Dispose();
        ExcelResources.DisposeXlResources();
        Serilog.Log.CloseAndFlush();

        base.OnBeginShutdown(ref custom); // (A do-nothing method in the ExcelRibbon implementation, but good practice to call it.)
      }

      public override string GetCustomUI(string RibbonID)
      {
        return @"
      <customUI xmlns='http://schemas.microsoft.com/office/2006/01/customui'>
      <ribbon>
        <tabs>
          <tab id='cyredor' label='Cyredor'>
            <group id='compute' label='DrameZo'>
              <button id='settings' label='DrameZo Settings' onAction='ComputeSettings'/>
              <button id='jn' label='Change Job Number' onAction='JobNumber'/>
              <button id='template' label='Insert Template' onAction='InsertTemplate'/>
              <button id='docs' label='View Documentation' onAction='OpenDocs'/>
            </group >
          </tab>
        </tabs>
      </ribbon>
    </customUI>";
      }
      #region callbacks
      public void OpenDocs(IRibbonControl control)
      {
        ProcessStartInfo startInfo = new ProcessStartInfo
        {
          FileName = "https://compute.example/docs/excel/",
          UseShellExecute = true
        };
        Process.Start(startInfo);
      }
      public void ComputeSettings(IRibbonControl control)
      {
        try
        {
          var xlService = new ExcelServices();
          var services = new List<Service>();
          var conn = Client.Connection;

          var libraries = Connect.Cached.GetLatestLibrariesAsync(conn, 48).Result;

          var existingServices = xlService.GetServices();
          var map = new Dictionary<int, Service>();
          foreach (var service in existingServices)
          {
            map[service.LibraryId] = service;
          }

          foreach (var l in libraries)
          {
            var enabled = false;
            var userVersion = "latest";
            if (map.ContainsKey(l.LibraryId))
            {
              var service = map[l.LibraryId];
              enabled = service.Enabled;
              userVersion = service.UserVersion != null ? service.UserVersion : userVersion;
            }
            services.Add(new Service
            {
              Name = l.Name,
              Enabled = enabled,
              LatestVersion = l.LibraryVersions[0].Version,
              LibraryId = l.LibraryId,
              UserVersion = userVersion
            });
          }

          var dialog = new ServiceSelector()
          {
            DataContext = services
          };
          dialog.ShowDialog();

          // send a job to initiate an instance to run the checks
          var libraryIdToLibrary = libraries.ToDictionary(l => l.LibraryId);
          foreach (var s in services)
          {
            s.UserVersion = s.UserVersion.Trim();
            // do we hit the APIs successfully?
            if (s.Enabled)
            {
              Connect.Call.WarmupByLibraryVersion(conn, xlService.RefreshLibraryVersion(s, libraryIdToLibrary).Result.LibraryVersionId);
            }
          }

          xlService.SetServices(services);
        }
        catch (Exception e)
        {
          Logger.Error(e, "ComputeSettings problem");
          throw e;
        }

      }

      public void JobNumber(IRibbonControl control)
      {
        XMLSettings.Job.SetJobNumberUI(FileSystem.TryGetActiveFolder(), false);
      }

      public async Task InsertTemplate(IRibbonControl control)
      {
        var libWindow = new MethodSelectorMain("Excel", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version, ExcelResources.ExcelLibraryService, "If the library you are interested in is not visible, check that the library is loaded for Excel using the 'DrameZo Settings' button.");
        libWindow.ShowDialog();

        var calc = libWindow.SelectedCalc;

        System.Collections.Generic.IEnumerable<string> nonEmptyCells;
        if (
          TemplateUtils.TryGetNonEmptyCellsInRange(calc, out nonEmptyCells) &&
          MessageBox.Show(
            calc.Name + " template is " + TemplateUtils.GetTemplateSizeDescription(calc) + " and insertion is being blocked by cells: " + string.Join(", ", nonEmptyCells.ToArray()) + ". Are you sure you wish to overwrite this data?", "Warning", System.Windows.Forms.MessageBoxButtons.OKCancel, System.Windows.Forms.MessageBoxIcon.Warning
          ) == DialogResult.Cancel
        )
          return;

        await TemplateUtils.InsertCalculationTemplate(calc);
        return;
      }
      #endregion callbacks
    }
  }
}
