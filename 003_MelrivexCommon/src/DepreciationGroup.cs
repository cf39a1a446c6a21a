/*
 * Holds one depreciation group of an asset (cost, commencement, method and rate, pool membership,
 * opening balances and disposal) as a row of the DepreciationGroups table. Most setters raise
 * change notifications only when the value differs, and setting DepreciationMethod also resets
 * Rate and YearEnteredPool. Dates are stored as SQL-format strings, with DateTime and display
 * views converted through DateConv. Validation, FirstYear, LastYear and DepreciationRecord read
 * the Years and Year properties, which the asset constructor fills from the asset, so they should
 * be populated before any of these is used. IsValid and the string indexer call the same Validate
 * methods, where an empty string means the check passed.
 */
namespace Melrivex.Common;

using Dapper;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A group is made up of records. 
/// A group can be held as different depreciation types. You set the depreciation type when adding
/// a group encompassing costs, and record the residual value if moving to Accounting type.
/// Only one accounting type depreciation group is allowed per Asset, and if it exists, a Decline in Value type
/// CANNOT be started after it (although you can modify the existing Decline in Value ones).
/// </summary>
[Table("DepreciationGroups")]
public class DepreciationGroup : EditableTableBase<DepreciationGroup>, ITableBase
{
    /// <summary>
    /// Primary key of the row.
    /// </summary>
    public int Id { get; set; }
    /// <summary>
    /// Owning asset's key; a value of 0 fails ValidateAssetId, so IsValid returns false until the
    /// asset has been saved and its Id copied here.
    /// </summary>
    public int AssetId { get; set; }

    private DepreciationType _DepreciationType;
    public DepreciationType DepreciationType
    {
        get => _DepreciationType;
        set
        {
            // Comparing first means an assignment of the same value raises no change notification.
            if (_DepreciationType != value)
            {
                _DepreciationType = value;
                OnPropertyChanged(nameof(DepreciationType));
            }
        }
    }

    private decimal _Cost;
    public decimal Cost
    {
        get => _Cost;
        set
        {
            if (_Cost != value)
            {
                _Cost = value;
                OnPropertyChanged(nameof(Cost));
            }
        }
    }

    /// <summary>
    /// Commencement date kept as the stored SQL-format string; the DateTime and display properties
    /// below are views over it.
    /// </summary>
    private string _CommenceDepreciationDate;
    public string CommenceDepreciationDate
    {
        get => _CommenceDepreciationDate;
        set
        {
            // This setter has no equality check, so every assignment raises notifications for the
            // string and both derived views.
            _CommenceDepreciationDate = value;
            OnPropertyChanged(nameof(CommenceDepreciationDate));
            OnPropertyChanged(nameof(CommenceDepreciationDate_DateTime));
            OnPropertyChanged(nameof(CommenceDepreciationDate_Display));
        }
    }

    /// <summary>
    /// Not a stored column. Code throughout this class treats DateTime.MinValue from this getter as
    /// meaning no usable commencement date.
    /// </summary>
    [Editable(false)]
    public DateTime CommenceDepreciationDate_DateTime
    {
        get => DateConv.SQLToDate(CommenceDepreciationDate);
        set => CommenceDepreciationDate = DateConv.DateToSQL(value);
    }

    [Editable(false)]
    public string CommenceDepreciationDate_Display
    {
        get 
        {
            // When the stored text can't be shown as a display date, the raw text is returned
            // instead, so bad input stays visible next to its validation message.
            var returnval = DateConv.SQLToDisplay(CommenceDepreciationDate);
            return returnval == null ? CommenceDepreciationDate : returnval;
        }
        set 
        {
            // Text that parses in the current culture is normalised to SQL format; any other text
            // is stored unchanged so that ValidateCommenceDepreciationDate can flag it.
            if (DateTime.TryParse(value, out DateTime returnval))
                CommenceDepreciationDate = DateConv.DateToSQL(returnval);
            else
                CommenceDepreciationDate = value;
        }
    }

