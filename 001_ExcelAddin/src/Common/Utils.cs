/*
 * Static helpers for an Excel add-in. They resolve theme colours, classify workbooks by custom
 * document properties, read and write named ranges and cells, and turn worksheet rows into typed
 * objects through reflection. Row reading runs in a fixed order: GetColumnInfo maps header text in
 * row 1 to column numbers, ReadAll walks the rows that have an identity value, and ReadRow fills
 * each permitted property through ConvertValue. Two pieces of state are shared: the colour
 * override set by SetPrimaryColour and a configuration object cached on first use. Nearly every
 * method releases the COM objects it obtains, and DisableExcel is meant to be paired with
 * EnableExcel.
 */
using Dapper;
using ExcelAddin;
using Melrivex.Common;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;
using Win = System.Windows;

namespace ExcelAddin.Common
{
	public static class Utils
	{
		#region "Private Attributes"
		/// <summary>
		/// Null means no workbook-specific colour has been applied, so mainColor falls back to the
		/// Central default.
		/// </summary>
		private static Color? _mainColor;
		#endregion

		#region "Colours"
		/// <summary>
		/// Base colour from which lightAccent and deepAccent are derived, so changing it through
		/// SetPrimaryColour shifts all three.
		/// </summary>
		public static Color mainColor
		{
			get
			{
				if (!_mainColor.HasValue)
					return Central.PrimaryColor;
				else
					return _mainColor.Value;
			}
		}
		public static Color positiveColor
		{
			get
			{
				return Color.FromArgb(84, 130, 53);
			}
		}

		public static Color deepGrayColor
		{
			get
			{
				return Color.FromArgb(217, 217, 217);
			}
		}

		public static Color mediumGrayColor
		{
			get
			{
				return Color.FromArgb(128, 128, 128);
			}
		}

		public static Color lightAccent
		{
			get
			{
				// Moves each channel 75% of the way toward white; for example a red channel of 100
				// becomes (255 - 100) * 0.75 + 100 = 216.
				return ChangeColorBrightness(mainColor, 0.75F);
			}
		}

		public static Color deepAccent
		{
			get
			{
				// Scales each channel by 0.9, so a channel of 100 becomes 90.
				return ChangeColorBrightness(mainColor, -0.1F);
			}
		}
		#endregion

		#region "Settings"

		private static System.Configuration.Configuration _settings;

		public static System.Configuration.Configuration Settings
		{
			get
			{
				// Opened lazily on first access and kept for the life of the process, so later
				// configuration changes on disk are not seen.
				if (_settings == null)
					_settings = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
				return _settings;
			}
		}
		#endregion

		#region "Logging"
		public static void ReportError(Exception e, IList<string> tags = null)
		{
			Central.ReportError(e, tags);
		}
		#endregion

		#region "Functions"
		public static string filePath
		{
			get
			{
				return Database.ConnectionString;
			}
		}

		internal static WorkbookType GetWorkbookType(Excel.Workbook workbook)
		{
			if (workbook == null)
				return WorkbookType.None;
			// Custom properties are the marker that separates the add-in's own workbooks from
			// ordinary ones.
			var props = ((Excel._Workbook)workbook).CustomDocumentProperties as Office.DocumentProperties;
			// The first property that matches a known name and holds true decides the type, in the
			// order the collection yields them. A known name holding false is skipped.
			foreach (Office.DocumentProperty prop in props)
			{
				if (prop.Name == "Rep_Workpaper" && (bool)prop.Value)
					return WorkbookType.MelrivexWorkpaper;
				if (prop.Name == "Rep_Report" && (bool)prop.Value)
					return WorkbookType.MelrivexReport;
				if (prop.Name == "Rep_Export" && (bool)prop.Value)
					return WorkbookType.MelrivexExport;
				if (prop.Name == "Rep_AssetImport" && (bool)prop.Value)
					return WorkbookType.MelrivexAssetImport;
			}
			return WorkbookType.None;
		}

		internal static Excel.Range GetSelectedRange()
		{
			// Selection can be a chart or shape as well as cells, so anything that is not a Range
			// yields null.
			if (AddinModule.CurrentInstance.ExcelApp.Selection is Excel.Range)
				return (Excel.Range)AddinModule.CurrentInstance.ExcelApp.Selection;
			else
				return null;
		}

