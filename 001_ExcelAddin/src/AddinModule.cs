/*
 * Hosts the Excel add-in. It binds ribbon buttons, cell context-menu items, menu-bar command
 * buttons, the backstage view and Excel application events to handlers. Most handlers take the
 * active workbook and pass it to import, report, workpaper, settings or export helpers. The
 * workbook type from Utils.GetWorkbookType decides which branch refresh takes. RefreshUIDisplay
 * uses the same type to enable or show controls, and it runs again whenever a workbook is opened,
 * activated or deactivated, or a window is activated. Initialization sets TLS 1.2 and configures
 * logging, and the backstage checkbox later changes the log level.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using Excel = Microsoft.Office.Interop.Excel;
using AddinExpress.MSO;
using ADXMSO = AddinExpress.MSO;
using ExcelAddin.Common;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using Melrivex.Common;
using System.Reflection;
using ExcelAddin.Views;
using Serilog;
using Melrivex.Common.Utilities;
using Serilog.Core;
using Serilog.Events;
using ConfigInjector;
using ConfigInjector.QuickAndDirty;
using ExcelAddin.Configuration;
using Import = ExcelAddin.Common.Import;
using AssetImport = ExcelAddin.Common.AssetImport;

namespace ExcelAddin
{
  /// <summary>
  /// ADX Add-in object model
  /// </summary>
  public partial class AddinModule : ADXAddinModule
  {
		#region ADX Add-in developer code
		/// <summary>
		/// EnableVisualStyles runs before InitializeComponent so that Windows Forms parts created
		/// afterwards can draw with visual styles.
		/// </summary>
		public AddinModule()
		{
			Application.EnableVisualStyles();
			InitializeComponent();
		}

		/// <summary>
		/// Creates the container on demand, so callers get a non-null container even if this runs
		/// before InitializeComponent has assigned one.
		/// </summary>
		public override System.ComponentModel.IContainer GetContainer()
		{
			if (components == null)
				components = new System.ComponentModel.Container();
			return (components);
		}

		/// <summary>
		/// Called during COM registration and unregistration of the assembly; both hooks only pass
		/// the type to the Add-in Express base helpers.
		/// </summary>
		[global::System.Runtime.InteropServices.ComRegisterFunctionAttribute()]
		public static void AddinRegister(Type t)
		{
			ADXRegister(t);
		}

		[global::System.Runtime.InteropServices.ComUnregisterFunctionAttribute()]
		public static void AddinUnregister(Type t)
		{
			ADXUnregister(t);
		}

		public override void UninstallControls()
		{
			base.UninstallControls();
		}

    /// <summary>
    /// Uses an as-cast, so this is null if the base class's current instance is not an AddinModule;
    /// every handler here reaches Excel through it.
    /// </summary>
    public static AddinModule CurrentInstance
    {
      get
      {
        return ADXAddinModule.CurrentInstance as AddinModule;
      }
    }

    /// <summary>
    /// Null when the host application does not implement Excel._Application.
    /// </summary>
    public Excel._Application ExcelApp
    {
      get
      {
        return this.HostApplication as Excel._Application;
      }
    }

    #endregion

    /// <summary>
    /// The designer wires both the split button's main face and its "Current Selection" menu item
    /// to this handler.
    /// </summary>
    private void importTrialBalance_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      Import.ImportTrialBalance();
    }

    private void importMASTrialBalanceButton_OnClick(object sender, ADXMSO.IRibbonControl control, bool pressed)
    {
      Import.ImportMASTrialBalance();
    }

    /// <summary>
    /// The "XPA Trial Balance" menu item runs Import.ImportAPSTrialBalance.
    /// </summary>
    private void importXPATrialBalanceButton_OnClick(object sender, ADXMSO.IRibbonControl control, bool pressed)
    {
      Import.ImportAPSTrialBalance();
    }

    /// <summary>
    /// Passes the active workbook together with its computed type; adxCommandBarButton4_Click does
    /// the same thing from the menu bar.
    /// </summary>
    private void adxRibbonButton2_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;
      ExcelSettingsUtils.EditExcelSettings(workbook, Utils.GetWorkbookType(workbook));
    }

    /// <summary>
    /// Reports reload in place through Reports.LoadData, while workpapers open a RefreshView
    /// window. Any other workbook type does nothing. adxCommandBarButton3_Click repeats this logic,
    /// so a change here must be made in both.
    /// </summary>
    private void adxRibbonButton3_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;

      // decide if this is Workpaper or Report
      if (Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexReport)
      {
        var rep = new Reports();
        rep.LoadData(workbook);
      }
      else if (Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexWorkpaper)
      {
        var view = new RefreshView(workbook);
        UIHelpers.OpenWindow(view);
      }
    }

    private void adxRibbonButton4_OnClick(object sender, AddinExpress.MSO.IRibbonControl control, bool pressed)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;
      Utils.OpenMelrivex(workbook, null);
    }

    private void adxRibbonButton5_OnClick(object sender, ADXMSO.IRibbonControl control, bool pressed)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;
      var r = new Reports();
      r.Print(workbook);
    }

    private void adxCommandBarButton2_Click(object sender)
    {
      Import.ImportTrialBalance();
    }

    private void adxCommandBarButton3_Click(object sender)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;

      // decide if this is Workpaper or Report
      if (Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexReport)
      {
        var rep = new Reports();
        rep.LoadData(workbook);
      }
      else if (Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexWorkpaper)
      {
        var view = new RefreshView(workbook);
        UIHelpers.OpenWindow(view);
      }
    }

    private void adxCommandBarButton4_Click(object sender)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;
      ExcelSettingsUtils.EditExcelSettings(workbook, Utils.GetWorkbookType(workbook));
    }

    private void adxCommandBarButton5_Click(object sender)
    {
      var workbook = CurrentInstance.ExcelApp.ActiveWorkbook;
      Utils.OpenMelrivex(workbook, null);
    }

    private void adxCommandBarButton1_Click(object sender)
    {
      Import.ImportTrialBalance();
    }

    private void ShowGeneralLedger_Click(object sender)
    {
      ShowLedger.ShowLedgerView();
    }

    /// <summary>
    /// Assigning SecurityProtocol replaces the process-wide protocol set rather than adding to it.
    /// The configured LogLevel is cast numerically to LogEventLevel, so its members must line up
    /// with Serilog's level numbers.
    /// </summary>
    private void AddinModule_AddinInitialize(object sender, EventArgs e)
    {
      // use TLS 1.2 for outgoing connections
      ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

      MelrivexLog.Configure("Melrivex Excel Add-in", (LogEventLevel)DefaultSettingsReader.Get<LogLevel>());
    }

    private void adxExcelEvents_SheetBeforeRightClick(object sender, ADXExcelSheetBeforeEventArgs e)
    {
    }

    /// <summary>
    /// CreateWorkpaper, LoadReport and CreateExport are public and are not bound to any control in
    /// InitializeComponent.
    /// </summary>
    public void CreateWorkpaper()
    {
      var wp = new Workpapers();
      wp.CreateWorkpaper(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    public void LoadReport()
    {
      var rep = new Reports();
      rep.LoadData(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    /// <summary>
    /// The info string is JSON for an ExportInfo and is pasted into the active workbook with 1 as
    /// the third argument. Any exception, such as malformed JSON thrown from DeserializeObject, is
    /// reported and shown to the user instead of propagating to Excel.
    /// </summary>
    public void CreateExport(string info)
    {
      try
      {
        var newinfo = JsonConvert.DeserializeObject<Melrivex.Common.ExportInfo>(info);

        Export.PasteExportInfo(CurrentInstance.ExcelApp.ActiveWorkbook, newinfo, 1);

      }
      catch (Exception ex)
      {
        Utils.ReportError(ex, null);
        ex.Show();
      }
    }

    /// <summary>
    /// The version is read from the executing assembly's file each time the view is shown,
    /// replacing the designer's bare "Version: " caption.
    /// </summary>
    private void adxBackstageView1_OnShow(object sender, object context)
    {
      // Get the version and set the label on the backstage view
      var versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
      versionLabel.Caption = "Version: " + versionInfo.FileVersion;
    }

    private void AddReconcileField_OnClick(object sender, ADXMSO.IRibbonControl control, bool pressed)
    {
      Utils.AddReconcileRange();
    }

    private void ReferenceFormula_OnClick(object sender, ADXMSO.IRibbonControl control, bool pressed)
    {
      Utils.AddReferenceFormula();
    }

    private void ImportAssets_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      AssetImport.AssetImportRun(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    private void AutoPageBreak_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      new Reports().AutoPageBreak(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    private void UpdateContents_OnClick(object sender, IRibbonControl control, bool pressed)
    {
      new Reports().GenerateContents(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    /// <summary>
    /// Workbook activate and deactivate share this handler. All three event handlers ignore hostObj
    /// and read ActiveWorkbook instead.
    /// </summary>
    private void adxExcelEvents_ActiveWorkbookChange(object sender, object hostObj)
    {
      RefreshUIDisplay(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    private void adxExcelEvents_WorkbookOpen(object sender, object hostObj)
    {
      RefreshUIDisplay(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    private void adxExcelEvents_WindowActivate(object sender, object hostObj, object window)
    {
      RefreshUIDisplay(CurrentInstance.ExcelApp.ActiveWorkbook);
    }

    /// <summary>
    /// For example, an asset import workbook enables Settings and Import Assets, disables Refresh,
    /// Print, Auto Page Break and Reference Formula, and hides Show General Ledger.
    /// AddReconcileField, UpdateContents and the trial balance import buttons are not changed here.
    /// </summary>
    private void RefreshUIDisplay(Excel.Workbook workbook)
    {
      var workbookType = Utils.GetWorkbookType(workbook);
      Log.Debug("Refresh Ribbons for {WorkbookType}", workbookType);
      // Settings are available for every Melrivex workbook type, including asset import, while
      // refresh covers only reports and workpapers.
      adxRibbonButton2.Enabled = workbookType != WorkbookType.None;
      adxRibbonButton3.Enabled = workbookType == WorkbookType.MelrivexReport || workbookType == WorkbookType.MelrivexWorkpaper;
      adxRibbonButton5.Enabled = workbookType == WorkbookType.MelrivexReport;
      AutoPageBreak.Enabled = workbookType == WorkbookType.MelrivexReport;
      ReferenceFormula.Enabled = workbookType == WorkbookType.MelrivexWorkpaper;
      ImportAssets.Enabled = workbookType == WorkbookType.MelrivexAssetImport;
      // The ledger item is a cell context-menu button, so it is hidden rather than disabled.
      ShowGeneralLedger.Visible = workbookType == WorkbookType.MelrivexWorkpaper;

    }

    /// <summary>
    /// e.Value carries the incoming check state. Checked switches to Verbose, and unchecked
    /// restores the same configured default used at initialization. Values that are not bool are
    /// ignored.
    /// </summary>
    private void EnableLogging_PropertyChanging(object sender, ADXRibbonPropertyChangingEventArgs e)
    {

      if (e.Value is bool value)
      {
        MelrivexLog.SetLoggingLevel(value ? LogEventLevel.Verbose : (LogEventLevel)DefaultSettingsReader.Get<LogLevel>());
      }

    }
  }
}