    private DepreciationMethod _DepreciationMethod;
    public DepreciationMethod DepreciationMethod
    {
        get => _DepreciationMethod;
        set
        {
            if (_DepreciationMethod != value)
            {
                _DepreciationMethod = value;
                // Changing the method resets dependent fields: Manual and Pool set Rate to 0,
                // ImmediateWriteOff sets Rate to 1, and Pool also clears YearEnteredPool.
                switch (value)
                {
                    case DepreciationMethod.Manual:
                        Rate = 0;
                        break;
                    case DepreciationMethod.ImmediateWriteOff:
                        Rate = 1;
                        break;
                    case DepreciationMethod.Pool:
                        Rate = 0;
                        YearEnteredPool = null;
                        break;
                    case DepreciationMethod.CapitalWorksDeductions:
                        // Only a zero rate is replaced, so an existing rate such as 0.04 is kept,
                        // while a group with Rate 0 becomes 0.025.
                        if (Rate == 0)
                            Rate = 0.025M;
                        break;
                    default:
                        break;
                }
                // Raised after the Rate and YearEnteredPool changes above, so the two relevance
                // flags are re-read alongside the new method.
                OnPropertyChanged(nameof(DepreciationMethod));
                OnPropertyChanged(nameof(IsRateRelevant));
                OnPropertyChanged(nameof(IsYearEnteredPoolRelevant));
            }
        }
    }

    /// <summary>
    /// Derived from DepreciationMethod and not stored; false only for Pool and Manual.
    /// </summary>
    [Editable(false)]
    public bool IsRateRelevant
    {
        get
        {
            // always save a Rate if it gets to this point with a value other than zero
            // Rate IS currently relevant, we just don't want to display it
            return DepreciationMethod != DepreciationMethod.Pool && DepreciationMethod != DepreciationMethod.Manual;
        }
    }

    /// <summary>
    /// Depreciation rate as a fraction, for example 0.025 for the CapitalWorksDeductions default;
    /// the DepreciationMethod setter overwrites it.
    /// </summary>
    private decimal _Rate;
    public decimal Rate
    {
        get => _Rate;
        set
        {
            if (_Rate != value)
            {
                _Rate = value;
                OnPropertyChanged(nameof(Rate));
            }
        }
    }

    private bool _IsRateSelfAssessed;
    public bool IsRateSelfAssessed
    {
        get => _IsRateSelfAssessed;
        set
        {
            if (_IsRateSelfAssessed != value)
            {
                _IsRateSelfAssessed = value;
                OnPropertyChanged(nameof(IsRateSelfAssessed));
            }
        }
    }

    private decimal _ResidualValue;
    public decimal ResidualValue
    {
        // Decline in Value groups always report a residual value of 0, whatever is stored.
        get
        {
            if (DepreciationType == DepreciationType.DeclineInValue)
                return 0;

            return _ResidualValue;
        }
        set
        {
            if (_ResidualValue != value)
            {
                // A value assigned while the type is DeclineInValue is discarded. A value stored
                // under another type is only hidden, and it reappears if the type later changes
                // away from DeclineInValue.
                if (DepreciationType == DepreciationType.DeclineInValue)
                    _ResidualValue = default;
                else
                    _ResidualValue = value;

                OnPropertyChanged(nameof(ResidualValue));
            }
        }
    }

    /// <summary>
    /// Private-use percentage of the group, stored as given with no range check here.
    /// </summary>
    private decimal _PrivatePercent;
    public decimal PrivatePercent
    {
        get => _PrivatePercent;
        set
        {
            if (_PrivatePercent != value)
            {
                _PrivatePercent = value;
                OnPropertyChanged(nameof(PrivatePercent));
            }
        }
    }

    // the pool that a DeclineInValue depreciation is in
    private DepreciationPool _DepreciationPool;
    public DepreciationPool DepreciationPool
    {
        get => _DepreciationPool;
        set
        {
            if (_DepreciationPool != value)
            {
                // The pool is also read by LastYear, where any value other than None stops the
                // disposal date from ending the calculation years.
                _DepreciationPool = value;
                OnPropertyChanged(nameof(DepreciationPool));
            }
        }
    }

    /// <summary>
    /// Delegates to Pools using this group's pool; the result for DepreciationPool.None depends on
    /// Pools.
    /// </summary>
    public PoolDetails GetPoolDetails(int taxYear)
    {
        return Pools.GetPoolDetails(DepreciationPool, taxYear);
    }

    /// <summary>
    /// Tax year identifier the group moved into a pool, resolved through Years.GetYear during
    /// validation; cleared when the method becomes Pool.
    /// </summary>
    private int? _YearEnteredPool;
    public int? YearEnteredPool
    {
        get => _YearEnteredPool;
        set
        {
            if (_YearEnteredPool != value)
            {
                _YearEnteredPool = value;
                OnPropertyChanged(nameof(YearEnteredPool));
            }
        }
    }

