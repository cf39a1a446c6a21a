/*
 * Holds one matching rule: the text to find in a line's account name or number, where in it to
 * look, the classification a line must have, and the COA code to assign.
 * MatchingRuleRepository.ApplyMatching runs rules in ascending SortOrder, and "*" as the compare
 * text matches every line of the classification. Validation needs a classification, compare text,
 * match mode and a nonzero COAId. New rules default to COAId 99999 and IsUserCreated true.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Dapper;

namespace Melrivex.Common
{
    [Table("MatchingRules")]
    public class MatchingRule : EditableTableBase<MatchingRule>, ISortTableBase
    {
        #region Properties

        public int Id { get; set; }
        public int SortOrder { get; set; }
        public string ClassificationId { get; set; }

        private string _CompareString;
        public string CompareString
        {
            get { return _CompareString; }
            set { _CompareString = value; OnPropertyChanged(nameof(CompareString)); }
        }

        /// <summary>
        /// ApplyMatching compares against AccountName only for MatchType.AccountName; every other
        /// value compares against AccountNo.
        /// </summary>
        private MatchType _matchType;
        /// <summary>
        /// This is Match Type - AccountName / AccountNo
        /// </summary>
        public MatchType MatchType
        {
            get { return _matchType; }
            set { _matchType = value; OnPropertyChanged(nameof(MatchType)); }
        }

        /// <summary>
        /// ApplyMatching recognises "Anywhere", "Begins With" and "Ends With". Unless CompareString
        /// is "*", any other non-empty value passes validation but matches nothing.
        /// </summary>
        public string MatchMode { get; set; }
        public int COAId { get; set; }
        public bool IsUserCreated { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Stops at the first failing check; the indexer reports each column's message separately.
        /// </summary>
        public override bool IsValid()
        {
            if (ValidateClassificationId() != string.Empty)
            {
                return false;
            }
            if (ValidateCompareString() != string.Empty)
            {
                return false;
            }
            if (ValidateMatchMode() != string.Empty)
            {
                return false;
            }
            if (ValidateCOAId() != string.Empty)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Each lookup also raises a change notification named after IsValid.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "ClassificationId":
                        result = ValidateClassificationId();
                        break;

                    case "CompareString":
                        result = ValidateCompareString();
                        break;

                    case "MatchMode":
                        result = ValidateMatchMode();
                        break;

                    case "COAId":
                        result = ValidateCOAId();
                        break;

                    default:
                        result = string.Empty;
                        break;
                }
                OnPropertyChanged(nameof(IsValid));
                return result;
            }
        }

        private string ValidateClassificationId()
        {
            if (string.IsNullOrEmpty(ClassificationId))
            {
                return ("Must have a classification");
            }
            return string.Empty;
        }

        private string ValidateCompareString()
        {
            if (string.IsNullOrEmpty(CompareString))
            {
                return ("Must have a 'Find the Word' value");
            }
            return string.Empty;
        }

        private string ValidateMatchMode()
        {
            if (string.IsNullOrEmpty(MatchMode))
            {
                return ("Must have a matching mode");
            }
            return string.Empty;
        }

        /// <summary>
        /// The default 99999 is nonzero, so a new rule passes this check before a COA is chosen.
        /// </summary>
        private string ValidateCOAId()
        {
            if (COAId == 0)
            {
                return ("Must code to a valid chart of account");
            }
            return string.Empty;
        }

        #endregion Methods

        public MatchingRule()
        {
            COAId = 99999;
            IsUserCreated = true;
        }
    }
}
