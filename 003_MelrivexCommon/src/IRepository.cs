/*
 * Data-access contracts for records keyed by an int or a string Id, with sortable variants that
 * add SortOrder. IRepository<T> offers create, save, update, delete and query operations. Most of
 * these take a keepCon flag and an optional IDbTransaction, so several calls can share one
 * transaction. ISortRepository<T> adds reordering for int-keyed sortable records.
 */
using System.Collections.Generic;
using System.Data;

namespace Melrivex.Common
{
    public interface ITableBase
    {
        int Id { get; set; }
    }

    public interface ITableBaseStr
    {
        string Id { get; set; }
    }

    public interface ISortTableBase : ITableBase
    {
        int SortOrder { get; set; }
    }

    public interface ISortTableBaseStr : ITableBaseStr
    {
        int SortOrder { get; set; }
    }

    public interface IRepositoryStr<T>
        where T : ITableBaseStr
    {
        /// <summary>
        /// The string-keyed repository still looks records up by an int id and offers only reads.
        /// </summary>
        T FindById(int id);
        IEnumerable<T> ReadAll();
    }

    public interface IRepository<T>
    where T : ITableBase
    {
        string TableName { get; }
        /// <summary>
        /// Create has two overloads: this one returns a new T, while the other takes an existing
        /// item and returns a bool.
        /// </summary>
        T Create(bool keepCon);        
        bool Create(T item, bool keepCon = false, IDbTransaction transaction = null);
        bool Save(T item, bool keepCon = false, IDbTransaction transaction = null);
        bool Delete(T item, bool keepCon = false, IDbTransaction transaction = null);
        bool Update(T item, bool keepCon = false, IDbTransaction transaction = null);
        void BulkUpdate(IEnumerable<T> items, bool keepCon = false);
        T FindById(int id, bool keepCon = false);
        IEnumerable<T> ReadAll(bool keepCon = false, IDbTransaction transaction = null);
        IEnumerable<T> Find(object searchCriteria, bool keepCon);
    }

    public interface ISortRepository<T> : IRepository<T> where T : ISortTableBase
    {
        /// <summary>
        /// Reorder takes the dropped items and the item to drop them below. BulkReorder takes a
        /// list and returns a list.
        /// </summary>
        void Reorder(IEnumerable<T> DropItems, T DropBelowItem);
        List<T> BulkReorder(List<T> sortCollection, bool keepCon = false);
    }
}
