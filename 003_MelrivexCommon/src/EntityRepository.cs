namespace Melrivex.Common
{
    using System.Collections.Generic;

    public sealed class EntityRepository : SortRepository<Entity>
    {
        public EntityRepository() : base("Entity")
        {
        }

        /// <summary>
        /// Finds the data sets whose EntityId is the given entity id.
        /// </summary>
        public IEnumerable<DataSet> GetOwnedDataSets(int ID)
        {
            IEnumerable<DataSet> retval = new List<DataSet>();

            retval = new DataSetsRepository().Find(new { EntityId = ID }, false);

            return retval;
        }
    }
}
