using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Melrivex.Common;
using Melrivex.Common.Cloud.Repositories;
using Melrivex.Common.DTOs.SmartWorkpapers;
using Melrivex.Views.ReportsView;
using Newtonsoft.Json;

namespace Melrivex.Views
{
    /// <summary>
    /// The desktop side of the Excel add-in. Excel is driven through COM (late bound): the workbook
    /// is marked for the add-in with a Rep_ document property and named Setting_ cells (the open .rep
    /// file first of all), then the add-in's public AddinModule method runs on it through COMAddIns.
    /// </summary>
    public class ExcelInteractions
    {
        private const string AddinProgId = "Melrivex.ExcelAddin.AddinModule";

        /// <summary>
        /// Pastes the export into a new workbook through the add-in's CreateExport.
        /// </summary>
        public bool CreateExport(ExportInfo info)
        {
            var excel = StartExcel();
            var workbook = excel.Workbooks.Add();
            MarkWorkbook(workbook, "Rep_Export");
            Addin(excel).CreateExport(JsonConvert.SerializeObject(info));
            return true;
        }

        /// <summary>
        /// Opens a new workpaper from the downloaded starter for the entity and lets the add-in set
        /// it up.
        /// </summary>
        public async Task CreateWorkpaper(Starter starter, Entity entity)
        {
            var template = await new StartersRepository().DownloadStarter(starter.Id);
            var excel = StartExcel();
            var workbook = excel.Workbooks.Add(template);
            MarkWorkbook(workbook, "Rep_Workpaper");
            SetName(workbook, "Setting_EntityId", entity.Id);
            Addin(excel).CreateWorkpaper();
        }

