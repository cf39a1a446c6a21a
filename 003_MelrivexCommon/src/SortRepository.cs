/*
 * Repository for tables with a SortOrder column, keeping the rows numbered 1, 2, 3 and so on.
 * Creates append at the current maximum plus one, a delete renumbers every remaining row through
 * BulkReorder, and reads are ordered by SortOrder. Reorder moves a contiguous block of rows in one
 * ManagedTransaction by shifting the rows between the block and its target, then applies the same
 * shift to an optional in-memory collection so a bound view matches the database.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using Dapper;
using GongSolutions.Wpf.DragDrop;

namespace Melrivex.Common
{
    public abstract class SortRepository<T> : Repository<T> where T : ISortTableBase
    {
        public SortRepository(string tableName) : base(tableName)
        {
        }

        public override T Create(bool keepCon = false)
        {
            int id = 0;

            try
            {
                // Inserts a row whose SortOrder is the maximum plus one (1 on an empty table, via
                // the CASE returning 0), then returns the new row's id from last_insert_rowid in
                // the same command text; FindById then reads the full row back.
                id = Database.ExecuteScalar($@"Insert into {_tableName} (SortOrder) VALUES (
                                                    (Select CASE WHEN Max(SortOrder) IS NULL THEN 0 ELSE Max(SortOrder) END FROM {_tableName}) + 1
                                                    );select last_insert_rowid()", keepCon);
            }
            catch (SQLiteException e)
            {
                throw new InvalidOperationException("Database prevents creating new record: " + e.Message);
            }

            return FindById(id, false);
        }

        public override bool Create(T item, bool keepCon = false, IDbTransaction transaction = null)
        {
            // Any caller transaction is refused before work starts; the next SortOrder below comes
            // from a separate ExecuteScalar call, not from the caller's transaction.
            if (transaction != null)
            {
                throw new Exception($"Can't use a transaction when creating a record in {_tableName} as it uses a SortOrder column");
            }
            if (item == null)
            {
                return false;
            }

            // Only items deriving from TableBase are validated; others go straight to insert.
            if (item is TableBase @base)
            {
                if (!@base.IsValid())
                {
                    throw new ArgumentException($"{item} is not valid, cannot save new object to database. Validation Errors: {@base.ValidationErrors()}");
                }
            }

            SQLiteConnection conn = GetConnection();
            try
            {
                // Existing orders 1, 2, 5 give 6; an empty table gives 1. Passing true keeps the
                // shared connection open for the insert that follows.
                item.SortOrder = Database.ExecuteScalar($"Select CASE WHEN Max(SortOrder) IS NULL THEN 0 ELSE Max(SortOrder) END FROM {_tableName};", true) + 1;
                item.Id = conn.Insert<int>(item, transaction);
            }
            catch (SQLiteException e)
            {
                throw new InvalidOperationException($"Database prevents creating new record in the {TableName} table: " + e.Message);
            }
            finally
            {
                if (!keepCon)
                {
                    Database.CloseOpenConnection();
                }
            }

            // Success is judged only by the insert returning a positive id.
            return item.Id > 0; // everything went through with no errors
        }

        public override bool Delete(T item, bool keepCon = false, IDbTransaction transaction = null)
        {
            SQLiteConnection conn = GetConnection();
            try
            {
                conn.Delete(item, transaction);
            }
            catch (SQLiteException e)
            {
                throw new InvalidOperationException("Database prevents deletion: " + e.Message);
            }
            finally
            {
                // With a transaction the connection stays open, since the caller still has to
                // commit on it.
                if (!keepCon && transaction == null)
                {
                    conn.Close();
                    conn.Dispose();
                }
            }

            // Closes the gap left by the delete, e.g. orders 1, 2, 3, 4 with 2 deleted become 1,
            // 2, 3, rewriting every row.
            BulkReorder(ReadAll().ToList());
            return true;
        }

        /// <summary>
        /// Reorder a collection of dragdrop items based on a combination of positions
        /// </summary>
        /// <param name="DropItems">Collection of items that are dropped from a drag and drop action</param>
        /// <param name="TargetItem">Item that the collection is dropped in to the above/below</param>
        /// <param name="insertPosition">Insert position of above/below relative to target item</param>
        /// <param name="OriginalCollection">adjusts the original collection instead of reading from the DB</param>
        /// <param name="keepCon"></param>
        public virtual void Reorder(IEnumerable<T> DropItems, T TargetItem, RelativeInsertPosition insertPosition = RelativeInsertPosition.BeforeTargetItem, ObservableCollection<T> OriginalCollection = null, bool keepCon = false)
        {
            T firstdropItem = DropItems.FirstOrDefault();
            T lastdropItem = DropItems.LastOrDefault();

            if (firstdropItem == null || lastdropItem == null || TargetItem == null)
            {
                return;
            }

            // The block is taken as contiguous and in ascending SortOrder, since only the first
            // and last items and the count define it.
            int count = DropItems.Count();


            int dragStart = firstdropItem.SortOrder;
            int dragEnd = lastdropItem.SortOrder;

            int newStart;
            int offset;
            // A centre or before drop lands on the target's own position. An after drop
            // starts one slot after the target.
            if (insertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) || !insertPosition.HasFlag(RelativeInsertPosition.AfterTargetItem))
            {
                newStart = TargetItem.SortOrder;
                offset = newStart - dragStart;
            }
            else
            {
                newStart = TargetItem.SortOrder + 1;
                offset = newStart - dragStart;
            }

            // No changes
            if (newStart >= dragStart && newStart <= dragEnd)
            {
                return;
            }

            try
            {
                ManagedTransaction tn = new ManagedTransaction();

                // update all the other sortOrder values
                if (dragStart > newStart)
                {
                    tn.AddCommand($"UPDATE {_tableName} Set SortOrder = SortOrder + {count} Where SortOrder >= {newStart} and SortOrder < {dragStart}");

                    foreach (T item in DropItems)
                    {
                        int newSortorder = item.SortOrder + offset;
                        tn.AddCommand($"UPDATE {_tableName} Set SortOrder = {newSortorder} Where Id = {item.Id}");
                    }
                }
                else if (dragStart < newStart)
                {
                    tn.AddCommand($"UPDATE {_tableName} Set SortOrder = SortOrder - {count} Where SortOrder < {newStart} and SortOrder > {dragEnd}");

                    foreach (T item in DropItems)
                    {
                        int newSortorder = item.SortOrder + offset - count;
                        tn.AddCommand($"UPDATE {_tableName} Set SortOrder = {newSortorder} Where Id = {item.Id}");
                    }
                }

                // The updates run only at commit, and the in-memory collection below is changed
                // only if the commit did not throw.
                tn.Commit(false);

                // Repeats the same range tests as the SQL so the collection ends with the same
                // numbers as the table without re-reading it.
                if (OriginalCollection != null)
                {
                    if (dragStart > newStart)
                    {
                        foreach (T item in OriginalCollection)
                        {
                            if ((item.SortOrder >= newStart && item.SortOrder < dragStart))
                            {
                                item.SortOrder = item.SortOrder + count;
                            }
                            else if (item.SortOrder >= dragStart && item.SortOrder <= dragEnd)
                            {
                                item.SortOrder = item.SortOrder + offset;
                            }
                        }
                    }
                    else if (dragStart < newStart)
                    {
                        foreach (T item in OriginalCollection)
                        {
                            if ((item.SortOrder < newStart && item.SortOrder > dragEnd))
                            {
                                item.SortOrder = item.SortOrder - count;
                            }
                            else if (item.SortOrder >= dragStart && item.SortOrder <= dragEnd)
                            {
                                item.SortOrder = item.SortOrder + offset - count;
                            }
                        }
                    }
                }


                // Copies the new numbers onto the dropped and target objects so they match even
                // when they are different instances from those in the collection; an id missing
                // from the collection throws here and lands in the catch.
                if (OriginalCollection != null)
                {
                    foreach (T item in DropItems)
                    {
                        item.SortOrder = OriginalCollection.Where(t => t.Id == item.Id).FirstOrDefault().SortOrder;
                    }
                    TargetItem.SortOrder = OriginalCollection.Where(t => t.Id == TargetItem.Id).FirstOrDefault().SortOrder;
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user and swallowed, so the caller can't tell whether
                // the reorder happened.
                MessageBox.Show(ex.Message);
                return;
            }
        }

        public override IEnumerable<T> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            // Sorting happens in memory after the base read.
            return base.ReadAll(keepCon, transaction).OrderBy(s => s.SortOrder);
        }

        public virtual List<T> BulkReorder(List<T> sortCollection, bool keepCon = false)
        {
            // Set all elements in the collection according to their index in the collection

            for (int i = 0; i < sortCollection.Count; i++)
            {
                T currentItem = sortCollection[i];
                // Numbers follow list position from 1, so index 0 becomes 1; the list is changed
                // in place, written by BulkUpdate and returned.
                currentItem.SortOrder = i + 1;
            }


            BulkUpdate(sortCollection, keepCon);

            return sortCollection;
        }

        public override IEnumerable<T> Find(object searchCriteria, bool keepCon = false)
        {
            return base.Find(searchCriteria, keepCon).OrderBy(s => s.SortOrder);
        }
    }
}