    [Editable(false)]
    public bool IsYearEnteredPoolRelevant
    {
        get
        {
            // False only for the Pool method, where the group is in its pool from commencement
            // rather than from a later year.
            return DepreciationMethod != DepreciationMethod.Pool;
        }
        // always save YearEnteredPool if it gets to this point with a value other than zero
        // YearEnteredPool IS currently relevant, we just don't want to display it
    }

    /// <summary>
    /// When true, calculation starts from CommenceCalculationYear with opening balances instead of
    /// from CommenceDepreciationDate.
    /// </summary>
    private bool _ProvideOpeningBalances;
    public bool ProvideOpeningBalances
    {
        get => _ProvideOpeningBalances;
        set
        {
            if (_ProvideOpeningBalances != value)
            {
                _ProvideOpeningBalances = value;
                OnPropertyChanged(nameof(ProvideOpeningBalances));
                // CommenceCalculationYear is notified too because its validation depends on this
                // flag.
                OnPropertyChanged(nameof(CommenceCalculationYear));
            }
        }
    }

    /// <summary>
    /// Year to start calculating from when opening balances are provided. FirstYear resolves it
    /// through Years.GetYear, while ValidateDisposalDate matches it against a year's Id.
    /// </summary>
    private int? _CommenceCalculationYear;
    public int? CommenceCalculationYear
    {
        get => _CommenceCalculationYear;
        set
        {
            if (_CommenceCalculationYear != value)
            {
                _CommenceCalculationYear = value;
                OnPropertyChanged(nameof(CommenceCalculationYear));
            }
        }
    }

    /// <summary>
    /// Opening carrying amount, used together with ProvideOpeningBalances.
    /// </summary>
    private decimal _OpeningCarryingAmount;
    public decimal OpeningCarryingAmount
    {
        get => _OpeningCarryingAmount;
        set
        {
            if (_OpeningCarryingAmount != value)
            {
                _OpeningCarryingAmount = value;
                OnPropertyChanged(nameof(OpeningCarryingAmount));
            }
        }
    }

    // e.g. a Pool division, or a Decline in Value decline value
    private decimal _OpeningDeclineNotDeducted;
    public decimal OpeningDeclineNotDeducted
    {
        get => _OpeningDeclineNotDeducted;
        set
        {
            if (_OpeningDeclineNotDeducted != value)
            {
                _OpeningDeclineNotDeducted = value;
                OnPropertyChanged(nameof(OpeningDeclineNotDeducted));
            }
        }
    }

    /// <summary>
    /// A nonzero disposal value makes ValidateDisposalDate require a valid disposal date even when
    /// the date is blank.
    /// </summary>
    private decimal _DisposalValue;
    public decimal DisposalValue
    {
        get => _DisposalValue;
        set
        {
            if (_DisposalValue != value)
            {
                _DisposalValue = value;
                OnPropertyChanged(nameof(DisposalValue));
            }
        }
    }

    private string _DisposalDate;
    public string DisposalDate
    {
        get => _DisposalDate;
        set
        {
            // As with the commencement date, there is no equality check, so every assignment
            // notifies the string and both derived views.
            _DisposalDate = value;
            OnPropertyChanged(nameof(DisposalDate));
            OnPropertyChanged(nameof(DisposalDate_DateTime));
            OnPropertyChanged(nameof(DisposalDate_Display));
        }
    }

    [Editable(false)]
    public DateTime DisposalDate_DateTime
    {
        get => DateConv.SQLToDate(DisposalDate);
        set => DisposalDate = DateConv.DateToSQL(value);
    }

    [Editable(false)]
    public string DisposalDate_Display
    {
        get
        {
            var returnval = DateConv.SQLToDisplay(DisposalDate);
            // Falls back to the raw stored text when it can't be converted for display.
            return returnval == null ? DisposalDate : returnval;
        }
        set
        {
            // Parsed text is normalised to SQL format; unparsed text is kept so the validator can
            // report it.
            if (DateTime.TryParse(value, out DateTime returnval))
                DisposalDate = DateConv.DateToSQL(returnval);
            else
                DisposalDate = value;
        }
    }

    private decimal _DisposalAveragePrivatePercent;
    public decimal DisposalAveragePrivatePercent
    {
        get => _DisposalAveragePrivatePercent;
        set
        {
            // Unlike most setters, this one notifies even when the value is unchanged.
            _DisposalAveragePrivatePercent = value;
            OnPropertyChanged(nameof(DisposalAveragePrivatePercent));
        }
    }