		internal static Excel.Range GetNamedRange(string namedRange, Excel._Workbook workBook)
		{
			foreach (Excel.Name n in workBook.Names)
            {
				// Compares the full Name text exactly, so a sheet-qualified entry such as
				// Sheet1!Total will not match the bare name Total.
				if (n.Name == namedRange)
				{
					return n.RefersToRange;
				}
            }
			return null;
		}

		internal static Excel.Range GetNamedRange(string namedRange, Excel.Worksheet targetSheet)
		{
			if (targetSheet != null)
			{
				foreach (Excel.Name n in targetSheet.Names)
				{
					// Sheet-scoped names are reported as Sheet!Name, quoted as 'Sheet'!Name when the
					// sheet name needs it, so the bare name is qualified both ways before comparing.
					var s = string.Format("'{0}'!{1}", targetSheet.Name, namedRange);
					// For sheet "My Sheet" and name Total, both 'My Sheet'!Total and My
					// Sheet!Total are accepted.
					if (n.Name == s || n.Name == targetSheet.Name + "!" + namedRange)
					{
						return n.RefersToRange;
					}
				}
			}
			return null;
		}
		/// <summary>
		/// Allows getting a range, with the ability to have dynamic vertical and horizontal ranges 
		/// get_Range requires a range if trying to get a range via starting cell reference. This simplifies the method to not require that.
		/// 
		/// if cell2 is null, it assumes cell1 is a range. This allows you to have this method work with ranges and named ranges
		/// 
		/// cell1 can be represented by a number or a string
		/// </summary>
		public static Excel.Range getRange(this Excel.Range range, object cell1, object cell2 = null)
		{
			// A one-cell range is returned as is, whatever cell1 and cell2 ask for.
			if (range.Cells.Count == 1) //can't do a range on a range with 1 cell
				return range;

			if (cell2 == null)
				return range.get_Range(cell1, Type.Missing); // if cell2 is null, it assumes cell1 is a range
			else
				return range.get_Range(cell1, cell2); // otherwise it'll do this
		}

		internal static Excel.Range FindRange(string findString, Excel.Range range, bool MatchWhole = false, bool LookInValues = true)
		{
			// Defaults map as follows: LookInValues true searches displayed values, otherwise
			// formulas; MatchWhole false allows partial matches.
			var whatMatch = Excel.XlLookAt.xlWhole;
			var whereLook = Excel.XlFindLookIn.xlFormulas;

			if (LookInValues) whereLook = Excel.XlFindLookIn.xlValues;
			if (!MatchWhole) whatMatch = Excel.XlLookAt.xlPart;

			// Excel's Find returns null when nothing matches. Passing After as missing starts the
			// search after the range's top-left cell.
			var searchedRange = range.Find(What: findString,
				LookIn: whereLook,
				LookAt: whatMatch,
				SearchDirection: Excel.XlSearchDirection.xlNext,
				After: Type.Missing);

			return searchedRange;
		}

		internal static Excel.Range FindFromColumn(string value, Excel.Range range)
		{
			// Scans only the first column of the range, comparing the text form of each cell, so a
			// numeric cell holding 5 matches "5".
			for (int i = 1; i <= range.Rows.Count; i++)
			{
				Excel.Range cell1 = (Excel.Range)range.Cells[i, 1];
				if (cell1.Value2 != null)
					if (cell1.Value2.ToString() == value)
						return cell1;
				// Non-matching cells are released each time round so COM references do not pile up
				// during long scans.
				ReleaseRange(ref cell1);
			}
			return null;
		}

		public static void UpdateRange(string namedRange, object value, Excel.Workbook workbook, bool IsDate = false, bool isOptional = true, bool doRecalc = false)
		{
			Excel.Range range = null;
			try
			{
				// A null value makes the whole call a no-op: the name is not even looked up, so a
				// missing name goes unreported.
				if (value != null)
				{
					range = GetNamedRange(namedRange, workbook);
					if (range != null)
					{
						// Value accepts a DateTime and stores it as a date, while Value2 writes
						// the raw value without date conversion.
						if (IsDate)
							range.Value = value;
						else
							range.Value2 = value;
						if (doRecalc)
							AddinModule.CurrentInstance.ExcelApp.Calculate();

					}
					else
					{
						if (!isOptional)
							throw new Exception("Unable to find Named Range " + namedRange);
					}
				}
			}
			catch (Exception ex)
			{
				// In optional mode every failure, including a failed write, is swallowed silently.
				if (!isOptional)
					throw new Exception("Unable to update Named Range " + namedRange + " to specified value. " + ex.Message, ex);
			}
			finally
			{
				if (range != null)
				{
					Marshal.ReleaseComObject(range);
				}

			}
		}

