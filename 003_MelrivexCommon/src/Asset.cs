/*
 * Models a depreciable asset within an asset group and keeps its acquisition date as text, with
 * DateTime and display views over it. Each asset owns a taxation DepreciationGroup and an
 * accounting DepreciationGroup. Depreciation years set on the asset are pushed down to both
 * groups, and the Year setter forwards a single year the same way. IsValid and the column indexer
 * combine per-field checks with each group's own IsValidButAssetNotSaved. AssetExtensions uses an
 * AssetRepository to attach related data to loaded assets and applies a year filter across a
 * sequence.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    [Table("Assets")]
    public class Asset : EditableTableBase<Asset>, ITableBase
    {
        #region Properties

        private string _Name;
        private string _Identifier;
        private string _Description;
        private string _AcquisitionDate;
        private bool _IsIntangible;
        private bool _IsMotorVehicle;
        private IEnumerable<DepreciationYear> _Years;
        private AssetGroup _AssetGroup;
        private IEnumerable<Addition> _Additions;
        private bool _IsSelected;
        

        public int Id { get; set; }

        public int AssetGroupId { get; set; }

        public string Name
        {
            get => _Name;
            set
            {
                _Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string Identifier
        {
            get => _Identifier;
            set
            {
                _Identifier = value;
                OnPropertyChanged("Identifier");
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
                _Description = value;
                OnPropertyChanged("Description");
            }
        }

        public string AcquisitionDate
        {
            get => _AcquisitionDate;
            set
            {
                _AcquisitionDate = value;
                OnPropertyChanged("AcquisitionDate");
            }
        }

        [Editable(false)]
        public DateTime AcquisitionDate_DateTime
        {
            get => DateConv.SQLToDate(AcquisitionDate);
            set
            {
                AcquisitionDate = DateConv.DateToSQL(value);
            }
        }

        [Editable(false)]
        public string AcquisitionDate_Display
        {
            // Falls back to the raw text when SQLToDisplay gives null, so unparseable input stays
            // visible.
            get => DateConv.SQLToDisplay(AcquisitionDate) ?? AcquisitionDate;
            set
            {
                DateTime parsed;
                // Parsable text is normalised to the SQL form; other text is stored unchanged for
                // ValidateAcquisitionDate to judge.
                if (DateTime.TryParse(value, out parsed))
                {
                    AcquisitionDate = DateConv.DateToSQL(parsed);
                }
                else
                {
                    AcquisitionDate = value;
                }
            }
        }

        public bool IsIntangible
        {
            get => _IsIntangible;
            set
            {
                _IsIntangible = value;
                OnPropertyChanged("IsIntangible");
            }
        }

        public bool IsMotorVehicle
        {
            get => _IsMotorVehicle;
            set
            {
                _IsMotorVehicle = value;
                OnPropertyChanged("IsMotorVehicle");
            }
        }

        [Editable(false)]
        public DepreciationGroup Taxation { get; set; }

        [Editable(false)]
        public DepreciationGroup Accounting { get; set; }

        [Editable(false)] 

        public IEnumerable<DepreciationYear> Years 
        {
            get => _Years;

            set
            {
                // The list is kept here and copied into whichever groups already exist. Groups
                // created afterwards, as in the constructor, do not receive it through this
                // setter.
                _Years = value;
                // Pass down to groups
                if(Accounting != null)
                    Accounting.Years = value;
                if(Taxation != null)
                    Taxation.Years = value;
            }
        }

        [Editable(false)]
        public DepreciationYear Year
        {

            // This property is write-only: nothing is stored on the asset, and if neither group is
            // set the assignment has no effect.
            set
            {
                // Pass down to groups
                if (Accounting != null)
                    Accounting.Year = value;
                if (Taxation != null)
                    Taxation.Year = value;
            }
        }

        /// <summary>
        /// Some variables (e.g., years) need to performed after
        /// the asset is serialised from the database. When this
        /// is done, the asset can set the asset (and consequently
        /// everything else).
        /// </summary>
        [Editable(false)]
        public AssetGroup AssetGroup
        {
            get => _AssetGroup;
            set
            {
                _AssetGroup = value;
                // A null group clears the reference but leaves AssetGroupId as it was.
                if (value != null) 
                    AssetGroupId = value.Id;
                OnPropertyChanged("AssetGroup");
            }
        }
        

        

        [Editable(false)]
        public IEnumerable<Addition> Additions 
        {
            // Lazily creates and keeps an empty list, so readers never see null and repeated reads
            // return the same instance.
            get => _Additions ?? (_Additions = new List<Addition>());
            set
            {
                _Additions = value;
                OnPropertyChanged("Additions");
            }
        }

        [Editable(false)]
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Checks run in order and stop at the first failure. Taxation and Accounting must both be
        /// set before calling, since the group check calls into them directly.
        /// </summary>
        public override bool IsValid()
        {
            // Validate each property to pass
            if (!string.IsNullOrEmpty(ValidateAssetGroupId()))
                return false;
            if (!string.IsNullOrEmpty(ValidateName()))
                return false;
            if (!string.IsNullOrEmpty(ValidateAcquisitionDate()))
                return false;
            if (!string.IsNullOrEmpty(ValidateDepreciationGroups()))
                return false;

            // If we got here, everything validated, return true
            return true;
        }

        [Editable(false)]
        public override string this[string columnName]
        {
            get
            {
                string result = null;
                // Taxation and Accounting are reported separately here, while IsValid checks them
                // together. Identifier, Description and the flags always report no error.
                switch (columnName)
                {
                    case "AssetGroupId":
                        result = ValidateAssetGroupId();
                        break;
                    case "Name":
                        result = ValidateName();
                        break;
                    case "AcquisitionDate":
                        result = ValidateAcquisitionDate();
                        break;
                    case "Taxation":
                        result = ValidateTaxation();
                        break;
                    case "Accounting":
                        result = ValidateAccounting();
                        break;
                    default:
                        result = string.Empty;
                        break;
                }
                return result;
            }
        }

        private string ValidateAssetGroupId()
        {
            if (AssetGroupId == 0)
                return "Asset must belong to an Asset Group";
            return string.Empty;
        }

        private string ValidateName()
        {
            // Null or empty fails; a whitespace-only name such as " " passes.
            if (string.IsNullOrEmpty(Name))
                return "Name must not be blank";
            return string.Empty;
        }

        private string ValidateAcquisitionDate()
        {
            // A text date that converts to DateTime.MinValue is treated as invalid.
            if (AcquisitionDate_DateTime == DateTime.MinValue)
                return "Must have a valid date";
            return string.Empty;
        }

        /// <summary>
        /// Used internally and alongside asset repository
        /// </summary>
        /// <param name="group"></param>
        /// <returns></returns>
        private string ValidateDepreciationGroups(string group = null)
        {
            // Taxation is checked first, so when both groups fail only the taxation errors are
            // returned, prefixed with "Taxation: ".
            if(!Taxation.IsValidButAssetNotSaved())
                return $"Taxation: {Taxation.ValidationErrors()}";
            if (!Accounting.IsValidButAssetNotSaved())
                return $"Accounting: {Accounting.ValidationErrors()}";
            return string.Empty;
        }

        private string ValidateTaxation()
        {
            if (!Taxation.IsValidButAssetNotSaved())
                return $"Taxation: {Taxation.ValidationErrors()}";
            return string.Empty;
        }

        private string ValidateAccounting()
        {
            if (!Accounting.IsValidButAssetNotSaved())
                return $"Accounting: {Accounting.ValidationErrors()}";
            return string.Empty;
        }

        

        #endregion

        #region Contructors

        public Asset()
        {
                 
        }

        /// <summary>
        /// assetGroup must not be null. When no years are passed, they are read from
        /// DepreciationYearRepository for the group's EntityId.
        /// </summary>
        public Asset(AssetGroup assetGroup, IEnumerable<DepreciationYear> years = null)
        {
            this.AssetGroupId = assetGroup.Id;
            this.AssetGroup = assetGroup;
            if(years == null)
                years = new DepreciationYearRepository().ReadAll(assetGroup.EntityId);
            // Years is set while both groups are still null, so the list is only stored on the
            // asset. The groups are created afterwards with a reference to this asset.
            this.Years = years;
            this.Taxation = new DepreciationGroup(this, DepreciationType.Taxation);
            this.Accounting = new DepreciationGroup(this, DepreciationType.Accounting);
        }

        public override string ToString()
        {
            // For example, Name "Van" and Identifier "V1" give "Van (V1) asset".
            return $"{Name} ({Identifier}) asset";
        }

        #endregion
    }

    public static class AssetExtensions
    {
        /// <summary>
        /// Hands the sequence to a new AssetRepository to attach related objects, passes keepCon
        /// through, and returns the same sequence for chaining.
        /// </summary>
        public static IEnumerable<Asset> AttachPOCO(this IEnumerable<Asset> assets, bool keepCon = false)
        {
            var assetRepo = new AssetRepository();
            assetRepo.AttachPOCO(assets, keepCon);
            return assets;
        }

        /// <summary>
        /// Sets Year on each asset so every group it has receives the filter year, then returns the
        /// same sequence.
        /// </summary>
        public static IEnumerable<Asset> AddYearFilter(this IEnumerable<Asset> assets, DepreciationYear year)
        {
            assets.ForEach(a =>
            {
                a.Year = year;
            });
            return assets;
        }
    }
}
