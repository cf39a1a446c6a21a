/*
 * Supplies fixed depreciation pool settings for a tax year, plus small helpers for pool records.
 * Pools builds a new PoolDetails on each call. The general and low-value pools use ClassicRates
 * with an initial and a regular rate, while the software development pool uses a yearly rate
 * pattern chosen by date. A general or low-value pool asked for a year before its first year comes
 * back with Usable false and no rates. The helpers set BalancingAdjustment on records to write a
 * pool off, to clear it, or to copy it from taxation to accounting.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    /// <summary>
    /// Classic details fill Rates, pattern details fill GetRatePattern, and unusable details fill
    /// neither, so callers check Usable and PoolMode before reading them.
    /// </summary>
    public class PoolDetails
    {
        public DepreciationPool PoolType { get; set; }
        public int TaxYear { get; set; }

        public PoolMode PoolMode { get; set; }

        public ClassicRates Rates { get; set; }

        public Func<DateTime, List<RatePattern>> GetRatePattern { get; set; }

        public bool DisposalAssessedImmediately { get; set; }
        public decimal WriteOffPoolBalance { get; set; }

        public bool PrivatePercentRecalculatedOnDisposal { get; set; }

        public bool Usable { get; set; }
    }

    public class ClassicRates
    {
        /// <summary>
        /// Read only by the default GetInitialRate built in the constructor.
        /// </summary>
        private decimal InitialRate { get; }
        public decimal RegularRate { get; set; }

        public Func<DateTime, decimal> GetInitialRate { get; set; }

        /// <summary>
        /// Without getInitialRate the initial rate ignores the date; with one, the stored
        /// initialRate is never read.
        /// </summary>
        public ClassicRates(decimal initialRate, decimal regularRate, Func<DateTime, decimal> getInitialRate = null)
        {
            InitialRate = initialRate;
            RegularRate = regularRate;
            GetInitialRate = getInitialRate ?? (_ => InitialRate);
        }
    }

    public struct RatePattern
    {
        public int Year { get; set; }
        public double Rate { get; set; }
    }

    public static class Pools
    {
        /// <summary>
        /// Returns all three pools, including those marked unusable for the year, so callers must
        /// check Usable.
        /// </summary>
        public static IEnumerable<PoolDetails> GetAllPoolDetails(int taxYear)
        {
            return new List<PoolDetails>
            {
                GetGeneralPool(taxYear),
                GetLowValuePool(taxYear),
                GetSoftwareDevelopmentPool(taxYear)
            };
        }

        public static PoolDetails GetPoolDetails(DepreciationPool pool, DepreciationYear year)
        {
            if (year == null)
            {
                return null;
            }
            return GetPoolDetails(pool, year.TaxYear);
        }

        /// <summary>
        /// Pools with no case here, such as None, give null.
        /// </summary>
        public static PoolDetails GetPoolDetails(DepreciationPool pool, int taxYear)
        {
            switch (pool)
            {
                case DepreciationPool.GeneralPool:
                    return GetGeneralPool(taxYear);
                case DepreciationPool.LowValuePool:
                    return GetLowValuePool(taxYear);
                case DepreciationPool.SoftwareDevelopmentPool:
                    return GetSoftwareDevelopmentPool(taxYear);
                default:
                    return null;
            }
        }

        public static void WriteOff(IEnumerable<DepreciationRecord> records)
        {
            if (records == null)
            {
                return;
            }
            // Sets the adjustment to minus the closing carrying amount: a record closing at 800
            // gets -800.
            records.ForEach(r => r.BalancingAdjustment = -r.ClosingCarryingAmount);
        }

        public static void Reset(IEnumerable<DepreciationRecord> records)
        {
            if (records == null)
            {
                return;
            }
            records.ForEach(r => r.BalancingAdjustment = 0);
        }
        /// <summary>
        /// Each accounting record takes the adjustment of the first taxation record for the same
        /// asset id; with no match it is set to 0 rather than kept.
        /// </summary>
        public static void CopyTaxationToAccounting(IEnumerable<DepreciationRecord> TaxationRecords, IEnumerable<DepreciationRecord> AccountingRecords)
        {
            foreach (DepreciationRecord record in AccountingRecords)
            {
                DepreciationRecord taxationRecord = TaxationRecords.FirstOrDefault(tr=>tr.DepreciationGroup.AssetId==record.DepreciationGroup.AssetId);

                record.BalancingAdjustment =taxationRecord == null? 0 :taxationRecord.BalancingAdjustment;
            }
        }
        /// <summary>
        /// Before 2004 the pool is unusable. Otherwise it starts from a write-off balance of 1000
        /// with rates 0.15 and 0.30, and single years then override it. 2013 gives 6500, 2015 to
        /// 2018 give 20000, 2019 gives 30000, and 2020 gives 150000 with a date-dependent initial
        /// rate. 2021 keeps 1000 but raises the initial rate to 0.575; 2014 and years after 2021
        /// keep the starting values.
        /// </summary>
        private static PoolDetails GetGeneralPool(int taxYear)
        {
            if (taxYear < 2004)
            {
                return new PoolDetails
                {
                    PoolType = DepreciationPool.GeneralPool,
                    TaxYear = taxYear,
                    Usable = false
                };
            }

            var pd = new PoolDetails
            {
                PoolType = DepreciationPool.GeneralPool,
                TaxYear = taxYear,
                PoolMode = PoolMode.Classic,
                Rates = new ClassicRates(0.15m, 0.30m),
                WriteOffPoolBalance = 1000,
                PrivatePercentRecalculatedOnDisposal = true,
                Usable = true
            };
            if (taxYear == 2013)
            {
                pd.WriteOffPoolBalance = 6500;
            }
            else if (taxYear >= 2015 && taxYear <= 2018)
            {
                pd.WriteOffPoolBalance = 20000;
            }
            else if (taxYear == 2019)
            {
                pd.WriteOffPoolBalance = 30000;
            }
            else if (taxYear == 2020)
            {
                pd.WriteOffPoolBalance = 150000;
                // The initial rate depends on the date passed to GetInitialRate: 0.575 on or after
                // the date in the lambda, 0.15 before it.
                pd.Rates = new ClassicRates(0.15m, 0.30m, d =>
                {
                    return d >= new DateTime(2020, 3, 12) ? 0.575m : 0.15m;
                });
            }
            else if (taxYear == 2021)
            {
                pd.Rates = new ClassicRates(0.575m, 0.30m);
            }
            return pd;
        }

        /// <summary>
        /// Before 2000 the pool is unusable; afterwards it has the same rates every year and
        /// WriteOffPoolBalance stays 0.
        /// </summary>
        private static PoolDetails GetLowValuePool(int taxYear)
        {
            if (taxYear < 2000)
            {
                return new PoolDetails
                {
                    PoolType = DepreciationPool.LowValuePool,
                    TaxYear = taxYear,
                    Usable = false
                };
            }
            return new PoolDetails
            {
                PoolType = DepreciationPool.LowValuePool,
                TaxYear = taxYear,
                PoolMode = PoolMode.Classic,
                Rates = new ClassicRates(0.1875m, 0.375m),
                Usable = true
            };
        }

        /// <summary>
        /// Each pattern's rates add up to 1 (0+0.4+0.4+0.2 and 0+0.3+0.3+0.3+0.1), with nothing in
        /// year 1. taxYear is only recorded: the date passed to GetRatePattern picks the pattern,
        /// and this pool is never marked unusable.
        /// </summary>
        private static PoolDetails GetSoftwareDevelopmentPool(int taxYear)
        {
            var pre2015PatternList = new List<RatePattern>
            {
                new RatePattern {Year = 1, Rate = 0},
                new RatePattern {Year = 2, Rate = 0.4},
                new RatePattern {Year = 3, Rate = 0.4},
                new RatePattern {Year = 4, Rate = 0.2},
            };
            var post2015PatternList = new List<RatePattern>
            {
                new RatePattern {Year = 1, Rate = 0},
                new RatePattern {Year = 2, Rate = 0.3},
                new RatePattern {Year = 3, Rate = 0.3},
                new RatePattern {Year = 4, Rate = 0.3},
                new RatePattern {Year = 5, Rate = 0.1}
            };

            return new PoolDetails
            {
                PoolType = DepreciationPool.SoftwareDevelopmentPool,
                TaxYear = taxYear,
                PoolMode = PoolMode.Pattern,
                GetRatePattern = d =>
                {
                    return d >= new DateTime(2015, 7, 1) ? post2015PatternList : pre2015PatternList;
                },
                DisposalAssessedImmediately = true,
                Usable = true
            };
        }
    }
}
