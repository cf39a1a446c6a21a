/*
 * Models a row of the DistributionRows table that links a data set to an account and a
 * classification, with a Balance, a Percent and loss-handling flags. Setters raise property-change
 * notifications, and private Validate methods feed both IsValid and the column indexer. Account
 * name and classification are required only once a row carries a balance, a percentage or the
 * distribution-account flag, so blank placeholder rows pass those checks.
 */
using Melrivex.Common;

namespace Melrivex.Common
{[Dapper.TableAttribute("DistributionRows")]
    public class DistributionRow : EditableTableBase<DistributionRow>, ITableBase
    {
        public int Id { get; set; }

        public int DataSetId { get; set; }

        private string _ClassificationId;
        public string ClassificationId
        {
            get { return _ClassificationId; }
            set
            {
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
                // Skips the notification when the same name is set again.
                if (value != _AccountName)
                {
                    _AccountName = value;
                    OnPropertyChanged("AccountName");
                }
            }
        }

        private bool _excludeIfLoss;

        /// <summary>
        /// Non-editable inverse of ExcludeIfLoss. It stores nothing itself, and the ExcludeIfLoss
        /// setter raises the change for both names.
        /// </summary>
        [Dapper.Editable(false)]
        public bool IncludeIfLoss
        {
            get { return !ExcludeIfLoss; }
            set { ExcludeIfLoss = !value; }
        }

        public bool ExcludeIfLoss
        {
            get { return _excludeIfLoss; }
            set
            {
                _excludeIfLoss = value;

                OnPropertyChanged("ExcludeIfLoss");
                OnPropertyChanged("IncludeIfLoss");
            }
        }

        private bool _isDistributionAccount;
        public bool IsDistributionAccount
        {
            get { return _isDistributionAccount; }
            set
            {
                _isDistributionAccount = value;
            }
        }

        public decimal Balance { get; set; }

        public decimal Percent { get; set; }


        /// <summary>
        /// Stops at the first failing check, in this order: data set, account name, classification,
        /// balances.
        /// </summary>
        public override bool IsValid()
        {
            if (!string.IsNullOrEmpty(ValidateDataSetId()))
                return false;
            if (!string.IsNullOrEmpty(ValidateAccountName()))
                return false;
            if (!string.IsNullOrEmpty(ValidateClassificationId()))
                return false;
            if (!string.IsNullOrEmpty(ValidateBalances()))
                return false;

            return true;
        }

        /// <summary>
        /// Balance and Percent both map to ValidateBalances, so with Percent 120 the Balance column
        /// also shows the percentage message. Column names not listed return an empty string.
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
                    case "Balance":
                        result = ValidateBalances();
                        break;
                    case "Percent":
                        result = ValidateBalances();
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
                return "Distribution row is not linked to a DataSet";
            return string.Empty;
        }

        /// <summary>
        /// Example: a row with a blank AccountName, Balance 0, Percent 0 and IsDistributionAccount
        /// false returns no message. Setting Balance to 5 makes the same row fail.
        /// </summary>
        private string ValidateAccountName()
        {
            if (string.IsNullOrEmpty(AccountName))
                if (Balance != 0 || Percent != 0 || IsDistributionAccount)
                    return "Requires an Account Name";
            return string.Empty;
        }

        private string ValidateClassificationId()
        {
            if (string.IsNullOrEmpty(ClassificationId))
                if (Balance != 0 || Percent != 0 || IsDistributionAccount)
                    return "Requires a Classification";
            return string.Empty;
        }

        /// <summary>
        /// Balance must be zero or more, and Percent must lie from 0 through 100 inclusive, so
        /// Percent 100 passes and 100.5 fails. Balance is checked first, so a negative Balance
        /// hides any Percent error.
        /// </summary>
        private string ValidateBalances()
        {
            if (Balance < 0)
                return "Balance must be greater than 0";
            if (Percent < 0)
                return "Percent must be greater than 0";
            if (Percent > 100)
                return "Percentage must be 100% or less";
            return string.Empty;
        }

        public DistributionRow() { }
        /// <summary>
        /// Rows created this way start with ExcludeIfLoss true, while the parameterless constructor
        /// leaves it false.
        /// </summary>
        public DistributionRow(int datasetId)
        {
            DataSetId = datasetId;
            ExcludeIfLoss = true;
        }
    }
}