		/// <summary>
		/// Sheet-scoped variant: a missing name is ignored, and write failures propagate to the
		/// caller because there is no catch.
		/// </summary>
		public static void UpdateRange(string namedRange, Excel.Worksheet targetSheet, object value, bool IsDate = false)
		{
			Excel.Range range = null;
			try
			{
				if (value != null)
				{
					range = GetNamedRange(namedRange, targetSheet);
					if (range != null)
					{
						if (IsDate)
							range.Value = value;
						else
							range.Value2 = value;

					}
				}
			}
			finally
			{
				if (range != null)
				{
					Marshal.ReleaseComObject(range);
				}
			}
		}

		public static void UpdateCellValue(Excel.Worksheet ws, string cellReference, object value)
		{
			Excel.Range range = null;
			try
			{
				if (value != null)
				{
					// cellReference is an address on ws, such as "B3" or "C2:D5".
					range = ws.Range[cellReference];

					if (range != null)
					{

							range.Value2 = value;

					}
				}
			}
			finally
			{
				if (range != null)
				{
					Marshal.ReleaseComObject(range);
				}
			}
		}

		public static T GetNamedRangeValue<T>(string namedRange, Excel.Workbook workbook, bool optional = true)
		{
			var range = GetNamedRange(namedRange, workbook);
			try
			{
				if (range != null)
				{
					// Value2 holds numbers as doubles, so for example an int target goes through
					// Convert.ChangeType(12.0, typeof(int)). An empty cell gives null, which fails
					// for value types and falls to the catch.
					return (T)Convert.ChangeType(range.Value2, typeof(T));
				}
				else
				{
					if (!optional)
						throw new Exception("Unable to find NamedRange " + namedRange);
					else
						return default(T);
				}
			}
			catch
			{
				if (!optional)
					throw new Exception("Unable to convert the NamedRange " + namedRange + " value to " + typeof(T).Name);
				else
					return default(T);
			}
			finally
			{
				ReleaseRange(ref range);
			}
		}

		internal static void PasteArrayIntoRange(Excel.Workbook workbook, string worksheetName, string startCellReference, object[,] array)
		{
			Excel.Worksheet sheet = null;
			try
			{
				// The sheet is looked up by name. The range work is delegated and only the sheet
				// reference is released here.
				sheet = workbook.Worksheets[worksheetName] as Excel.Worksheet;
				PasteArrayIntoRange(sheet, startCellReference, array);
			}
			finally
			{
				if (sheet != null)
				{
					Marshal.ReleaseComObject(sheet);
				}
			}
		}

		/// <summary>
		/// copies the specified 2d array to the specified range in the target worksheet
		/// this operation is only performed if the array has at least one row on the
		/// 1st dimension and at least one column on the 2nd dimension, otherwise it's ignored
		/// </summary>
		internal static void PasteArrayIntoRange(Excel.Worksheet sheet, string startCellReference, object[,] array)
		{
			// An array with zero rows or zero columns leaves the sheet untouched.
			if (array.GetLength(1) >= 1 && array.GetLength(0) >= 1)
			{
				Excel.Range rng = null;
				try
				{
					// For example a 3 by 4 array pasted at "A2" fills A2:D4 in a single COM call,
					// which is far cheaper than writing cell by cell.
					rng = sheet.Range[startCellReference].Resize[array.GetLength(0), array.GetLength(1)]; // Resize[row, column], row is the first dimension, column is the second
					rng.Value2 = array;
				}
				catch (Exception ex)
				{
					// Paste failures are only logged, so callers continue as if the paste had
					// succeeded.
					Log.Error(ex, "Failed to paste data into {Sheet}", sheet.Name);
				}
				finally
				{
					if (rng != null)
					{
						Marshal.ReleaseComObject(rng);
					}
				}
			}
		}

		/// <summary>
		/// Taking the reference by ref lets it null the caller's variable, so a later release in a
		/// finally block does nothing.
		/// </summary>
		internal static void ReleaseRange(ref Excel.Range obj)
		{
			if (obj != null && Marshal.IsComObject(obj)) Marshal.ReleaseComObject(obj);
			obj = null;
		}

