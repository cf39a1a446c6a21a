/*
 * Holds one depreciation group's figures for one year, stored in the DepreciationRecords table,
 * and derives closing, cost and pool amounts from them on every read. Setters for amounts that
 * feed ClosingCarryingAmount also raise a change notice under that name, so bound views refresh
 * the total. Pool amounts take one minus a private-use share of each figure and round to whole
 * units. PoolWriteOffs brings the pool to zero once the asset is finished with. IsAcquired and
 * IsDisposed need Year and DepreciationGroup attached, and validation needs nonzero YearId and
 * DepreciationGroupId.
 */
using System;
using Dapper;

namespace Melrivex.Common
{
    [Table("DepreciationRecords")]
    public class DepreciationRecord : EditableTableBase<DepreciationRecord>, ITableBase
    {
        public int Id { get; set; }

        public int YearId { get; set; }

        private decimal _OpeningCarryingAmount;
        /// <summary>
        /// Like the other amounts that feed ClosingCarryingAmount, this setter also raises a notice
        /// for that total. The equality check means assigning the same value raises nothing.
        /// </summary>
        public decimal OpeningCarryingAmount
        {
            get { return _OpeningCarryingAmount; }
            set
            {
                if (_OpeningCarryingAmount != value)
                {
                    _OpeningCarryingAmount = value;
                    OnPropertyChanged("OpeningCarryingAmount");
                    OnPropertyChanged("ClosingCarryingAmount");
                }
            }
        }

        private decimal _CarryingAmountAdjustments;
        public decimal CarryingAmountAdjustments
        {
            get { return _CarryingAmountAdjustments; }
            set
            {
                if (_CarryingAmountAdjustments != value)
                {
                    _CarryingAmountAdjustments = value;
                    OnPropertyChanged("CarryingAmountAdjustments");
                    OnPropertyChanged("ClosingCarryingAmount");
                }
            }
        }

        private decimal _Additions;
        public decimal Additions
        {
            get { return _Additions; }
            set
            {
                if (_Additions != value)
                {
                    _Additions = value;
                    OnPropertyChanged("Additions");
                    OnPropertyChanged("ClosingCarryingAmount");
                }
            }
        }

        private decimal _DisposalValue;
        public decimal DisposalValue
        {
            get { return _DisposalValue; }
            set
            {
                if (_DisposalValue != value)
                {
                    _DisposalValue = value;
                    OnPropertyChanged("DisposalValue");
                    OnPropertyChanged("ClosingCarryingAmount");
                }
            }
        }

        /// <summary>
        /// Net of additions less disposals, so 500 added and 200 disposed gives 300.
        /// </summary>
        [Editable(false)]
        public decimal AdditionsAndDisposals
        {
            get { return Additions - DisposalValue; }
        }

        private decimal _Depreciation;
        public decimal Depreciation
        {
            get { return _Depreciation; }
            set
            {
                if (_Depreciation != value)
                {
                    _Depreciation = value;
                    OnPropertyChanged("Depreciation");
                    OnPropertyChanged("ClosingCarryingAmount");
                }
            }
        }

        private decimal _BalancingAdjustment;
        public decimal BalancingAdjustment
        {
            get { return _BalancingAdjustment; }
            set
            {
                if (_BalancingAdjustment != value)
                {
                    _BalancingAdjustment = value;
                    OnPropertyChanged("BalancingAdjustment");
                    OnPropertyChanged("ClosingCarryingAmount");
                }
            }
        }

        /// <summary>
        /// Worked example: opening 1000, adjustments 0, additions 200, depreciation 150, balancing
        /// 0 and disposal 50 give 1000 + 0 + 200 - 150 + 0 - 50 = 1000.
        /// </summary>
        [Editable(false)]
        public decimal ClosingCarryingAmount
        {
            get { return OpeningCarryingAmount + CarryingAmountAdjustments + Additions - Depreciation + BalancingAdjustment - DisposalValue; }
        }

        private decimal _Cost;
        public decimal Cost
        {
            get { return _Cost; }
            set
            {
                if (_Cost != value)
                {
                    _Cost = value;
                    OnPropertyChanged("Cost");
                }
            }
        }