    /// <summary>
    /// Whether the Group has been disposed of
    /// </summary>
    [Editable(false)]
    public bool IsDisposed
    {
        // A blank or unparseable disposal date gives DateTime.MinValue and so counts as not
        // disposed.
        get => DisposalDate_DateTime > DateTime.MinValue;
    }

    /// <summary>
    /// The Asset that this group relates to, this property only set if the Asset is the one being
    /// parsed as the Asset table should be the structure of record, if tables are parsed separately
    /// it is better to set the AssetId to avoid this not being populated
    /// </summary>
    [Editable(false)]
    public Asset Asset { get; set; }

    private IEnumerable<DepreciationRecord> _DepreciationRecords;
    [Editable(false)]
    public IEnumerable<DepreciationRecord> DepreciationRecords
    {
        get 
        {
            // Lazily replaced with an empty list, so callers never get null; assigning null just
            // yields a fresh empty list on the next read.
            if (_DepreciationRecords == null)
                _DepreciationRecords = new List<DepreciationRecord>();

            return _DepreciationRecords; 
        }
        set
        {
            _DepreciationRecords = value;
            OnPropertyChanged(nameof(DepreciationRecords));
        }
    }

    /// <summary>
    /// Years is used to TEMPORARILY HOLD a copy of the MAIN (asset) years for validation assistance
    /// </summary>
    [Editable(false)]
    public IEnumerable<DepreciationYear> Years { get; set; }

    /// <summary>
    /// Year is used to TEMPORARILY HOLD the desired FY to calculate, it is NOT saved as its own property.
    /// </summary>
    [Editable(false)]
    public DepreciationYear Year { get; set; }

    /// <summary>
    /// The first year the group is calculated in: the CommenceCalculationYear year when opening
    /// balances are given, otherwise the year holding the commencement date. Returns null when
    /// Years is null or the chosen input is missing.
    /// </summary>
    [Editable(false)]
    public DepreciationYear FirstYear
    {
        get
        {
            if (Years == null)
                return null;

            // Each branch needs its own input: opening balances need a nonzero
            // CommenceCalculationYear, and the other case needs a commencement date after
            // DateTime.MinValue. Otherwise the result falls through to null.
            if (ProvideOpeningBalances && !CommenceCalculationYear.IsNullOrZero())
                return Years.GetYear(CommenceCalculationYear);
            else if (!ProvideOpeningBalances && CommenceDepreciationDate_DateTime > DateTime.MinValue)
                return Years.GetYear(CommenceDepreciationDate_DateTime);

            return null;
        }
    }
    [Editable(false)]
    public DepreciationYear LastYear
    {
        get
        {
            if (Years == null)
                return null;
            DepreciationYear returnval = default;
            // this is irrelevant for group types other than Pool because disposal in Accounting and 
            // Decline in Value has no influence on the repeating rules.  One exception here, immediate write
            // off depreciation methods do rely on disposal date.
            // The returnval will only be used if it actually is used (if it is not correctly parsed, it is ignored)
            if (DisposalDate_DateTime > DateTime.MinValue && DepreciationPool == DepreciationPool.None)
                returnval = Years.GetYear(DisposalDate_DateTime);

            // Without a usable disposal year, for example when the group is pooled or has no
            // disposal date, the last loaded year is used.
            return returnval ?? Years.LastOrDefault();
        }
    }

    /// <summary>
    /// The depreciation record for the specified year
    /// </summary>
    [Editable(false)]
    public DepreciationRecord DepreciationRecord
    {
        get
        {
            // Needs Year to be set first; the record is then matched by the year's Id.
            if (Year == null || DepreciationRecords.IsEmpty())
                return null;

            return DepreciationRecords.FirstOrDefault(r => r.YearId == Year.Id);
        }
    }

    /// <summary>
    /// Adds the AssetId check to the structural checks, so an unsaved asset (AssetId 0) always
    /// fails.
    /// </summary>
    public override bool IsValid()
    {
        if (!string.IsNullOrEmpty(ValidateAssetId()))
            return false;

        return IsValidButAssetNotSaved();
    }

