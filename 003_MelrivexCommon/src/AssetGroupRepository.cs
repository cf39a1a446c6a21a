/*
 * Loads asset groups for one entity and drives the recalculation and reporting of their assets'
 * depreciation. Recalculation reads the entity's depreciation years, loads every asset in the
 * given groups, and attaches those years to each asset. It then has AssetRepository recompute
 * depreciation and bulk-saves the result. Reporting runs one four-table join per depreciation type
 * and turns the records into report rows, folding disposed assets into one net row per group. It
 * then pairs taxation rows with accounting rows by asset and group name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    /// <summary>
    /// Repository over the AssetGroups table; the name passed to the base becomes _tableName, which
    /// the report query below reads to build its FROM clause.
    /// </summary>
    public sealed class AssetGroupRepository : SortRepository<AssetGroup>
    {
        public AssetGroupRepository()
            : base("AssetGroups")
        {
        }

        /// <summary>
        /// Finds every group whose EntityId matches and recalculates them together; an entity with
        /// no groups only reports progress 0 and then 1.
        /// </summary>
        public void RecalculateEntity(int entityId, IProgress<double> progress = null)
        {
            IEnumerable<AssetGroup> groups = Find(new { EntityId = entityId });
            RecalculateAssetGroup(groups, progress);
        }

        /// <summary>
        /// Progress runs 0, then 0.1 once the assets are loaded, then whatever
        /// RecalculateDepreciation reports (it is handed 0.9), then 1 after the save. The groups
        /// must share one entity because a single set of years, read for the first group's entity,
        /// is given to every asset.
        /// </summary>
        public void RecalculateAssetGroup(IEnumerable<AssetGroup> assetGroups, IProgress<double> progress = null)
        {
            progress?.Report(0);
            if (assetGroups.IsEmpty())
            {
                progress?.Report(1);
                return;
            }
            if (!SameEntity(assetGroups))
            {
                throw new Exception("Can't recalculate Assets from multiple entities at once");
            }
            IEnumerable<DepreciationYear> years = new DepreciationYearRepository().ReadAll(assetGroups.First().EntityId, true);
            AssetRepository assetRepo = new AssetRepository();
            // Distinct keeps a group passed twice from appearing twice in the filter handed to
            // Find.
            int[] assetGroupIds = assetGroups.Select(i => i.Id).Distinct().ToArray();
            // ToList loads the assets once, so the objects that get years and are recalculated are
            // the same objects that are saved.
            IEnumerable<Asset> assets = assetRepo.Find(new { AssetGroupId = assetGroupIds }).ToList();
            assets.ForEach(a => a.Years = years);
            progress?.Report(0.1);
            assetRepo.RecalculateDepreciation(assets, progress, 0.9);
            new AssetRepository().BulkSave(assets);
            progress?.Report(1);
        }

        /// <summary>
        /// Returns an empty list without querying when entityId is 0 or year is null. Each row is
        /// one depreciation record joined back through its depreciation group and asset to the
        /// asset group, for one entity, one depreciation type and one year. Passing assetGroups
        /// limits it to those group ids, and poolsOnly drops records whose pool is None.
        /// </summary>
        public List<DepreciationRecord> GetDepreciationRecords(int entityId, DepreciationType type, DepreciationYear year, IEnumerable<AssetGroup> assetGroups = null, bool poolsOnly = false)
        {
            if (entityId == 0 || year == null)
            {
                return new List<DepreciationRecord>();
            }
            string sql = $@"SELECT
                    ag.*,
                    a.*,
                    dg.*,
                    r.*
                    
                    FROM {_tableName} ag
                    INNER JOIN {new AssetRepository()._tableName} a ON ag.Id = a.AssetGroupId
                    INNER JOIN {new DepreciationGroupRepository()._tableName} dg ON a.Id = dg.AssetId
                    INNER JOIN {new DepreciationRecordRepository()._tableName} r ON dg.Id = r.DepreciationGroupId    
                   
                    WHERE ag.EntityId = @EntityId AND
                    dg.DepreciationType = @DepreciationType AND
                    r.YearId = @Year";

            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("EntityId", entityId);
            parameters.Add("DepreciationType", type);
            parameters.Add("Year", year.Id);

            if (assetGroups != null)
            {
                // Extra conditions are appended to the WHERE clause before ORDER BY is added, so
                // ORDER BY must stay the last append.
                sql += @" AND
                    ag.Id in @AssetGroupIds ";
                parameters.Add("AssetGroupIds", assetGroups.Select(ag => ag.Id).ToArray());
            }
            if (poolsOnly)
            {
                sql += @" AND 
                    r.DepreciationPool <> @Pool ";
                parameters.Add("Pool", DepreciationPool.None);
            }

            sql += @" ORDER BY ag.SortOrder";
            // splitOn "Id" makes Dapper start a new object at each column named Id, so the select
            // order ag, a, dg, r must match the four type arguments. The mapper links the four
            // objects into one chain and gives both the record and its group the same year object
            // passed in.
            return Database.GetOpenConnection().Query<AssetGroup, Asset, DepreciationGroup, DepreciationRecord, DepreciationRecord>(sql, (ag, a, dg, r) =>
            {
                r.DepreciationGroup = dg;
                r.DepreciationGroup.Asset = a;
                r.DepreciationGroup.Asset.AssetGroup = ag;
                r.Year = year;
                r.DepreciationGroup.Year = year;
                return r;
            }, parameters, splitOn: "Id").ToList();
        }
        /// <summary>
        /// Builds one row per asset and group name holding the taxation and accounting summaries
        /// side by side. Each taxation row takes the first accounting row with the same AssetId and
        /// GroupName, and that row is removed so it cannot be paired twice. Accounting rows left
        /// unmatched are appended with no Taxation row, so an asset found only in accounting still
        /// shows.
        /// </summary>
        public IEnumerable<Model.Assets.ReportDtos.DepreciationReportAssetRow> GetDepreciationRecordsForBothAccountingAndTaxation(int entityId, DepreciationYear year, IEnumerable<AssetGroup> assetGroups = null, bool poolsOnly = false)
        {
            if (entityId == 0 || year == null)
            {
                return new List<Model.Assets.ReportDtos.DepreciationReportAssetRow>();
            }

            List<Model.Assets.ReportDtos.DepreciationReportRow> tax = SummariseReportRows(GetDepreciationRecords(entityId, DepreciationType.Taxation, year, assetGroups, poolsOnly),r=>r.DepreciationGroup?.Asset?.AssetGroup?.Name, true)
                ;
            List<Model.Assets.ReportDtos.DepreciationReportRow> accounting = SummariseReportRows(GetDepreciationRecords(entityId, DepreciationType.Accounting, year, assetGroups, poolsOnly),r=>r.DepreciationGroup?.Asset?.AssetGroup?.Name, true)
                ;

            List<Model.Assets.ReportDtos.DepreciationReportAssetRow> ret = tax.Select(t => new Model.Assets.ReportDtos.DepreciationReportAssetRow(t) { Taxation = t }).ToList();

            foreach (Model.Assets.ReportDtos.DepreciationReportAssetRow record in ret)
            {
                Model.Assets.ReportDtos.DepreciationReportRow accountingAssetRow = accounting.FirstOrDefault(a => a.AssetId == record.AssetId && record.GroupName==a.GroupName);
                if (accountingAssetRow != null)
                {
                    record.Accounting = accountingAssetRow;
                    accounting.Remove(accountingAssetRow);
                }
            }
            var accountingAssetRows = accounting.Select(t => new Model.Assets.ReportDtos.DepreciationReportAssetRow(t) { Accounting = t }).ToList();
            ret.AddRange(accountingAssetRows);
            return ret;
        }
        /// <summary>
        /// With summariseDisposedAssets false, every record becomes its own row. Otherwise records
        /// marked PreviouslyDisposed are grouped by the groupBy key, and each group is added into
        /// one "Net Disposed Pool Assets" row placed after all normal rows. The list passed in is
        /// changed: its disposed records are removed.
        /// </summary>
        public List<Model.Assets.ReportDtos.DepreciationReportRow> SummariseReportRows(List<DepreciationRecord> records, Func<DepreciationRecord, string> groupBy, bool summariseDisposedAssets)
        {
            if (!summariseDisposedAssets)
            {
                return records.Select(r => new Model.Assets.ReportDtos.DepreciationReportRow(r, groupBy)).ToList();
            }

            var ret = new List<Model.Assets.ReportDtos.DepreciationReportRow>();
            // ToList builds the groups now; left lazy, they would be built after RemoveAll below
            // had taken those records out and would come out empty.
            var summarisedRecords = records.Where(q => q.PreviouslyDisposed).GroupBy(groupBy).ToList();
            records.RemoveAll(r => r.PreviouslyDisposed);
            foreach (IGrouping<string, DepreciationRecord> recordRow in summarisedRecords)
            {
                var disposedRow = new Model.Assets.ReportDtos.DepreciationReportRow { GroupName = recordRow.Key, Name = "Net Disposed Pool Assets" };
                foreach (DepreciationRecord recordCell in recordRow)
                {
                    disposedRow.AddValues(recordCell);
                }
                ret.Add(disposedRow);
            }
            List<Model.Assets.ReportDtos.DepreciationReportRow> allRows = records.Select(r => new Model.Assets.ReportDtos.DepreciationReportRow(r, groupBy)).ToList();
            allRows.AddRange(ret);
            return allRows;
        }

        /// <summary>
        /// True for null or empty input and when every group carries the first group's EntityId; an
        /// exception while enumerating gives false. For EntityIds 4, 4, 7 the loop stops at the
        /// third and returns false.
        /// </summary>
        private bool SameEntity(IEnumerable<AssetGroup> items)
        {
            try
            {
                if (items == null || items.Count() < 1)
                {
                    return true;
                }
                int entityId = items.FirstOrDefault().EntityId;
                foreach (AssetGroup item in items)
                {
                    if (item.EntityId != entityId)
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
    }
}