		internal static void AddReconcileRange()
		{
			Excel.Worksheet sheet = null;
			Excel.Range selectedRange = null;
			try
			{
				selectedRange = AddinModule.CurrentInstance.ExcelApp.ActiveCell;
				sheet = selectedRange.Parent as Excel.Worksheet;

				if (selectedRange.Cells.Count > 1)
				{
					Win.MessageBox.Show("Must select a single cell before adding a reconciliation field");
				}
				// InputBox returns the boolean false when cancelled, whose text form "False" is
				// caught by the check below.
				var rName = AddinModule.CurrentInstance.ExcelApp.InputBox("Supply a name for the range");
				var name = rName.ToString();
				if (name.ToLower() == "false") return;
				// "cash at bank" becomes "Cash At Bank" and then "CashAtBank", giving the
				// sheet-scoped name Reconcile_CashAtBank.
				name = System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(name);
				name = name.Replace(" ", string.Empty);
				if (name == "") return;
                if (string.IsNullOrEmpty(name))
                {
					Win.MessageBox.Show("You must specify a name before adding a reconciliation field");
					return;
				}

				// Adding the name through sheet.Names makes it local to this sheet.
				sheet.Names.Add("Reconcile_" + name, selectedRange);
				Win.MessageBox.Show("Successfully added reconciliation field");
				return;
			}
			catch (Exception ex)
			{
				Win.MessageBox.Show("Unable to add a reconciliation field: " + ex.Message);
				return;
			}
			finally
			{
				ReleaseRange(ref selectedRange);
				if (sheet != null) Marshal.ReleaseComObject(sheet);
			}
		}

		internal static void AddReferenceFormula()
		{
			Excel.Worksheet sheet = null;
			Excel.Workbook workbook = null;
			Excel.Range selectedRange = null;
			Excel.Range targetRange = null;
			try
			{
				selectedRange = AddinModule.CurrentInstance.ExcelApp.ActiveCell;
				sheet = selectedRange.Parent as Excel.Worksheet;
				workbook = sheet.Parent as Excel.Workbook;

				// Only workpaper workbooks have the Index sheet layout this formula depends on.
				if (GetWorkbookType(workbook) != WorkbookType.MelrivexWorkpaper)
				{
					Win.MessageBox.Show("You must select a cell in the index page of a Melrivex workpaper");
					return;
				}

				if (selectedRange.Cells.Count > 1)
				{
					Win.MessageBox.Show("You must select a single cell before adding a reference formula");
					return;
				}

				if (sheet.Name != "Index")
				{
					Win.MessageBox.Show("Must select a cell in the index worksheet before adding a reference formula");
					return;
				}

				// Looks up the SortId header in row 1 of the Index sheet. Its value on the
				// selected row is the lookup key.
				var sortColumn = GetColumnInt(GetColumnInfo(sheet), "SortId");
				if (sortColumn == null)
				{
					Win.MessageBox.Show("Index sheet is not configured with the correct columns");
					return;
				}

				targetRange = sheet.Cells[selectedRange.Row, sortColumn.Value] as Excel.Range;
				var lookupValue = targetRange.Value2 == null ? string.Empty : targetRange.Value2.ToString();
				var ret = 0;
				if (!int.TryParse(lookupValue, out ret))
				{
					// Non-integer keys are quoted so the formula compares text, while integer keys
					// stay bare numbers.
					lookupValue = "\"" + lookupValue + "\"";
				}

				if (targetRange.Column > selectedRange.Column)
				{
					Win.MessageBox.Show("Please select a cell in column " + GetExcelColumnName(targetRange.Column) + " or higher");
					return;
				}
				// With SortId in column B (2) and the selection in column E (5), the index is 4
				// and the text is =VLOOKUP(12,Index!$B:$E,4,0), where 0 asks for an exact match.
				var targetColumn = selectedRange.Column - targetRange.Column + 1; // by definition targetRange.Column of the lookupValue is always before the selectedRange.Column
				var copyText = string.Format("=VLOOKUP({0},Index!${1}:${2},{3},0)",
					lookupValue,
					GetExcelColumnName(targetRange.Column),
					GetExcelColumnName(selectedRange.Column),
					targetColumn);
				
				// The formula is put on the clipboard, not into a cell, so the user chooses where
				// to paste it.
				Win.Clipboard.SetText(copyText);
				Win.MessageBox.Show("Formula copied to the clipboard. Paste this into a cell of your choosing.");
				return;
			}
			catch (Exception ex)
			{
				Win.MessageBox.Show("Unable to add a reference formula: " + ex.Message);
				return;
			}
			finally
			{
				ReleaseRange(ref targetRange);
				ReleaseRange(ref selectedRange);
				if (workbook != null) Marshal.ReleaseComObject(workbook);
				if (sheet != null) Marshal.ReleaseComObject(sheet);
			}
		}

