/*
 * Models a row of the DepreciationJournalRows table that ties a data set and an asset group to an
 * account and a classification, tagged with a DepreciationRowType. Setters raise property-change
 * notifications. Private Validate methods feed both IsValid and the column indexer. A row whose
 * account name and classification are both blank counts as empty: it skips those two field checks
 * here, and the repository drops such rows before saving.
 */
using Melrivex.Common;
using System;

namespace Melrivex.Common
{[Dapper.TableAttribute("DepreciationJournalRows")]
    public class DepreciationJournalRow : EditableTableBase<DepreciationJournalRow>, ITableBase
    {
        public int Id { get; set; }

        public int DataSetId { get; set; }

        /// <summary>
        /// Navigation object marked non-editable, so it is not written as a column; AssetGroupId
        /// holds the stored link.
        /// </summary>
        [Dapper.Editable(false)]
        public AssetGroup AssetGroup { get; set; }

        public int AssetGroupId { get; set; }

        public DepreciationRowType Type { get; set; }

        private string _ClassificationId;
        public string ClassificationId
        {
            get { return _ClassificationId; }
            set
            {
                // Notifies only when the value really changes, so assigning the same
                // classification again raises no event.
                if (value != _ClassificationId)
                {
                    _ClassificationId = value;
                    OnPropertyChanged("ClassificationId");
                }
            }
        }

        private string _DisplayAccountNo;
        public string DisplayAccountNo
        {
            get { return _DisplayAccountNo; }
            set
            {
                _DisplayAccountNo = value;
                if (string.IsNullOrEmpty(_DisplayAccountNo))
                    AccountNo = _AccountName;
                OnPropertyChanged("DisplayAccountNo");
            }
        }

        private string _AccountNo;
        public string AccountNo
        {
            get { return _AccountNo; }
            set
            {
                _AccountNo = value;
                OnPropertyChanged("AccountNo");
            }
        }

        private string _AccountName;
        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (value != _AccountName)
                {
                    _AccountName = value;
                    OnPropertyChanged("AccountName");
                }
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first message. DataSetId and AssetGroupId are
        /// required even on an empty row, because only the account name and classification checks
        /// skip on IsEmpty.
        /// </summary>
        public override bool IsValid()
        {
            if (!string.IsNullOrEmpty(ValidateDataSetId()))
                return false;
            if (!string.IsNullOrEmpty(ValidateAccountName()))
                return false;
            if (!string.IsNullOrEmpty(ValidateClassificationId()))
                return false;
            if (!string.IsNullOrEmpty(ValidateAssetGroupId()))
                return false;

            return true;
        }

        /// <summary>
        /// Returns the per-field message for the four names in the switch and an empty string for
        /// any other column.
        /// </summary>
        [Dapper.Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "DataSetsId":
                        result = ValidateDataSetId();
                        break;
                    case "AccountName":
                        result = ValidateAccountName();
                        break;
                    case "ClassificationId":
                        result = ValidateClassificationId();
                        break;
                    case "AssetGroupId":
                        result = ValidateAssetGroupId();
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                return result;
            }
        }

        private string ValidateDataSetId()
        {
            if (DataSetId == 0)
                return "Depreciation journal row is not linked to a DataSet";
            return string.Empty;
        }

        private string ValidateAssetGroupId()
        {
            if (AssetGroupId == 0)
                return "Depreciation journal row is not linked to an Asset Group";
            return string.Empty;
        }

        private string ValidateAccountName()
        {
            if (IsEmpty())
                return string.Empty;

            if (string.IsNullOrEmpty(AccountName))
                return "Requires an Account Name";
            return string.Empty;
        }

        /// <summary>
        /// Example: with AccountName set but ClassificationId blank, the row is not empty, so this
        /// returns the classification message. With both blank it returns an empty string.
        /// </summary>
        private string ValidateClassificationId()
        {
            if (IsEmpty())
                return string.Empty;

            if (string.IsNullOrEmpty(ClassificationId))
                return "Requires a Classification";
            return string.Empty;
        }

        /// <summary>
        /// True only when both AccountName and ClassificationId are null or empty. A row with just
        /// one of them filled is not empty and must pass both checks.
        /// </summary>
        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(AccountName) && string.IsNullOrEmpty(ClassificationId);
        }

        public DepreciationJournalRow() { }
        /// <summary>
        /// Sets only the linking fields and the type. The account fields stay null, so the new row
        /// counts as empty until it is filled in.
        /// </summary>
        public DepreciationJournalRow(int datasetId, int assetGroupId, DepreciationRowType type)
        {
            DataSetId = datasetId;
            AssetGroupId = assetGroupId;
            Type = type;
        }
    }
}
