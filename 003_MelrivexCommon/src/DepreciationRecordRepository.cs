/*
 * Loads and saves depreciation records, filling each record's Year and DepreciationGroup from
 * their own repositories. Create is blocked, so records are built in memory and stored through
 * SaveDepreciationRecords. That method first deletes the group's stored records that are missing
 * from the given set, then bulk-saves the set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    public sealed class DepreciationRecordRepository : RelationshipRepository<DepreciationRecord>
    {
        public DepreciationRecordRepository() : base("DepreciationRecords")
        {
        }

        public override DepreciationRecord Create(bool keepCon = false)
        {
            throw new NotImplementedException(
                "Can't create DepreciationRecord directly, create object in memory and use Save method");
        }

        public override void AttachRelatedObjects(DepreciationRecord item, bool keepCon = false)
        {
            item.Year = new DepreciationYearRepository().FindById(item.YearId, true);
            item.DepreciationGroup = new DepreciationGroupRepository().FindById(item.DepreciationGroupId, keepCon);
        }

        public override void AttachRelatedObjects(IEnumerable<DepreciationRecord> items, bool keepCon = false)
        {
            // Reads every year once and fetches the groups in one query by their distinct ids,
            // then matches them in memory. A record with no match gets null, which makes
            // IsAcquired and IsDisposed null.
            var years = new DepreciationYearRepository().ReadAll(true);
            var groupIds = items.Select(i => i.DepreciationGroupId).Distinct().ToArray();
            var groups = ((Repository<DepreciationGroup>)new DepreciationGroupRepository()).Find(new { Id = groupIds }, keepCon);

            foreach (var item in items)
            {
                item.Year = years.FirstOrDefault(y => y.Id == item.YearId);
                item.DepreciationGroup = groups.FirstOrDefault(g => g.Id == item.DepreciationGroupId);
            }
        }

        public bool SaveDepreciationRecords(DepreciationGroup group, IEnumerable<DepreciationRecord> records,
            IDbTransaction trans = null)
        {
            var repository = new DepreciationRecordRepository();

            // The group must already be stored, with a nonzero Id, before its records are saved.
            if (group.Id == 0)
            {
                throw new Exception("DepreciationGroup not saved, can't save DepreciationRecords");
            }

            foreach (var depreciationRecord in records)
            {
                // Takes each record's key from its own attached DepreciationGroup, not from the
                // group parameter, so every record needs that object set.
                depreciationRecord.DepreciationGroupId = depreciationRecord.DepreciationGroup.Id;
            }

            // Example: stored Ids 1, 2 and 3, with records 1, 3 and a new record 0 passed in,
            // delete only 2. A new record's Id of 0 never matches a stored row.
            var recordsToDelete = ((IDbConnection)GetConnection()).GetList<DepreciationRecord>(new { DepreciationGroupId = group.Id }, trans)
                .ToList().Where(c => !records.Select(n => n.Id).Contains(c.Id));
            foreach (var depreciationRecord in recordsToDelete)
            {
                repository.Delete(depreciationRecord, true, trans);
            }

            return new DepreciationRecordRepository().BulkSave(records, true, trans);
        }
    }
}