		/// <summary>
		/// Builds a letter name from a 1-based column number by base-26 digits without a zero. For
		/// 28: modulo 27 % 26 = 1 gives B, then dividend (28 - 1) / 26 = 1 gives A, so the result
		/// is AB. Numbers of zero or less give an empty string.
		/// </summary>
		private static string GetExcelColumnName(int columnNumber)
		{
			int dividend = columnNumber;
			string columnName = String.Empty;
			int modulo;

			while (dividend > 0)
			{
				modulo = (dividend - 1) % 26;
				columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
				dividend = (int)((dividend - modulo) / 26);
			}

			return columnName;
		}

		internal static void DisableExcel()
		{
			// Each setting sits in its own try so that one refused setting does not stop the rest.
			try { AddinModule.CurrentInstance.ExcelApp.ScreenUpdating = false; } catch { }
			try { AddinModule.CurrentInstance.ExcelApp.EnableEvents = false; } catch { }
			try
			{
				// Calculation and the status bar share a try, so if setting manual calculation
				// fails the status bar stays visible.
				AddinModule.CurrentInstance.ExcelApp.Calculation = Excel.XlCalculation.xlCalculationManual;
				AddinModule.CurrentInstance.ExcelApp.DisplayStatusBar = false;
			}
			catch { }
			try { AddinModule.CurrentInstance.ExcelApp.DisplayAlerts = false; } catch { }

		}

		/// <summary>
		/// Restores the settings DisableExcel turned off. Calculation goes back to automatic
		/// regardless of what it was before the disable.
		/// </summary>
		internal static void EnableExcel()
		{
			try { AddinModule.CurrentInstance.ExcelApp.ScreenUpdating = true; } catch { }
			try { AddinModule.CurrentInstance.ExcelApp.Calculation = Excel.XlCalculation.xlCalculationAutomatic; } catch { }
			try { AddinModule.CurrentInstance.ExcelApp.EnableEvents = true; } catch { }
			try { AddinModule.CurrentInstance.ExcelApp.DisplayStatusBar = true; } catch { }
			try { AddinModule.CurrentInstance.ExcelApp.DisplayAlerts = true; } catch { }
		}

		/// <summary>
		/// Provided back compat to the replace rows virtual data,
		/// deletes rows, this will delete rows data but the count of rows still maintains a count of the previous
		/// </summary>
		internal static void DeleteWorksheetRows(Excel.Workbook workbook, string worksheetName, int noOfPreservedRows = 1)
		{
			Excel.Worksheet sheet = null;
			Excel.Range sheetRange = null;
			Excel.Range rows = null;
			try
			{
				try
				{
					sheet = workbook.Worksheets[worksheetName] as Excel.Worksheet;
					sheetRange = sheet.UsedRange;
					rows = sheetRange.Rows;
				}
				catch (Exception ex)
				{
					throw new Exception("Unable to access range for " + worksheetName + " sheet to be able to delete existing rows", ex);
				}
				// Nothing is cleared when the used range has no more rows than the number to
				// preserve.
				if (rows.Count > noOfPreservedRows)
				{
					if (sheetRange != null) Marshal.ReleaseComObject(sheetRange);
					// Shifting the used range down by the preserved row count skips the header
					// rows. With used range A1:F10 and one preserved row, A2:F11 is cleared.
					sheetRange = sheet.UsedRange.Offset[noOfPreservedRows, 0];
					// Only contents are cleared. Rows are not deleted, so formatting stays and the
					// used range keeps its earlier size.
					sheetRange.Cells.ClearContents();
					if (sheetRange != null) Marshal.ReleaseComObject(sheetRange);
				}
			}
			catch (Exception)
			{

			}
			finally
			{
				if (rows != null) Marshal.ReleaseComObject(rows);
				if (sheetRange != null) Marshal.ReleaseComObject(sheetRange);
				if (sheet != null) Marshal.ReleaseComObject(sheet);
			}
		}