        /// <summary>
        /// Opens a new report from the template, writes the report template's tables to the Rep_
        /// sheets the add-in reads, then lets the add-in fill the report.
        /// </summary>
        public Task CreateReport(ReportsViewModel viewModel, string templatePath)
        {
            var excel = StartExcel();
            var workbook = excel.Workbooks.Add(templatePath);
            MarkWorkbook(workbook, "Rep_Report");
            SetName(workbook, "Setting_UseTradingAccounts", viewModel.UseTradingAccounts);
            SetName(workbook, "EntityType", viewModel.entityType?.Name);
            WriteTable(workbook, "Rep_Columns", viewModel.reportColumns);
            WriteTable(workbook, "Rep_SubReports", viewModel.subReports);
            WriteTable(workbook, "Rep_Layout", viewModel.layoutRecords);
            WriteTable(workbook, "Rep_Depr", viewModel.DepreciationReportColumns);

            // Notes: the paragraphs of the included policies, in policy then paragraph order. The
            // add-in fills the RowHeight column itself when it sizes the notes.
            var policyRepository = new PolicyRepository();
            var paragraphs = viewModel.ReportPolicies
                .Where(p => p.IsIncluded)
                .OrderBy(p => p.Policy?.SortOrder)
                .SelectMany(p => policyRepository.GetParagraphs(p.PolicyId).OrderBy(pp => pp.SortOrder))
                .Select(pp => new object[] { pp.PolicyId, pp.Content });
            WriteRows(workbook, "Rep_Notes", new[] { "PolicyId", "Content", "RowHeight" }, paragraphs);

            Addin(excel).LoadReport();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Opens a blank asset import sheet: row 1 names the columns the add-in reads, assets go
        /// from row 4 down.
        /// </summary>
        public void CreateAssetImport()
        {
            var excel = StartExcel();
            var workbook = excel.Workbooks.Add();
            MarkWorkbook(workbook, "Rep_AssetImport");
            var columns = Columns(typeof(AssetImportRecord)).Select(p => p.Name).ToArray();
            WriteRows(workbook.Worksheets[1], columns, new[] { new object[] { "Asset Import: enter one asset per row from row 4" } });
        }

        private static dynamic StartExcel()
        {
            dynamic excel;
            try
            {
                excel = Marshal.GetActiveObject("Excel.Application");
            }
            catch (COMException)
            {
                excel = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application", true));
            }
            excel.Visible = true;
            return excel;
        }

        private static dynamic Addin(dynamic excel)
        {
            var addin = excel.COMAddIns.Item(AddinProgId);
            if (!addin.Connect)
                throw new Exception("The Melrivex Excel add-in is not loaded in Excel, please register the add-ins and try again.");
            return addin.Object;
        }

        /// <summary>
        /// Sets the add-in's workbook type property and points the workbook at the open file.
        /// </summary>
        private static void MarkWorkbook(dynamic workbook, string typeProperty)
        {
            dynamic properties = workbook.CustomDocumentProperties;
            try
            {
                properties.Item(typeProperty).Value = true;
            }
            catch (COMException)
            {
                // msoPropertyTypeBoolean
                properties.Add(typeProperty, false, 2, true);
            }
            SetName(workbook, "Setting_FileConnectionString", Database.ConnectionString);
        }

        /// <summary>
        /// Writes a value to a workbook-level name; a missing name is added on a hidden Rep_Settings
        /// sheet.
        /// </summary>
        private static void SetName(dynamic workbook, string name, object value)
        {
            foreach (dynamic n in workbook.Names)
            {
                if (n.Name == name)
                {
                    n.RefersToRange.Value2 = value;
                    return;
                }
            }
            var sheet = GetSheet(workbook, "Rep_Settings");
            int row = sheet.UsedRange.Row + sheet.UsedRange.Rows.Count;
            if (sheet.Cells[1, 1].Value2 == null)
                row = 1;
            sheet.Cells[row, 1].Value2 = name;
            sheet.Cells[row, 2].Value2 = value;
            workbook.Names.Add(name, "='Rep_Settings'!$B$" + row);
        }

        private static dynamic GetSheet(dynamic workbook, string name)
        {
            foreach (dynamic s in workbook.Worksheets)
            {
                if (s.Name == name)
                    return s;
            }
            dynamic sheets = workbook.Worksheets;
            dynamic sheet = sheets.Add(Type.Missing, sheets[sheets.Count]);
            sheet.Name = name;
            // xlSheetHidden
            sheet.Visible = 0;
            return sheet;
        }

        /// <summary>
        /// The columns the add-in reads back (its Utils.IsEditable): writable properties of plain value
        /// types that are DateTime or not marked [Editable(false)].
        /// </summary>
        private static IEnumerable<PropertyInfo> Columns(Type type)
        {
            return type.GetProperties().Where(p => p.CanWrite && p.GetIndexParameters().Length == 0
                && IsPlain(Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType)
                && (p.PropertyType == typeof(DateTime) || p.GetCustomAttribute<Dapper.EditableAttribute>(false)?.AllowEdit != false));
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
        }

        private static void WriteTable(dynamic workbook, string sheetName, IEnumerable items)
        {
            var list = (items ?? new object[0]).Cast<object>().ToList();
            if (list.Count == 0)
            {
                GetSheet(workbook, sheetName).Cells.ClearContents();
                return;
            }
            var columns = Columns(list[0].GetType()).ToList();
            var rows = list.Select(item => columns.Select(c =>
            {
                var value = c.GetValue(item);
                return value is Enum ? Convert.ToInt32(value) : value;
            }).ToArray());
            WriteRows(workbook, sheetName, columns.Select(c => c.Name).ToArray(), rows);
        }

        private static void WriteRows(dynamic workbook, string sheetName, string[] headers, IEnumerable<object[]> rows)
        {
            dynamic sheet = GetSheet(workbook, sheetName);
            sheet.Cells.ClearContents();
            WriteRows(sheet, headers, rows);
        }

        /// <summary>
        /// Row 1 holds the headers and each row of values follows below it.
        /// </summary>
        private static void WriteRows(dynamic sheet, string[] headers, IEnumerable<object[]> rows)
        {
            var all = new List<object[]> { headers.Cast<object>().ToArray() };
            all.AddRange(rows);
            var width = all.Max(r => r.Length);
            var values = new object[all.Count, width];
            for (int r = 0; r < all.Count; r++)
                for (int c = 0; c < all[r].Length; c++)
                    values[r, c] = all[r][c];
            sheet.Range(sheet.Cells[1, 1], sheet.Cells[all.Count, width]).Value2 = values;
        }
    }
}
