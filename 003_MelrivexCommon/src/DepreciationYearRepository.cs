/*
 * Reads DepreciationYears rows per entity, sorted by Year. Find is overridden to order its
 * results, and the parameterless ReadAll throws, so callers must go through ReadAll(entityId).
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    public sealed class DepreciationYearRepository : Repository<DepreciationYear>
    {
        public DepreciationYearRepository()
            : base("DepreciationYears")
        {

        }

        public IEnumerable<DepreciationYear> ReadAll(int entityId, bool keepCon = false)
        {
            // Filters on entityId through the overridden Find, so results come back ordered by
            // Year.
            return Find(new { entityId }, keepCon).OrderBy(y => y.Year);
        }

        public override IEnumerable<DepreciationYear> ReadAll(bool keepCon = false, System.Data.IDbTransaction transaction = null)
        {
            throw new NotImplementedException("Use override with (int entityId, bool keepCon = false), as you should never query years without an entityId");
        }

        public override IEnumerable<DepreciationYear> Find(object searchCriteria, bool keepCon = false)
        {
            return base.Find(searchCriteria, keepCon).OrderBy(y => y.Year);
        }
    }
}
