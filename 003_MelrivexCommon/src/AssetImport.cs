using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    /// <summary>
    /// Manager class for importing a set of <see cref="Asset"/> objects and relevant data
    /// </summary>
    public class AssetImport : TableBase
    {
        private Entity _Entity;
        private DepreciationYear _Year;
        private IEnumerable<AssetImportRecord> _AssetImportRecords;
        private bool _IdenticalTaxAndAccounting;

        public Entity Entity { get { return _Entity; } set { _Entity = value; this.OnPropertyChanged("Entity"); } }
        public DepreciationYear Year { get { return _Year; } set { _Year = value; this.OnPropertyChanged("Year"); } }

        public IEnumerable<AssetImportRecord> AssetImportRecords { get { return _AssetImportRecords; } set { _AssetImportRecords = value; this.OnPropertyChanged("AssetImportRecords"); } }

        public bool IdenticalTaxAndAccounting { get { return _IdenticalTaxAndAccounting; } set { _IdenticalTaxAndAccounting = value; this.OnPropertyChanged("IdenticalTaxAndAccounting"); } }

        /// <summary>
        /// This checks only that an entity, a year and a records collection are present; an empty
        /// collection still counts as valid.
        /// </summary>
        public override bool IsValid()
        {
            return this.Entity != null && this.Year != null && this.AssetImportRecords != null;
        }
    }

    /// <summary>
    /// Asset row from import
    /// </summary>
    public class AssetImportRecord
    {
        public AssetImportRecord()
        {

        }

        /// <summary>
        /// Import must be set before AddedInYear is called, because that method dereferences
        /// Import.Year.
        /// </summary>
        public AssetImportRecord(AssetImport assetImport)
        {
            this.Import = assetImport;
        }

        /// <summary>
        /// Parent AssetImport
        /// </summary>

        [Editable(false)]
        public AssetImport Import { get; set; }
        /// <summary>
        /// Identifier of asset group
        /// </summary>
        public string AssetGroup { get; set; }
        /// <summary>
        /// Name of asset
        /// </summary>
        public string AssetName { get; set; }
        /// <summary>
        /// Identifier of asset
        /// </summary>
        public string Identifier { get; set; }
        /// <summary>
        /// Date of asset acquisition
        /// </summary>
        public DateTime AcquisitionDate { get; set; }
        /// <summary>
        /// Taxation cost
        /// </summary>
        public decimal TaxCost { get; set; }
        /// <summary>
        /// Taxation opening value
        /// </summary>
        public decimal TaxOWDV { get; set; }
        /// <summary>
        /// Taxation rate
        /// </summary>
        public decimal TaxRate { get; set; }
        /// <summary>
        /// Taxation method (PC/DV/M/IWO)
        /// </summary>
        public string TaxMethod { get; set; }
        /// <summary>
        /// Taxation private percent
        /// </summary>
        public decimal TaxPvt { get; set; }
        /// <summary>
        /// Accounting cost
        /// </summary>
        public decimal AccCost { get; set; }
        /// <summary>
        /// Accounting opening value
        /// </summary>
        public decimal AccOWDV { get; set; }
        /// <summary>
        /// Accounting rate
        /// </summary>
        public decimal AccRate { get; set; }
        /// <summary>
        /// Accounting method (PC/DV/M/IWO))
        /// </summary>
        public string AccMethod { get; set; }

        /// <summary>
        /// This decides whether the asset is treated as a current-year addition or as brought
        /// forward with opening balances.
        /// </summary>
        public bool AddedInYear()
        {
            return this.Import.Year.DateFallsInYear(AcquisitionDate);
        }
    }
}