        /// <summary>
        /// Adds this year's additions to the stored cost, so a cost of 5000 with 1000 added gives
        /// 6000.
        /// </summary>
        [Editable(false)]
        public decimal BaseCost
        {
            get { return Cost + Additions; }
        }

        [Editable(false)]
        public decimal ClosingCost
        {
            get
            {
                // The software development pool is zeroed only when both the opening and the
                // closing carrying amounts are zero, and it ignores the disposal date.
                if (DepreciationPool == DepreciationPool.SoftwareDevelopmentPool)
                {
                    return (OpeningCarryingAmount == 0 && ClosingCarryingAmount == 0) ? 0 : BaseCost + CostAdjustment;
                }

                // IsDisposed is null when Year or DepreciationGroup is missing, and null is not
                // equal to true. Such a record therefore reports BaseCost + CostAdjustment.
                return IsDisposed == true ? 0 : BaseCost + CostAdjustment;
            }
        }

        private decimal _AdjustedCost;
        public decimal AdjustedCost
        {
            get { return _AdjustedCost; }
            set
            {
                if (_AdjustedCost != value)
                {
                    _AdjustedCost = value;
                    OnPropertyChanged("AdjustedCost");

                }
            }
        }

        private decimal _CostAdjustment;
        public decimal CostAdjustment
        {
            get { return _CostAdjustment; }
            set
            {
                if (_CostAdjustment != value)
                {
                    _CostAdjustment = value;
                    OnPropertyChanged("CostAdjustment");
                }
            }
        }

        /// <summary>
        /// This share is added to PrivatePercent for pool disposals every time. For pool opening
        /// balance and pool depreciation it is added only when DisposalValue is zero. Unlike the
        /// other setters, this one raises its notice even when the value does not change.
        /// </summary>
        private decimal _PoolAdjustmentToPrivatePercent;
        public decimal PoolAdjustmentToPrivatePercent
        {
            get { return _PoolAdjustmentToPrivatePercent; }
            set
            {
                _PoolAdjustmentToPrivatePercent = value;
                OnPropertyChanged("PoolAdjustmentToPrivatePercent");
            }
        }

        /// <summary>
        /// Example with opening 10000, adjustments 0, PrivatePercent 0.2 and an adjustment of 0.05.
        /// With no disposal, 10000 * 0.75 = 7500. With a disposal the adjustment is dropped, giving
        /// 10000 * 0.8 = 8000. Math.Round on a decimal with no mode rounds halves to even, so 2.5
        /// becomes 2.
        /// </summary>
        [Editable(false)]
        public decimal PoolOpeningBalance
        {
            get
            {
                var privatePercent = PrivatePercent;
                if (DisposalValue == 0)
                {
                    privatePercent = PrivatePercent + PoolAdjustmentToPrivatePercent;
                }

                return Math.Round((OpeningCarryingAmount + CarryingAmountAdjustments) * (1 - privatePercent), 0);
            }
        }

        /// <summary>
        /// Uses PrivatePercent alone and never the pool adjustment, so with 0.2 private an addition
        /// of 1000 puts 800 in the pool.
        /// </summary>
        [Editable(false)]
        public decimal PoolAdditions
        {
            get { return Math.Round(Additions * (1 - PrivatePercent), 0); }
        }

        /// <summary>
        /// Always includes the pool adjustment, whether or not there is a disposal. A disposal of
        /// 4000 with 0.2 + 0.05 private gives 3000.
        /// </summary>
        [Editable(false)]
        public decimal PoolDisposals
        {
            get
            {

                return Math.Round(DisposalValue *
                                  (1 - (PrivatePercent + PoolAdjustmentToPrivatePercent)), 0);
            }
        }

        /// <summary>
        /// Follows the same rule as PoolOpeningBalance: the pool adjustment counts only in a year
        /// with no disposal value.
        /// </summary>
        [Editable(false)]
        public decimal PoolDepreciation
        {
            get
            {
                var privatePercent = PrivatePercent;
                if (DisposalValue == 0)
                {
                    privatePercent = PrivatePercent + PoolAdjustmentToPrivatePercent;
                }

                return Math.Round(Depreciation * (1 - privatePercent), 0);
            }
        }

