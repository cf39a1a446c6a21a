/*
 * Models one column of a report template, and loads and saves a template's columns. A column is a
 * Data column when Type is "Data" and a Calculation column otherwise. Setting CalculationType,
 * DataSet or Division cascades into PeriodText, SignText, HeaderText and the stored id fields,
 * raising change notifications as it goes. The repository attaches caller-supplied divisions on
 * read and rewrites a template's column set by deleting, inserting and updating rows.
 * GetDataSetIds resolves a column's data set to the ids it covers.
 */
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using Dapper;
using System.Linq;

namespace Melrivex.Common
{
    [Table("ReportColumns")]
    public class ReportColumn : TableBase, ISortTableBase
    {
        public int Id { get; set; }
        public int SortOrder { get; set; }
        public int ReportTemplateId { get; set; }
        public int? DataSetId { get; set; }
        public int? DivisionId { get; set; }

        /// <summary>
        /// Any value other than "Data", null included, makes IsCalculation true.
        /// </summary>
        public string Type { get; set; }

        private string _CalculationType;
        public string CalculationType
        {
            get
            {
                return _CalculationType;
            }
            set
            {
                // Runs only on a real change. The three known types set the texts: "% Variance"
                // gives PeriodText "Variance" and SignText "%", and "% of Sales" clears
                // PeriodText. Any other value, null included, leaves both texts as they were.
                if (_CalculationType != value)
                {
                    _CalculationType = value;
                    if (value == "Variance")
                    {
                        PeriodText = "Variance";
                        SignText = "$";
                    }
                    if (value == "% Variance")
                    {
                        PeriodText = "Variance";
                        SignText = "%";
                    }
                    if (value == "% of Sales")
                    {
                        PeriodText = null;
                        SignText = "% of Sales";
                    }
                    OnPropertyChanged(nameof(CalculationType));
                }
            }
        }
        private string _HeaderText;
        public string HeaderText
        {
            get
            {
                return _HeaderText;
            }
            set
            {
                if (_HeaderText != value)
                {
                    _HeaderText = value;
                    OnPropertyChanged(nameof(HeaderText));
                }
            }
        }

        private string _PeriodText;
        public string PeriodText
        {
            get
            {
                return _PeriodText;
            }
            set
            {
                if (_PeriodText != value)
                {
                    _PeriodText = value;
                    OnPropertyChanged(nameof(PeriodText));
                }
            }
        }

        private string _SignText;
        public string SignText
        {
            get
            {
                return _SignText;
            }
            set
            {
                if (_SignText != value)
                {
                    _SignText = value;
                    OnPropertyChanged(nameof(SignText));
                }
            }
        }

        private ConsolidationMode _ConsolidationMode;
        public ConsolidationMode ConsolidationMode
        {
            get
            {
                return _ConsolidationMode;
            }
            set
            {
                _ConsolidationMode = value;
                OnPropertyChanged(nameof(ConsolidationMode));
            }
        }


        /// <summary>
        /// A view of Type that is true exactly when Type is "Data". IsCalculation is its
        /// complement, so both notifications fire on any change.
        /// </summary>
        [Editable(false)]
        public bool IsData
        {
            get
            {
                return Type == "Data";
            }
            set
            {
                // True makes the column Data and resets SignText to "$". False switches Type to
                // "Calculation" and leaves PeriodText and SignText untouched.
                if (value)
                {
                    Type = "Data";
                    OnPropertyChanged(nameof(IsData));
                    OnPropertyChanged(nameof(IsCalculation));

                    if (Type == "Data")
                    {
                        SignText = "$";
                    }

                    if (Type == "Calculation")
                    {
                        PeriodText = string.Empty;
                    }
                }
                else
                {
                    Type = "Calculation";
                    OnPropertyChanged(nameof(IsData));
                    OnPropertyChanged(nameof(IsCalculation));
                }


            }
        }
        [Editable(false)]
        public bool IsCalculation
        {
            get
            {
                return Type != "Data";
            }
            set
            {
                // True makes the column a Calculation and clears PeriodText to an empty string.
                // False has no effect, so Type can only go back to "Data" through IsData.
                if (value)
                {
                    Type = "Calculation";
                    OnPropertyChanged(nameof(IsData));
                    OnPropertyChanged(nameof(IsCalculation));

                    if (Type == "Data")
                    {
                        SignText = "$";
                    }

                    if (Type == "Calculation")
                    {
                        PeriodText = string.Empty;
                    }
                }
            }
        }

