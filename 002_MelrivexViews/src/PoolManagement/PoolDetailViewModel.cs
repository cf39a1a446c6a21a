/*
 * Backs the pool detail window for one financial year. The constructor loads taxation and
 * accounting depreciation records and sums the closing balances and write-offs per pool in
 * CalculateTotals. It then sets the two "differs" flags by comparing those sums, creates the
 * commands and only then turns Live on. While Live, clearing GeneralPoolDiffers or
 * LowValuePoolDiffers copies that pool's taxation records onto its accounting records through
 * Pools.CopyTaxationToAccounting. Every totals setter raises a change notification, so bound
 * fields follow any recalculation.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Melrivex.Views.PoolManagement
{
    public class PoolDetailViewModel : ViewModelBase
    {
        private bool _IsLoading;

        /// <summary>
        /// Created once in the constructor and used there to fetch both record sets for the year's
        /// entity.
        /// </summary>
        public readonly AssetGroupRepository assetGroupRepository;

        public MahApps.Metro.Controls.MetroWindow Window { get; set; }

        public bool IsLoading
        {
            get { return _IsLoading; }
            set
            {
                _IsLoading = value;
                this.OnPropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// Set only in the constructor and raises no change notification.
        /// </summary>
        public string YearDescription { get; set; }

        /// <summary>
        /// Indicates whether we're in live mode, i.e. saving to the database
        /// at the time of property changes
        /// </summary>
        public bool Live { get; set; }

        /// <summary>
        /// Indicates whether the Taxation and Accounting General Pool balances differ
        /// </summary>
        private bool _GeneralPoolDiffers;
        /// <summary>
        /// Only a false value set while Live triggers the copy. Setting true, or setting anything
        /// before Live is on, just stores the flag and notifies.
        /// </summary>
        public bool GeneralPoolDiffers
        {
            get { return _GeneralPoolDiffers; }
            set
            {
                _GeneralPoolDiffers = value;
                if (!value && Live)
                {
                    Pools.CopyTaxationToAccounting(
                        TaxationRecords.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool),
                        AccountingRecords.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool));
                }
                this.OnPropertyChanged("GeneralPoolDiffers");
            }
        }

        private bool _LowValuePoolDiffers;
        public bool LowValuePoolDiffers
        {
            get { return _LowValuePoolDiffers; }
            set
            {
                _LowValuePoolDiffers = value;
                // Same rule as GeneralPoolDiffers, applied to records in the LowValuePool.
                if (!value && Live)
                {
                    Pools.
                        CopyTaxationToAccounting(
                            TaxationRecords.Where(r => r.DepreciationPool == DepreciationPool.LowValuePool),
                            AccountingRecords.Where(r => r.DepreciationPool == DepreciationPool.LowValuePool));
                }
                this.OnPropertyChanged("LowValuePoolDiffers");
            }
        }

        /// <summary>
        /// Both record sets are filtered by pool with Where in several places, so each filter runs
        /// again on every use.
        /// </summary>
        public IEnumerable<DepreciationRecord> TaxationRecords { get; set; }

        public IEnumerable<DepreciationRecord> AccountingRecords { get; set; }

        #region Properties

        /// <summary>
        /// The totals below follow one naming pattern from CalculateTotals: GP or LVP for the pool,
        /// Tax or Acc for the record type, and Bal or WO for the PoolClosingBalance or
        /// PoolWriteOffs sum.
        /// </summary>
        private decimal _GPTaxBal;
        public decimal GPTaxBal
        {
            get
            {
                return this._GPTaxBal;
            }
            set
            {
                _GPTaxBal = value;
                this.OnPropertyChanged("GPTaxBal");
            }
        }

        private decimal _GPTaxWO;
        public decimal GPTaxWO
        {
            get
            {
                return this._GPTaxWO;
            }
            set
            {
                _GPTaxWO = value;
                OnPropertyChanged("GPTaxWO");
            }
        }

        private decimal _GPAccBal;
        public decimal GPAccBal
        {
            get
            {
                return this._GPAccBal;
            }
            set
            {
                _GPAccBal = value;
                this.OnPropertyChanged("GPAccBal");
            }
        }

        private decimal _GPAccWO;
        public decimal GPAccWO
        {
            get
            {
                return this._GPAccWO;
            }
            set
            {
                _GPAccWO = value;
                OnPropertyChanged("GPAccWO");
            }
        }

        private decimal _LVPTaxBal;
        public decimal LVPTaxBal
        {
            get
            {
                return this._LVPTaxBal;
            }
            set
            {
                _LVPTaxBal = value;
                this.OnPropertyChanged("LVPTaxBal");
            }
        }

        private decimal _LVPTaxWO;
        public decimal LVPTaxWO
        {
            get
            {
                return this._LVPTaxWO;
            }
            set
            {
                _LVPTaxWO = value;
                OnPropertyChanged("LVPTaxWO");
            }
        }

        private decimal _LVPAccBal;
        public decimal LVPAccBal
        {
            get
            {
                return this._LVPAccBal;
            }
            set
            {
                _LVPAccBal = value;
                this.OnPropertyChanged("LVPAccBal");
            }
        }

        private decimal _LVPAccWO;
        public decimal LVPAccWO
        {
            get
            {
                return this._LVPAccWO;
            }
            set
            {
                _LVPAccWO = value;
                OnPropertyChanged("LVPAccWO");
            }
        }
        #endregion

        /// <summary>
        /// Each command is created in the constructor with this view model.
        /// </summary>
        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ICommand WriteOffTaxationCommand { get; set; }
        public ICommand WriteOffAccountingCommand { get; set; }

        public ICommand ResetTaxationCommand { get; set; }
        public ICommand ResetAccountingCommand { get; set; }

        public PoolDetailViewModel(MahApps.Metro.Controls.MetroWindow window, DepreciationYear year)
        {
            Window = window;
            this.assetGroupRepository = new AssetGroupRepository();

            // A year value of 2020 gives "2020 Financial Year".
            YearDescription = year.Year.ToString() + " Financial Year";
            TaxationRecords = assetGroupRepository.GetDepreciationRecords(year.EntityId, DepreciationType.Taxation, year);
            AccountingRecords = assetGroupRepository.GetDepreciationRecords(year.EntityId, DepreciationType.Accounting, year);

            // Totals must exist before the flags below, because each flag compares them.
            CalculateTotals();

            // Either balance or write-off totals differing is enough. Balances 1000 and 800 with
            // write-offs 0 and 0 give true.
            GeneralPoolDiffers = GPTaxBal != GPAccBal || GPTaxWO != GPAccWO;
            // For the low value pool, tax and accounting balances of 500 each with write-offs of
            // 50 and 0 give true.
            LowValuePoolDiffers = LVPTaxBal != LVPAccBal || LVPTaxWO != LVPAccWO;

            OKCommand = new OKCommand(this);
            CancelCommand = new CancelCommand(this);

            WriteOffTaxationCommand = new WriteOffTaxationCommand(this);
            WriteOffAccountingCommand = new WriteOffAccountingCommand(this);

            ResetTaxationCommand = new ResetTaxationCommand(this);
            ResetAccountingCommand = new ResetAccountingCommand(this);

            // Only now are we going to live mode
            // otherwise database gets updated as we read from it eh.
            Live = true;
        }

        /// <summary>
        /// Makes eight sums, one per pool, record type and figure. Each filters the records by pool
        /// and sums one decimal field. A pool with no records sums to 0. Records in any other pool,
        /// including NotAssigned, count in no total.
        /// </summary>
        public void CalculateTotals()
        {
            // The general pool comes first: taxation balance and write-offs here, then accounting
            // below.
            GPTaxBal = TaxationRecords.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool).
                Sum(r => r.PoolClosingBalance);

            GPTaxWO = TaxationRecords.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool).
                Sum(r => r.PoolWriteOffs);


            GPAccBal = AccountingRecords.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool).
                Sum(r => r.PoolClosingBalance);

            GPAccWO = AccountingRecords.Where(r => r.DepreciationPool == DepreciationPool.GeneralPool).
                Sum(r => r.PoolWriteOffs);


            // The low value pool follows the same pattern as the general pool sums above.
            LVPTaxBal = TaxationRecords.Where(r => r.DepreciationPool == DepreciationPool.LowValuePool).
                Sum(r => r.PoolClosingBalance);

            LVPTaxWO = TaxationRecords.Where(r => r.DepreciationPool == DepreciationPool.LowValuePool).
                Sum(r => r.PoolWriteOffs);


            LVPAccBal = AccountingRecords.Where(r => r.DepreciationPool == DepreciationPool.LowValuePool).
                Sum(r => r.PoolClosingBalance);

            LVPAccWO = AccountingRecords.Where(r => r.DepreciationPool == DepreciationPool.LowValuePool).
                Sum(r => r.PoolWriteOffs);
        }

    }
}