        /// <summary>
        /// Applies when there is a balancing adjustment, or when the carrying amount closes at zero
        /// while the pool opened non-zero. It is then the negated running pool balance. Example:
        /// 7500 + 0 - 3000 - 500 = 4000 gives -4000, so PoolClosingBalance is 0.
        /// </summary>
        [Editable(false)]
        public decimal PoolWriteOffs
        {
            get
            {
                return BalancingAdjustment != 0 || (ClosingCarryingAmount == 0 && PoolOpeningBalance != 0)
                    ? -(PoolOpeningBalance + PoolAdditions - PoolDisposals - PoolDepreciation)
                    : 0;
            }
        }

        /// <summary>
        /// Whenever PoolWriteOffs applies, this comes out at zero. Otherwise it is the plain
        /// running pool balance.
        /// </summary>
        [Editable(false)]
        public decimal PoolClosingBalance
        {
            get
            {
                return PoolOpeningBalance + PoolAdditions -
                       PoolDisposals - PoolDepreciation + PoolWriteOffs;
            }
        }

        private decimal _ResidualValue;
        public decimal ResidualValue
        {
            get { return _ResidualValue; }
            set
            {
                if (_ResidualValue != value)
                {
                    _ResidualValue = value;
                    OnPropertyChanged("ResidualValue");
                }
            }
        }

        /// <summary>
        /// Also notifies DepreciationMethodAbbr, because that text is built from this value.
        /// </summary>
        private DepreciationMethod _DepreciationMethod;
        public DepreciationMethod DepreciationMethod
        {
            get { return _DepreciationMethod; }
            set
            {
                if (_DepreciationMethod != value)
                {
                    _DepreciationMethod = value;
                    OnPropertyChanged("DepreciationMethod");
                    OnPropertyChanged("DepreciationMethodAbbr");
                }
            }
        }

        public int DepreciationGroupId { get; set; }

        private DepreciationPool _DepreciationPool;
        public DepreciationPool DepreciationPool
        {
            get { return _DepreciationPool; }
            set
            {
                if (_DepreciationPool != value)
                {
                    _DepreciationPool = value;
                    OnPropertyChanged("DepreciationPool");
                }
            }
        }

        /// <summary>
        /// Read as a fraction of one, because pool figures multiply by 1 - PrivatePercent. A value
        /// of 0.2 keeps 80% in the pool.
        /// </summary>
        private decimal _PrivatePercent;
        public decimal PrivatePercent
        {
            get { return _PrivatePercent; }
            set
            {
                if (_PrivatePercent != value)
                {
                    _PrivatePercent = value;
                    OnPropertyChanged("PrivatePercent");
                }
            }
        }

        private decimal _PrivateCumulative;
        public decimal PrivateCumulative
        {
            get { return _PrivateCumulative; }
            set
            {
                if (_PrivateCumulative != value)
                {
                    _PrivateCumulative = value;
                    OnPropertyChanged("PrivateCumulative");
                }
            }
        }

        /// <summary>
        /// Uses PrivatePercent without the pool adjustment, so depreciation 1000 at 0.2 gives 200.
        /// When an adjustment applies, this and PoolDepreciation need not add up to Depreciation.
        /// </summary>
        [Editable(false)]
        public decimal PrivateDepreciation
        {
            get { return Math.Round(Depreciation * PrivatePercent, 0); }
        }

        private decimal _Rate;
        public decimal Rate
        {
            get { return _Rate; }
            set
            {
                if (_Rate != value)
                {
                    _Rate = value;
                    OnPropertyChanged("Rate");
                }
            }
        }

        private bool _IsRateChanged;
        public bool IsRateChanged
        {
            get { return _IsRateChanged; }
            set
            {
                if (_IsRateChanged != value)
                {
                    _IsRateChanged = value;
                    OnPropertyChanged("IsRateChanged");
                }
            }
        }

