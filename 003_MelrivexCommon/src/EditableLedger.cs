/*
 * Holds one editable ledger row for binding and validation: an account with a signed Balance that
 * is shown as separate Debit and Credit columns, linked to a data set and optionally to a journal.
 * A row can be built empty, seeded from a Journal with only its data-set and journal ids, or
 * copied from a Ledger. Setters raise change notifications through the base class. The column
 * indexer and IsValid share the same private validators, which accept any row whose Balance is
 * zero.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Dapper;

namespace Melrivex.Common
{
    [Table("Ledger")]
    public class EditableLedger : EditableTableBase<EditableLedger>, ITableBase
    {
        #region Properties AndOr Sub Properties

        public int Id { get; set; }
        public int DataSetsId { get; set; }
        public int? JournalId { get; set; }
        private string _ClassificationId;
        public string ClassificationId
        {
            get { return _ClassificationId; }
            // Notifies only on a real change, so assigning the same classification again raises
            // nothing.
            set { if (value != _ClassificationId) { _ClassificationId = value; OnPropertyChanged(nameof(ClassificationId)); } }
        }

        private string _DisplayAccountNo;
        public string DisplayAccountNo
        {
            get { return _DisplayAccountNo; }
            // When the display number is cleared, AccountNo falls back to whatever account name is
            // held at that moment.
            set
            {
                _DisplayAccountNo = value;
                if (string.IsNullOrEmpty(_DisplayAccountNo))
                {
                    AccountNo = _AccountName;
                }
                OnPropertyChanged(nameof(DisplayAccountNo));
            }
        }

        private string _AccountNo;
        public string AccountNo { get { return _AccountNo; } set { _AccountNo = value; OnPropertyChanged(nameof(AccountNo)); } }

        private string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set { if (value != _AccountName) { _AccountName = value; OnPropertyChanged(nameof(AccountName)); } }
        }

        /// <summary>
        /// Positive values are debits and negative values credits. Balance raises no change
        /// notification itself; only the Debit and Credit setters announce a new value.
        /// </summary>
        public decimal Balance { get; set; }
        public int SubPeriod { get; set; }

        /// <summary>
        /// Reads the positive part of Balance: a Balance of 30 gives Debit 30 and Credit 0, and a
        /// Balance of -50 gives Debit 0 and Credit 50.
        /// </summary>
        [Editable(false)]
        public decimal Debit
        {
            get { return Math.Max(Balance, 0); }
            set
            {
                decimal tempValue = new decimal();
                // Setting Debit replaces Balance rather than adding to it, and both columns are
                // announced because both derive from Balance.
                if (decimal.TryParse(value.ToString(), out tempValue))
                {
                    Balance = tempValue;
                }
                OnPropertyChanged(nameof(Debit));
                OnPropertyChanged(nameof(Credit));
            }
        }

        /// <summary>
        /// Reads the negated negative part of Balance, so Credit is never below zero; setting
        /// Credit to 50 stores a Balance of -50.
        /// </summary>
        [Editable(false)]
        public decimal Credit
        {
            get { return -Math.Min(Balance, 0); }
            set
            {
                decimal tempValue = new decimal();
                if (decimal.TryParse(value.ToString(), out tempValue))
                {
                    Balance = -tempValue;
                }
                OnPropertyChanged(nameof(Debit));
                OnPropertyChanged(nameof(Credit));
            }
        }

        #endregion Properties AndOr Sub Properties

        #region Constructors

        public EditableLedger() { }

        /// <summary>
        /// Only the data-set and journal ids are taken from the journal; every other field keeps
        /// its default.
        /// </summary>
        public EditableLedger(Journal journal)
        {
            DataSetsId = journal.DataSetsId;
            JournalId = journal.Id;
        }

        public EditableLedger(Ledger ledger)
        {
            Id = ledger.Id;
            DataSetsId = ledger.DataSetsId;
            JournalId = ledger.JournalId;
            ClassificationId = ledger.ClassificationId;
            DisplayAccountNo = ledger.DisplayAccountNo;
            // AccountNo is assigned after DisplayAccountNo, so it replaces any value the
            // DisplayAccountNo setter put there.
            AccountNo = ledger.AccountNo;
            AccountName = ledger.AccountName;
            Balance = ledger.Balance;
            SubPeriod = ledger.SubPeriod;
            // Debit and Credit each rewrite Balance, so only the one matching the sign of
            // ledger.Balance is set.
            if (ledger.Balance >= 0)
                Debit = ledger.Debit;
            else
                Credit = ledger.Credit;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Runs the full check, including the data-set link.
        /// </summary>
        public override bool IsValid()
        {
            return IsValid(false);
        }
        /// <summary>
        /// With allowUnsaved true the data-set link is not checked, so a row not yet tied to a data
        /// set can still pass.
        /// </summary>
        public bool IsValid(Boolean allowUnsaved)
        {
            //This is to allow blank rows (no balance) to be loaded.
            if (Balance == 0)
            {
                return true;
            }
            if (!allowUnsaved)
            {
                if (ValidateDataSetsId() != string.Empty)
                {
                    return false;
                }
            }
            if (ValidateAccountName() != string.Empty)
            {
                return false;
            }
            if (ValidateClassificationId() != string.Empty)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the error text for the named column, or an empty string for a valid column or
        /// any column without a rule.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "DataSetsId":
                        result = ValidateDataSetsId();
                        break;

                    case "AccountName":
                        result = ValidateAccountName();
                        break;

                    case "ClassificationId":
                        result = ValidateClassificationId();
                        break;

                    default:
                        result = string.Empty;
                        break;
                }
                return result;
            }
        }

        /// <summary>
        /// Each validator fails only when Balance is nonzero, so a blank row never shows an error.
        /// </summary>
        private string ValidateDataSetsId()
        {
            if (DataSetsId == 0 && Balance != 0)
            {
                return ("Ledger row is not linked to a DataSet");
            }
            return string.Empty;
        }

        private string ValidateAccountName()
        {
            if (string.IsNullOrEmpty(AccountName) && Balance != 0)
            {
                return ("Requires an Account Name");
            }
            return string.Empty;
        }

        private string ValidateClassificationId()
        {
            if (string.IsNullOrEmpty(ClassificationId) && Balance != 0)
            {
                return ("Requires a Classification");
            }
            return string.Empty;
        }

        #endregion Methods
    }
}