        /// <summary>
        /// Never null on read: if nothing or null was assigned, the getter creates and keeps an
        /// empty DataSet.
        /// </summary>
        private DataSet _DataSet;
        [Editable(false)]
        public DataSet DataSet
        {
            get
            {
                if (_DataSet == null)
                {
                    _DataSet = new DataSet();
                }
                return _DataSet;
            }
            set
            {
                if (_DataSet != value)
                {
                    _DataSet = value;
                    // The new set is already in _DataSet, so reading DataSet here sees it.
                    // PeriodText is recomputed only when the id differs from DataSetId, so
                    // reattaching the set a column already points at keeps its text. An end of 30
                    // June with a start outside June yields the bare year. Any other end yields
                    // the invariant month abbreviation, a space and the year, such as "Mar" then
                    // the year.
                    if (value != null && DataSetId != value.Id)
                    {
                        DateTime periodEnd = DateConv.SQLToDate(DataSet.PeriodEndDate);
                        DateTime periodStart = DateConv.SQLToDate(DataSet.PeriodStartDate);
                        if ((periodEnd.Month == 6 && periodEnd.Day == 30) && periodStart.Month != 6)
                        {
                            PeriodText = periodEnd.Year.ToString();
                        }
                        else
                        {
                            PeriodText = periodEnd.ToString("MMM", CultureInfo.InvariantCulture) + " " + periodEnd.Year.ToString();
                        }
                    }
                    // A null set or one with Id 0 counts as no data set: the text is cleared and
                    // DataSetId becomes null, which ValidateDataSetId rejects for Data columns.
                    if (value == null || value.Id == 0)
                    {
                        PeriodText = string.Empty;
                        DataSetId = null;
                    }
                    else
                    {
                        DataSetId = value.Id;
                    }
                    OnPropertyChanged(nameof(DataSet));
                }
            }
        }

        private Division _Division;
        [Editable(false)]
        public Division Division
        {
            get
            {
                return _Division;
            }
            set
            {
                // Id 0 clears DivisionId and keeps the current HeaderText. Any other id is stored,
                // and the division's Name replaces HeaderText.
                if (_Division != value)
                {
                    _Division = value;
                    if (value.Id == 0)
                    {
                        DivisionId = null;
                    }
                    else
                    {
                        DivisionId = value.Id;
                        HeaderText = this.Division.Name;
                    }
                    OnPropertyChanged(nameof(Division));
                }
            }
        }

        [Editable(false)]
        public bool IsIncluded { get; set; }

        [Editable(false)]
        public IEnumerable<ReportColumn> SubColumns { get; set; }

        [Editable (false)]
        public ObservableCollection<int> Periods { get; set; }

        public override bool IsValid()
        {
            if (ValidateDataSetId() != string.Empty) { return false; }
            return true;
        }

