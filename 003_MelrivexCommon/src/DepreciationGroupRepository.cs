/*
 * Loads, saves and recalculates depreciation groups together with their per-year depreciation
 * records. Related assets come either from a list given to the constructor or from AssetRepository
 * lookups, and only the first path also loads the entity's years and the group's records. Save
 * writes the group through the base repository and then writes its records.
 * RecalculateDepreciationRecords first fills or trims the record list to the group's year range.
 * It then walks the records in year order, carrying each year's closing values into the next and
 * calling CalculateDepreciation for every unlocked year. Create and ReadAll throw, so groups must
 * be read through entity-scoped queries.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrivex.Common
{
    public sealed class DepreciationGroupRepository : RelationshipRepository<DepreciationGroup>
    {
        /// <summary>
        /// Optional preloaded assets. When set, AttachRelatedObjects matches assets from this list
        /// instead of querying, and it also loads years and records.
        /// </summary>
        private IEnumerable<Asset> Assets { get; set; }

        public DepreciationGroupRepository() : base("DepreciationGroups")
        {
        }

        public DepreciationGroupRepository(IEnumerable<Asset> assets) : base("DepreciationGroups")
        {
            this.Assets = assets;
        }


        public override DepreciationGroup Create(bool keepCon = false)
        {
            throw new NotImplementedException("Can't create DepreciationGroup directly, create object in memory and use Save method instead");
        }

        /// <summary>
        /// With preloaded assets, takes the group's asset from the list, puts all years of the
        /// asset group's entity on it, then loads the group's records for those years and links
        /// each record back to the group and its year. Without preloaded assets it only fetches the
        /// asset by id and returns, so years and records stay unset.
        /// </summary>
        public override void AttachRelatedObjects(DepreciationGroup item, bool keepCon = false)
        {
            if (this.Assets != null)
            {
                item.Asset = this.Assets.Where(a => a.Id == item.AssetId).FirstOrDefault();
            }
            else
            {
                item.Asset = new AssetRepository().FindByIdPOCO(item.AssetId, keepCon: false);
                return;
            }

            var allYears = new DepreciationYearRepository().ReadAll(item.Asset.AssetGroup.EntityId, true);
            item.Asset.Years = allYears;

            var yearIds = allYears.Select(i => i.Id).Distinct().ToArray();

            item.DepreciationRecords = new DepreciationRecordRepository().FindPOCO(new { YearId = yearIds, DepreciationGroupId = item.Id }, keepCon: false);

            foreach (var record in item.DepreciationRecords)
            {
                record.DepreciationGroup = item;
                record.Year = allYears.Where(y => y.Id == record.YearId).FirstOrDefault();

            }
        }

        /// <summary>
        /// Bulk form of the single-item overload. It returns early on null or empty input, or when
        /// no assets are found. Years and records are loaded only when assets were preloaded, and
        /// records are fetched in batches by Find. The entity check runs last, so it throws only
        /// after the groups have already been given their assets and records.
        /// </summary>
        public override void AttachRelatedObjects(IEnumerable<DepreciationGroup> items, bool keepCon = false)
        {
            bool AssetsLoaded = this.Assets != null;
            if (items == null || items.Count() < 1)
            {
                return;
            }


            var itemIds = items.Select(i => i.Id).Distinct().ToArray();

            var assets = new List<Asset>();
            if (AssetsLoaded)
            {
                //No need to create another list of Assets from an IEnumerable when we probably need a list for later
                assets = this.Assets.ToList();
            }
            else
            {
                var assetIds = items.Select(i => i.AssetId).Distinct().ToArray();

                // Passes the caller's keepCon through, unlike the record queries, which always
                // pass false.
                assets = new AssetRepository().FindPOCO(new { Id = assetIds }, keepCon: keepCon).ToList();

            }

            if (assets == null || assets.Count() < 1)
            {
                return;
            }

            List<DepreciationYear> allYears = null;
            List<DepreciationRecord> allRecords = null;
            if (AssetsLoaded) // don't like this but needed someway to avoid re-referencing asset years
            {

                // Years are read for the first asset's entity only. The SameEntity check at the
                // end rejects collections that span more than one entity.
                allYears = new DepreciationYearRepository().ReadAll(entityId: assets.FirstOrDefault().AssetGroup.EntityId, keepCon: true).ToList();

                var yearIds = allYears.Select(i => i.Id).Distinct().ToArray();

                allRecords = Find(yearIds, itemIds).ToList();
            }




            foreach (var group in items)
            {
                group.Asset = assets.FirstOrDefault(a => a.Id == group.AssetId);
                if (group.Asset != null)
                {
                    // Without preloaded assets, allYears is still null here, so each asset's Years
                    // is set to null.
                    group.Asset.Years = allYears;
                    if (AssetsLoaded)
                    {
                        group.DepreciationRecords = allRecords.Where(r => r.DepreciationGroupId == group.Id).ToList();

                        foreach (var record in group.DepreciationRecords)
                        {
                            record.DepreciationGroup = group;
                            record.Year = allYears.Where(y => y.Id == record.YearId).FirstOrDefault();

                        }
                    }
                }
            }
            // SameEntity reads Asset.AssetGroup of every group, so a group whose asset was not
            // found also makes this throw, through SameEntity's catch returning false.
            if (!SameEntity(items))
            {
                throw new Exception("The collection of DepreciationGroups descend from more than one entity. Unable to calculate depreciation data.");
            }

        }

        /// <summary>
        /// Fetches records that match any of the years and any of the groups. Group ids are split
        /// into batches so that year ids plus group ids in one query stay within
        /// Central.QueryVariablePageSize. Example: a page size of 100 with 10 years leaves 90
        /// spaces, so 200 group ids are sent as batches of 90, 90 and 20.
        /// </summary>
        IEnumerable<DepreciationRecord> Find(int[] yearIds, int[] groupIds)
        {
            var depRecordRepository = new DepreciationRecordRepository();
            var records = new List<DepreciationRecord>();

            var spaces = Central.QueryVariablePageSize - yearIds.Length;
            if (groupIds.Length > spaces)
            {
                var itemsRemaining = groupIds.Length;
                while (itemsRemaining > 0)
                {
                    var loop = Math.Min(itemsRemaining, spaces);
                    // Skipping Length minus remaining gives the offset of the first group id not
                    // yet sent.
                    var myItemIds = groupIds.Skip(groupIds.Length - itemsRemaining).Take(loop).ToList();


                    records.AddRange(depRecordRepository.FindPOCO(new { YearId = yearIds, DepreciationGroupId = myItemIds }, keepCon: false).ToList());

                    itemsRemaining -= loop;

                }


            }
            else
            {
                records = depRecordRepository.FindPOCO(new { YearId = yearIds, DepreciationGroupId = groupIds }, keepCon: false).ToList();
            }

            return records;
        }


        public override IEnumerable<DepreciationGroup> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            throw new NotImplementedException("Cannot read all depreciation groups, they must be limited at least by an entity or asset group so that entity Id is consistent when pulling up depreciation records");
        }
        /// <summary>
        /// Saves the group with the connection held open, and saves its records only if the group
        /// save succeeded. It then closes the connection unless the caller asked to keep it or
        /// supplied a transaction. Returns true only when both saves succeed.
        /// </summary>
        public override bool Save(DepreciationGroup item, bool keepCon = false, IDbTransaction transaction = null)
        {
            bool success = base.Save(item, keepCon: true, transaction: transaction);
            bool successRecords = false;
            if (success)
            {
                successRecords = new DepreciationRecordRepository().SaveDepreciationRecords(item, item.DepreciationRecords, transaction);
            }
            if (!keepCon && transaction == null)
            {
                Database.CloseOpenConnection();
            }

            return success && successRecords;
        }

        /// <summary>
        /// Returns true for null or empty input. Otherwise it compares every group's asset-group
        /// entity id with the first one's. Any exception, such as a group with no asset attached,
        /// counts as false.
        /// </summary>
        bool SameEntity(IEnumerable<DepreciationGroup> items)
        {
            try
            {
                if (items == null || items.Count() < 1)
                {
                    return true;
                }
                var entityId = items.FirstOrDefault().Asset.AssetGroup.EntityId;

                foreach (var item in items)
                {
                    if (item.Asset.AssetGroup.EntityId != entityId)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }




        }

        /// <summary>
        /// Rebuilds every unlocked year's record from the group's settings and the previous year's
        /// closing values, then stores the sorted list back on the group. Nothing is recalculated
        /// when the group fails IsValidButAssetNotSaved or has no records.
        /// </summary>
        public void RecalculateDepreciationRecords(DepreciationGroup group)
        {
            TrimDepreciationRecords(group);
            if (group.DepreciationRecords == null || group.DepreciationRecords.Count() < 1 || !group.IsValidButAssetNotSaved() )
            {
                return; //can't calculate something without records
            }

            // Sorting by calendar year matters because each record takes its cost, carrying amount
            // and rate from the record just before it.
            var records = group.DepreciationRecords.OrderBy(r => r.Year.Year).ToList();

            var firstRecord = records.First();

            // The first record's residual value, private percent and self-assessed flag are the
            // reference. Once any record differs from it, the flag stays true, and the group's
            // value no longer overwrites that record or any later one. Example: first residual
            // 500, third 700, so the third and later records keep their own residual.
            var construction_ResidualValue = firstRecord.ResidualValue;
            bool differenceResidual = false;

            var construction_privatePercent = firstRecord.PrivatePercent;
            bool differencePrivatePercent = false;

            var commercialBuilding_isRateSelfAssessed = firstRecord.IsRateSelfAssessed;
            bool difference_isRateSelfAssessed = false;

            for (int i = 0; i < records.Count(); i++)
            {
                var record = records[i];
                DepreciationRecord earlierRecord = null;
                int PoolYearNo = 0;

                if (i > 0)
                {
                    earlierRecord = records[i - 1];
                }

                // Locked years are skipped, but they stay in the list and still act as
                // earlierRecord for the next year, so their stored closing values seed it.
                if (!record.Year.IsLocked)
                {
                    // Sums the cost of the asset's additions dated within this year, rounded to
                    // whole units.
                    record.Additions = Math.Round(group.Asset.Additions.Where(a => record.Year.DateFallsInYear(a.Date_DateTime)).Sum(a => a.Cost), 0);

                    // Without opening balances, the group's own cost enters as a first-year
                    // addition. With opening balances it becomes the baseline Cost instead.
                    if (i == 0 && !group.ProvideOpeningBalances)
                    {
                        record.Additions += group.Cost;
                    }

                    // In later years, cost and carrying amount carry over from the previous
                    // record's closing values. Adjusted cost normally builds on the prior adjusted
                    // cost, but any addition marks the rate as changed, which rebases it on the
                    // prior closing carrying amount. Example: prior adjusted cost 10,000, prior
                    // closing carrying amount 6,000 and additions 1,000 give 7,000, not 11,000.
                    if (i > 0)
                    {
                        record.Cost = Math.Round(earlierRecord.ClosingCost, 0);
                        record.AdjustedCost = Math.Round(earlierRecord.AdjustedCost + record.Additions + record.CarryingAmountAdjustments, 0);
                        record.OpeningCarryingAmount = earlierRecord.ClosingCarryingAmount;
                        if (record.Additions > 0)
                        {
                            record.IsRateChanged = true;
                        }

                        if (record.IsRateChanged)
                        {
                            record.AdjustedCost = Math.Round(earlierRecord.ClosingCarryingAmount + record.Additions + record.CarryingAmountAdjustments, 0);
                        }


                    }
                    else if (group.ProvideOpeningBalances)
                    {

                        // only first one can have an opening carrying amount, or a baseline cost
                        record.Cost = group.Cost;
                        record.AdjustedCost = Math.Round(group.Cost + record.Additions + record.CarryingAmountAdjustments, 0);
                        record.OpeningCarryingAmount = group.OpeningCarryingAmount;
                    }
                    else
                    {
                        //cost=0

                        record.Cost = 0;
                        record.AdjustedCost = Math.Round(record.Additions + record.CarryingAmountAdjustments, 0);
                        record.OpeningCarryingAmount = 0;
                        // A first year without opening balances never keeps a changed rate, so the
                        // group rate is always applied to it below.
                        record.IsRateChanged = false;
                    }


                    //if residual is set to different am across any year, we do not want to overwrite the first input, so no dice on updating record

                    differenceResidual = differenceResidual ? true : record.ResidualValue != construction_ResidualValue;
                    differencePrivatePercent = differencePrivatePercent ? true : record.PrivatePercent != construction_privatePercent;
                    difference_isRateSelfAssessed = difference_isRateSelfAssessed ? true : record.IsRateSelfAssessed != commercialBuilding_isRateSelfAssessed;

                    if (!differenceResidual)
                    {
                        record.ResidualValue = Math.Round(group.ResidualValue, 0);
                    }

                    record.DepreciationMethod = group.DepreciationMethod;

                    if (!differencePrivatePercent)
                    {
                        record.PrivatePercent = group.PrivatePercent;
                    }

                    if (!record.IsRateChanged) //do this after so we've established previous record and we're not overwriting a changed rate value that we want
                    {
                        record.Rate = i == 0 ? group.Rate : earlierRecord.Rate; //rate always propogates
                    }

                    if (!difference_isRateSelfAssessed)
                    {
                        record.IsRateSelfAssessed = group.IsRateSelfAssessed;
                    }

                    // PoolYearNo 0 means the record is not pooled this year, and 1 is the first
                    // pool year.
                    PoolYearNo = 0;

                    record.DepreciationPool = DepreciationPool.None;
                    // For the Pool method with opening balances, the commencement calculation year
                    // counts as pool year 2, so it is not treated as a first year. Example:
                    // commencing 2020 gives record 2020 year 2 and 2021 year 3. Without opening
                    // balances, the year of the commence-depreciation date is year 1.
                    if (group.DepreciationMethod == DepreciationMethod.Pool)
                    {
                        record.DepreciationMethod = DepreciationMethod.Pool;
                        record.DepreciationPool = group.DepreciationPool;

                        if (record.DepreciationGroup.ProvideOpeningBalances)
                        {
                            PoolYearNo = record.Year.Year - record.DepreciationGroup.Years.GetYear(record.DepreciationGroup.CommenceCalculationYear).Year + 2;
                        }
                        else
                        {
                            PoolYearNo = record.Year.Year - record.DepreciationGroup.Years.GetYear(record.DepreciationGroup.CommenceDepreciationDate_DateTime).Year + 1;
                        }

                    }
                    else if (group.DepreciationPool != DepreciationPool.None && !group.YearEnteredPool.IsNullOrZero())
                    {
                        var poolYear = group.Years.GetYear(group.YearEnteredPool).Year;

                        if (record.Year.Year >= poolYear)
                        {
                            record.DepreciationMethod = DepreciationMethod.Pool;
                            record.DepreciationPool = group.DepreciationPool;

                        }

                        PoolYearNo = Math.Max(record.Year.Year - poolYear + 1, 0);

                    }

                    // Pooled years override the rate. In Classic mode the regular rate applies
                    // after the first pool year, or whenever the asset entered the pool later;
                    // otherwise the initial rate for the commencement date applies. In Pattern
                    // mode the rate is the pattern entry whose Year equals PoolYearNo.
                    if (PoolYearNo > 0)
                    {
                        var poolDetails = record.DepreciationGroup.GetPoolDetails(record.Year.TaxYear);
                        if (poolDetails.PoolMode == PoolMode.Classic)
                        {

                            if (PoolYearNo > 1 || !group.YearEnteredPool.IsNullOrZero())
                            {
                                record.Rate = poolDetails.Rates.RegularRate;
                            }
                            else
                            {
                                record.Rate = poolDetails.Rates.GetInitialRate(group.CommenceDepreciationDate_DateTime);

                            }

                        }
                        else if (poolDetails.PoolMode == PoolMode.Pattern)
                        {
                            record.Rate = (decimal)poolDetails.GetRatePattern(group.CommenceDepreciationDate_DateTime).Where(p => p.Year == PoolYearNo).FirstOrDefault().Rate;
                        }

                        record.PoolAdjustmentToPrivatePercent = 0;



                        // DisposalValue read here is still the value stored by the previous
                        // calculation, because it is zeroed and set again only further down. The
                        // adjustment is taken from the group's disposal-average private percent in
                        // a disposal year, then carried into later years.
                        if (poolDetails.PrivatePercentRecalculatedOnDisposal)
                        {
                            if (PoolYearNo > 0 && record.DisposalValue > 0)
                            {
                                record.PoolAdjustmentToPrivatePercent = group.DisposalAveragePrivatePercent - record.PrivatePercent;
                            }
                            else if (earlierRecord != null && earlierRecord.PoolAdjustmentToPrivatePercent != 0)
                            {
                                if (earlierRecord.DisposalValue != 0)
                                {
                                    record.PoolAdjustmentToPrivatePercent = (earlierRecord.ClosingCarryingAmount == 0 ? 0 : (1 - earlierRecord.PoolClosingBalance / (earlierRecord.ClosingCarryingAmount) - earlierRecord.PrivatePercent));
                                }
                                else
                                {
                                    record.PoolAdjustmentToPrivatePercent = earlierRecord.PoolAdjustmentToPrivatePercent + earlierRecord.PrivatePercent - record.PrivatePercent;
                                }
                            }
                        }

                    }

                    // Must run after the rate, costs and carrying amount above are set. It can
                    // return early, setting only CalculationAudit and leaving Depreciation at its
                    // previous value.
                    CalculateDepreciation(record);



                    // PrivateCumulative is a running total of private depreciation. The first year
                    // starts from the group's opening decline not deducted when opening balances
                    // are provided, and from 0 otherwise.
                    if (i == 0)
                    {
                        if (group.ProvideOpeningBalances)
                        {
                            record.PrivateCumulative = group.OpeningDeclineNotDeducted;
                        }
                        else
                        {
                            record.PrivateCumulative = 0;
                        }

                        record.PrivateCumulative += record.PrivateDepreciation;

                    }
                    else
                    {
                        record.PrivateCumulative = earlierRecord.PrivateCumulative + record.PrivateDepreciation;
                    }

                    // The balancing adjustment is cleared only when the group is unpooled or the
                    // pool assesses disposals immediately; otherwise the stored value is kept. In
                    // a disposal year, pooled disposals without immediate assessment get a cost
                    // adjustment instead. Example: base cost 5,000, disposal 1,000 and balancing
                    // adjustment -2,000 give a cost adjustment of -2,000.
                    if (group.DepreciationPool == DepreciationPool.None || record.DepreciationGroup.GetPoolDetails(record.Year.TaxYear).DisposalAssessedImmediately == true)
                    {
                        record.BalancingAdjustment = 0;
                    }
                    record.DisposalValue = 0;
                    record.CostAdjustment = 0;
                    if (record.IsDisposed == true)
                    {
                        record.DisposalValue = Math.Round(group.DisposalValue, 0);

                        if (group.DepreciationPool == DepreciationPool.None)
                        {

                            record.BalancingAdjustment = -record.ClosingCarryingAmount;
                        }

                        if (group.DepreciationPool != DepreciationPool.None && record.DepreciationGroup.GetPoolDetails(record.Year.TaxYear).DisposalAssessedImmediately == true)
                        {
                            record.BalancingAdjustment = record.DisposalValue;
                        }
                        else
                        {
                            record.CostAdjustment = -(record.BaseCost - record.DisposalValue + record.BalancingAdjustment);
                        }

                        // A disposed record leaves no adjusted cost to carry forward.
                        record.AdjustedCost = 0;



                    }



                }
            }
            // After the first disposal year, records with no opening carrying amount, depreciation
            // or additions are dropped, and any later ones that remain are flagged
            // PreviouslyDisposed. Example: disposal in 2021 drops an empty 2022 record but keeps a
            // 2022 record that has additions.
            int? disposedYear = records.FirstOrDefault(r => r.IsDisposed == true)?.Year.Year;

            if (disposedYear.HasValue)
            {
                records.RemoveAll(r => r.OpeningCarryingAmount == 0 && r.Depreciation == 0 && r.Additions == 0 && r.Year.Year > disposedYear.Value);
                records.Where(r => r.Year.Year > disposedYear.Value).ForEach(r => r.PreviouslyDisposed = true);
            }
            group.DepreciationRecords = records;

        }
        /// <summary>
        /// Computes one record's depreciation, prorated by the days held within its year. Holding
        /// starts at the later of the commencement date (or, with opening balances, the
        /// commencement year's start) and the year's start. It ends at the earlier of the disposal
        /// date and the year's end, but only for unpooled records with a disposal date. A
        /// commencement after the record's year throws ArgumentException; missing inputs only set
        /// CalculationAudit and return.
        /// </summary>
        public void CalculateDepreciation(DepreciationRecord record)
        {
            if (!record.DepreciationGroup.IsValidButAssetNotSaved())
            {
                record.CalculationAudit = "Please supply full details for this asset before this will recalculate";
                return;
            }

            var years = record.DepreciationGroup.Years.OrderBy(y => y.Year).ToList();

            if (!record.DepreciationGroup.ProvideOpeningBalances && record.DepreciationGroup.CommenceDepreciationDate_DateTime > record.Year.EndDate_DateTime)
            {
                throw new ArgumentException("Commence depreciation date is after the record Year");
            }
            if (record.DepreciationGroup.ProvideOpeningBalances
                    && record.DepreciationGroup.CommenceCalculationYear > record.Year.Id)
            {
                throw new ArgumentException("Commence calculation year is after the record Year");
            }

            var commenceCalculationDate = DateTime.MinValue;

            if (record.DepreciationGroup.ProvideOpeningBalances)
            {
                var commenceYearpOCO = years.Where(y => y.Id == record.DepreciationGroup.CommenceCalculationYear).FirstOrDefault();

                if (commenceYearpOCO == null)
                {
                    record.CalculationAudit = "Must supply a commencement year first before this will recalculate";
                    return;
                }
                commenceCalculationDate = commenceYearpOCO.StartDate_DateTime;
            }
            else
            {
                if (string.IsNullOrEmpty(record.DepreciationGroup.CommenceDepreciationDate))
                {
                    record.CalculationAudit = "Must supply an acquisition date before this will recalculate";
                    return;
                }
                commenceCalculationDate = record.DepreciationGroup.CommenceDepreciationDate_DateTime;
            }

            DateTime startDate = new[] { commenceCalculationDate, record.Year.StartDate_DateTime }.Max();

            DateTime endDate = DateTime.MinValue;
            if (!string.IsNullOrEmpty(record.DepreciationGroup.DisposalDate) && record.DepreciationPool == DepreciationPool.None)
            {
                endDate = new[] { record.DepreciationGroup.DisposalDate_DateTime, record.Year.EndDate_DateTime }.Min();
                if (endDate < startDate)
                {
                    record.CalculationAudit = "Disposal date precedes year of depreciation calculation and/or purchase date, correct before this will recalculated";
                    return;
                }
            }
            else
            {
                endDate = record.Year.EndDate_DateTime; //disposed in pool year, do not change depreciation usage days
            }

            // Both counts include the end day. Example: a non-leap year from 1 Jul to 30 Jun is
            // 365 days, and commencing 1 Jan gives 181 days held, a ratio of 181/365.
            int daysHeld = (endDate - startDate).Days + 1;
            int daysInYear = (record.Year.EndDate_DateTime - record.Year.StartDate_DateTime).Days + 1;
            decimal ratio = decimal.Divide(daysHeld, daysInYear);


            // The opening adjustable value, which caps Prime Cost, Diminishing Value and Capital
            // Works deductions so they never exceed what remains. Example: adjusted cost 10,000 at
            // a rate of 0.2 over 181/365 gives 991.78, which stays under the cap.
            var baseValue = record.OpeningCarryingAmount + record.Additions + record.CarryingAmountAdjustments;

            decimal depreciation = 0;


            switch (record.DepreciationMethod)
            {
                case DepreciationMethod.PrimeCost:
                    depreciation = Math.Min(record.AdjustedCost * record.Rate * ratio, baseValue);
                    record.CalculationAudit = $"Prime Cost Method, Adjusted Cost of {record.AdjustedCost:C0} x ( {daysHeld:F0} Days Held / {daysInYear:F0} Days in Year) x Rate of {record.Rate * 100:F2}%, limited to OAV of {baseValue:C0}";
                    break;
                case DepreciationMethod.DimishingValue:
                    depreciation = Math.Min(baseValue * record.Rate * ratio, baseValue);
                    record.CalculationAudit = $"Diminishing Value Method, Base Value of {baseValue:C0} x ( {daysHeld:F0} Days Held / {daysInYear:F0} Days in Year) x Rate of {record.Rate * 100:F2}%, limited to OAV of {baseValue:C0}";
                    break;
                    

                case DepreciationMethod.Pool:
                    var poolDetails = record.DepreciationGroup.GetPoolDetails(record.Year.TaxYear);
                    var poolMode = poolDetails.PoolMode;
                    if (poolMode == PoolMode.Classic)
                    {

                        // Classic pooling ignores the day ratio. It takes the opening pooled value
                        // at Rate plus this year's additions at the initial rate for the
                        // commencement date.
                        depreciation = (record.OpeningCarryingAmount + record.CarryingAmountAdjustments) * record.Rate + record.Additions * poolDetails.Rates.GetInitialRate(record.DepreciationGroup.CommenceDepreciationDate_DateTime);

                        record.CalculationAudit =
                            $"Pooled depreciation, opening pooled value of {record.OpeningCarryingAmount + record.CarryingAmountAdjustments:C0} attributable to this asset x Rate of {record.Rate * 100:F2}%, plus additions of {record.Additions:C0} x Rate of {poolDetails.Rates.GetInitialRate(record.DepreciationGroup.CommenceDepreciationDate_DateTime):F2}%";
                        break;
                    }
                    else if (poolMode == PoolMode.Pattern)
                    {
                        // Pattern pooling also ignores the day ratio and applies Rate to BaseCost.
                        depreciation = record.BaseCost * record.Rate;
                        record.CalculationAudit = $"Pooled depreciation, cost of {record.BaseCost + record.Additions:C0} attributable to this asset x Rate of {record.Rate * 100:F2}%";
                        break;
                    }
                    else //shouldn't be here if no pool mode
                    {
                        depreciation = 0;
                        record.CalculationAudit = "No pool rate applies in this year";
                        break;

                    }
                case DepreciationMethod.ImmediateWriteOff:
                    depreciation = baseValue;
                    record.CalculationAudit = $"Immediate write off of Opening Adjustable Value of {baseValue:C0}";
                    break;
                case DepreciationMethod.Manual:
                    // Manual keeps whatever depreciation is already stored on the record.
                    depreciation = record.Depreciation;
                    record.CalculationAudit = "User entered amount";
                    break;
                case DepreciationMethod.CapitalWorksDeductions:
                    depreciation = Math.Min(record.BaseCost * record.Rate * ratio, baseValue);
                    record.CalculationAudit = $"Capital Works Deductions, Cost of {record.BaseCost:C0} x ( {daysHeld:F0} Days Held / {daysInYear:F0} Days in Year) x Rate of {record.Rate * 100:F2}%, limited to OAV of {baseValue:C0}";
                    break;
                case DepreciationMethod.None:
                    depreciation = 0;
                    record.CalculationAudit = "No method specified";
                    break;
                    
            }

            // Amounts strictly between 0 and 1 become 1. Everything else is rounded to whole units
            // with Math.Round's default banker's rounding, so 2.5 becomes 2 and 3.5 becomes 4.
            if (depreciation < 1 && depreciation > 0)
            {
                record.Depreciation = 1; //depreciation under a dollar but greater than 0 is rounded up to a dollar
                return;
            }

            record.Depreciation = Math.Round(depreciation, 0);

        }

        /// <summary>
        /// Adds a record for every year in the group's first-to-last range that has none, and then
        /// removes records outside that range. Nothing changes when the group fails
        /// IsValidButAssetNotSaved. A new record takes the group's defaults if it is earlier than
        /// every existing record or none exist; otherwise it copies the latest record. Example:
        /// with 2021 and 2022 records, years visited in order 2019 to 2023 give 2019 the group's
        /// defaults, and 2020 and 2023 a copy of 2022.
        /// </summary>
        void TrimDepreciationRecords(DepreciationGroup group)
        {
            var allYears = group.Years;
            if (!group.IsValidButAssetNotSaved())
            {
                return;
            }

            var records = group.DepreciationRecords.ToList();
            int StartYear = group.FirstYear.Year;
            int EndYear = group.LastYear.Year;

            foreach (var year in allYears)
            {
                if (year.Year >= StartYear && year.Year <= EndYear)
                {
                    if (!records.Any(r => r.YearId == year.Id))
                    {
                        var new_record = new DepreciationRecord(year, group);
                        // if first years record or year of purchase


                        if (records.Count < 1 || year.Year < records.Min(r => r.Year.Year))
                        {
                            CopyDefaultValues(group, new_record);

                        }
                        else
                        {
                            CopyDefaultValues(records.Last(), new_record);
                        }
                        records.Add(new_record);



                        // Re-sorting after each addition keeps Last() pointing at the latest year
                        // for the next copy.
                        records = records.OrderBy(r => r.Year.Year).ToList();
                    }

                }
            }

            records.RemoveAll(r => r.Year.Year < StartYear);
            records.RemoveAll(r => r.Year.Year > EndYear);

            group.DepreciationRecords = records;
        }



        /// <summary>
        /// Seeds a new record with the five per-year settings of another record.
        /// </summary>
        void CopyDefaultValues(DepreciationRecord copyRecord, DepreciationRecord pasteRecord)
        {
            pasteRecord.ResidualValue = copyRecord.ResidualValue;
            pasteRecord.DepreciationMethod = copyRecord.DepreciationMethod;
            pasteRecord.PrivatePercent = copyRecord.PrivatePercent;
            pasteRecord.Rate = copyRecord.Rate;
            pasteRecord.IsRateSelfAssessed = copyRecord.IsRateSelfAssessed;

        }

        /// <summary>
        /// Seeds a new record with the same five settings taken from the group.
        /// </summary>
        void CopyDefaultValues(DepreciationGroup copyGroup, DepreciationRecord pasteRecord)
        {
            pasteRecord.ResidualValue = copyGroup.ResidualValue;
            pasteRecord.DepreciationMethod = copyGroup.DepreciationMethod;
            pasteRecord.PrivatePercent = copyGroup.PrivatePercent;
            pasteRecord.Rate = copyGroup.Rate;
            pasteRecord.IsRateSelfAssessed = copyGroup.IsRateSelfAssessed;

        }

    }
}
