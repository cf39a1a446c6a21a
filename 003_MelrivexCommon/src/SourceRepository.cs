/*
 * Repository for Sources. Create returns null, Save clears MyobServer for cloud sources before the
 * base save, and both AttachRelatedObjects overloads fill SourceType from SourceTypesRepository,
 * using one ReadAll for a batch and one FindById for a single source.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrivex.Common
{
    public sealed class SourceRepository : RelationshipRepository<Source>
    {
        public SourceRepository() : base("Sources")
        {

        }

        /// <summary>
        /// Returns null, so a new Source cannot be obtained through this repository's Create.
        /// </summary>
        public override Source Create(bool keepCon = false)
        {
            return null;
        }

        public override bool Save(Source item, bool keepCon = false, IDbTransaction transaction = null)
        {

            //reset the myobServer field for cloud files, which only a local AccountRight server uses
            if (item.IsMYOBCloud == true)
            { item.MyobServer = null; }

            return base.Save(item, keepCon, transaction);
        }
        
        public override void AttachRelatedObjects(IEnumerable<Source> sources, bool keepCon)
        {
            // All types are read once and matched in memory by TypeId. A source with no matching
            // type gets null.
            var sourceTypes = new SourceTypesRepository().ReadAll(keepCon);


            foreach (Source source in sources)
            {
                source.SourceType = sourceTypes.FirstOrDefault(s => s.Id == source.TypeId);

            }
        }

        public override void AttachRelatedObjects(Source source, bool keepCon)
        {
            // A TypeId of 0 skips the lookup and leaves SourceType as it was.
            if(source.TypeId != default(Int32))
            {
                source.SourceType = new SourceTypesRepository().FindById(source.TypeId, keepCon);
            }
            
        }
    }
}