        /// <summary>
        /// Gives per-property error text: DataSetId and DataSet share the data set check, and any
        /// other name returns empty. Each lookup also raises a notification for IsValid so bindings
        /// re-read overall validity.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "DataSetId":
                        result = ValidateDataSetId();
                        break;
                    case "DataSet":
                        result = ValidateDataSetId();
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                OnPropertyChanged(nameof(IsValid));
                return result;
            }
        }

        /// <summary>
        /// Calculation columns always pass. Data columns need a DataSetId that is neither null nor
        /// 0.
        /// </summary>
        private string ValidateDataSetId()
        {
            if (IsData)
            {
                if (this.DataSetId == null || this.DataSetId == 0) { return "Column must contain a dataset"; }
            }
            return string.Empty;
        }

        /// <summary>
        /// Rejects a calculation type on a Data column, and any type outside the three known names.
        /// Initializer order matters: CalculationType is set last, so its cascade overrides
        /// SignText "$". Create(5, false, "% Variance") yields a Calculation column with PeriodText
        /// "Variance" and SignText "%". Create(5) yields a Data column with SignText "$" and no
        /// calculation type.
        /// </summary>
        public static ReportColumn Create(int reportTemplateId, bool isData = true, string calculationType = null)
        {
            if (calculationType != null && isData && calculationType != null) { throw new ArgumentException("Cannot specify a calculation type for a Data column"); }
            if (calculationType != null && !new[] { "Variance", "% Variance", "% of Sales" }.Contains(calculationType)) { throw new ArgumentException("Not a valid Calculation Type"); }
            return new ReportColumn
            {
                ReportTemplateId = reportTemplateId,
                IsData = isData,
                SignText = "$",
                CalculationType = calculationType,
            };
        }
    }

    public sealed class ReportColumnRepository : SortRepository<ReportColumn>
    {
        public ReportColumnRepository() : base("ReportColumns") { }

        /// <summary>
        /// Loads the template's columns and attaches to each the division from the caller's list
        /// whose Id equals its DivisionId, so divisions are not read from the database here.
        /// </summary>
        public IEnumerable<ReportColumn> ReadTemplateColumns(int TemplateId, IEnumerable<Division> divisions, bool keepCon = false)
        {
            new ReportColumnsDataRepository().ReadAll();
            var reportColumns = Find(new { ReportTemplateId = TemplateId });

            foreach (var column in reportColumns)
            {
                column.Division = divisions.Where(d => d.Id == column.DivisionId).FirstOrDefault();
            }

            return reportColumns;
        }

        /// <summary>
        /// A null or empty list returns at once, so it never deletes a template's existing columns.
        /// Sort order follows list position from 1, so the third column gets SortOrder 3, and every
        /// column is stamped with the template id.
        /// </summary>
        public void BulkUpdateTemplate(IEnumerable<ReportColumn> newList, int reportTemplateId, bool keepCon = false)
        {
            if (newList == null || newList.Count() < 1) { return; }

            foreach (var column in newList)
            {
                column.SortOrder = newList.ToList().IndexOf(column) + 1;
                column.ReportTemplateId = reportTemplateId;
            }

            var oldList = Find(new { ReportTemplateId = reportTemplateId });
            // Stored rows whose ids are absent from the new list are deleted in one transaction,
            // committed before any insert.
            var toDelete = oldList.Where(c => !newList.Select(n => n.Id).Contains(c.Id));

            var trans = new ManagedTransaction();
            foreach (var x in toDelete)
            {
                trans.AddCommand($"DELETE FROM ReportColumns WHERE Id = {x.Id}");
            }
            trans.Commit(true);

            // New columns, whose Id matches no stored row (such as 0), are inserted one by one.
            // The whole list is then written back through BulkUpdate so sort orders and edits
            // reach the stored rows.
            var toInsert = newList.Where(c => !oldList.Select(n => n.Id).Contains(c.Id));
            foreach (var x in toInsert)
            {
                this.Save(x, true);
            }

            foreach (var item in newList)
            {
                BulkUpdate(newList, keepCon);
            }
        }

        /// <summary>
        /// Reads the source template's columns, restamps them with the target template id and
        /// bulk-inserts them as new rows. Rows already under the target are not removed first.
        /// </summary>
        public void DuplicateTemplateRecords(int CopyId, int PasteId, bool keepCon = false)
        {
            var colums = Find(new { ReportTemplateId = CopyId }, true);
            colums.ForEach(c => c.ReportTemplateId = PasteId);
            BulkCopyInsert(colums, keepCon);
        }
    }



    public static class ReportColumnExtensions
    {
        /// <summary>
        /// Returns null when the column has no data set id (null or 0) or the data set is not
        /// found. Assigning the fetched set to column.DataSet leaves PeriodText alone because the
        /// ids already match. A group data set expands to its child data set ids; any other gives a
        /// one-element list.
        /// </summary>
        public static IEnumerable<int> GetDataSetIds(this ReportColumn column)
        {
            if (column.DataSetId != null && column.DataSetId != 0)
            {
                var repo = new DataSetsRepository();

                var dataSet = repo.FindById((int)column.DataSetId);
                if (dataSet == null) { return null; }
                column.DataSet = dataSet;

                if (column.DataSet.IsGroupDataSet)
                {
                    return repo.GetChildDataSets(column.DataSet).Select(d => d.Id).ToList();
                }
                else
                {
                    return new List<int> { (int)column.DataSetId };
                }
            }
            else
            {
                return null;
            }
        }
    }
}
