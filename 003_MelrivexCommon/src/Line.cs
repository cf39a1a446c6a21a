/*
 * Holds one row of the Lines table, a chart line that accounts point to through their LineId and
 * that carries the COA code, match mode and rule applied to it. A new line starts with COAId
 * 99999, MatchMode "Auto" and IsConsolidated false. Only lines in "Auto" mode are picked up by
 * MatchingRuleRepository.ApplyMatching. OwnedAccounts and DivisionCode are set by LineRepository
 * when lines are read or refreshed. Validation requires an account name and a classification.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Dapper;

namespace Melrivex.Common
{
    [Table("Lines")]
    public class Line : EditableTableBase<Line>, ITableBase
    {
        #region Properties

        public int Id { get; set; }

        private string _DisplayAccountNo;
        public string DisplayAccountNo
        {
            get { return _DisplayAccountNo; }
            // Clearing the display number also sets AccountNo to that same null or empty value; a
            // non-empty value leaves AccountNo unchanged.
            set
            {
                _DisplayAccountNo = value;
                if (string.IsNullOrEmpty(_DisplayAccountNo))
                {
                    AccountNo = _DisplayAccountNo;
                }
                OnPropertyChanged(nameof(DisplayAccountNo));
            }
        }

        private string _AccountNo;
        public string AccountNo { get { return _AccountNo; } set { _AccountNo = value; OnPropertyChanged(nameof(AccountNo)); } }

        private string _AccountName;
        public string AccountName { get { return _AccountName; } set { _AccountName = value; OnPropertyChanged(nameof(AccountName)); } }

        /// <summary>
        /// Unlike most properties here, ClassificationId and MatchRuleId raise no change
        /// notification.
        /// </summary>
        public string ClassificationId { get; set; }

        private int? _DivisionId;
        public int? DivisionId { get { return _DivisionId; } set { _DivisionId = value; OnPropertyChanged(nameof(DivisionId)); } }

        private int _COAId;
        public int COAId { get { return _COAId; } set { _COAId = value; OnPropertyChanged(nameof(COAId)); } }

        private int? _OverrideCOAId;
        public int? OverrideCOAId { get { return _OverrideCOAId; } set { _OverrideCOAId = value; OnPropertyChanged(nameof(OverrideCOAId)); } }

        private string _MatchMode;
        public string MatchMode { get { return _MatchMode; } set { _MatchMode = value; OnPropertyChanged(nameof(MatchMode)); } }

        public int MatchRuleId { get; set; }

        private bool _IsConsolidated;
        public bool IsConsolidated { get { return _IsConsolidated; } set { _IsConsolidated = value; OnPropertyChanged(nameof(IsConsolidated)); } }

        /// <summary>
        /// Filled by LineRepository with the accounts whose LineId equals this line's Id.
        /// </summary>
        [Editable(false)]
        public IEnumerable<Accounts> OwnedAccounts { get; set; }

        #endregion Properties

        #region Sub Properties

        private string _DivisionCode;
        /// <summary>
        /// Holds the summary computed by LineRepository.LineDivision: a division code, "None",
        /// "Multiple" or null.
        /// </summary>
        [Editable(false)]
        public string DivisionCode
        {
            get
            {
                return _DivisionCode;
            }
            set { _DivisionCode = value; OnPropertyChanged(nameof(DivisionCode)); }
        }

        #endregion Sub Properties

        #region Constructors

        public Line()
        {
            COAId = 99999;
            MatchMode = "Auto";
            IsConsolidated = false;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Needs both an account name and a classification; other fields, COAId included, are not
        /// checked.
        /// </summary>
        public override bool IsValid()
        {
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
        /// Each lookup also raises a change notification named after IsValid, so listeners can
        /// re-check validity after every column check.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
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
                OnPropertyChanged(nameof(IsValid));
                return result;
            }
        }

        private string ValidateAccountName()
        {
            if (string.IsNullOrEmpty(AccountName))
            {
                return ("Account name must not be blank");
            }
            return string.Empty;
        }

        private string ValidateClassificationId()
        {
            if (string.IsNullOrEmpty(ClassificationId))
            {
                return ("Classification must not be blank");
            }
            return string.Empty;
        }

        /// <summary>
        /// MemberwiseClone copies fields one level deep, so the copy shares the original's
        /// OwnedAccounts sequence.
        /// </summary>
        internal Line ShallowCopy()
        {
            return (Line)this.MemberwiseClone();
        }

        #endregion Methods
    }
}