		internal static Excel.Worksheet CopyAndInsertWorksheet(Excel.Workbook workbook, string copySheet, string insertSheetName)
		{
			Excel.Worksheet tempSheet = null;

			try
			{
				tempSheet = workbook.Worksheets[copySheet] as Excel.Worksheet;
				var tempSheetIndex = tempSheet.Index;
				// The first argument is Before, so the copy lands in front of the template and
				// takes over its former index.
				tempSheet.Copy(tempSheet, Type.Missing); // this will insert the sheet next to the copied sheet, copying the table styles to the new sheet
				// The copy now sits at the template's old index, so this fetches the copy and not
				// the template. The copy is returned unreleased for the caller to own.
				var dataSheet = workbook.Worksheets[tempSheetIndex] as Excel.Worksheet; // duplicate so we can insert data sheet in the same position
				dataSheet.Name = insertSheetName;

				return dataSheet;
			}
			catch (Exception ex)
			{
				throw new Exception("Unable to create sheet called " + insertSheetName + ", " + ex.Message, ex);
			}
			finally
			{
				if (tempSheet != null) Marshal.ReleaseComObject(tempSheet);
			}
		}

		internal static void OpenMelrivex(Excel.Workbook workbook, string filePath = null)
		{
			string exeFilePath = string.Empty;
			try
			{
				var assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				exeFilePath = assemblyPath;
				// The executable is expected in a Melrivex folder beside the add-in's own folder,
				// that is ..\Melrivex\Melrivex.exe relative to the assembly directory.
				var pathParts = new List<string>(Directory.GetParent(exeFilePath).FullName.Split('\\'));
				pathParts.Add("Melrivex");
				pathParts.Add("Melrivex.exe");
				exeFilePath = string.Join("\\", pathParts);
				// When no path is given and the workbook is one of the recognised types, the
				// connection stored in that workbook's settings is used instead.
				if (GetWorkbookType(workbook) != WorkbookType.None && string.IsNullOrEmpty(filePath)  )
                {
					try
					{
						var settingsRepo = new ExcelSettingsRepository<ExcelSettings>(workbook);
						var setting = settingsRepo.Read();
						if (setting != null)
						{
							filePath = setting.FileConnectionString;
						}
					}catch(Exception ex)
                    {
						// A settings read failure is only shown to the user. The executable still
						// starts, without a path argument.
						Win.MessageBox.Show(ex.Message);
					}
				}
                if (string.IsNullOrEmpty(filePath))
                {
					System.Diagnostics.Process.Start(exeFilePath);
				}else
					System.Diagnostics.Process.Start(exeFilePath, "\"" + filePath + "\"");
			}
			catch (Exception ex)
			{
				Utils.ReportError(ex);
				Win.MessageBox.Show("Unable to open Melrivex at " + exeFilePath + " " + filePath + ", details: " + ex.Message);
			}
		}

		internal static bool SetMelrivexConnection(Excel.Workbook workbook)
		{
			// Points the shared Database at the connection string stored in the workbook's
			// settings. The result reflects whether that setup left it active.
			Database.Setup(new ExcelSettingsRepository<ExcelSettings>(workbook).Read().FileConnectionString, false);
			return Database.IsActive;
		}

		internal static void ReloadData(Excel.Workbook workbook)
		{
			// Only workpaper and report workbooks have loaders. Any other type returns without
			// doing anything.
			var wpType = GetWorkbookType(workbook);
			if (wpType == WorkbookType.MelrivexWorkpaper)
			{
				Workpapers wp = new Workpapers();
				wp.LoadData(workbook);
			}
			else if (wpType == WorkbookType.MelrivexReport)
			{
				Reports rp = new Reports();
				rp.LoadData(workbook);
			}
		}

		public static void SetPrimaryColour(ExcelSettings setting)
		{
			if (!string.IsNullOrEmpty(setting.PrimaryColour))
				_mainColor = System.Drawing.ColorTranslator.FromHtml(setting.PrimaryColour);
			else
				_mainColor = null;
		}

