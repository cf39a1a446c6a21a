/*
 * Journal is an editable accounting journal that belongs to one dataset and owns a set of balanced
 * ledger lines, and JournalRepository saves and loads it. The journal's own fields are validated
 * one rule at a time, either all at once through IsValid or per property through the string
 * indexer. A journal is linked to its dataset by id, and also in memory so that its date can be
 * checked against the dataset's start and end dates. Saving a journal writes its own row first.
 * When HasCurrentLedgers is set, the repository then replaces the stored lines with OwnedLedgers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using static Melrivex.Common.Extensions;

namespace Melrivex.Common
{
    public class Journal : EditableTableBase<Journal>, Common.Interfaces.ISortTableBase
    {
        public Journal()
        {

        }
        /// <summary>
        /// Builds a journal for a dataset, dated at the dataset's end date so it passes the date
        /// range check. HasCurrentLedgers is true from the start, so a first save also writes its
        /// lines even if none are attached. When assignDefaultNumber is set, the number is "JN"
        /// plus one more than the highest number among the dataset's existing journals. For
        /// example, existing "JN3" and "JN7" give max(4, 8) = 8, so the new number is "JN8". A
        /// dataset with no journals gets "JN1".
        /// </summary>
        public Journal(DataSet dataSet, bool assignDefaultNumber = false)
        {
            this.DataSetsId = dataSet.Id;
            this.DataSet = dataSet;
            this.Date = dataSet.DateTimeEndDate;
            this.HasCurrentLedgers = true;
            this.IsExportable = true;

            if (assignDefaultNumber)
            {
                var journals = new JournalRepository().Find(new { DataSetsId = dataSet.Id });
                this.JournalNo = "JN" + (journals.IsEmpty() ? "1" : journals.Max(j => GetInteger(j.JournalNo) + 1).ToString());
            }
        }

        /// <summary>
        /// Returns the first run of digits in the journal number as an integer, so "JN12" gives 12
        /// and "A2B5" gives 2. A null or empty number, or one with no digits, gives 0.
        /// </summary>
        private int GetInteger(string journalNo)
        {
            if (!string.IsNullOrEmpty(journalNo))
            {
                var value = Regex.Match(journalNo, @"\d+");
                if (!string.IsNullOrEmpty(value.Value))
                {
                    return int.Parse(value.Value);
                }
            }

            return 0;
        }
        private int _SortOrder = 0;
        public int Id { get; set; }

        public int SortOrder
        {
            get { return _SortOrder; }
            set
            {
                // Notifies only on a real change, as most setters here do. SubPeriod and
                // JournalType are the exceptions and raise their event on every assignment.
                if(_SortOrder != value)
                {
                    _SortOrder = value;
                    OnPropertyChanged("SortOrder");
                }
            }
        }
        public int DataSetsId { get; set; }
        
        private string _JournalNo;
        public string JournalNo
        {
            get { return _JournalNo; }
            set
            {
                if(_JournalNo != value)
                {
                    _JournalNo = value;
                    OnPropertyChanged("JournalNo");
                }
            }
        }

        private DateTime? _Date;
        public DateTime? Date
        {
            get { return _Date; }
            set
            {
                if (_Date != value)
                {
                    _Date = value;
                    OnPropertyChanged("Date");
                }
            }
        }
        
        private int _SubPeriod;
        public int SubPeriod
        {
            get { return _SubPeriod; }
            set
            {
                _SubPeriod = value;
                OnPropertyChanged("SubPeriod");
            }
        }

        private string _Memo;
        public string Memo
        {
            get { return _Memo; }
            set
            {
                if(_Memo != value)
                {
                    _Memo = value;
                    OnPropertyChanged("Memo");
                }
            }
        }

        private bool _IsExportable;
        public bool IsExportable
        {
            get { return _IsExportable; }
            set
            {
                if (_IsExportable != value)
                {
                    _IsExportable = value;
                    OnPropertyChanged("IsExportable");
                }
            }
        }

        private bool _IsExported = false;
        public bool IsExported
        {
            get { return _IsExported; }
            set
            {
                // Marking a journal exported also forces it exportable. The backing field is
                // written directly, so IsExportable's own change check is skipped, and both
                // notifications fire either way.
                if (_IsExported != value)
                {
                    _IsExported = value;
                    if (value) { _IsExportable = value; }
                    OnPropertyChanged("IsExported");
                    OnPropertyChanged("IsExportable");
                }
            }
        }

        /// <summary>
        /// Nullable: a journal that has not been exported can leave it empty.
        /// </summary>
        public int? JournalExportId { get; set; }


        private JournalType _JournalType;
        public JournalType JournalType
        {
            get { return _JournalType; }
            set
            {
                _JournalType = value;
                OnPropertyChanged("JournalType");
            }
        }

        private DataSet _DataSet;
        [Editable(false)]
        public DataSet DataSet 
        {
            get
            {
                return _DataSet;
            }
            set
            {
                _DataSet = value;
                OnPropertyChanged("DataSet");
            }
        }

        private ObservableCollection<EditableLedger> _OwnedLedgers;
        
        [Editable(false)]
        public ObservableCollection<EditableLedger> OwnedLedgers
        {
            get { return _OwnedLedgers; }
            set
            {
                // Assigning any non-null collection marks the lines as current, so the next Update
                // or Create rewrites the stored lines from it. Assigning null leaves the flag as
                // it was.
                if(_OwnedLedgers != value)
                {
                    _OwnedLedgers = value;
                    if (value != null) { HasCurrentLedgers = true; }
                    OnPropertyChanged("OwnedLedgers");
                }
            }
        }

        /// <summary>
        /// Tells the repository whether OwnedLedgers should replace the stored lines after the
        /// journal row is saved.
        /// </summary>
        [Editable(false)]
        public bool HasCurrentLedgers { get; set; }

        public override bool IsValid()
        {
            return IsValid(false);
        }

        /// <summary>
        /// Runs every check in a fixed order and stops at the first one that returns a message.
        /// allowUnsaved is passed only to the line check, where each line judges its own validity.
        /// </summary>
        public bool IsValid(bool allowUnsaved)
        {
            if (ValidateSourceId() != string.Empty)
            {
                return false;
            }

            if (ValidateDataSetId() != string.Empty)
            {
                return false;
            }

            if (ValidateDate() != string.Empty)
            {
                return false;
            }

            if (ValidateMemo() != string.Empty)
            {
                return false;
            }

            if (ValidateOwnedLedgers(allowUnsaved) != string.Empty)
            {
                return false;
            }

            if(ValidateJournalNo() != string.Empty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps a bound property name to the same check IsValid uses. The line check always runs
        /// here with allowUnsaved false. Any other name returns an empty string, meaning no error.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;

                switch (columnName)
                {
                    case "DataSet":
                        result = ValidateSourceId();
                        break;
                    case "DataSetId":
                        result = ValidateDataSetId();
                        break;
                    case "Date":
                        result = ValidateDate();
                        break;
                    case "Memo":
                        result = ValidateMemo();
                        break;
                    case "OwnedLedgers":
                        result = ValidateOwnedLedgers();
                        break;
                    case "JournalNo":
                        result = ValidateJournalNo();
                        break;
                    default:
                        // unbound, so no validation is done
                        result = string.Empty;
                        break;
                }

                return result;
            }
        }

        private string ValidateSourceId()
        {
            // A journal with no attached DataSet passes this check. Only a dataset that is present
            // and has a null or zero SourceId fails it.
            if (DataSet != null)
            {
                if (DataSet.SourceId.IsNullOrZero())
                {
                    return "Cannot create journal for a dataset with no source";
                }
            }

            return string.Empty;
        }

        private string ValidateDataSetId()
        {
            if (this.DataSetsId == 0)
            {
                return "Journal is not linked to a DataSet";
            }

            return string.Empty;
        }

        private string ValidateMemo()
        {
            if (string.IsNullOrEmpty(Memo))
            {
                return "Requires a memo";
            }

            return string.Empty;
        }

        /// <summary>
        /// The check passes when there is no date or no dataset. Otherwise the date must fall
        /// within the dataset's start and end dates, both ends included.
        /// </summary>
        private string ValidateDate()
        {
            if (Date == null)
            {
                return string.Empty;
            }

            if (DataSet == null)
            {
                return string.Empty;
            }

            if (DataSet.DateTimeStartDate > Date)
            {
                return "Journal date is prior to the starting date for this dataset";
            }

            if (DataSet.DateTimeEndDate < Date)
            {
                return "Journal date is after the end date for this dataset";
            }

            return string.Empty;
        }

        /// <summary>
        /// Lines must sum to exactly zero, so 100 and -90 fail as out of balance. Once they
        /// balance, the message lists the errors of the first invalid line only. A null collection
        /// passes.
        /// </summary>
        private string ValidateOwnedLedgers( bool allowUnsaved = false)
        {
            if (this.OwnedLedgers != null)
            {
                if (OwnedLedgers.Sum(l => l.Balance) != decimal.Zero)
                {
                    return "Journal is out of balance";
                }

                if (OwnedLedgers.Any(l => !l.IsValid(allowUnsaved)))
                {
                    return "There are invalid rows in the journal, " + this.OwnedLedgers.First(l => !l.IsValid(allowUnsaved)).ValidationErrors();
                }
            }

            return string.Empty;
        }

        private string ValidateJournalNo()
        {
            if (string.IsNullOrEmpty(JournalNo))
            {
                return "Requires a Journal No";
            }

            return string.Empty;
        }

        /// <summary>
        /// Attach related ledgers to this journal in memory only.
        /// 
        /// Returns the newly attached OwnedLedgers
        /// </summary>
        public ObservableCollection<EditableLedger> AttachOwnedLedgers()
        {
            // Replaces the collection with the lines stored under this journal's Id. For an
            // unsaved journal with Id 0, the lookup matches rows whose JournalId is 0.
            this.OwnedLedgers = new ObservableCollection<EditableLedger>(new EditableLedgerRepository().Find(new { JournalId = this.Id }));
            this.HasCurrentLedgers = true;
            return OwnedLedgers;
        }

        /// <summary>
        /// The snapshot restores the journal's own fields only, so a stored journal's lines are
        /// read back from the file.
        /// </summary>
        public override void CancelEdit()
        {
            // Captured before base.CancelEdit, so the editing state used is the one at the start
            // of the cancel.
            var stored = IsEditing && Id != 0;
            base.CancelEdit();
            if (stored)
                AttachOwnedLedgers();
        }

        public override string ToString()
        {
            return "Journal #" + this.JournalNo;
        }
    }

    public sealed class JournalRepository : SortRepository<Journal>
    {
        public JournalRepository() : base("Journal") { }

        /// <summary>
        /// The next id is one more than the highest ExportedId stored in the Journal table.
        /// </summary>
        public int CreateJournalId()
        {
            return Database.ExecuteScalar("SELECT MAX(ExportedId) FROM Journal") + 1;
        }

        /// <summary>
        /// The parameterless create only shows a message and returns null. Journals are built
        /// through the DataSet constructor instead.
        /// </summary>
        public override Journal Create(bool keepCon = false)
        {
            System.Windows.MessageBox.Show("Can't create a journal without an associated DataSet Id");
            return null; //we can't create a journal without an associated dataset Id
        }

        public void BulkDelete(DataSet dataset, bool keepCon = false)
        {
            // A null dataset or an unsaved one with Id 0 deletes nothing. Otherwise every journal
            // row for that dataset is removed, but this query does not touch ledger lines.
            if(dataset != null && dataset.Id  != 0)
            {
                Database.ExecuteQuery("DELETE FROM Journal WHERE DataSetsId = " + dataset.Id, keepCon);
            }
        }

        /// <summary>
        /// Add or update the item depending if its a new item, being a new item is 
        /// determined by its Id being 0 i.e. hasn't been saved to the database
        /// </summary>
        /// <param name="item">The item you wish to save</param>
        /// <param name="keepCon">
        /// If true callee is responsible for closing connection, if false connection will 
        /// be closed at the end of this function.
        /// </param>
        /// <returns>True if save was successful, otherwise false</returns>
        public override bool Save(Journal item, bool keepCon = false, System.Data.IDbTransaction transaction = null)
        {
            // This first check uses allowUnsaved true. Create or Update then checks again with
            // allowUnsaved false after copying the dataset id onto the lines. An Id of 0 selects
            // insert and anything else selects update.
            if (item == null)
            {
                return false;
            }
            if (!item.IsValid(true))
            {
                throw new ArgumentException(item.ToString() + " is not valid, cannot save object to database. Validation Errors: " + item.ValidationErrors());
            }

            if (item.Id == 0)
            {
                this.Create(item, keepCon, transaction);
            }
            else
            {
                this.Update(item, keepCon, transaction);
            }

            return true;
        }

        public override bool Update(Journal item, bool keepCon = false, System.Data.IDbTransaction transaction = null)
        {
            // Lines take the journal's dataset id before validation, so a line with a stale
            // dataset id does not fail. A journal read without its lines (marking posted) has none.
            item.OwnedLedgers?.ForEach(l => l.DataSetsId = item.DataSetsId);

            if (!item.IsValid())
            {
                throw new ArgumentException(item.ToString() + " is not valid, cannot update object to database. Validation Errors: " + item.ValidationErrors());
            }

            // The journal row is written before its lines. When lines are rewritten, a non-null
            // transaction throws after the journal row has already gone through base.Update.
            var result = base.Update(item, keepCon, transaction);

            if (result && item.HasCurrentLedgers)
            {
                if (transaction != null)
                {
                    throw new NotImplementedException("Can't use a transaction when updating journals with ledger lines");
                }
                new EditableLedgerRepository().ReplaceLedgerFromJournal(item);
            }

            return result;
        }


        /// <summary>
        /// Mirrors Update. When lines are current, the result comes from rewriting the lines
        /// instead of from the row insert.
        /// </summary>
        public override bool Create(Journal item, bool keepCon = false, System.Data.IDbTransaction transaction = null)
        {
            item.OwnedLedgers?.ForEach(l => l.DataSetsId = item.DataSetsId);

            if (!item.IsValid())
            {
                throw new ArgumentException(item.ToString() + " is not valid, cannot update object to database. Validation Errors: " + item.ValidationErrors());
            }

            var result = base.Create(item, keepCon, transaction);

            if (result && item.HasCurrentLedgers)
            {
                if (transaction != null)
                {
                    throw new NotImplementedException("Can't use a transaction when creating journals");
                }

                return new EditableLedgerRepository().ReplaceLedgerFromJournal(item);
            }

            return result;
        }

        public IEnumerable<Journal> GetJournalsForDataset(DataSet dataset)
        {
            // The dataset is assigned in memory to each loaded journal, so ValidateDate and
            // ValidateSourceId can use it without reading it again.
            var result = Find(new { DataSetsId = dataset.Id }).ToList();
            result.ForEach(j => j.DataSet = dataset);
            return result;
        }
    }
}
