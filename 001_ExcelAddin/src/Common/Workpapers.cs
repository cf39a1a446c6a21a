/*
 * Refreshes the Index worksheet of a Melrivex workpaper with trial balance lines from the Melrivex
 * database. LoadData runs LoadDataBase, which checks the workbook type and opens the connection.
 * It then calls Initialise to store the sheet and column positions in static fields used by every
 * later step. After saving the existing notes, flags and expanded state, it removes the old data
 * rows and inserts and formats fresh ones. It writes the values, restores the saved notes by sort
 * id, re-sorts, and hides rows under collapsed headers. UpdateDataSet and UpdateEntity fill the
 * workbook's top named ranges from a chosen dataset.
 */
namespace ExcelAddin.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Security.AccessControl;
    using System.Text;
    using System.Windows.Forms;

    using Melrivex.Common;

    using Excel = Microsoft.Office.Interop.Excel;

    /// <summary>
    /// Interface for handling all workpaper level activities
    /// </summary>
    public class Workpapers
    {
        /// <summary>
        /// Does the passed Workbook have the correct format to be a Melrivex workpaper
        /// </summary>
        /// <param name="workbook">the excel workbook</param>
        /// <returns>boolean indicating if correct format for importing balances </returns>
        public static bool IsUsable(Excel.Workbook workbook)
        {
            // LoadDataBase refuses any workbook for which this returns false.
            return Utils.GetWorkbookType(workbook) == WorkbookType.MelrivexWorkpaper;
        }

        /// <summary>
        /// Gets or sets Excel references for active sheet acting as the trial balance
        /// </summary>
        public static Excel.Worksheet Sheet { get; set; }

        public static EntityType GetEntityType(Excel.Workbook workbook)
        {
            // The entity type is matched by the workpaper name held in the Cl_EntityType range,
            // which UpdateEntity writes. When nothing matches, an empty EntityType is returned
            // rather than null, so callers can use it without a check.
            return new EntityTypeRepository().Find(new { WorkpaperName = Utils.GetNamedRangeValue<string>("Cl_EntityType", workbook, true) }).FirstOrDefault()
                   ?? new EntityType();
        }

        /// <summary>
        /// Gets or sets sort id column number for worksheet
        /// </summary>
        private static int ColSortId { get; set; }
     
        /// <summary>
        /// Gets or sets sort order column number for worksheet
        /// </summary>
        private static int ColSortOrder { get; set; }

        /// <summary>
        /// Gets or sets level column number for worksheet
        /// </summary>
        private static int ColLevel { get; set; }

        /// <summary>
        /// Gets or sets links column number for worksheet
        /// </summary>
        private static int ColLinks { get; set; }

        /// <summary>
        /// Gets or sets comparatives column number for worksheet in spreadsheet
        /// </summary>
        private static int ColComparatives { get; set; }

        /// <summary>
        /// Gets or sets variance column number for worksheet in spreadsheet
        /// </summary>
        private static int ColVariance { get; set; }

        /// <summary>
        /// Gets or sets expanded column number for worksheet in spreadsheet
        /// </summary>
        private static int? ColExpanded { get; set; }

        /// <summary>
        /// Gets or sets comments column number for worksheet
        /// </summary>
        private static int ColNotes { get; set; }

        /// <summary>
        /// Gets or sets flag column number for worksheet
        /// </summary>
        private static int? ColFlag { get; set; }

        /// <summary>
        /// Gets columns of each IMPORTANT column
        /// </summary>
        private static List<ColumnInfo> Columns { get; set; }

        /// <summary>
        /// Initialising variables (setting class variables)
        /// </summary>
        /// <param name="workbook">the workbook object</param>
        /// <returns> returns boolean of result from reading and setting up the spreadsheet </returns>
        public bool Initialise(Excel.Workbook workbook)
        {
            // Get the workbook object as a range
            Sheet = workbook.Worksheets["Index"] as Excel.Worksheet;

            // The column map is kept because the collapse pass at the end of LoadDataBase reads
            // rows through Utils.ReadRow with the same map.
            Columns = Utils.GetColumnInfo(Sheet);

            // Set global variables for column indexes
            ColSortOrder = Utils.GetColumnInt(Columns, "SortOrder") ?? 0;
            ColLevel = Utils.GetColumnInt(Columns, "Level") ?? 0;
            ColLinks = Utils.GetColumnInt(Columns, "Links") ?? 0;
            ColComparatives = Utils.GetColumnInt(Columns, "Comparatives") ?? 0;
            ColVariance = Utils.GetColumnInt(Columns, "Variance") ?? 0;
            // Expanded and Flag stay null when their column is absent, while the other lookups
            // fall back to 0.
            ColExpanded = Utils.GetColumnInt(Columns, "Expanded");
            ColNotes = Utils.GetColumnInt(Columns, "Notes") ?? 0;
            ColFlag = Utils.GetColumnInt(Columns, "Flag");

            // Only these four columns are required; Notes, Variance, Expanded and Flag may be
            // missing. A missing required column has become 0 through the fallbacks above, which
            // this check turns into an exception.
            if (ColSortOrder == 0 || ColLevel == 0 || ColLinks == 0 || ColComparatives == 0)
            {
                throw new Exception("Columns incorrectly setup in Index to perform trial balance refresh");
            }

            // The method either returns true or throws; it has no false path.
            return true;
        }

        /// <summary>
        /// Cleanup pointers to Excel
        /// </summary>
        public void Decomission()
        {
            // Sheet is static and shared by all instances. LoadDataBase calls this in its finally
            // block, and Initialise looks the sheet up again before the next load.
            if (Sheet != null)
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(Sheet);
            }
        }

        /// <summary>
        /// Gets trial balance from the trial balance area on the Index sheet
        /// </summary>
        /// <param name="workbook">the workbook object</param>
        /// <returns>returns the trial balance reference as a Range object (excluding headers) </returns>
        public static Excel.Range GetTrialBalance(Excel.Workbook workbook)
        {
            Excel.Range result = null;
            Excel.Range data = null;
            Excel.Range headers = null;
            try
            {
                // The TrialBalance named range includes one row above and one row below the body.
                // Shrinking by two rows and moving down one keeps only the body. For example, rows
                // 5 to 20 (16 rows) become 14 rows, first at rows 5 to 18, then after the offset
                // rows 6 to 19.
                data = Utils.GetNamedRange("TrialBalance", workbook);
                headers = data.Resize[data.Rows.Count - 2, data.Columns.Count];
                result = headers.Offset[1, Type.Missing];
            }
            finally
            {
                // Only the intermediate ranges are released here. The caller owns the returned
                // range and must release it.
                Utils.ReleaseRange(ref data);
                Utils.ReleaseRange(ref headers);
            }
            return result;
        }

        /// <summary>
        /// Create a trial balance type workpaper for the entity
        /// </summary>
        /// <param name="workbook">the workbook object</param>
        public void CreateWorkpaper(Excel.Workbook workbook)
        {
            try
            {
                // Errors are reported rather than thrown, so the caller is not told whether the
                // settings were changed.
                ExcelSettingsUtils.EditExcelSettings(workbook, WorkbookType.MelrivexWorkpaper);
            }
            catch (Exception ex)
            {
                Utils.ReportError(ex);
            }
        }

        /// <summary>
        /// Update the description rows in the template with the info from the Entity that has been selected in the Autocheck client record
        /// </summary>
        /// <param name="entityId">the selected entity to link the workpaper to</param>
        /// <param name="workbook">the workbook object</param>
        private void UpdateEntity(int entityId, Excel.Workbook workbook)
        {
            Entity entity = null;

            try
            {
                entity = new EntityRepository().FindById(entityId);
                if (entity == null)
                {
                    // An unknown entity id leaves every range unchanged and raises no error.
                    return;
                }

                Utils.UpdateRange("Cl_Name", entity.Name, workbook);
                Utils.UpdateRange("Cl_Code", entity.ClientCode, workbook);
                Utils.UpdateRange("Cl_ABNTFN", entity.ABN, workbook);
                // GetEntityType later reads this range back to resolve the entity type for the
                // load.
                Utils.UpdateRange("Cl_EntityType", new EntityTypeRepository().FindById(entity.EntityTypeId).WorkpaperName, workbook);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update data in workpaper for Entity called " + (entity == null ? " null" : entity.Name), ex);
            }
        }

        /// <summary>
        /// Update the top rows and named ranges in the workpaper to match the dataset selected for export
        /// </summary>
        /// <param name="datasetId">the dataset to use for updating the workpaper</param>
        /// <param name="workbook">the workbook object</param>
        public void UpdateDataSet(int datasetId, Excel.Workbook workbook)
        {
            DataSet dataSet = null;
            try
            {
                // A dataset id of zero means nothing is selected, so the workbook is left
                // untouched.
                if (datasetId.IsNullOrZero())
                {
                    return;
                }

                dataSet = new DataSetsRepository().FindById(datasetId);
                if (dataSet == null)
                {
                    // This is thrown inside the try, so the catch below wraps it in a plain
                    // Exception that carries the dataset name.
                    throw new HandledException("Cannot update workpaper as Dataset does not exist in source file");
                }

                // The entity and period ranges are written before the source checks. A later throw
                // therefore leaves these already updated.
                UpdateEntity(dataSet.EntityId, workbook);
                Utils.UpdateRange("PeriodStartDate", dataSet.PeriodStartDate.SQLToDate(), workbook, true);
                Utils.UpdateRange("PeriodEndDate", dataSet.PeriodEndDate.SQLToDate(), workbook, true);

                // A dataset without a source stops here, and the software login and type ranges
                // keep their previous values.
                if (dataSet.SourceId.IsNullOrZero())
                {
                    return;
                }

                if (dataSet.Source == null)
                {
                    throw new Exception("No source attached to dataset, cannot load all details");
                }

                Utils.UpdateRange("Cl_SoftwareLogin", dataSet.Source.Username, workbook);
                Utils.UpdateRange("Cl_SoftwarePassword", dataSet.Source.Password, workbook);

                if (dataSet.Source.SourceType == null)
                {
                    // Login and password are already written when this throws, so the workbook
                    // ends up partly updated.
                    throw new Exception("No source type selected for dataset, cannot load all details");
                }

                Utils.UpdateRange("Cl_SoftwareType", dataSet.Source.SourceType.Name, workbook);
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to update data in workpaper for Dataset " + (dataSet == null ? " null" : dataSet.Name), ex);
            }
        }

        /// <summary>
        /// Load data from Melrivex database into the trial balance worksheet
        /// </summary>
        /// <param name="workbook">the workbook object</param>
        public void LoadData(Excel.Workbook workbook)
        {
            // The real work runs inside UIHelpers.RunLoader.
            UIHelpers.RunLoader(() => this.LoadDataBase(workbook));
        }

        private void LoadDataBase(Excel.Workbook workbook)
        {
            if (!IsUsable(workbook))
            {
                throw new Exception("The current Excel file is not a Melrivex Workpaper");
            }

            Excel.Range range = null;
            Excel.Range dataRange = null;
            Excel.Range deleteRange = null;
            var stateDescription = new StringBuilder();

            // Setup Melrivex data-connection
            Utils.SetMelrivexConnection(workbook);

            // The connection is closed again in the finally block at the end of LoadDataBase,
            // whether the load succeeds or fails.
            if (!Database.IsActive)
            {
                throw new System.Data.DataException("Unable to setup active connection to database");
            }

            // Read and setup the spreadsheet
            this.Initialise(workbook);
            stateDescription.AppendLine("Initialise index");

            // Initialise runs before this try, so a column setup error leaves without the report
            // made by the catch below. From here on, each stage adds a line to stateDescription,
            // so a failure report shows the last step reached.
            try
            {
                // Turn off for performance
                Utils.DisableExcel();

                var missing = Type.Missing;

                // Get data 
                WorkpaperSettings settings = new WorkpaperSettingsRepository(workbook).Read();
                ReportLineRepository reportLineRepo = new ReportLineRepository();
                DataSetsRepository dataSetsRepo = new DataSetsRepository();
                var reportColumns = new List<ReportColumn>();
                WorkpaperData workpaperData = null;
                object[,] displayLines = null;
                List<ReportLine> reportLinesList = null;

                stateDescription.Append("Extracting data from Melrivex");

                var entityType = GetEntityType(workbook);

                // With no dataset selected, this returns early. The finally block still re-enables
                // Excel, closes the connection and releases Sheet.
                if (settings.DataSetId == 0)
                {
                    return;
                }

                reportColumns.Add(new ReportColumn { DataSetId = settings.DataSetId, Type = "Data", SortOrder = 1 });

                // Each function yields one output column, in sheet order. The columns are:
                // reference, the line's 1-based position, level, format, "Add" plus the section
                // name, display name, and the current balance times the natural sign. Totalizer
                // lines get no balance. The lambdas capture reportLinesList, which is only
                // assigned before To2DArray evaluates them.
                var displayColumns = new List<Func<ReportLine, object>>
                    {
                        l => l.ExcelReference,
                        l => reportLinesList.IndexOf(l) + 1,
                        l => l.Level,
                        l => l.Format,
                        l => "Add" + (l.Type == LineType.Total ? l.TotalLine.LinkedHeader.SystemHeader.Section : l.SystemHeader.Section),
                        l => l.GetDisplayAccountName(entityType),
                        l => l.Type != LineType.Totalizer ? l.Balances[0] * l.AccountAttributes.natural : (decimal?)null
                    };

                // The comparative column is added only with a comparison dataset, and the variance
                // column only then and when ShowVariance is set. For example, balances 1000 and
                // 800 with natural -1 give -1000, -800 and a variance of -200.
                if (settings.CompareDataSetId != 0)
                {
                    reportColumns.Add(new ReportColumn { DataSetId = settings.CompareDataSetId, Type = "Data", SortOrder = 2 });

                    displayColumns.Add(l => l.Type != LineType.Totalizer ? l.Balances[1] * l.AccountAttributes.natural : (decimal?)null);

                    if (settings.ShowVariance)
                    {
                        displayColumns.Add(l => l.Type != LineType.Totalizer ? (l.Balances[0] - l.Balances[1]) * l.AccountAttributes.natural : (decimal?)null);
                    }
                }

                workpaperData = new WorkpaperData(reportColumns, entityType, true);
                // This assignment must come before To2DArray, because the position column calls
                // IndexOf on this list.
                reportLinesList = workpaperData.ReportLines.ToList();

                // The array has one row per report line and 7, 8 or 9 columns, depending on the
                // comparison and variance settings above.
                displayLines = reportLinesList.To2DArray(displayColumns.ToArray());

                stateDescription.AppendLine("Set Date headers");
                DataSet ds = dataSetsRepo.FindById(settings.DataSetId);
                // A dataset that cannot be found leaves the balance date header unchanged, and the
                // load continues.
                if (ds != null)
                {
                    Utils.UpdateRange("TB_BalanceDate", ds.DateTimeEndDate, workbook);
                }

                DataSet dsc = null;
                if (!settings.CompareDataSetId.IsNullOrZero())
                {
                    dsc = dataSetsRepo.FindById(settings.CompareDataSetId);
                }

                if (dsc != null)
                {
                    Utils.UpdateRange("TB_ComparativesDate", dsc.DateTimeEndDate, workbook);
                }

                // get the TB range

                stateDescription.AppendLine("Getting the Trial Balance Range");
                range = GetTrialBalance(workbook);

                //// read comments into array
                stateDescription.AppendLine("Read existing comments into array");

                // Saved notes are read before any rows are deleted. Only rows that can carry data
                // are kept, and ToList fixes them in one list for all the lookups below.
                IEnumerable<AccountData> commentList = Utils.ReadAll<AccountData>(workbook, "Index", "SortId");
                commentList = commentList.Where(c => c.CanHaveData).ToList();

                // Reorder
                stateDescription.AppendLine("Reorder to get headers at top of Trial Balance");
                // Rows hidden by an earlier collapse are made visible before sorting and deleting.
                range.EntireRow.Hidden = false;

                try
                {
                    if (range.Rows.Count > 1)
                    {
                        // Sorting by the Level column groups rows by level ascending. The rows to
                        // remove then form one block above the first row whose level is 100.
                        range.Sort(range.EntireRow.Columns[ColLevel], Excel.XlSortOrder.xlAscending, missing, missing, Excel.XlSortOrder.xlAscending, missing, Excel.XlSortOrder.xlAscending, Excel.XlYesNoGuess.xlNo, missing, missing, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin);
                    }
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    // Excel refuses to sort ranges with merged cells. The error text is matched on
                    // "Merge" to give the user a specific instruction instead.
                    if (ex.Message.Contains("Merge") || ex.Message.Contains("merge"))
                    {
                        throw new HandledException("Please remove any merged cells in the trial balance area of the Index worksheet, then try again.", ex);
                    }

                    throw;
                }

                // // delete all data in sheet except headers and Total Assets etc.
                stateDescription.AppendLine("Delete existing headers");
                Excel.Range sortOrderColumn = null;
                Excel.Range deleteBegin = null;
                Excel.Range currentData = null;

                try
                {
                    // get the range of delete region
                    // order of deletion required specifically to keep our data
                    try
                    {
                        // Columns[] on a range is relative to the range, so the absolute column is
                        // converted. With the body starting in column 2 and ColLevel 5, index 4
                        // picks sheet column 5.
                        sortOrderColumn = range.Columns[ColLevel - range.Column + 1] as Excel.Range;
                        deleteBegin = Utils.FindRange("100", sortOrderColumn);

                        // Deletes from the first body row down to just above the first level-100
                        // row, keeping that row and everything below it. For example, with the
                        // body at rows 6 to 19 and the first 100 at row 12, rows 6 to 11 go. A 100
                        // in the first body row deletes nothing.
                        if (deleteBegin != null && range.Row < deleteBegin.Row && deleteBegin.Row <= range.Row + range.Rows.Count - 1)
                        {
                            deleteRange = Sheet.Range[$"{range.Row}:{deleteBegin.Row - 1}"];
                            deleteRange.EntireRow.Delete(missing);
                        }

                        // Without a level-100 row in the body, all body rows except the last are
                        // deleted, and only when there are more than 3. For example, rows 6 to 19
                        // lose rows 6 to 18.
                        if (deleteBegin == null || deleteBegin.Row > range.Row + range.Rows.Count - 1)
                        {
                            if (range.Rows.Count > 3)
                            {
                                deleteRange = Sheet.Range[$"{range.Row}:{range.Row + range.Rows.Count - 2}"];
                                deleteRange.EntireRow.Delete(missing);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message includes the address that was being deleted, or "null" if
                        // the failure came before a delete range was built.
                        throw new Exception("Failed to delete existing accounts, delete range is " + (deleteRange == null ? "null" : deleteRange.get_Address(missing, missing, Excel.XlReferenceStyle.xlA1, missing, missing)) + ", " + ex.Message);
                    }
                }
                finally
                {
                    Utils.ReleaseRange(ref deleteRange);
                    Utils.ReleaseRange(ref sortOrderColumn);
                    Utils.ReleaseRange(ref deleteBegin);
                }

                //// insert required number of fresh rows, copy formatting from model rows
                stateDescription.AppendLine("Insert accounts");
                // Inserts one blank row per display line at the first body row, pushing any kept
                // rows down. For example, 50 lines with the body starting at row 6 insert rows 6
                // to 55.
                dataRange = Sheet.Range[$"{range.Row}:{range.Row + displayLines.GetLength(0) - 1}"];
                dataRange.Insert();
                Utils.ReleaseRange(ref dataRange);

                stateDescription.AppendLine("Copy formatting");
                // Row 4 is the model row. With xlPasteAll, its contents and formatting are pasted
                // over every new row.
                Sheet.Range["4:4"].EntireRow.Copy();

                // The named range is read again because the inserted rows changed its extent.
                range = GetTrialBalance(workbook);

                dataRange = Sheet.Range[$"{range.Row}:{range.Row + displayLines.GetLength(0) - 1}"];
                dataRange.Rows.EntireRow.PasteSpecial(Excel.XlPasteType.xlPasteAll, Excel.XlPasteSpecialOperation.xlPasteSpecialOperationNone, missing, missing);

                dataRange.Rows.EntireRow.Hidden = false;
                Utils.ReleaseRange(ref dataRange);
                Utils.ReleaseRange(ref range);

                //// inserts fresh data delaring a range that is exactly the right size for the data
                stateDescription.AppendLine("Insert Trial Balance data");

                range = GetTrialBalance(workbook);
                // Values are written from one column right of the body's first column, sized
                // exactly to displayLines, in a single Value2 assignment. For example, 50 lines of
                // 7 columns with the body at B6 fill C6:I55.
                dataRange = range.Resize[1, 1].Offset[0, 1].Resize[displayLines.GetLength(0), displayLines.GetLength(1)];
                dataRange.Value2 = displayLines;

                //// insert comments into comment row (ACCTROW)

                stateDescription.AppendLine("Copy comments");
                // With no saved notes, the notes, flag and expanded columns are left as pasted
                // from the model row.
                if (commentList != null && commentList.Any())
                {
                    List<string> notesList = new List<string>();
                    List<string> flagList = new List<string>();
                    List<bool> expandedList = new List<bool>();

                    foreach (ReportLine line in reportLinesList)
                    {
                        // Total lines are keyed "Total" plus their linked header id, so a total
                        // for header 42 looks up "Total42". Other lines use their own id.
                        string sortId = line.Type == LineType.Total ? "Total" + line.TotalLine.LinkedHeader.Id : line.Id.ToString();
                        string notes = string.Empty;
                        string flag = string.Empty;
                        bool expanded = true;

                        // If several saved rows share a sort id, the first one wins.
                        AccountData comment = commentList.FirstOrDefault(c => c.SortId == sortId && c.CanHaveData);
                        if (comment != null)
                        {
                            notes = comment.Notes;
                            flag = comment.Flag;

                            // Only an explicit false collapses a line. A missing value, or a line
                            // with no saved row, counts as expanded.
                            expanded = comment.Expanded == null || comment.Expanded.HasValue && comment.Expanded.Value;
                        }

                        notesList.Add(notes);
                        flagList.Add(flag);
                        expandedList.Add(expanded);
                    }

                    // The three lists follow reportLinesList, the same order as the rows of
                    // displayLines, so writing from range.Row lines them up with the new data.
                    this.PasteList(Sheet, range.Row, ColNotes, notesList, "notes");
                    this.PasteList(Sheet, range.Row, ColFlag, flagList, "flag");
                    this.PasteList(Sheet, range.Row, ColExpanded, expandedList, "expanded/collapsed");
                }

                //// format, indent, add lines (position 0 = column A) and set Sort Order
                stateDescription.AppendLine("Format, indent, and update Sort Order");
                // Formatting covers only the block just written, from its first to its last row.
                new Formatting(2, true).FormatWorkpaperSheet(workbook, "Index", dataRange.Row, dataRange.Rows.Count + dataRange.Row - 1);

                ////  hide / display certain columns based on user choice
                Excel.Range columnToHide = null;

                stateDescription.AppendLine("Hide or Show Comparatives");
                try
                {
                    columnToHide = Sheet.Columns[ColComparatives] as Excel.Range;
                    if (columnToHide != null)
                    {
                        // The comparatives column is hidden whenever no comparison dataset is
                        // selected.
                        columnToHide.EntireColumn.Hidden = settings.CompareDataSetId == 0;
                    }
                }
                finally
                {
                    if (columnToHide != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(columnToHide);
                        columnToHide = null;
                    }
                }

                stateDescription.AppendLine("Hide or Show Variance");
                try
                {
                    // The variance column is optional. When it is absent, its visibility is left
                    // untouched.
                    if (!ColVariance.IsNullOrZero())
                    {
                        columnToHide = Sheet.Columns[ColVariance] as Excel.Range;
                        if (columnToHide != null)
                        {
                            columnToHide.EntireColumn.Hidden = !settings.ShowVariance;
                        }
                    }
                }
                finally
                {
                    if (columnToHide != null)
                    {
                        System.Runtime.InteropServices.Marshal.ReleaseComObject(columnToHide);
                    }
                }

                // Recalculates before the final sort, so any sort key columns that hold formulas
                // reflect the new rows.
                AddinModule.CurrentInstance.ExcelApp.Calculate();

                stateDescription.AppendLine("Reorder to final state");
                try
                {
                    // The final sort by SortOrder, then Level, interleaves the kept rows with the
                    // newly inserted ones.
                    range.Sort(range.EntireRow.Columns[ColSortOrder], Excel.XlSortOrder.xlAscending, range.EntireRow.Columns[ColLevel], missing, Excel.XlSortOrder.xlAscending, missing, Excel.XlSortOrder.xlAscending, Excel.XlYesNoGuess.xlNo, missing, missing, Excel.XlSortOrientation.xlSortColumns, Excel.XlSortMethod.xlPinYin);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    if (ex.Message.Contains("Merge") || ex.Message.Contains("merge"))
                    {
                        throw new HandledException("Please remove any merged cells in the trial balance area of the Index worksheet, then try again.", ex);
                    }

                    throw;
                }

                //// Hides or shows the rows beneath collapsed headers (Expanded column)
                stateDescription.AppendLine("Show and Hide Workpapers");
                // The collapse pass runs only when the Index sheet has an Expanded column.
                if (!Utils.GetColumnInt(Columns, "Expanded").IsNullOrZero())
                {
                    var depth = false;
                    var sortId = string.Empty;

                    for (var i = range.Row; i < range.Row + range.Rows.Count - 1; i++)
                    {
                        Excel.Range dataRange2 = null;

                        try
                        {
                            var account = Utils.ReadRow<AccountData>(Sheet, i, Columns);

                            // A row with a level other than 100, a sort id and Expanded explicitly
                            // false opens a collapsed block and remembers its SortId. The
                            // level-100 rows that follow with the same SortId are hidden. For
                            // example, after header "7" is collapsed, level-100 rows with SortId
                            // "7" are hidden, and one with "8" ends the block.
                            if (account.Level == "100" & depth && !string.IsNullOrEmpty(sortId) && account.SortId == sortId)
                            {
                                dataRange2 = Sheet.Cells[i, 1] as Excel.Range;
                                dataRange2.EntireRow.Hidden = true;
                                
                            }
                            else if (account.Level != "100")
                            {
                                depth = false;
                                // Any row with a level other than 100 closes the previous block
                                // before deciding whether it opens a new one.
                                sortId = string.Empty;

                                if (!string.IsNullOrEmpty(account.SortId) && account.Expanded.HasValue && !account.Expanded.Value)
                                {
                                    depth = true;
                                    sortId = account.SortId;
                                }
                            }
                            else
                            {
                                // A level-100 row that does not match the open block ends it, so
                                // later matching rows stay visible.
                                depth = false;
                            }
                        }
                        catch
                        {
                            // Quietly dismiss errors
                        }
                        finally
                        {
                            Utils.ReleaseRange(ref dataRange2);
                        }
                    }
                }

                stateDescription.AppendLine("Finished");
            }
            catch (Exception ex)
            {
                // The report carries the full error and the list of steps reached. The caller
                // receives a HandledException with only the original message.
                Central.ReportError(
                    new Exception("Failed to load data into workpaper. " + ex.Message + Environment.NewLine + stateDescription, ex),
                    new[] { "Workpapers" });

                throw new HandledException(ex.Message);
            }
            finally
            {
                // This runs after success, an early return or a failure, so Excel is always
                // re-enabled and the connection closed.
                Utils.EnableExcel();
                Database.CloseOpenConnection();
                this.Decomission();
                Utils.ReleaseRange(ref range);
                Utils.ReleaseRange(ref dataRange);
                Utils.ReleaseRange(ref deleteRange);
            }
        }

        /// <summary>
        /// Writes a list as one column, downward from (row, col), in a single Value2 assignment. It
        /// returns without writing when the column is absent (null or zero) or the list is empty.
        /// For example, three notes at row 6, column 10 fill J6:J8.
        /// </summary>
        private void PasteList<T>(Excel.Worksheet sheet, int row, int? col, IEnumerable<T> list, string listName)
        {
            Excel.Range cell = null;
            Excel.Range range = null;

            try
            {
                if (col.IsNullOrZero() || list.IsEmpty())
                {
                    return;
                }

                cell = sheet.Cells[row, col.Value] as Excel.Range;
                range = cell.Resize[list.Count(), 1];
                // Mapping each item to itself gives an n-by-1 array that matches the shape of the
                // resized range.
                range.Value2 = (object[,])list.To2DArray(c => c);
            }
            catch (Exception ex)
            {
                // Failures are reported and then rethrown with the list's name, so LoadDataBase's
                // catch reports the load as failed.
                var handledException = new Exception("Unable to copy " + listName + " data after the refresh. We recommend reverting to your saved copy.", ex);
                Utils.ReportError(handledException);
                throw handledException;
            }
            finally
            {
                Utils.ReleaseRange(ref cell);
                Utils.ReleaseRange(ref range);
            }
        }
    }
}
