/*
 * Imports trial balance rows from a worksheet into EditableLedger objects and shows them in an
 * ExcelImportView for the workbook. ImportTrialBalance reads a user selection of 3 to 5 columns.
 * The MAS and APS imports read the active sheet's whole used range at fixed columns, then set each
 * ledger's classification through that system's account converter. All three go through
 * ProcessRange, which walks the rows and hands each one to a layout-specific reader via
 * ProcessRow. COM ranges, sheets and workbooks taken from Excel are released in finally blocks,
 * including the single-cell ranges inside the row readers.
 */
using Excel = Microsoft.Office.Interop.Excel;

using ExcelAddin;
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Melrivex.Common.ImportUtils;

namespace ExcelAddin.Common
{
    public static class Import
    {
        public static void ImportTrialBalance()
        {
            Excel.Range range = null;
            Excel.Worksheet sheet = null;
            Excel.Workbook workbook = null;
            try
            {
                range = Utils.GetSelectedRange();
                sheet = range.Parent as Excel.Worksheet;
                workbook = sheet.Parent as Excel.Workbook;
                List<EditableLedger> entities = new List<EditableLedger>();
                ImportType type = ImportType.Invalid;
                // The column count picks the layout. 3 columns are name, debit and credit; 4 put
                // an account number first; 5 put a classification before that. Any other width
                // leaves type Invalid.
                switch (range.Columns.Count)
                {
                    case 3:
                        type = ImportType.NameOnly;
                        break;
                    case 4:
                        type = ImportType.NoAndName;
                        break;
                    case 5:
                        type = ImportType.ClassNoAndName;
                        break;
                }
                if (type == ImportType.Invalid)
                {
                    MessageBox.Show("Please select between 3 and 5 columns to import");
                    return;
                }
                // masMode is off here, so ProcessRange drops rows whose net balance is zero.
                entities = ProcessRange(type, range);
                UIHelpers.OpenWindow(new Views.ExcelImportView(workbook, entities));
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
            }
            finally
            {
                // Each COM object taken from Excel is released here, also after an error, so the
                // references are not left held.
                if (range != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(range); }
                if (sheet != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet); }
                if (workbook != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook); }
            }
        }

        public static void ImportMASTrialBalance()
        {
            Excel.Worksheet sheet = null;
            Excel.Workbook workbook = null;
            Excel.Range range = null;
            try
            {
                // The converter maps an account number to attributes, and only its classification
                // is used below.
                AccountConverter converter = GetAccountConverter(AccountSystem.MAS);

                sheet = (Excel.Worksheet)AddinModule.CurrentInstance.ExcelApp.ActiveSheet;
                workbook = sheet.Parent as Excel.Workbook;
                // The whole used range is read, whatever the user has selected, because the MAS
                // layout uses fixed columns.
                range = sheet.UsedRange;
                // masMode keeps rows that have an account number even when their balance is zero,
                // so main accounts without a balance can still prefix the sub-account rows below
                // them.
                List<EditableLedger> entities = ProcessRange(ImportType.MAS, range, true);
                var currentAccount = string.Empty;
                foreach (var entity in entities)
                {
                    if (!string.IsNullOrWhiteSpace(entity.DisplayAccountNo))
                    {
                        // Account numbers starting with '-' are sub-accounts of the last main
                        // account seen: after '1200', a row with '-01' becomes '1200-01'. A '-'
                        // row before any main account gets an empty prefix.
                        if (!entity.DisplayAccountNo.StartsWith("-"))
                        {
                            currentAccount = entity.DisplayAccountNo;
                        }
                        else
                        {
                            entity.DisplayAccountNo = currentAccount + entity.DisplayAccountNo;
                        }
                        // The classification comes from the main account, so '1200-01' is
                        // classified as '1200'.
                        entity.ClassificationId = converter(currentAccount).classification;
                    }
                }
                // Zero-balance rows are removed only now, after they have served as main-account
                // prefixes.
                entities = entities.Where(a => a.Balance != 0).ToList();
                UIHelpers.OpenWindow(new Views.ExcelImportView(workbook, entities));
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
            }
            finally
            {
                Utils.ReleaseRange(ref range);
                if (workbook != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook); }
                if (sheet != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet); }
            }
        }

        public static void ImportAPSTrialBalance()
        {
            Excel.Worksheet sheet = null;
            Excel.Workbook workbook = null;
            Excel.Range range = null;
            try
            {
                AccountConverter converter = GetAccountConverter(AccountSystem.APS);
                sheet = (Excel.Worksheet)AddinModule.CurrentInstance.ExcelApp.ActiveSheet;
                workbook = sheet.Parent as Excel.Workbook;
                range = sheet.UsedRange;
                // masMode is set here too, so rows with a blank account number are dropped even
                // when they carry a balance.
                List<EditableLedger> entities = ProcessRange(ImportType.APS, range, true);
                foreach (var entity in entities)
                {
                    // ProcessAPSRow sets the account number as DisplayAccountNo.
                    entity.ClassificationId = converter(entity.DisplayAccountNo).classification;
                }
                // Zero balances are filtered out after classification, as in the MAS import.
                entities = entities.Where(a => a.Balance != 0).ToList();
                UIHelpers.OpenWindow(new Views.ExcelImportView(workbook, entities));
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
            }
            finally
            {
                Utils.ReleaseRange(ref range);
                if (workbook != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(workbook); }
                if (sheet != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet); }
            }
        }
        /// <summary>
        /// Builds one ledger per row of range, clipped to the sheet's used range, and returns an
        /// empty list for a null range. In masMode a row is kept when it has an account number;
        /// otherwise it is kept when its balance is non-zero. A row whose reader returns null is
        /// skipped.
        /// </summary>
        static List<EditableLedger> ProcessRange(ImportType type, Excel.Range range, bool masMode = false)
        {
            List<EditableLedger> entities = new List<EditableLedger>();
            if (range == null) { return entities; }
            // The width limit applies only to the selection layouts. MAS and APS read fixed
            // columns, so they accept any width.
            if (range.Columns.Count < 3 || range.Columns.Count > 5)
            {
                if (type != ImportType.MAS && type != ImportType.APS)
                {
                    return entities;
                }
            }
            Excel.Worksheet sheet = null;
            Excel.Range usedRange = null;
            try
            {
                sheet = range.Parent as Excel.Worksheet;
                usedRange = sheet.UsedRange;
                // The last row is the smaller of the selection's last row and the used range's
                // last row. Selecting rows 1 to 1048576 on a sheet used up to row 40 loops over
                // rows 1 to 40 only.
                for (int row = range.Row; row <= Math.Min(range.Row + range.Rows.Count - 1, usedRange.Row + usedRange.Rows.Count - 1); row++)
                {
                    // range.Column is the first selected column; the MAS and APS readers ignore
                    // it.
                    EditableLedger entity = ProcessRow(type, sheet, row, range.Column);
                    if (entity != null)
                    {
                        if (masMode && !String.IsNullOrWhiteSpace(entity.DisplayAccountNo))
                        {
                            entities.Add(entity);
                        }
                        if (!masMode && entity.Balance != 0)
                        {
                            entities.Add(entity);
                        }
                    }
                }
                return entities;
            }
            finally
            {
                Utils.ReleaseRange(ref usedRange);
                if (sheet != null) { System.Runtime.InteropServices.Marshal.ReleaseComObject(sheet); }
            }
        }

        /// <summary>
        /// Dispatches on the layout. An unknown type yields null, which ProcessRange skips.
        /// </summary>
        static EditableLedger ProcessRow(ImportType type, Excel.Worksheet sheet, int row, int startColumn)
        {

            switch (type)
            {
                case ImportType.NameOnly:
                    return ProcessNameOnly(sheet, row, startColumn);
                case ImportType.NoAndName:
                    return ProcessNoAndName(sheet, row, startColumn);
                case ImportType.ClassNoAndName:
                    return ProcessClassNoAndName(sheet, row, startColumn);
                case ImportType.MAS:
                    return ProcessMASRow(sheet, row);
                case ImportType.APS:
                    return ProcessAPSRow(sheet, row);
            }
            return null;
        }

        /// <summary>
        /// Reads name, debit and credit from three adjacent cells starting at startColumn. Balance
        /// is debit minus credit rounded to 2 places, so debit 250.456 with credit 0 gives 250.46,
        /// and debit 0 with credit 80 gives -80. Any exception makes the row null.
        /// </summary>
        static EditableLedger ProcessNameOnly(Excel.Worksheet sheet, int row, int startColumn)
        {
            Excel.Range cell = null;
            string name = null;
            decimal debit = 0;
            decimal credit = 0;
            try
            {
                cell = sheet.Cells[row, startColumn] as Excel.Range;
                if (cell.Value2 != null)
                {
                    name = cell.Value2.ToString().Trim();
                }

                // Each cell range is released before the variable is reused for the next cell. The
                // finally block covers the cell still held when a read throws.
                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 1] as Excel.Range;
                if (cell.Value2 != null)
                {
                    // A value that does not parse leaves debit at 0 instead of failing the row.
                    decimal.TryParse(cell.Value2.ToString(), out debit);
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 2] as Excel.Range;
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out credit);
                }
                Utils.ReleaseRange(ref cell);
                return new EditableLedger()
                {
                    AccountName = name,
                    Balance = Math.Round(debit - credit, 2)
                };
            }
            catch
            {
                return null;
            }
            finally
            {
                Utils.ReleaseRange(ref cell);
            }
        }

        /// <summary>
        /// Same as ProcessNameOnly with the account number in the first column, which shifts name,
        /// debit and credit one column right.
        /// </summary>
        static EditableLedger ProcessNoAndName(Excel.Worksheet sheet, int row, int startColumn)
        {
            Excel.Range cell = null;
            string no = null;
            string name = null;
            decimal debit = 0;
            decimal credit = 0;
            try
            {
                cell = sheet.Cells[row, startColumn] as Excel.Range;
                if (cell.Value2 != null)
                {
                    no = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 1] as Excel.Range;
                if (cell.Value2 != null)
                {
                    name = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 2] as Excel.Range;
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out debit);
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 3] as Excel.Range;
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out credit);
                }
                Utils.ReleaseRange(ref cell);
                return new EditableLedger()
                {
                    DisplayAccountNo = no,
                    AccountName = name,
                    Balance = Math.Round(debit - credit, 2)
                };
            }
            catch
            {
                return null;
            }
            finally
            {
                Utils.ReleaseRange(ref cell);
            }
        }

        /// <summary>
        /// Five-column layout: classification, number, name, debit and credit. The first cell goes
        /// through AttributesFromUserString, and only the classification part of its result is
        /// kept.
        /// </summary>
        static EditableLedger ProcessClassNoAndName(Excel.Worksheet sheet, int row, int startColumn)
        {
            Excel.Range cell = null;
            string classification = null;
            string no = null;
            string name = null;
            decimal debit = 0;
            decimal credit = 0;
            try
            {
                cell = sheet.Cells[row, startColumn] as Excel.Range;
                if (cell.Value2 != null)
                {
                    var attributes = AttributesFromUserString(cell.Value2.ToString().Trim());
                    classification = attributes.classification;
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 1] as Excel.Range;
                if (cell.Value2 != null)
                {
                    no = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 2] as Excel.Range;
                if (cell.Value2 != null)
                {
                    name = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 3] as Excel.Range;
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out debit);
                }

                Utils.ReleaseRange(ref cell);
                cell = sheet.Cells[row, startColumn + 4] as Excel.Range;
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out credit);
                }

                Utils.ReleaseRange(ref cell);
                return new EditableLedger()
                {
                    ClassificationId = classification,
                    DisplayAccountNo = no,
                    AccountName = name,
                    Balance = Math.Round(debit - credit, 2)
                };
            }
            catch
            {
                return null;
            }
            finally
            {
                Utils.ReleaseRange(ref cell);
            }
        }

        /// <summary>
        /// MAS layout at fixed columns regardless of the selection: D is the account number, E the
        /// name, L the debit and O the credit.
        /// </summary>
        static EditableLedger ProcessMASRow(Excel.Worksheet sheet, int row)
        {
            Excel.Range cell = null;
            string no = null;
            string name = null;
            decimal debit = 0;
            decimal credit = 0;
            try
            {
                cell = (Excel.Range)sheet.Cells[row, 4];
                // A cell reading 'Code' is treated as blank, so the header row has no account
                // number and masMode drops it.
                if (cell.Value2 != null && cell.Value2.ToString() != "Code")
                {
                    no = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = (Excel.Range)sheet.Cells[row, 5];
                if (cell.Value2 != null)
                {
                    name = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = (Excel.Range)sheet.Cells[row, 12];
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out debit);
                }

                Utils.ReleaseRange(ref cell);
                cell = (Excel.Range)sheet.Cells[row, 15];
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out credit);
                }

                Utils.ReleaseRange(ref cell);
                return new EditableLedger()
                {
                    DisplayAccountNo = no,
                    AccountName = name,
                    Balance = Math.Round(debit - credit, 2)
                };
            }
            catch
            {
                return null;
            }
            finally
            {
                Utils.ReleaseRange(ref cell);
            }
        }

        /// <summary>
        /// APS layout at fixed columns: D is the account number, G the name and P a single balance.
        /// No debit and credit subtraction is done.
        /// </summary>
        static EditableLedger ProcessAPSRow(Excel.Worksheet sheet, int row)
        {
            Excel.Range cell = null;
            string no = null;
            string name = null;
            decimal balance = 0;
            // Row 1 is skipped before any cell is read.
            if (row == 1) { return null; }
            try
            {
                cell = (Excel.Range)sheet.Cells[row, 4];
                if (cell.Value2 != null)
                {
                    no = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = (Excel.Range)sheet.Cells[row, 7];
                if (cell.Value2 != null)
                {
                    name = cell.Value2.ToString().Trim();
                }

                Utils.ReleaseRange(ref cell);
                cell = (Excel.Range)sheet.Cells[row, 16];
                if (cell.Value2 != null)
                {
                    decimal.TryParse(cell.Value2.ToString(), out balance);
                }
                Utils.ReleaseRange(ref cell);
                return new EditableLedger()
                {
                    DisplayAccountNo = no,
                    AccountName = name,
                    Balance = Math.Round(balance, 2)
                };
            }
            catch
            {
                return null;
            }
            finally
            {
                Utils.ReleaseRange(ref cell);
            }
        }

    }
}
