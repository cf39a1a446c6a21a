using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Melrivex.Common
{
    /// <summary>
    /// Repository whose reads also load related objects through the abstract AttachRelatedObjects
    /// methods; the POCO variants skip that step.
    /// </summary>
    public abstract class RelationshipRepository<T> : Repository<T>
        where T : ITableBase
    {
        public RelationshipRepository(string tableName)
            : base(tableName) {}

        /// <summary>
        /// Returns all record of type T from the database
        /// </summary>
        public override IEnumerable<T> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            var items = base.ReadAll(keepCon, transaction);

            if (items != null)
            {
                // Related objects are loaded with the same keepCon, after the base read may
                // already have closed its connection.
                AttachRelatedObjects(items, keepCon);
            }

            return items;
        }

        /// <summary>
        /// Finds all records of type T in the database that match the given filter
        /// </summary>
        /// <param name="searchCriteria">Database search criteria</param>
        public override IEnumerable<T> Find(object searchCriteria, bool keepCon = false)
        {
            var items = base.Find(searchCriteria, keepCon);

            if (items != null)
            {
                AttachRelatedObjects(items, keepCon);
            }

            return items;
        }

        /// <summary>
        /// Retrieves a given item from the database.
        /// </summary>
        /// <param name="id">Id of item to be retrieved.</param>
        /// <returns>Object of Type T with values loaded from database.</returns>
        public override T FindById(int id, bool keepCon = false)
        {
            var item = base.FindById(id, keepCon);

            if (item != null)
            {
                AttachRelatedObjects(item, keepCon);
            }

            return item;
        }

        public abstract void AttachRelatedObjects(IEnumerable<T> items, bool keepCon = false);

        public abstract void AttachRelatedObjects(T item, bool keepCon = false);

        /// <summary>
        /// Returns all record of type T from the database without any related objects.
        /// </summary>
        public virtual IEnumerable<T> ReadAllPOCO(bool keepCon = false)
        {
            // Calls the base read directly so no related objects are attached.
            return base.ReadAll(keepCon);
        }

        /// <summary>
        /// Retrieves a given item from the database without any related objects.
        /// </summary>
        /// <param name="id">Id of item to be retrieved.</param>
        /// <returns>Object of Type T with values loaded from database.</returns>
        public virtual T FindByIdPOCO(int id, bool keepCon = false)
        {
            return base.FindById(id, keepCon);
        }

        /// <summary>
        /// Finds all records of type T in the database that match the given search criteria without any related objects.
        /// </summary>
        /// <param name="searchCriteria">Database search criteria</param>
        public virtual IEnumerable<T> FindPOCO(object searchCriteria, bool keepCon = false)
        {
            return base.Find(searchCriteria, keepCon);
        }
    }
}