    /// <summary>
    /// Used when we need to validate the structure of the Group, but we dont want to return false
    /// because the AssetId is not saved
    /// </summary>
    public bool IsValidButAssetNotSaved()
    {
        // Stops at the first check that returns a message; checks that come later are not
        // evaluated.
        if (!string.IsNullOrEmpty(ValidateCommenceDepreciationDate()))
            return false;
        if (!string.IsNullOrEmpty(ValidateProvideOpeningBalances()))
            return false;
        if (!string.IsNullOrEmpty(ValidateCommenceCalculationYear()))
            return false;
        if (!string.IsNullOrEmpty(ValidateDepreciationPool()))
            return false;
        if (!string.IsNullOrEmpty(ValidateYearEnteredPool()))
            return false;
        if (!string.IsNullOrEmpty(ValidateDisposalDate()))
            return false;

        return true;
    }

    #region Validation

    /// <summary>
    /// Per-property error lookup used by bindings. Each date's string, display and DateTime names
    /// share one validator, so the error shows on whichever one is bound. Names with no rule return
    /// an empty string.
    /// </summary>
    [Editable(false)]
    public override string this[string columnName]
    {
        get
        {
            string result = null;
            switch (columnName)
            { 
                case nameof(AssetId):
                    result = ValidateAssetId();
                    break;
                case nameof(CommenceDepreciationDate):
                    result = ValidateCommenceDepreciationDate();
                    break;
                case nameof(CommenceDepreciationDate_Display): 
                    result = ValidateCommenceDepreciationDate();
                    break;
                case nameof(CommenceDepreciationDate_DateTime):
                    result = ValidateCommenceDepreciationDate();
                    break;
                case nameof(ProvideOpeningBalances):
                    result = ValidateProvideOpeningBalances();
                    break;
                case nameof(CommenceCalculationYear):
                    result = ValidateCommenceCalculationYear();
                    break;
                case nameof(DepreciationPool):
                    result = ValidateDepreciationPool();
                    break;
                case nameof(YearEnteredPool):
                    result = ValidateYearEnteredPool();
                    break;
                case nameof(DisposalDate):
                    result = ValidateDisposalDate();
                    break;
                case nameof(DisposalDate_Display):
                    result = ValidateDisposalDate();
                    break;
                case nameof(DisposalDate_DateTime):
                    result = ValidateDisposalDate();
                    break;
                default:
                    result = string.Empty;
                    break;
            }
            return result;
        }
    }

    string ValidateAssetId()
    {
        if (AssetId == 0)
            return "Depreciation Group must belong to an Asset";

        return string.Empty;
    }

    string ValidateCommenceDepreciationDate()
    {
        // With no opening balances, a commencement date is required.
        if (!ProvideOpeningBalances && CommenceDepreciationDate_DateTime == DateTime.MinValue)
            return "Must supply a valid commencement date or provide opening balances";

        // Empty Years gives this error even when opening balances are provided. Without opening
        // balances, a date earlier than the first year's start also fails; for example, a
        // commencement in a year before the first loaded year fails here.
        if (Years.IsEmpty() || (!ProvideOpeningBalances && CommenceDepreciationDate_DateTime < Years.First().StartDate_DateTime))
            return "The acquisition date precedes the available years of calculation, please provide opening balances or specify a later date";

        return string.Empty;
    }

    string ValidateProvideOpeningBalances()
    {
        // A null Years always gives this error. Without opening balances, the commencement date
        // must fall inside one of the loaded years, so a date before the first year or after the
        // last one fails.
        if (Years == null || (!ProvideOpeningBalances 
            && (CommenceDepreciationDate_DateTime == DateTime.MinValue 
            || !Years.Any(r => r.DateFallsInYear(CommenceDepreciationDate_DateTime)))))
            return "You must provide opening balances as the acquisition date precedes any available depreciation years.";

        return string.Empty;
    }

    string ValidateCommenceCalculationYear()
    {
        // A zero CommenceCalculationYear counts as missing, the same as null.
        if (ProvideOpeningBalances && CommenceCalculationYear.IsNullOrZero())
            return "Please supply the year in which you wish to commence calculation";

        return string.Empty;
    }

