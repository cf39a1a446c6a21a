// The add-in's start under Mono: this program plays the host (Excel, through the in-memory stand-in,
// and Add-in Express) and no more. It loads AddinModule as Add-in Express does, in its own
// application domain configured by ExcelAddin.dll.config, raises AddinInitialize, opens workbooks
// (WorkbookOpen/WorkbookActivate) and shows the backstage tab, and prints what the add-in set.
using System;
using System.ComponentModel;
using System.Linq;
using AddinExpress.MSO;
using ExcelAddin;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Excel;

class Program
{
    static void Main()
    {
        var folder = AppDomain.CurrentDomain.BaseDirectory;
        if (AppDomain.CurrentDomain.FriendlyName != "ExcelAddin")
        {
            var setup = new AppDomainSetup { ApplicationBase = folder, ConfigurationFile = folder + "ExcelAddin.dll.config" };
            AppDomain.CreateDomain("ExcelAddin", null, setup).ExecuteAssembly(typeof(Program).Assembly.Location);
            return;
        }

        var excel = new ApplicationClass();
        var addin = new AddinModule { HostApplication = excel };
        addin.RaiseAddinInitialize();
        var parts = addin.GetContainer().Components.Cast<IComponent>().ToList();
        var events = parts.OfType<ADXExcelAppEvents>().Single();

        var report = excel.Workbooks.Add();
        ((DocumentProperties)(object)report.CustomDocumentProperties).Add("Rep_Report", false, null, true);
        events.RaiseWorkbookOpen(report);
        Print("Report workbook opened", parts);

        events.RaiseWorkbookActivate(excel.Workbooks.Add());
        Print("Plain workbook activated", parts);

        var backstage = parts.OfType<ADXBackstageView>().Single();
        backstage.RaiseShow();
        Console.WriteLine("Backstage: " + string.Join(", ", parts.OfType<ADXBackstageLabelControl>().Select(l => l.Caption)));
    }

    static void Print(string title, System.Collections.Generic.List<IComponent> parts)
    {
        Console.WriteLine(title + ":");
        foreach (var button in parts.OfType<ADXRibbonButton>().Where(b => b.Caption != null))
            Console.WriteLine("  " + button.Caption + (button.Enabled ? "" : " (disabled)"));
        foreach (var button in parts.OfType<ADXCommandBarButton>().Where(b => b.Caption == "Show General Ledger"))
            Console.WriteLine("  Cell menu: " + button.Caption + (button.Visible ? "" : " (hidden)"));
    }
}