        private bool _IsRateSelfAssessed;
        public bool IsRateSelfAssessed
        {
            get { return _IsRateSelfAssessed; }
            set
            {
                if (_IsRateSelfAssessed != value)
                {
                    _IsRateSelfAssessed = value;
                    OnPropertyChanged("IsRateSelfAssessed");
                }
            }
        }

        /// <summary>
        /// The setter raises its notice on every assignment, even when the value does not change.
        /// </summary>
        private string _CalculationAudit;
        [Editable(false)]
        public string CalculationAudit
        {
            get { return _CalculationAudit; }
            set
            {
                _CalculationAudit = value;
                OnPropertyChanged("CalculationAudit");
            }
        }

        /// <summary>
        /// The navigation objects Year and DepreciationGroup are filled by the two-argument
        /// constructor or by the repository's AttachRelatedObjects. Until then they stay null.
        /// </summary>
        [Editable(false)]
        public DepreciationGroup DepreciationGroup { get; set; }
        [Editable(false)]
        public DepreciationYear Year { get; set; }
        /// <summary>
        /// Pool-method records take their acronym from the pool's description. All other records
        /// take it from the method's description.
        /// </summary>
        [Editable(false)]
        public string DepreciationMethodAbbr
        {
            get
            {
                return DepreciationMethod == DepreciationMethod.Pool
                    ? DepreciationPool.GetDescription().ConvertToAcronym()
                    : DepreciationMethod.GetDescription().ConvertToAcronym();
            }
        }

        /// <summary>
        /// True or false by whether the group's depreciation start date falls in this record's
        /// year. It is null when either navigation object is missing.
        /// </summary>
        [Editable(false)]
        public bool? IsAcquired
        {
            get
            {
                if (DepreciationGroup != null && Year != null)
                {
                    return Year.DateFallsInYear(DepreciationGroup.CommenceDepreciationDate_DateTime);
                }
                return null;
            }
        }

        /// <summary>
        /// The same year test as IsAcquired, applied to the group's disposal date. ClosingCost
        /// relies on this value.
        /// </summary>
        [Editable(false)]
        public bool? IsDisposed
        {
            get
            {
                if (DepreciationGroup != null && Year != null)
                {
                    return Year.DateFallsInYear(DepreciationGroup.DisposalDate_DateTime);
                }
                return null;
            }
        }

        public bool PreviouslyDisposed { get; set; }

        /// <summary>
        /// Checks the foreign key values YearId and DepreciationGroupId, not the attached objects.
        /// A record passes only when both validators return empty strings.
        /// </summary>
        public override bool IsValid()
        {
            if (!string.IsNullOrEmpty(ValidateYear())) return false;
            if (!string.IsNullOrEmpty(ValidateDepreciationGroupId())) return false;

            return true;
        }

        /// <summary>
        /// The key "Year" maps to the YearId check. Any column other than the two listed returns an
        /// empty string, which means no error.
        /// </summary>
        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                switch (columnName)
                {
                    case "Year":
                        result = ValidateYear();
                        break;

                    case "DepreciationGroupId":
                        result = ValidateDepreciationGroupId();
                        break;

                    default:
                        result = string.Empty;
                        break;
                }

                return result;
            }
        }

        private string ValidateYear()
        {
            return YearId == 0 ? "Depreciation Record must have a year" : string.Empty;
        }

        private string ValidateDepreciationGroupId()
        {
            return DepreciationGroupId == 0 ? "Depreciation Record must belong to a DepreciationGroup" : string.Empty;
        }

        public DepreciationRecord()
        {
        }

        /// <summary>
        /// Copies both ids and both objects, so validation, IsAcquired and IsDisposed work at once.
        /// A null argument throws when its Id is read.
        /// </summary>
        public DepreciationRecord(DepreciationYear depreciationYear, DepreciationGroup depreciationGroup)
        {
            YearId = depreciationYear.Id;
            Year = depreciationYear;

            DepreciationGroupId = depreciationGroup.Id;
            DepreciationGroup = depreciationGroup;
        }
    }
}