    string ValidateDepreciationPool()
    {
        // The Pool method needs an actual pool type.
        if (DepreciationMethod == DepreciationMethod.Pool && DepreciationPool == DepreciationPool.None)
            return "You have selected the pooling depreciation method, please select a pool type";

        // Any exception from the year lookups below, such as reading a year that GetYear did not
        // find, is swallowed and the pool check passes.
        try
        {
            // Checks a group pooled from commencement: the year holding the commencement date must
            // use small business depreciation before the General Pool is allowed.
            if (!ProvideOpeningBalances && !Years.GetYear(CommenceDepreciationDate_DateTime).UseSmallBusinessDepreciation
                && DepreciationMethod == DepreciationMethod.Pool && DepreciationPool == DepreciationPool.GeneralPool)
                return "You are not using Small Business Depreciation Rules for this year, not eligible to enter this asset into the General Pool";

            // Checks a group that moves into the General Pool later: the year it entered must use
            // small business depreciation.
            if (!Years.GetYear(YearEnteredPool).UseSmallBusinessDepreciation
                && DepreciationMethod != DepreciationMethod.Pool && DepreciationPool == DepreciationPool.GeneralPool)
                return "You are not able to add this asset to the General Pool in this year as you are not using the Small Business Depreciation Rules for this year";
        }
        catch { }

        return string.Empty;
    }

    string ValidateYearEnteredPool()
    {
        // A group that joins a pool after commencement, using a method other than Pool, must say
        // which year it joined.
        if (DepreciationPool != DepreciationPool.None
            && DepreciationMethod != DepreciationMethod.Pool && YearEnteredPool.IsNullOrZero())
            return "Please supply the year that you commenced using the pool";

        if (!Years.IsEmpty() && DisposalDate_DateTime != DateTime.MinValue && !YearEnteredPool.IsNullOrZero())
        {
            var disposalYear = Years.GetYear(DisposalDate_DateTime);
            var enteredPoolYear = Years.GetYear(YearEnteredPool);
            // For example, disposal in the 2021 year with the pool entered in 2022 fails. The
            // check is skipped if either year can't be found in Years.
            if (disposalYear != null && enteredPoolYear != null && disposalYear.Year < enteredPoolYear.Year)
                return "You cannot add the asset to a pool in a year after the asset is disposed";
        }

        // If calculation starts in or after the year the group entered the pool (for example,
        // FirstYear 2020 and entry year 2019), the group is already pooled for every calculated
        // year, so the Pool method is suggested.
        if (FirstYear != null && DepreciationMethod != DepreciationMethod.Pool && !YearEnteredPool.IsNullOrZero()
            && Years.GetYear(YearEnteredPool) is DepreciationYear enteredYear && FirstYear.Year >= enteredYear.Year)
            return $"You should change the depreciation method to pool as we are only commencing calculation from the {FirstYear.Year} financial year";

        return string.Empty;
    }

    string ValidateDisposalDate()
    {
        // A blank date together with a zero disposal value means the group has not been disposed,
        // so nothing more is checked.
        if (string.IsNullOrEmpty(DisposalDate) && DisposalValue == 0)
            return string.Empty;

        // Reached when either a date or a value was given, so the date must convert to something
        // after DateTime.MinValue.
        if (DisposalDate_DateTime == DateTime.MinValue)
            return "Please enter a valid disposal date or leave blank";

        if (!ProvideOpeningBalances && DisposalDate_DateTime < CommenceDepreciationDate_DateTime)
            return "Disposal date must be after acquisition date";

        // With opening balances, the disposal can't come before the start of the year whose Id
        // equals CommenceCalculationYear.
        if (ProvideOpeningBalances && !CommenceCalculationYear.IsNullOrZero() && DisposalDate_DateTime < Years.First(y => y.Id == CommenceCalculationYear).StartDate_DateTime)
            return "Disposal date cannot precede the provision of opening balances";

        // Only checked when the Asset object is attached; a group loaded with AssetId alone skips
        // this rule.
        if (Asset != null && IsDisposed && Asset.Additions.Any(a => a.Date_DateTime > DisposalDate_DateTime))
            return "Disposal date must be after any additions to the Asset";


        return string.Empty;
    }

    #endregion

    /// <summary>
    /// Leaves AssetId at 0 and Years null, so validation fails until both are supplied.
    /// </summary>
    public DepreciationGroup()
    {
    }

    /// <summary>
    /// The asset must be non-null. Years takes the asset's own Years reference rather than a
    /// separate list, which is the temporary copy the validators rely on.
    /// </summary>
    public DepreciationGroup(Asset asset, DepreciationType depreciationType)
    {
        Asset = asset;
        AssetId = asset.Id;
        DepreciationType = depreciationType;
        Years = asset.Years;
    }
}