		private static Color ChangeColorBrightness(Color color, float correctionFactor)
		{
			float red = (float)color.R;
			float green = (float)color.G;
			float blue = (float)color.B;

			// A negative factor darkens by scaling toward black, for example -0.1 multiplies by
			// 0.9. A positive factor lightens by moving each channel that fraction of the way
			// toward 255. Alpha is kept.
			if (correctionFactor < 0)
			{
				correctionFactor = 1 + correctionFactor;
				red *= correctionFactor;
				green *= correctionFactor;
				blue *= correctionFactor;
			}
			else
			{
				red = (255 - red) * correctionFactor + red;
				green = (255 - green) * correctionFactor + green;
				blue = (255 - blue) * correctionFactor + blue;
			}

			return Color.FromArgb(color.A, (int)red, (int)green, (int)blue);
		}

		internal static void FormatTotalBorder(Excel.Range rng)
		{
			// Sets every edge to a continuous line first, then colours the top and bottom grey and
			// the sides white, so only horizontal rules show against a white sheet.
			rng.Borders.LineStyle = Excel.XlLineStyle.xlContinuous;
			rng.Borders[Excel.XlBordersIndex.xlEdgeBottom].Color = Utils.deepGrayColor;
			rng.Borders[Excel.XlBordersIndex.xlEdgeTop].Color = Utils.deepGrayColor;
			rng.Borders[Excel.XlBordersIndex.xlEdgeLeft].Color = Color.White;
			rng.Borders[Excel.XlBordersIndex.xlEdgeRight].Color = Color.White;
		}

		/// <summary>
		/// Reads an entire worksheet and returns a list of T objects, each row corresponds to a new T item in the list
		/// </summary>
		/// <param name="idColumnName">Defaults to Id, the column in the sheet that has the identity value</param>
		/// <param name="forceProperties">Will read properties (columns) from the spreadsheet even if they have no edit permission</param>
		public static IEnumerable<T> ReadAll<T>(Excel.Workbook workbook, string sheetName, string idColumnName = "Id", IEnumerable<string> forceProperties = null) where T : new()
		{
			var values = new List<T>();
			Excel.Worksheet sheet = null;
			Excel.Range sheetRange = null;
			try
			{
				try
				{
					sheet = workbook.Worksheets[sheetName] as Excel.Worksheet;
				}
				catch
				{
					// A missing sheet yields an empty list rather than an error.
					return values;
				}
				var columns = GetColumnInfo(sheet);
				var noOfRows = 0;
				try
				{
					sheetRange = sheet.UsedRange;
					// Gives the last used row number even when the used range does not start at
					// row 1. For example, a used range starting at row 3 with 5 rows ends at row
					// 7.
					noOfRows = sheetRange.Row + sheetRange.Rows.Count - 1;
				}
				catch
				{
					return values;
				}
				if (noOfRows >= 2)
				{
					// Row 1 holds the headers that GetColumnInfo reads, so data starts at row 2.
					for (var i = 2; i <= noOfRows; i++)
					{
						Excel.Range cell1 = (Excel.Range)sheet.Cells[i, columns.GetColumnInt(idColumnName)];
						// Rows with an empty identity cell are skipped, so blank or spacer rows do
						// not produce objects.
						if (cell1.Value2 == null)
						{
							ReleaseRange(ref cell1);
							continue;
						}
						ReleaseRange(ref cell1);
						values.Add(ReadRow<T>(sheet, i, columns, forceProperties));
					}
				}
			}
			finally
			{
				if (sheetRange != null) Marshal.ReleaseComObject(sheetRange);
				if (sheet != null) Marshal.ReleaseComObject(sheet);
			}
			return values;
		}

		/// <summary>
		/// Reads a specified row, only reads editable properties as given by the EditableAttribute on the T object
		/// </summary>
		/// <param name="forceProperties">Will read properties (columns) from the spreadsheet even if they have no edit permission</param>
		public static T ReadRow<T>(Excel.Worksheet sheet, int row, List<ColumnInfo> columns, IEnumerable<string> forceProperties = null) where T : new()
		{
			//This gets the type of T (can be a Class)
			var type = typeof(T);
			var instance = new T();
			//Gets all the properties of the class, you can also give a type and will return all the properties of that type
			foreach (var propertyInfo in type.GetProperties())
			{
				// A property is read if it is editable or if its name contains any forced string.
				// The check is a substring match, so forcing "Date" also picks up StartDate.
				if (Utils.IsEditable(propertyInfo) || (forceProperties != null && forceProperties.Any(propertyInfo.Name.Contains)))
				{
					var column = columns.GetColumnInt(propertyInfo.Name);
					if (column == null)
					{
						// Properties with no matching header are set to null instead of being left
						// at their constructed value.
						propertyInfo.SetValue(instance, null, null);
						continue;
					}

					Excel.Range cell1 = null;
					try
					{
						cell1 = (Excel.Range)sheet.Cells[row, column];
						var ret = Utils.ConvertValue(cell1.Value2, propertyInfo.PropertyType);
						propertyInfo.SetValue(instance, ret, null);
					}
					catch (Exception ex) {
						// Wraps any read or conversion error with the property, row and sheet so
						// the offending cell can be found.
						throw new Exception("Unable to read " + propertyInfo.Name + " value on Row " + row + " from " + sheet.Name + " worksheet, " + ex.Message, ex);
					}
					finally
					{
						if (cell1 != null) Marshal.ReleaseComObject(cell1);
					}
				}
			}
			return instance;
		}

