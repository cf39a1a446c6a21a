/*
 * Loads and saves assets together with their Taxation and Accounting depreciation groups, their
 * additions and their depreciation years. The attach methods fill these related objects in after
 * the asset rows have been read, either one asset at a time or for a whole collection with a few
 * batched queries. Create and Update write the asset row first and then its groups and additions
 * in one transaction, opening their own transaction when the caller does not supply one. The
 * RecalculateDepreciation overloads hand each asset's two groups to DepreciationGroupRepository
 * for recalculation.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrivex.Common
{
    /// <summary>
    /// Repository for the <see cref="Asset"/> class, including establishing bulk relation to depreciation groups
    /// </summary>
    public sealed class AssetRepository : RelationshipRepository<Asset>
    {
        /// <summary>
        /// Create new assetRepository
        /// </summary>
        public AssetRepository() : base("Assets")
        {
        }

        /// <summary>
        /// Attach 1:1 relationships on the asset record
        /// </summary>
        public override void AttachRelatedObjects(Asset item, bool keepCon = false)
        {
            // Unlike the collection overload, this one does not set Years on the asset.
            item.AssetGroup = new AssetGroupRepository().FindById(item.AssetGroupId);

            var depGroups = new DepreciationGroupRepository(new List<Asset> { item }).Find(new { AssetId = item.Id });

            // Takes the first group of each type; either stays null when no such row exists, which
            // RecalculateDepreciation later rejects with an exception.
            item.Taxation = depGroups.FirstOrDefault(g => g.DepreciationType == DepreciationType.Taxation);
            item.Accounting = depGroups.FirstOrDefault(g => g.DepreciationType == DepreciationType.Accounting);

            item.Additions = new AdditionRepository().Find(new { AssetId = item.Id });
        }

        /// <summary>
        /// Attach 1:1 relationships on an IEnumerable of assets
        /// </summary>
        public override void AttachRelatedObjects(IEnumerable<Asset> items, bool keepCon = false)
        {
            // The early return matters because items.First() is used further down and would throw
            // on an empty collection.
            if (items.IsEmpty()) return;

            // All distinct group ids are fetched in one query and matched to the assets in memory.
            var assetgroups = new AssetGroupRepository().Find(new { Id = items.Select(i => i.AssetGroupId).Distinct().ToArray() });
            items.ForEach(a => a.AssetGroup = assetgroups.FirstOrDefault(g => g.Id == a.AssetGroupId));

            var ids = items.Select(i => i.Id).ToArray();

            var depGroups = new List<DepreciationGroup>();
            var repo = new DepreciationGroupRepository(items);
            // Long id lists are split into pages of Central.QueryVariablePageSize. With 2500 ids
            // and a page size of 1000, the loop fetches ids 0–999, 1000–1999 and then 2000–2499.
            if (ids.Length > Central.QueryVariablePageSize)
            {
                var total = ids.Length;
                while (total > 0)
                {
                    var batch = Math.Min(total, Central.QueryVariablePageSize);
                    // Skip(ids.Length - total) is the number of ids already fetched; for the third
                    // page above it is 2500 - 500 = 2000.
                    var pageids = ids.Skip(ids.Length - total).Take(batch).ToList();
                    depGroups.AddRange(repo.Find(new { AssetId = pageids }, true).ToList());

                    total -= batch;
                }

            }
            else
            {
                depGroups = repo.Find(new { AssetId = ids }, true).ToList();
            }

            // Above the page size, every addition is read and then filtered per asset in the loop
            // below, instead of querying by ids.
            var additions = ids.Length > Central.QueryVariablePageSize ? new AdditionRepository().ReadAll(true) : new AdditionRepository().Find(new { AssetId = ids }, true);

            // Years are read for the entity of the first item's group, which relies on the group
            // assignment above having run first; every item then receives this same collection.
            var years = new DepreciationYearRepository().ReadAll(items.First().AssetGroup.EntityId, keepCon);

            foreach (var item in items)
            {
                item.Taxation = depGroups.FirstOrDefault(g => g.DepreciationType == DepreciationType.Taxation && g.AssetId == item.Id);
                item.Accounting = depGroups.FirstOrDefault(g => g.DepreciationType == DepreciationType.Accounting && g.AssetId == item.Id);

                item.Additions = additions.Where(a => a.AssetId == item.Id);
                item.Years = years;
            }
        }

        /// <summary>
        /// Attach 1:1 relationships on an IEnumerable of assets as Plain Old CLR Objects (for use in WPF ComboBoxes only)
        /// </summary>
        public void AttachPOCO(IEnumerable<Asset> items, bool keepCon = false)
        {
            // This variant loads groups through FindPOCO, does not load additions, and takes the
            // entity for Years from the first fetched group.
            if (items.IsEmpty()) return;

            var assetgroupIds = items.Select(i => i.AssetGroupId).Distinct().ToArray();
            var assetgroups = new AssetGroupRepository().Find(new { Id = assetgroupIds });

            var ids = items.Select(i => i.Id).ToArray();
            var depGroups = new DepreciationGroupRepository().FindPOCO(new { AssetId = ids }, keepCon);
            var years = new DepreciationYearRepository().ReadAll(assetgroups.First().EntityId, keepCon);

            foreach (var item in items)
            {
                item.AssetGroup = assetgroups.FirstOrDefault(g => g.Id == item.AssetGroupId);

                item.Taxation = depGroups.FirstOrDefault(g => g.DepreciationType == DepreciationType.Taxation && g.AssetId == item.Id);
                item.Accounting = depGroups.FirstOrDefault(g => g.DepreciationType == DepreciationType.Accounting && g.AssetId == item.Id);

                item.Years = years;
            }
        }

        /// <summary>
		/// Create a new asset record.  This includes saving additions and on the depreciation group records
		/// </summary>
		public override bool Create(Asset asset, bool keepCon = false, IDbTransaction transaction = null)
        {
            // With no caller transaction, one is opened on the repository connection, committed,
            // disposed, and the connection is closed unless keepCon is set. A caller-supplied
            // transaction is neither committed nor disposed here.
            if (transaction == null)
            {
                try
                {
                    transaction = GetConnection().BeginTransaction();
                    Create(asset, transaction);
                    transaction.Commit();
                }
                catch
                {
                    try
                    {
                        // Any exception from Rollback is swallowed so that the original exception
                        // is the one rethrown.
                        transaction.Rollback();
                    }
                    catch { }
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                    if (!keepCon) Database.CloseOpenConnection();
                }
            }
            else
            {
                Create(asset, transaction);
            }

            // This returns true once the records are written, so callers can use the result
            // to detect success.
            return true;
        }
        /// <summary>
        /// The order matters here: the asset row is written first because its Id is then copied
        /// onto both depreciation groups and every addition before they are saved in the same
        /// transaction.
        /// </summary>
        private bool Create(Asset asset, IDbTransaction transaction)
        {
            try
            {
                // Passing keepCon as true keeps the connection open while the transaction is still
                // using it.
                base.Create(asset, true, transaction);

                asset.Taxation.AssetId = asset.Id;
                asset.Accounting.AssetId = asset.Id;

                var depRepo = new DepreciationGroupRepository(new List<Asset>() { asset });

                asset.Taxation.AssetId = asset.Id;
                depRepo.Save(asset.Taxation, true, transaction);

                asset.Accounting.AssetId = asset.Id;
                depRepo.Save(asset.Accounting, true, transaction);

                AdditionRepository additionRepo = new AdditionRepository();
                foreach (var addition in asset.Additions)
                {
                    addition.AssetId = asset.Id;
                    additionRepo.Save(addition, true, transaction);
                }
            }
            catch
            {
                try
                {
                    // Rolls back the transaction, including one supplied by the caller, before
                    // rethrowing the exception.
                    if (transaction != null) transaction.Rollback();
                }
                catch { }

                throw;
            }

            return true;
        }

        /// <summary>
        /// Write the current asset and all depreciation groups for the asset to DB
        /// </summary>
        public override bool Update(Asset item, bool keepCon = false, IDbTransaction transaction = null)
        {
            // Uses the same transaction and connection handling as Create.
            if (transaction == null)
            {
                try
                {
                    transaction = GetConnection().BeginTransaction();
                    Update(item, transaction);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                    throw;
                }
                finally
                {
                    transaction.Dispose();
                    if (!keepCon) Database.CloseOpenConnection();
                }
            }
            else
            {
                Update(item, transaction);
            }

            // Like Create, this reports true when the update succeeds.
            return true;
        }
        private bool Update(Asset item, IDbTransaction transaction)
        {
            base.Update(item, true, transaction);

            DepreciationGroupRepository repo = new DepreciationGroupRepository(new List<Asset>() { item });
            repo.Save(item.Taxation, true, transaction);
            repo.Save(item.Accounting, true, transaction);

            // Brings the stored additions in line with item.Additions, including deleting the ones
            // that were removed.
            SaveAdditions(item, item.Additions, transaction);

            return true;
        }
        /// <summary>
        /// Makes the stored additions match records and requires that the asset is already saved.
        /// For example, if the stored ids are 4, 5 and 6 and the records have ids 4, 6 and 0, then
        /// row 5 is deleted and all three records are passed to BulkSave.
        /// </summary>
        public void SaveAdditions(Asset asset, IEnumerable<Addition> records, IDbTransaction trans)
        {
            AdditionRepository repo = new AdditionRepository();

            if (asset.Id == 0) throw new Exception("Asset not saved, can't save Additions");

            foreach (var item in records) item.AssetId = asset.Id;

            // Reads the existing rows through the same transaction, so the read sees writes
            // already made within it.
            var existing = GetConnection().GetList<Addition>(new { AssetId = asset.Id }, trans).ToList();

            var remove = existing.Where(c => !records.Select(n => n.Id).Contains(c.Id));

            foreach (var item in remove) repo.Delete(item, true, trans);
            repo.BulkSave(records, true, trans);
        }

        /// <summary>
        /// Recalculate depreciation for all provided offline assets
        /// </summary>
        public void RecalculateDepreciation(IEnumerable<Asset> assets, IProgress<double> progress, double weightedProgress = 1)
        {
            // Passes null for years, so each asset keeps the Years it already has.
            this.RecalculateDepreciation(assets, progress, null, weightedProgress);
        }

        /// <summary>
        /// Recalculate all assets for the given DepreciationYear set
        /// </summary>
        public void RecalculateDepreciation(IEnumerable<Asset> assets, IProgress<double> progress, IEnumerable<DepreciationYear> years = null, double weightedProgress = 1)
        {
            // Holding the total as a double makes the progress division fractional. For example,
            // the third of four assets with a weight of 0.5 reports (3 / 4) * 0.5 = 0.375.
            double total = assets.Count();
            var assetList = assets.ToList();

            if (years != null)
            {
                // A supplied years collection replaces the Years on every asset before any
                // recalculation runs.
                assetList.ForEach(a => a.Years = years);
            }

            var repo = new DepreciationGroupRepository(assets);

            foreach (var asset in assets)
            {
                if (progress != null) progress.Report(((assetList.IndexOf(asset) + 1) / total) * weightedProgress);

                // A missing group stops the loop with an exception; assets earlier in the list
                // have already been recalculated by then.
                if (asset.Taxation == null || asset.Accounting == null) throw new Exception($"Unable to find depreciation group records for {asset.Identifier}: {asset.Name}. File is corrupt.");

                repo.RecalculateDepreciationRecords(asset.Taxation);
                repo.RecalculateDepreciationRecords(asset.Accounting);
            }
        }

        /// <summary>
        /// Recalculate depreciation for single provided offline asset
        /// </summary>
        public void RecalculateDepreciation(Asset asset)
        {
            // Unlike the collection overload, this one has no null check on the groups and reports
            // no progress.
            var repo = new DepreciationGroupRepository(new List<Asset>() { asset });

            repo.RecalculateDepreciationRecords(asset.Taxation);
            repo.RecalculateDepreciationRecords(asset.Accounting);
        }

    }
}
