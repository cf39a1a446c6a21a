/*
 * Defines a source type row and its repository. ReadAll returns the types ordered by SortOrder,
 * and OwnedSources lazily looks up the Sources whose TypeId equals this type's Id.
 */
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrivex.Common
{
    public class SourceTypes : TableBase, ITableBase
    {
        private Lazy<IEnumerable<Source>> _OwnedSources;

        public int Id { get; set; }

        public int SortOrder { get; set; }

        public string Name { get; set; }

        public bool IsCloudEnabled { get; set; }

        public string ImageFile { get; set; }

        public Lazy<IEnumerable<Source>> OwnedSources
        {
            get
            {
                // A new Lazy is created on every get, so nothing is cached between accesses and
                // each new Value read runs the query again.
                _OwnedSources = new Lazy<IEnumerable<Source>>(() => new SourceTypesRepository().GetOwnedSources(Id));

                return _OwnedSources;
            }
        }


    }

    public sealed class SourceTypesRepository : Repository<SourceTypes>
    {
        public SourceTypesRepository() : base("SourceTypes")
        {

        }

        public IEnumerable<Source> GetOwnedSources(int Id)
        {
            // Matches Sources on TypeId through an anonymous filter object, with keepCon false.
            return new SourceRepository().Find(new { TypeId = Id }, false);
        }

        public override IEnumerable<SourceTypes> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
           // Because of this override, every ReadAll caller, SourceRepository.AttachRelatedObjects
           // included, gets the types sorted by SortOrder.
           return base.ReadAll(keepCon, transaction).OrderBy(st => st.SortOrder);
        }
    }
}