		public static List<ColumnInfo> GetColumnInfo(Excel.Worksheet sheet)
		{
			Excel.Range sheetRange = null;
			var colCount = 0;
			try
			{
				// The used range only supplies the column count. Headers are then read from column
				// 1 onward in row 1.
				sheetRange = sheet.UsedRange;
				colCount = sheetRange.Columns.Count;
			}
			finally
			{
				if (sheetRange != null) Marshal.ReleaseComObject(sheetRange);
			}
			var list = new List<ColumnInfo>();
			for (var j = 1; j <= colCount; j++)
			{
				Excel.Range cell1 = (Excel.Range)sheet.Cells[1, j];
				if (cell1.Value2 == null)
				{
					if (cell1 != null) Marshal.ReleaseComObject(cell1);
					continue;
				}
				// Blank headers are skipped. Duplicate headers are all kept, but GetColumnInt
				// returns the first.
				list.Add(new ColumnInfo() { Name = cell1.Value2.ToString(), Value = j });
				if (cell1 != null) Marshal.ReleaseComObject(cell1);
			}
			return list;
		}

		/// <summary>
		/// Matching is exact and case-sensitive. Null means the header is absent, which callers
		/// must check.
		/// </summary>
		public static int? GetColumnInt(this List<ColumnInfo> columns, string columnName)
		{
			var col = columns.Find(x => x.Name == columnName);
			if (col != null)
				return col.Value;
			else
				return null;
		}

		public static object ConvertValue(object value, Type conversionType)
		{
			if (value == null)
			{
				return null;
			}
			if (conversionType == null)
			{
				return null;
			}
			// Nullable targets convert to their underlying type, so int? is handled like int.
			Type type = (  Nullable.GetUnderlyingType(conversionType) ?? conversionType);
			if (type.IsEnum)
			{
				int num = 0;
				// Enums accept either a numeric value such as 2 or a member name. An unknown name
				// makes Enum.Parse throw.
				if (int.TryParse(value.ToString(), out num))
				{
					return Enum.ToObject(type, num);
				}
				return Enum.Parse(type, value.ToString());
			}
			// Excel stores dates as serial doubles, so they are read as OLE Automation dates. A
			// double outside the allowed range becomes DateTime.MinValue instead of throwing.
			if (type == typeof(DateTime) && value is double)
			{
                try
                {
					return DateTime.FromOADate((double)value);
                }
                catch
                {
					return DateTime.MinValue;
                }
			}
			if (value != null)
			{
				// Any other value goes through Convert.ChangeType, which throws for values that
				// cannot be converted, such as text into a number.
				return Convert.ChangeType(value, type);
			}
			return null;
		}

		public static bool IsEditable(PropertyInfo pi)
		{
			if (!pi.CanWrite)
				return false;
			// DateTime properties that can be written are treated as editable before any attribute
			// is examined.
			if (pi.PropertyType == typeof(DateTime))
				return true;
			var attributeArray = pi.GetCustomAttributes(false);
			if (attributeArray.Length > 0)
			{
				// The attribute is matched by type name, then its AllowEdit flag decides.
				// Properties without it are editable.
				var hiddenAttr = (EditableAttribute)attributeArray.FirstOrDefault(x => x.GetType().Name == "EditableAttribute");
				if (hiddenAttr != null)
					return hiddenAttr.AllowEdit;
			}
			return true;
		}


		#endregion
	}

	/// <summary>
	/// Maps a header text in row 1 to its 1-based column number.
	/// </summary>
	public class ColumnInfo
	{
		public string Name;
		public int Value;
	}
}
