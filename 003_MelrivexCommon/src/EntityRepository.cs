namespace Melrivex.Common
{
    using System.Collections.Generic;

    public sealed class EntityRepository : SortRepository<Entity>
    {
        public EntityRepository() : base("Entity")
        {
        }

        /// <summary>
        /// Finds data sets through an anonymous object whose property is named ID, holding the
        /// entity id.
        /// </summary>
        public IEnumerable<DataSet> GetOwnedDataSets(int ID)
        {
            IEnumerable<DataSet> retval = new List<DataSet>();

            retval = new DataSetsRepository().Find(new { ID }, false);

            return retval;
        }
    }
}
