/*
 * Refreshes, paginates, previews and indexes a report workbook in Excel through COM interop.
 * LoadData runs the refresh behind a loader in a fixed order. It reads column, layout and
 * sub-report definitions from the Rep_ sheets into an ExcelReportData, then writes Source Data and
 * rebuilds the statement sheets, adding or deleting trading account copies of Profit and Loss.
 * After that it sets sub-report visibility, rebuilds the Depr_ sheets, applies format rules and
 * autofits policies, and rebuilds Contents last. The three layout fields set by GetConstants and
 * the ReportVersion set by GetReportData are shared state that later steps read. COM objects
 * fetched along the way are released with Marshal.ReleaseComObject in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Excel = Microsoft.Office.Interop.Excel;
using AddinExpress.MSO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Data.SqlClient;
using System.Windows.Threading;
using Melrivex.Common;

namespace ExcelAddin.Common
{
	/// <summary>
	/// One instance carries layout values and the report version between steps, so GetConstants and
	/// GetReportData must run on the same instance before the sheet-writing methods.
	/// </summary>
	public class Reports
	{
		/// <summary>
		/// CreateReportHeaders pastes "Formatting" into this cell as the second entry of row 1.
		/// AutoPageBreakRun sets page breaks only on sheets where this cell reads "Formatting".
		/// </summary>
		public const string FormattingColumnHeader = "B1";
		/// <summary>
		/// First worksheet row that receives report lines and notes. GetConstants reads it from the
		/// named range of the same name, and a zero value falls back to 10.
		/// </summary>
		private int _contentRowStart;
		/// <summary>
		/// Address of the title cell that gets the sheet name on each new trading account sheet.
		/// GetConstants falls back to C4 when the named range value is empty.
		/// </summary>
		private string _titleCell;
		/// <summary>
		/// First of the three header rows (header, period, sign text) pasted from column E.
		/// GetConstants falls back to 6 when the named range value is zero.
		/// </summary>
		private int _columnHeaderRowStart;

		/// <summary>
		/// Only workbooks whose type reads as MelrivexReport are filled, paged or printed.
		/// </summary>
		public static bool IsUsable(Excel.Workbook workbook)
		{
			return (Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexReport);
		}

		/// <summary>
		/// Looks the entity type up by the name stored in the EntityType named range. When nothing
		/// matches it returns a blank EntityType rather than null, so callers can use the result
		/// directly.
		/// </summary>
		public static EntityType GetEntityType(Excel.Workbook workbook)
		{
			string entityTypeName = Utils.GetNamedRangeValue <string>("EntityType", workbook);
			EntityType entityType = new EntityTypeRepository().Find(new { Name = entityTypeName }).FirstOrDefault();
			return entityType ?? new EntityType();
		}

		/// <summary>
		/// Assigned in GetReportData from the report settings. CreateMainReport and
		/// ShowHideSubReports compare it with 1.2 to choose between the newer Policies-based notes
		/// and the V1 Notes layout.
		/// </summary>
		private Version ReportVersion { get; set; }

		/// <summary>
		/// Opens one print preview covering every visible worksheet except Home. Workbooks that are
		/// not of the report type are ignored without a message.
		/// </summary>
		public void Print(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			if (Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexReport)
			{
				Excel.Sheets worksheets = null;
				Excel.Sheets workSheetsToPrint = null;

				try
				{
					worksheets = workbook.Worksheets;
					var workSheetCount = worksheets.Count;
					var selectedSheets = new List<string>();

					// The Sheets collection is 1-based, so the loop runs from 1 to Count
					// inclusive.
					for (var i = 1; i <= workSheetCount; i++)
					{
						// The cast yields null for chart sheets, so they are neither selected nor
						// released here.
						Excel.Worksheet worksheet = worksheets[i] as Excel.Worksheet;

						if (((worksheet != null) && (worksheet.Name != "Home") && (worksheet.Visible == Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible)))
						{
							selectedSheets.Add(worksheet.Name);
						}

						// Only the name is kept, so each worksheet reference is released inside
						// the loop instead of being held until the end.
						if (worksheet != null) Marshal.ReleaseComObject(worksheet);
					}

					// Indexing Sheets with an array of names returns a multi-sheet Sheets object,
					// so the preview shows all selected sheets as one job.
					workSheetsToPrint = worksheets.Item[selectedSheets.ToArray()];
					workSheetsToPrint.PrintPreview();
				}
				catch (Exception ex)
				{
					// Failures are reported and shown to the user but not rethrown, so the finally
					// block still releases both Sheets objects.
					Utils.ReportError(ex);
					MessageBox.Show("Failed to preview worksheets, technical details: " + ex.Message);
				}
				finally
				{
					if (worksheets != null) Marshal.ReleaseComObject(worksheets);
					if (workSheetsToPrint != null) Marshal.ReleaseComObject(workSheetsToPrint);
				}
			}
		}

		public void AutoPageBreak(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			// The work runs inside UIHelpers.RunLoader. The not-a-report exception in
			// AutoPageBreakRun is thrown before its try block, so it reaches the loader rather
			// than the message box.
			UIHelpers.RunLoader(
				() => AutoPageBreakRun(workbook)
			);
		}

		private void AutoPageBreakRun(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			if (IsUsable(workbook) == false)
			{
				throw new Exception("The current Excel file is not a Melrivex Report");
			}
			Excel.Sheets worksheets = null;

			try
			{
				worksheets = workbook.Worksheets;
				var workSheetCount = worksheets.Count;
				// One Formatting instance is built once and reused for every qualifying sheet in
				// the loop.
				Formatting formatting = new Formatting(0, false);

				for (var i = 1; i <= workSheetCount; i++)
				{
					Excel.Worksheet worksheet = null;
					Excel.Range range = null;

					// Each sheet has its own try block, so a failure on one sheet is reported with
					// its name and the loop goes on to the next sheet.
					try
					{
						worksheet = worksheets[i] as Excel.Worksheet;
						range = worksheet.Range[Reports.FormattingColumnHeader];

						// Value2 is null for an empty cell, so it is checked before ToString. Only
						// sheets carrying the "Formatting" marker in B1 get page breaks.
						if (range != null && range.Value2 != null && range.Value2.ToString() == "Formatting")
						{
							formatting.SetPageBreaks(workbook, worksheet.Name);
						}
					}
					catch (Exception ex)
					{
						// When indexing the sheet itself failed, worksheet is still null, so the
						// message says "NULL" in place of a name.
						Utils.ReportError(new Exception("Unable to set auto page break for sheet " + (worksheet == null ? "NULL" : worksheet.Name) + ", " + ex.Message, ex));
					}
					finally
					{
						if (worksheet != null) Marshal.ReleaseComObject(worksheet);
						Utils.ReleaseRange(ref range);
					}
				}
			}
			catch (Exception ex)
			{
				Utils.ReportError(ex);
				MessageBox.Show("Failed to preview worksheets, technical details: " + ex.Message);
			}
			finally
			{
				if (worksheets != null) Marshal.ReleaseComObject(worksheets);
			}
		}

		public void GenerateContents(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			// Same loader pattern as AutoPageBreak. The Run variant is also called directly at the
			// end of LoadDataBase, which already runs inside a loader.
			UIHelpers.RunLoader(
				() => GenerateContentsRun(workbook)
			);
		}

		/// <summary>
		/// Rebuilds the Contents list from visible worksheet names and pastes them down from A6.
		/// Any exception is swallowed, so a broken Contents sheet never stops the refresh.
		/// </summary>
		private void GenerateContentsRun(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			Excel.Sheets worksheets = null;

			try
			{
				// Earlier entries are cleared before the new list is pasted, so a shorter list
				// does not leave stale names below it.
				Utils.DeleteWorksheetRows(workbook, "Contents", 5);
				worksheets = workbook.Worksheets;
				// Only visible sheets are listed. That is why this runs after ShowHideSubReports
				// has hidden the excluded sub-reports.
				var worksheetNames = worksheets.OfType<Excel.Worksheet>().Where(s => s.Visible == Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible).Select(s => s.Name).ToList();
				// Example: [Cover, Balance Sheet, Policies, Depr_1, Depr_2] becomes [Balance
				// Sheet, Notes, Depreciation Reports] after the rename, the removals and the Depr_
				// collapse below.
				worksheetNames = worksheetNames.ConvertAll(n => n == "Policies" ? n.Replace("Policies", "Notes") : n);
				worksheetNames.RemoveAll(n => n == "Home" || n == "Cover" || n == "Contents");

				// However many Depr_ sheets exist, they collapse into one "Depreciation Reports"
				// entry appended at the end of the list.
				if (worksheetNames.Any(n => n.StartsWith("Depr_")))
				{
					worksheetNames.RemoveAll(n => n.StartsWith("Depr_"));
					worksheetNames.Add("Depreciation Reports");
				}

				// Distinct drops the duplicate "Notes" that appears when both a Notes and a
				// Policies sheet are visible.
				worksheetNames = worksheetNames.Distinct().ToList();
				Utils.PasteArrayIntoRange(workbook, "Contents", "A" + 6, worksheetNames.To2DArray(n => n));
			}
			catch (Exception)
			{
				//not critical
			}
			finally
			{
				if (worksheets != null) Marshal.ReleaseComObject(worksheets);
			}
		}

		/// <summary>
		/// Loads the three layout fields from named ranges of the same names. A zero or empty value
		/// means the workbook does not define it, and a default is used.
		/// </summary>
		public void GetConstants(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			_contentRowStart = Utils.GetNamedRangeValue<int>("_contentRowStart", workbook);

			if (_contentRowStart == 0)
			{
				_contentRowStart = 10;
			}

			_titleCell = Utils.GetNamedRangeValue<string>("_titleCell", workbook);

			if (string.IsNullOrEmpty(_titleCell))
			{
				_titleCell = "C4";
			}

			_columnHeaderRowStart = Utils.GetNamedRangeValue<int>("_columnHeaderRowStart", workbook);

			if (_columnHeaderRowStart == 0)
			{
				_columnHeaderRowStart = 6;
			}
		}

		public void LoadData(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			UIHelpers.RunLoader(
				() => LoadDataBase(workbook)
			);
		}

		/// <summary>
		/// GetConstants runs before the usability check, so the layout fields are set even if the
		/// check then throws. The finally block re-enables Excel and closes the connection on
		/// success and on failure alike.
		/// </summary>
		private void LoadDataBase(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			try
			{
				GetConstants(workbook);

				if (IsUsable(workbook) == false)
				{
					throw new Exception("The current Excel file is not a Melrivex Report");
				}

				Utils.SetMelrivexConnection(workbook);

				// A connection that could not be made active stops the refresh before any sheet is
				// touched.
				if (Database.IsActive == false)
				{
					throw new DataException("Unable to setup active connection to database");
				}

				// Excel is disabled only after validation, so the early throws above never leave
				// it disabled. EnableExcel in finally undoes it in every case.
				Utils.DisableExcel();
				// GetReportData must come first: it sets ReportVersion and builds the data that
				// CreateSourceData, CreateMainReport and ShowHideSubReports consume.
				var report = GetReportData(workbook);
				CreateSourceData(workbook, report);
				CreateMainReport(workbook, report);
				ShowHideSubReports(workbook, report);
				CreateDepreciationReports(workbook);
				ApplyFormatRules(workbook);
				AutoFitPolicies(workbook);
				GenerateContentsRun(workbook); // Do this at the end as it reads the reports to determine which worksheets are visible.
			}
			finally
			{
				Utils.EnableExcel();   
				Database.CloseOpenConnection();
			}
		}

		/// <summary>
		/// Deletes every Depr_ sheet, then adds one new sheet at the end for each row of Rep_Depr.
		/// Each sheet is named Depr_1 to Depr_n and filled from the repository's export info.
		/// Footers and print quality are copied from the Profit and Loss page setup when it can be
		/// read.
		/// </summary>
		private void CreateDepreciationReports(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			Excel.Sheets excelSheets = null;

			try
			{
				excelSheets = workbook.Worksheets;
				List<string> depreciationSheets = new List<string>();

				// Sheets are walked from the last index down, so deleting one does not shift
				// any sheet that is still to be visited.
				for (var i = excelSheets.Count; i >= 1; i--)
				{
					Excel.Worksheet aWorksheet = excelSheets[i] as Excel.Worksheet;

					if (aWorksheet != null && (aWorksheet.Name.StartsWith("Depr_")))
					{
						aWorksheet.Delete();
					}

					if (aWorksheet != null) Marshal.ReleaseComObject(aWorksheet);
				}
			}
			finally
			{
				if (excelSheets != null) Marshal.ReleaseComObject(excelSheets);
			}

			// The definitions are read only after the old sheets are gone, so the new sheets can
			// reuse the Depr_ names.
			var depreciationReports = Utils.ReadAll<DepreciationReport>(workbook, "Rep_Depr").ToList();

			DepreciationReportRepository repository = new DepreciationReportRepository();
			Excel.Worksheet profitAndLossSheet = null;
			Excel.PageSetup pageSetup = null;

			try
			{
				try
				{
					// If the Profit and Loss sheet cannot be fetched, the error is reported and
					// pageSetup stays null, which selects the fixed footers further down.
					profitAndLossSheet = workbook.Worksheets["Profit and Loss"] as Excel.Worksheet;
					if (profitAndLossSheet != null)
						pageSetup = profitAndLossSheet.PageSetup;
				}
				catch (Exception err)
				{
					Utils.ReportError(new Exception("Error extracting page setup info from P&L", err));
				}

				foreach (var report in depreciationReports)
				{
					//Call repo to get export info.
					var exportInfo = repository.GetExportInfo(report);
					var worksheets = workbook.Worksheets;
					// Passing the last sheet as the After argument appends each new sheet at the
					// end of the workbook.
					var worksheet = worksheets.Add(Type.Missing, worksheets[worksheets.Count], Type.Missing, Type.Missing) as Excel.Worksheet;
					Excel.PageSetup pagesetup = null;

					try
					{
						try
						{
							// The suffix is the 1-based position in the list, so the third report
							// becomes Depr_3. Renaming fails if a sheet of that name survived the
							// deletion pass, which leads to the message below.
							worksheet.Name = "Depr_" + (depreciationReports.IndexOf(report) + 1);
						}
						catch
						{
							throw new Exception(@"Melrivex could not delete the original depreciation report worksheet in Excel, 
                        there will now be two instances of the depreciation report, please delete both prior to refreshing again.");
						}

						Export.PasteExportInfo(exportInfo, worksheet);
						pagesetup = worksheet.PageSetup;

						// With a source page setup, all three footers and the print quality are
						// copied so the depreciation pages match Profit and Loss.
						if (pageSetup != null)
						{
							pagesetup.LeftFooter = pageSetup.LeftFooter;
							pagesetup.CenterFooter = pageSetup.CenterFooter;
							pagesetup.RightFooter = pageSetup.RightFooter;
							pagesetup.set_PrintQuality(Type.Missing, pageSetup.get_PrintQuality(Type.Missing));
						}
						else
						{
							// Without a Profit and Loss page setup, fixed centre and right footer
							// texts are written instead.
							pagesetup.CenterFooter = "&K01+049These statements should be read in conjunction \nwith the attached compilation report";
							pagesetup.RightFooter = "&K01+049Page &P of &N";
						}
					}
					finally
					{
						// The per-report Sheets, worksheet and page setup references are released
						// every iteration, so none are held across reports.
						if (pagesetup != null) Marshal.ReleaseComObject(pagesetup);
						if (worksheet != null) Marshal.ReleaseComObject(worksheet);
						if (worksheets != null) Marshal.ReleaseComObject(worksheets);
					}
				}
			}
			finally
			{
				if (pageSetup != null) Marshal.ReleaseComObject(pageSetup);
				if (profitAndLossSheet != null) Marshal.ReleaseComObject(profitAndLossSheet);
			}
		}

		/// <summary>
		/// Returns null for a workbook that is not a report. Otherwise it combines the Rep_Columns,
		/// Rep_SubReports and Rep_Layout rows with the settings and the entity type.
		/// </summary>
		private ExcelReportData GetReportData(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			if (IsUsable(workbook) == false)
				return null;

			var columns = Utils.ReadAll<Melrivex.Common.ReportColumn>(workbook, "Rep_Columns");
			var subReports = Utils.ReadAll<ReportSubReport>(workbook, "Rep_SubReports");
			var layout = Utils.ReadAll<LayoutRecord>(workbook, "Rep_Layout");
			ReportSettingsRepository repo = new ReportSettingsRepository(workbook);
			var reportSettings = repo.Read();
			// The version is stored on the instance here and read later by CreateMainReport and
			// ShowHideSubReports.
			ReportVersion = reportSettings.Version;
			var report = new ExcelReportData(columns, layout, subReports, GetEntityType(workbook), reportSettings.UseTradingAccounts);
			return report;
		}

		/// <summary>
		/// Clears the old sort-order headers in row 1 from the SourceData_ColumnStart column
		/// rightwards. It then pastes one row per report line from A2 and writes each data column's
		/// SortOrder into row 1, starting at that column.
		/// </summary>
		private void CreateSourceData(Microsoft.Office.Interop.Excel.Workbook workbook, ExcelReportData report)
		{
			#region Extra Columns

			Excel.Worksheet worksheet = null;
			Excel.Range usedRange = null;
			Excel.Range range = null;
			Excel.Range usedRangeColumns = null;
			Excel.Range orderByRange = null;
			var dataCol = 0;

			try
			{
				//Get the starting column for the source data
				worksheet = workbook.Worksheets["Source Data"] as Excel.Worksheet;
				usedRange = worksheet.UsedRange;
				orderByRange = Utils.GetNamedRange("SourceData_ColumnStart", workbook);
				// dataCol is the sheet column number of the named range. It stays 0 if the lookup
				// throws before this point.
				dataCol = orderByRange.Column;
				Utils.ReleaseRange(ref orderByRange);

				// Headers are cleared only when the start column lies beyond E and the used range
				// is wider than five columns.
				if (dataCol > 5 && usedRange.Columns.Count > 5)
				{
					orderByRange = worksheet.Cells[1, dataCol] as Excel.Range;
					usedRangeColumns = usedRange.Columns;

					if (dataCol <= usedRangeColumns.Count)
					{
						// Example: with dataCol 9 and 12 used columns, the width is 12 - 8 = 4, so
						// I1:L1 is cleared.
						range = orderByRange.Resize[1, usedRangeColumns.Count - (dataCol - 1)] as Excel.Range;
						range.ClearContents();
					}
				}
			}
			catch(Exception ex)
			{
				//log this error at least
				Serilog.Log.Error(ex, "Error deleting source data column headers. Ranger Expander details: Starting Range {range?.Address}, Expanding by Total Columns {usedRangeColumns?.Count} - Starting Column {dataCol - 1} columns.");
			}
			finally
			{
				if (usedRange != null) Marshal.ReleaseComObject(usedRange);
				usedRange = null;

				if (usedRangeColumns != null) Marshal.ReleaseComObject(usedRangeColumns);
				usedRangeColumns = null;

				if (range != null) Marshal.ReleaseComObject(range);
				range = null;

				if (orderByRange != null) Marshal.ReleaseComObject(orderByRange);
				orderByRange = null;

				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
				worksheet = null;
			}
			#endregion

			// A start column at or left of E, including 0 from a failed lookup, would overwrite
			// the eight fixed columns. The load is therefore stopped with a HandledException.
			if (dataCol <= 5)
			{
				throw new HandledException(@"Error exporting to Source Data worksheet for charts, couldn't find where to insert data column headers. 
                                        Missing 'SourceData_ColumnStart' range. Management Reports will be in error.");
			}

			Utils.DeleteWorksheetRows(workbook, "Source Data");
			var entityTypeName = Utils.GetNamedRangeValue<string>("EntityType", workbook);
			EntityType entityType = new EntityTypeRepository().Find(new { Name = entityTypeName }).FirstOrDefault();
			if (entityType == null) entityType = new EntityType();
			// Fixed columns A to H come from these eight selectors. The leading apostrophe makes
			// Excel store the account number as text, so leading zeros are kept.
			List<Func<ReportLine, object>> selectionList = new List<Func<ReportLine, object>>
			{
				(c => "'" + c.AccountNo),
				(c => c.GetAccountName(entityType)),
				(c => c.Header != null ? c.Header.AccountName : string.Empty),
				(c => c.SystemHeader.AccountName),
				(c => c.SystemHeader.Natural),
				(c => c.SystemHeader.AnalysisLine),
				(c => c.SystemHeader.CashGoLine),
				(c => c.SystemHeader.Attributes.location)
			};

			// Each data column appends a selector for its balance. copy holds the current index
			// because the for-loop variable is shared by all the lambdas.
			for (var i = 0; i < report.ColumnsCount; i++)
			{
				if (report.ReportColumns.ElementAt(i).IsData)//These columns are always adjacent to the right with no gaps, so this sorting is fine, we just need the header to be correct
				{
					var copy = i;
					selectionList.Add((c => c.Balances[copy]));
				}
			}

			// Raw lines with a null Line are left out of the pasted block.
			var sourceData = report.RawDataMain.Where(d => d.Line != null).To2DArray(selectionList.ToArray());
			Utils.PasteArrayIntoRange(workbook, "Source Data", "A2", sourceData);

			try
			{
				//Source Data - Copy Column Sorting across up to range SourceData_ColumnStart
				worksheet = workbook.Worksheets["Source Data"] as Excel.Worksheet;
				var columns = report.ReportColumns.Where(x => x.IsData);//Gets data columns only, these are always adjacent

				// col is 1-based. With dataCol 9 and three data columns, the sort orders land in
				// I1, J1 and K1.
				for (var col = 1; col <= columns.Count(); col++)
				{
					orderByRange = worksheet.Cells[1, col + dataCol - 1] as Excel.Range;
					orderByRange.Value2 = columns.ElementAt(col - 1).SortOrder;
					if (orderByRange != null) Marshal.ReleaseComObject(orderByRange);
				}
			}
			finally
			{
				if (orderByRange != null) Marshal.ReleaseComObject(orderByRange);

				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
			}
		}

		/// <summary>
		/// Syncs the trading account sheets, rebuilds headers on every statement sheet and pastes
		/// the rows from A{_contentRowStart}. It then builds the notes in the layout chosen by
		/// ReportVersion and finally formats each report sheet.
		/// </summary>
		private void CreateMainReport(Excel.Workbook workbook, ExcelReportData report)
		{
			string columnStart = "A" + _contentRowStart;

			// Trading account sheet names are appended to this list, so the header rebuild and the
			// formatting pass at the end cover them too.
			var reportSheets = new List<string> { "Balance Sheet", "Profit and Loss", "Appropriation Statement", "Policies", "Notes" };

			if (report.UseTradingAccounts)
			{
				Excel.Sheets worksheets = null;
				Excel.Worksheet wsNew = null;

				try
				{
					worksheets = workbook.Worksheets;
					var existingSheets = worksheets.OfType<Excel.Worksheet>().Select(s => s.Name).ToList();

					// A visible account with no sheet gets a copy of Profit and Loss titled with
					// its sheet name. A hidden account whose sheet exists has that sheet deleted.
					foreach (var ta in report.TradingAccounts)
					{
						if (ta.IsVisible && !existingSheets.Any(n => n == ta.SheetName))
						{
							// create the account page
							wsNew = Utils.CopyAndInsertWorksheet(workbook, "Profit and Loss", ta.SheetName);
							Utils.UpdateCellValue(wsNew, _titleCell, ta.SheetName);
						}
						else if (!ta.IsVisible && existingSheets.Any(n => n == ta.SheetName))
						{
							// delete the account page
							Excel.Worksheet wsOld = workbook.Worksheets[ta.SheetName] as Excel.Worksheet;
							wsOld.Delete();

							if (wsOld != null) Marshal.ReleaseComObject(wsOld);
						}

						if (ta.IsVisible)
						{
							reportSheets.Add(ta.SheetName);
						}
					}
				}
				finally
				{
					if (wsNew != null) Marshal.ReleaseComObject(wsNew);
					if (worksheets != null) Marshal.ReleaseComObject(worksheets);
				}
			}

			foreach (var worksheet in reportSheets)
			{
				//Clear rows starting at contentRowStart to save existing lines. 
				//Avoids writeback exceptions where the range is protected after being written (ie Protect Attributes)
				Utils.DeleteWorksheetRows(workbook, worksheet, _contentRowStart - 1);


				//Re-build the headers per worksheet
				CreateReportHeaders(workbook, worksheet, report);
			}

			// This sheet gets rebuilt headers only. It is not filled with rows or formatted here.
			CreateReportHeaders(workbook, "Taxable Income Reconciliation", report);

			var entityTypeName = Utils.GetNamedRangeValue<string>("EntityType", workbook);
			EntityType entityType = new EntityTypeRepository().Find(new { Name = entityTypeName }).FirstOrDefault();
			if (entityType == null) entityType = new EntityType();
			// Columns A to D match the Reference, Formatting, AccountName and Note headers written
			// by CreateReportHeaders. The value columns follow from E.
			var selectionList = new List<Func<ReportLine, object>>
			{
				(c => c.ExcelReference),
				(c => c.Format),
				(c => c.GetAccountName(entityType)),
				(c => c.Note != 0 ? c.Note.ToString() : string.Empty)
			};

			for (var i = 0; i < report.ColumnsCount; i++)
			{
				//Adding in check against columns usage rather than requiring each template to use the columns
				//If the report uses a calculation for variance and it's entered the wrong way around, whatever the user entered will be overridden here
				var copy = i;
				var theColumn = report.ReportColumns.ElementAt(copy);//This needs to align with the logic in To2DArray in the report generation
				// Contains also matches "% Variance", so both variance kinds keep their face sign.
				bool forceNatural = theColumn.IsCalculation && theColumn.CalculationType != null && theColumn.CalculationType.Contains("Variance");
				// Headings and statistics give null. So does a non-rolled-up accumulator whose
				// balance is zero, which leaves a blank cell. Other values are multiplied by the
				// natural sign: face 500 with natural -1 gives -500, while a variance column keeps
				// 500.
				selectionList.Add(c => c.Type != LineType.Heading && !(c.Type == LineType.Accumulator && !c.IsRolledUpHeader && c.FaceBalances[copy] == 0) && c.Type != LineType.Statistic ? (decimal?)c.FaceBalances[copy] * (forceNatural ? 1 : c.AccountAttributes.natural) : null);
			}

			// The same selectors are applied to each statement's lines, so every sheet gets
			// identical column meaning.
			var selectionSet = report.BalanceSheet.To2DArray(selectionList.ToArray());
			Utils.PasteArrayIntoRange(workbook, "Balance Sheet", columnStart, selectionSet);
			selectionSet = report.ProfitAndLoss.To2DArray(selectionList.ToArray());
			Utils.PasteArrayIntoRange(workbook, "Profit and Loss", columnStart, selectionSet);
			selectionSet = report.AppropriationStatement.To2DArray(selectionList.ToArray());
			Utils.PasteArrayIntoRange(workbook, "Appropriation Statement", columnStart, selectionSet);
			selectionSet = report.Notes.To2DArray(selectionList.ToArray());
			Utils.PasteArrayIntoRange(workbook, "Notes", columnStart, selectionSet);

			if (report.UseTradingAccounts)
			{
				foreach (var ta in report.TradingAccounts)
				{
					if (ta.IsVisible)
					{
						// Only visible trading accounts are written, matching the sheets kept or
						// created above.
						selectionSet = ta.ProfitAndLoss.To2DArray(selectionList.ToArray());
						Utils.PasteArrayIntoRange(workbook, ta.SheetName, columnStart, selectionSet);
					}
				}
			}

			// From 1.2 the notes go to the Policies sheet through CreateNotes. Older reports use
			// the merged-cell layout on the Notes sheet.
			if (ReportVersion >= new Version(1, 2))
			{
				CreateNotes(workbook);
			}
			else
			{
				CreateNotesV1(workbook);
			}

			// The format rules are loaded from the workbook once and applied to each report sheet
			// from the content start row.
			Formatting _formatting = new Formatting(new CellFormatLibrary(0).LoadFromWorkbookRules(workbook), false);

			foreach (var worksheet in reportSheets)
			{
				_formatting.FormatReportSheet(workbook, worksheet, _contentRowStart, 0);
			}
		}

		/// <summary>
		/// Build the column and period headers for the worksheet
		/// </summary>
		/// <param name="workbook"></param>
		/// <param name="worksheetName"></param>
		/// <param name="report"></param>
		private void CreateReportHeaders(Microsoft.Office.Interop.Excel.Workbook workbook, string worksheetName, ExcelReportData report)
		{
			Excel.Worksheet worksheet = null;
			Excel.Range range = null;
			Excel.Range resized = null;
			Excel.Range usedRange = null;

			try
			{
				worksheet = workbook.Worksheets[worksheetName] as Excel.Worksheet;
				usedRange = worksheet.UsedRange;
				//build column references list
				object[,] columnHeaders = new object[1, 4 + report.ColumnsCount];
				columnHeaders[0, 0] = "Reference";
				columnHeaders[0, 1] = "Formatting";
				columnHeaders[0, 2] = "AccountName";
				columnHeaders[0, 3] = "Note";

				for (var i = 1; i <= report.ColumnsCount; i++)
				{
					var attributeName = "$";
					var col = report.ReportColumns.ElementAt(i - 1);

					// The calculation types are matched exactly. Any other calculation type, and
					// every data column, keeps the "$" suffix.
					if (col.IsCalculation && col.CalculationType == "% of Sales")
					{
						attributeName = "%";
					}

					if (col.IsCalculation && col.CalculationType == "Variance")
					{
						attributeName = "$V";
					}

					if (col.IsCalculation && col.CalculationType == "% Variance")
					{
						attributeName = "%V";
					}

					columnHeaders[0, i + 3] = "Column" + "_" + i + "_" + attributeName;
				}

				//Clear existing values in these cells
				try
				{
					// The whole of row 1 is cleared first, so a report with fewer columns than
					// before leaves no old names behind.
					range = worksheet.Rows[1] as Excel.Range;
					resized = range.EntireRow;
					resized.ClearContents();
				}
				finally
				{
					if (resized != null) Marshal.ReleaseComObject(resized);
					resized = null;
					if (range != null) Marshal.ReleaseComObject(range);
					range = null;
				}

				//paste in column references
				Utils.PasteArrayIntoRange(workbook, worksheetName, "A1", columnHeaders);

				//build headers and period rows
				object[,] headerRows = new object[3, report.ColumnsCount];

				for (var i = 0; i < report.ColumnsCount; i++)
				{
					var col = report.ReportColumns.ElementAt(i);
					headerRows[0, i] = col.HeaderText;
					headerRows[1, i] = col.PeriodText;
					headerRows[2, i] = col.SignText;
				}

				//clear range
				try
				{
					range = worksheet.Range[string.Format("E{0}:E{1}", _columnHeaderRowStart, _columnHeaderRowStart + 2)];
					// The block is three rows tall and four columns narrower than the used range.
					// With 10 used columns and a start row of 6, E6:J8 is cleared.
					resized = range.Resize[3, usedRange.Columns.Count - 4];
					resized.ClearContents();
				}
				finally
				{
					if (resized != null) Marshal.ReleaseComObject(resized);
					resized = null;
					if (range != null) Marshal.ReleaseComObject(range);
					range = null;
				}

				Utils.PasteArrayIntoRange(workbook, worksheetName, String.Format("E{0}", _columnHeaderRowStart), headerRows);
			}
			catch (Exception ex)
			{
				 // Errors are logged with the sheet name and not rethrown, so a missing sheet does
				 // not stop the refresh.
				 Serilog.Log.Error(ex, "Error creating report headers for {Sheet}", worksheetName);
			}
			finally
			{
				if (resized != null) Marshal.ReleaseComObject(resized);
				resized = null;
				if (usedRange != null) Marshal.ReleaseComObject(usedRange);
				usedRange = null;
				if (range != null) Marshal.ReleaseComObject(range);
				range = null;
				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
				worksheet = null;
			}
		}

		/// <summary>
		/// Matches each sub-report entry to the stored sub-report with the same Id and shows or
		/// hides the sheet of that name according to IsIncluded. Entries with no match are skipped.
		/// </summary>
		private void ShowHideSubReports(Microsoft.Office.Interop.Excel.Workbook workbook, ExcelReportData reportData)
		{
			Excel.Worksheet worksheet = null;
			var subReports = new SubReportRepository().ReadAll();
			foreach (var report in reportData.SubReports)
			{
				// The matched record is stored on the entry itself, so later code can read
				// SubReport without a second lookup.
				report.SubReport = subReports.FirstOrDefault(r => r.Id == report.SubReportId);

				if (report.SubReport != null)
				{
					try
					{
						worksheet = workbook.Worksheets[report.SubReport.Name] as Excel.Worksheet;
						if (report.IsIncluded)
						{
							worksheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible;
						}
						else
						{
							worksheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden;
						}

						// From 1.2, as in CreateMainReport, an empty Notes sheet stays hidden even
						// when included.
						if ((ReportVersion >= new Version(1, 2)) && report.SubReport.Name == "Notes" && !reportData.Notes.Any())
						{
							worksheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden;
						}

						// From 1.2 the Policies sheet follows the inclusion flag of the Notes
						// entry, because the notes are written there.
						if ((ReportVersion >= new Version(1, 2)) && report.SubReport.Name == "Notes")
						{
							worksheet = workbook.Worksheets["Policies"] as Excel.Worksheet;
							if (report.IsIncluded)
							{
								worksheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetVisible;
							}
							else
							{
								worksheet.Visible = Microsoft.Office.Interop.Excel.XlSheetVisibility.xlSheetHidden;
							}
						}
					}
					catch
					{
						//Temporary catch of exceptions where a new subreport has been added in the tool
                        //which is not present in this workbook
                        continue;
					}
					finally
					{
						if (worksheet != null) Marshal.ReleaseComObject(worksheet);
						worksheet = null;
					}
				}
			}
		}

		/// <summary>
		/// Builds the 1.2 notes: reads paragraphs from Rep_Notes, attaches their Policy objects,
		/// and inserts a title row before each run of paragraphs from the same policy. The result
		/// is pasted into Policies from A{_contentRowStart}.
		/// </summary>
		private void CreateNotes(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			int row = _contentRowStart;
			var columnStart = "A" + row;

			var policyParagraphs = Utils.ReadAll<PolicyParagraph>(workbook, "Rep_Notes", "PolicyId").ToList(); //adding to list to allow spare paragraphs to line up
			// The second list receives the inserted title and spacer rows, while the loop walks
			// the untouched original.
			var reportPolicyParagraphs = policyParagraphs.ToList(); //adding to list to allow spare paragraphs to line up
			PolicyParagraphRepository repo = new PolicyParagraphRepository();
			repo.AttachRelatedObjects(policyParagraphs);

			// With no paragraphs nothing is written, and the Policies sheet keeps only what the
			// earlier row clearing left.
			if (reportPolicyParagraphs.Count == 0)
			{
				//no notes- break
				return;
			}

			var lastName = "";

			foreach (var policyParagraph in policyParagraphs)
			{
				var policy = policyParagraph.Policy;

				// A new title is added only when the policy name changes. Paragraphs P1(A), P2(A),
				// P3(B) become [title A, P1, P2, blank, title B, P3]. Only the first title has no
				// blank row before it.
				if (policy != null && policy.Name != lastName)
				{
					var insertAt = reportPolicyParagraphs.IndexOf(policyParagraph);

					// An insert position of 0 means the title opens the list, so no spacer row
					// goes above it.
					if (insertAt != 0)
					{
						reportPolicyParagraphs.Insert(insertAt, new PolicyParagraph());
						insertAt++;
					}

					reportPolicyParagraphs.Insert(insertAt, new PolicyParagraph()
					{
						PolicyId = policyParagraph.PolicyId,
						PolicyTitle = policyParagraph.Policy.Title,
						Content = policyParagraph.Policy.Title
					});
				}

				if (policy != null) lastName = policy.Name;
			}

			//write out from a heading title

			Excel.Range insertRange = null;
			Excel.Worksheet worksheet = null;

			try
			{
				// Each row becomes Note, a format string and the content. The format flag is true
				// only for the row at index 0.
				var selectionSet = reportPolicyParagraphs.To2DArray(
					 p => "Note",
					 p => p.GetFormatString(reportPolicyParagraphs.IndexOf(p) == 0),
					 p => (p.Content == "Summary of Accounting Policies") ? "Note 1: " + p.Content : p.Content);
				Utils.PasteArrayIntoRange(workbook, "Policies", columnStart, selectionSet);
			}
			finally
			{
				if (insertRange != null) Marshal.ReleaseComObject(insertRange);
				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
			}
		}



		/// <summary>
		/// Create the notes for V1 reports
		/// </summary>
		/// <param name="workbook"></param>
		[Obsolete]
		private void CreateNotesV1(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			int row = _contentRowStart;
			var columnStart = "A" + row;
			Excel.Worksheet worksheet = null;
			Excel.Range insertRange = null;
			Excel.Range columnRange = null;
			Excel.Range usedRange = null;
			Excel.Range resizedRange = null;
			int startCol = 0;
			decimal maxColWidth = 0;
			int maxColumns = 0;

			try
			{
				//check the header columns for content start, stop at 20
				worksheet = workbook.Worksheets["Notes"] as Excel.Worksheet;
				bool foundHeader = false;

				// Row 1 of Notes is scanned from column 1 up to column 19, stopping at the first
				// blank cell. From the AccountName column, the widths of up to five columns are
				// summed.
				for (int i = 1; i < 20; i++)
				{
					Excel.Range tmpRange = null;
					tmpRange = worksheet.Cells[1, i] as Excel.Range;
					if (tmpRange.Value2 == null || string.IsNullOrEmpty(tmpRange.Value2.ToString()))
					{
						if (tmpRange != null) Marshal.ReleaseComObject(tmpRange);
						break;
					}

					if (tmpRange.Value2.ToString() == "AccountName")
					{
						foundHeader = true;
						startCol = tmpRange.Column;
					}

					if (foundHeader && maxColumns < 5)
					{
						maxColWidth += decimal.Parse(tmpRange.ColumnWidth.ToString());
						maxColumns++;
					}

					if (tmpRange != null) Marshal.ReleaseComObject(tmpRange);
				}

				//Set max col width at end, allow for space for margin either side
				maxColWidth += (decimal)(maxColumns * 0.08) + decimal.One;
				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
				// Column B of Rep_Notes gets that width and wrapping, so row autofit there gives
				// each paragraph's height at the merged width on Notes.
				worksheet = workbook.Worksheets["Rep_Notes"] as Excel.Worksheet;

				columnRange = worksheet.Columns[2] as Excel.Range;
				insertRange = columnRange.EntireColumn;
				insertRange.ColumnWidth = maxColWidth;
				resizedRange = worksheet.Columns[2] as Excel.Range;
				resizedRange.WrapText = true;
				worksheet.Rows.AutoFit();
				if (resizedRange != null) Marshal.ReleaseComObject(resizedRange);
				usedRange = worksheet.UsedRange;
				resizedRange = usedRange.Rows as Excel.Range;

				//New- columnwidth adjustments regarding note sizing, messy but needed.
				for (int rw = 2; rw <= resizedRange.Count; rw++)
				{
					Excel.Range columnWidthRange = null;
					columnWidthRange = worksheet.Cells[rw, 3] as Excel.Range;
					columnWidthRange.Value2 = columnWidthRange.RowHeight;
					if (columnWidthRange != null) Marshal.ReleaseComObject(columnWidthRange);
				}

				if (resizedRange != null) Marshal.ReleaseComObject(resizedRange);
			}
			catch
			{
				maxColWidth = 30;
			}
			finally
			{
				if (resizedRange != null) Marshal.ReleaseComObject(resizedRange);
				if (usedRange != null) Marshal.ReleaseComObject(usedRange);
				if (insertRange != null) Marshal.ReleaseComObject(insertRange);
				if (columnRange != null) Marshal.ReleaseComObject(columnRange);

				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
			}

			var policyParagraphs = Utils.ReadAll<PolicyParagraph>(workbook, "Rep_Notes", "PolicyId", new List<string> { "RowHeight" }).ToList(); //adding to list to allow spare paragraphs to line up
			var reportPolicyParagraphs = policyParagraphs.ToList(); //adding to list to allow spare paragraphs to line up
			PolicyParagraphRepository repo = new PolicyParagraphRepository();
			repo.AttachRelatedObjects(policyParagraphs);

			if (reportPolicyParagraphs.Count() == 0)
			{
				//no notes- break
				return;
			}

			var lastName = "";

			foreach (var policyParagraph in policyParagraphs)
			{
				var policy = policyParagraph.Policy;

				// Unlike CreateNotes, V1 inserts only a title row before each new policy, with no
				// blank spacer.
				if (policy != null && policy.Name != lastName)
				{
					reportPolicyParagraphs.Insert(reportPolicyParagraphs.IndexOf(policyParagraph), new PolicyParagraph
					{
						PolicyId = policyParagraph.PolicyId,
						PolicyTitle = policyParagraph.Policy.Title,
						Content = policyParagraph.Policy.Title
					});
				}

				if (policy != null) lastName = policy.Name;
			}

			//write out from a heading title

			Excel.Range noteRange = null;
			Excel.Range rowRange = null;

			try
			{
				worksheet = workbook.Worksheets["Notes"] as Excel.Worksheet;
				// The row span starts at the content row and covers Count + 1 rows. With a start
				// row of 10 and six paragraphs, rows 10:16 are inserted and the existing content
				// is pushed down.
				noteRange = worksheet.Range[string.Format("{0}:{1}", row, reportPolicyParagraphs.Count() + row)] as Excel.Range;
				noteRange.Insert(Missing.Value); //xlDown
				var selectionSet = reportPolicyParagraphs.To2DArray(
					 n => "Note", //Type
					 n => (n.PolicyTitle == n.Content ? (reportPolicyParagraphs.IndexOf(n) == 0 ? "NoteHeader" : "PolicyHeader") : "NoteText"), //type 2
					 n => (n.Content == "Summary of Accounting Policies") ? "Note 1: " + n.Content : n.Content //content
				);
				Utils.PasteArrayIntoRange(workbook, "Notes", columnStart, selectionSet);
				noteRange.Rows.AutoFit();

				// Merging needs the AccountName column to be found and at least two measured
				// columns. Each row is merged across them, aligned left and top, and given its
				// measured height when that height is above zero.
				if (startCol > 0 && maxColumns > 1)
				{
					for (int a = 0; a < reportPolicyParagraphs.Count(); a++)
					{
						Excel.Range colRange = null;
						colRange = worksheet.Range[worksheet.Cells[a + row, startCol], worksheet.Cells[a + row, startCol + maxColumns - 1]] as Excel.Range;
						colRange.Merge(Missing.Value);
						colRange.Cells.HorizontalAlignment = Microsoft.Office.Interop.Excel.XlHAlign.xlHAlignLeft;
						colRange.Cells.VerticalAlignment = Microsoft.Office.Interop.Excel.XlVAlign.xlVAlignTop;


						if (reportPolicyParagraphs[a].RowHeight > 0)
						{
							rowRange = colRange.EntireRow as Excel.Range;
							rowRange.RowHeight = reportPolicyParagraphs[a].RowHeight;

							if (rowRange != null) Marshal.ReleaseComObject(rowRange);
						}

						if (colRange != null) Marshal.ReleaseComObject(colRange);
					}
				}
			}
			finally
			{
				if (rowRange != null) Marshal.ReleaseComObject(rowRange);
				if (noteRange != null) Marshal.ReleaseComObject(noteRange);
				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
			}
		}

		/// <summary>
		/// Temporarily widens column C by 9, then unmerges, wraps and autofits every row from
		/// _contentRowStart to the last used row before restoring the width. This leaves the rows
		/// taller than the restored column needs. A missing sheet or any error only ends the step.
		/// </summary>
		private void AutoFitPolicies(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			//Put non-imported notes in scope of autofit
			Excel.Worksheet worksheet = null;
			Excel.Range columnRange = null;
			try
			{
				worksheet = workbook.Worksheets["Policies"] as Excel.Worksheet;
				if (worksheet == null)
				{
					return;
				}
				var row = _contentRowStart;
				columnRange = worksheet.UsedRange;
				// The last used row is the first row of the used range plus its row count minus
				// one: a used range over rows 3 to 40 gives 3 + 38 - 1 = 40.
				var endrow = columnRange.Rows.Row + columnRange.Rows.Count - 1;
				columnRange = worksheet.Columns[3] as Excel.Range;
				var currWidth = decimal.Parse(columnRange.ColumnWidth.ToString());
				columnRange.ColumnWidth = currWidth + 9;
				Excel.Range range = (Excel.Range)worksheet.Range[String.Format("{0}:{1}", row, endrow)];
				//Unmerge so the rows can be wrapped and auto fitted
				range.Rows.UnMerge();
				range.Rows.WrapText = true;
				range.Rows.AutoFit();
				columnRange.ColumnWidth = currWidth;
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, "Error auto sizing policies.");
			}
			finally
			{
				if (worksheet != null) Marshal.ReleaseComObject(worksheet);	
				
			}
		}

		private void ApplyFormatRules(Microsoft.Office.Interop.Excel.Workbook workbook)
		{
			Excel.Sheets excelSheets = null;
			Excel.Worksheet worksheet = null;

			try
			{
				var formatRules = Utils.ReadAll<Melrivex.Common.Model.Reports.FormatRule>(workbook, "Rep_FormatRules");
				var tradingAccountsheets = new List<string>();

				excelSheets = workbook.Worksheets;

				// Sheets whose name ends in " Account" are collected as trading account sheets, so
				// that Profit and Loss rules can be repeated on them.
				for (var i = 1; i <= workbook.Worksheets.Count; i++)
				{
					try
					{
						worksheet = excelSheets[i] as Excel.Worksheet;
						if (worksheet != null && worksheet.Name.EndsWith(" Account"))
						{
							tradingAccountsheets.Add(worksheet.Name);
						}
					}
					catch (Exception ex)
					{
						Serilog.Log.Error(ex, "Error retrieving trading account sheet names");
					}
					finally
					{
					  if (worksheet != null) Marshal.ReleaseComObject(worksheet);
					}
				}

				foreach (var rule in formatRules)
				{
					ApplyFormatRule(workbook, rule);

					//If the rule is for the P&L sheet we need to apply the same rule to the trading accounts
					if (rule.Worksheet == "Profit and Loss" && !tradingAccountsheets.IsEmpty())
					{
						tradingAccountsheets.ForEach(t => ApplyFormatRule(workbook, rule, t));
					}
				}
			}
			catch (Exception ex)
			{
				Serilog.Log.Error(ex, "Error applying formatting rules");
				Utils.ReportError(ex);
			}
			finally
			{
				if (excelSheets != null) Marshal.ReleaseComObject(excelSheets);
			}
		}

		/// <summary>
		/// Applies one rule to its own worksheet, or to the override sheet when one is given. The
		/// rule can set the accent colour on the font and fill and draw the chosen border edges.
		/// Errors are logged per rule, so one bad rule does not stop the others.
		/// </summary>
		private void ApplyFormatRule(Microsoft.Office.Interop.Excel.Workbook workbook, Melrivex.Common.Model.Reports.FormatRule rule, string overrideWorksheetName = null)
		{
			Excel.Worksheet worksheet = null;
			Excel.Range range = null;

			Color accentColor = Utils.mainColor;

			try
			{
				string worksheetName = string.IsNullOrEmpty(overrideWorksheetName) ? rule.Worksheet : overrideWorksheetName;
				worksheet = workbook.Worksheets[worksheetName] as Excel.Worksheet;

				if (worksheet == null)
				{
					return;
				}

				range = (Excel.Range)worksheet.Range[rule.Range];

				if (range == null)
				{
					return;
				}

				if (rule.Foreground)
				{
					range.Font.Color = accentColor;
				}

				if (rule.Fill)
				{
					range.Interior.Color = accentColor;
				}

				if (rule.Border != Melrivex.Common.Model.Reports.Border.None)
				{
					switch (rule.Border)
					{
						// Box draws all four outer edges. Every other border value draws just its
						// single edge.
						case Melrivex.Common.Model.Reports.Border.Box:
							ApplyBorder(range, Pos.Top);
							ApplyBorder(range, Pos.Bottom);
							ApplyBorder(range, Pos.Left);
							ApplyBorder(range, Pos.Right);
							break;
						case Melrivex.Common.Model.Reports.Border.Top:
							ApplyBorder(range, Pos.Top);
							break;
						case Melrivex.Common.Model.Reports.Border.Bottom:
							ApplyBorder(range, Pos.Bottom);
							break;
						case Melrivex.Common.Model.Reports.Border.Left:
							ApplyBorder(range, Pos.Left);
							break;
						case Melrivex.Common.Model.Reports.Border.Right:
							ApplyBorder(range, Pos.Right);
							break;
					}
				}
			}
			catch(Exception ex)
			{
				//Log the exceptions versus breaking on a bad attribution
				Serilog.Log.Error(ex, "Unable to apply formatting rule {rule} in report", rule);
			}
			finally
			{
				if (range != null) Marshal.ReleaseComObject(range);
				if (worksheet != null) Marshal.ReleaseComObject(worksheet);
			}
		}

		/// <summary>
		/// Draws one edge or inside border of the range as a thin continuous line in the main
		/// colour. A position that matches no case leaves cellBorder null and returns without
		/// change.
		/// </summary>
		private void ApplyBorder(Excel.Range range, Pos position)
		{
			Excel.Border cellBorder = null;

			try
			{
				switch (position)
				{
					case Pos.Left:
						cellBorder = range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeLeft];
						break;
					case Pos.Right:
						cellBorder = range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeRight];
						break;
					case Pos.Top:
						cellBorder = range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeTop];
						break;
					case Pos.Bottom:
						cellBorder = range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlEdgeBottom];
						break;
					case Pos.HMiddle:
						cellBorder = range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideHorizontal];
						break;
					case Pos.VMiddle:
						cellBorder = range.Borders[Microsoft.Office.Interop.Excel.XlBordersIndex.xlInsideVertical];
						break;
				}

				if (cellBorder == null)
				{
					return;
				}

				cellBorder.LineStyle = Microsoft.Office.Interop.Excel.XlLineStyle.xlContinuous;
				cellBorder.Color = Utils.mainColor;
				cellBorder.Weight = Microsoft.Office.Interop.Excel.XlBorderWeight.xlThin;
			}
			catch
			{
				if (cellBorder != null) Marshal.ReleaseComObject(cellBorder);
			}
		}
	}
}
