/*
 * Keeps the Sorting table, which gives each Line and COA record a position (SortOrder) and a
 * parent (MemberOf), so that the chart of accounts can be shown as an ordered tree. Reads load the
 * sorting rows and then attach the matching Line and COA objects and child lists in memory. Writes
 * take one of two routes. ManagedTransaction batches of raw SQL shift SortOrder around an insert
 * or delete. BulkUpdate saves each sorting row together with its attached Line or COA in one
 * SQLite transaction. A drag-and-drop runs Reorder, then the base Reorder, then Link, then
 * BulkUpdate. MaintainSorting reconciles the table with the Line and COA tables and then renumbers
 * it.
 */
using Dapper;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Windows;

namespace Melrivex.Common
{
    public class SortingRepository : SortRepository<Sorting>
    {
        /// <summary>
        /// Used to load and save the Line and COA objects that are attached to sorting rows.
        /// </summary>
        LineRepository linesRepository = new LineRepository();
        COARepository coaRepository = new COARepository();

        public SortingRepository() : base("Sorting")
        {
        }

        /// <summary>
        /// Sets IsExpanded on every row in one statement, so the expanded state of the whole tree
        /// is changed in the database at once.
        /// </summary>
        public void ExpandCollapseAll(bool expand)
        {
            var mt = new ManagedTransaction();
            mt.AddCommand("UPDATE " + TableName + " SET IsExpanded = @Expand", new SQLiteParameter("@Expand", expand));
            mt.Commit(false);
            mt.Dispose();
        }

        /// <summary>
        /// Inserts a sorting row for the line directly after targetItem. Later rows are shifted
        /// down first, then the new row takes the target's SortOrder + 1. For example, with the
        /// target at 5, rows 6 and 7 become 7 and 8, and the new row gets 6. MemberOf is not set
        /// here.
        /// </summary>
        public void CreateInPlace(Line line, Sorting targetItem)
        {
            if (line == null || targetItem == null) { throw new NullReferenceException("Arguments cannot be null"); }

            var mt = new ManagedTransaction();
            // The shift must come before the insert in the same transaction, or the new row would
            // share its SortOrder with the row that already follows the target.
            mt.AddCommand("UPDATE Sorting SET SortOrder = SortOrder + 1 WHERE SortOrder > " + targetItem.SortOrder);
            mt.AddCommand($@"INSERT INTO Sorting(SortOrder,LineId) 
                                                            VALUES ({targetItem.SortOrder + 1}, {line.Id})", new SQLiteParameter[] { });
            mt.Commit(false);
            mt.Dispose();

        }

        /// <summary>
        /// Does the same as the Line overload, but the new row points at the COA through COAId
        /// instead of LineId.
        /// </summary>
        public void CreateInPlace(COA coa, Sorting targetItem)
        {
            if (coa == null || targetItem == null) { throw new NullReferenceException("Arguments cannot be null"); }

            var mt = new ManagedTransaction();
            mt.AddCommand("UPDATE Sorting SET SortOrder = SortOrder + 1 WHERE SortOrder > " + targetItem.SortOrder);
            mt.AddCommand($@"INSERT INTO Sorting(SortOrder,COAId) 
                                                        VALUES ({targetItem.SortOrder + 1}, {coa.Id})", new SQLiteParameter[] { });
            mt.Commit(false);
            mt.Dispose();
        }

        /// <summary>
        /// Returns the bare sorting rows with no Line, COA or child lists attached. The base read
        /// is always called with keepCon true.
        /// </summary>
        public IEnumerable<Sorting> ReadAllBasic(bool keepCon = false)
        {
            return base.ReadAll(true, null);
        }

        /// <summary>
        /// Sends the base signature to the full ReadAll with no name selector, so callers of the
        /// overridden method also get Lines and COAs attached. The transaction argument is not
        /// passed on.
        /// </summary>
        public override IEnumerable<Sorting> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            return ReadAll(null, keepCon);
        }

        /// <summary>
        /// Builds the tree in memory. It reads all sorting rows, lines and COAs, then gives each
        /// row either its Line or its COA together with ChildAccounts, which are the rows whose
        /// MemberOf equals that COAId, ordered by SortOrder.
        /// </summary>
        public IEnumerable<Sorting> ReadAll(NameSelector nameSelector, bool keepCon = false)
        {
            var collection = base.ReadAll(true, null);

            //load the lines and headers, 
            var lines = linesRepository.ReadAll(true);
            var coas = coaRepository.ReadAll(keepCon);

            // Gives every COA the same selector; when it is null, the COAs keep whatever selector
            // they already had.
            if (nameSelector != null) coas.ForEach(c => c.NameSelector = nameSelector);

            foreach (var sortObject in collection)
            {
                // A row with a LineId is treated as a line even if it also has a COAId. Rows that
                // have neither get nothing attached.
                switch (sortObject.HasLineId == true)
                {
                    case true:
                        sortObject.Line = lines.FirstOrDefault(s => s.Id == sortObject.LineId);
                        break;
                    case false when sortObject.HasCOAId == true:
                        sortObject.COA = coas.FirstOrDefault(s => s.Id == sortObject.COAId);
                        // ChildAccounts is a deferred LINQ query, so it is evaluated each time it
                        // is enumerated rather than stored as a fixed list.
                        sortObject.ChildAccounts = collection.Where(x => x.MemberOf == sortObject.COAId).OrderBy(x => x.SortOrder).AsEnumerable();
                        break;
                }
            }

            // This ordering is also deferred and runs when the caller enumerates the result.
            collection = collection.OrderBy(s => s.SortOrder);

            return collection;
        }

        /// <summary>
        /// Does the child step of ReadAll for a single row against a supplied collection, but
        /// materialises the result with ToList so the children are a fixed snapshot. A null row
        /// gives null, and a non-COA row is returned unchanged.
        /// </summary>
        public Sorting GetChildCollection(Sorting sortObject, IEnumerable<Sorting> sortingCollection)
        {
            if (sortObject == null) { return null; }
            if (sortObject.Type != LineType.COA) { return sortObject; }

            var children = sortingCollection.Where(x => x.MemberOf == sortObject.COAId).OrderBy(x => x.SortOrder).ToList();
            sortObject.ChildAccounts = children;

            return sortObject;
        }

        //filter out the top account types as these will be the top level of the 'Chart of Accounts'
        //filtered from the unsorted db records
        public ObservableCollection<Sorting> ReadTopLayer(ObservableCollection<Sorting> allRecords, bool IncludeUnallocated = true)
        {
            // Top-level headers are COA rows with MemberOf 0, meaning no parent.
            IEnumerable<Sorting> coaCollection = allRecords.Where(sortObject => sortObject.HasCOAId == true).Where(sortObject => sortObject.MemberOf == 0);

            // When IncludeUnallocated is false, the row with COAId 99999 is dropped.
            if (!IncludeUnallocated) { coaCollection = coaCollection.Where(s => s.COAId != 99999); }

            return new ObservableCollection<Sorting>(coaCollection);
        }

        /// <summary>
        /// Sorts the result of Parent.GetChildren by SortOrder. For a non-COA row it shows a
        /// message box and returns null, which callers such as Reorder must be ready for. Parent
        /// itself must not be null.
        /// </summary>
        public IEnumerable<Sorting> ReadAllChildren(Sorting Parent)
        {

            if (Parent.Type == LineType.COA)
            {
                return Parent.GetChildren().OrderBy(s => s.SortOrder)
                             .ToList();
            }
            else
            {
                MessageBox.Show("Can't get children for a sorting object which is not a 'Chart of Account' type");
                return null;
            }
        }

        /// <summary>
        /// Saves the sorting row with the connection kept open, then saves the attached Line, or
        /// the attached COA only when IsUserCreated is set. When that second update runs, its
        /// result alone is returned.
        /// </summary>
        public override bool Update(Sorting item, bool keepCon = false, IDbTransaction transaction = null)
        {
            bool returnBool = base.Update(item, true, transaction);

            if (item.Line != null)
            {
                return linesRepository.Update(item.Line, keepCon, transaction);
            }
            else if (item.COA != null)
            {
                if (item.COA.IsUserCreated) { return coaRepository.Update(item.COA, keepCon, transaction); }
            }

            return returnBool;
        }

        /// <summary>
        /// Writes every item plus its attached Line and COA on one connection inside one
        /// transaction. If RunDirectUpdate throws, the transaction is disposed without Commit and
        /// SQLite rolls all of it back. Null items does nothing.
        /// </summary>
        public override void BulkUpdate(IEnumerable<Sorting> items, bool keepCon = false)
        {
            if (items != null)
            {
                var con = GetConnection();
                using (var command = new SQLiteCommand(con))
                {
                    using (var transaction = con.BeginTransaction())
                    {

                        foreach (Sorting item in items)
                        {
                            RunDirectUpdate(con, item, transaction);

                            if (item.Line != null)
                            { RunDirectUpdate(con, item.Line, transaction); }

                            if (item.COA != null)
                            { RunDirectUpdate(con, item.COA, transaction); }
                        }
                        transaction.Commit();
                    }
                }

                // With keepCon true the connection stays open for the caller; Link relies on this
                // when it calls BulkUpdate.
                if (keepCon == false)
                {
                    con.Close();
                    con.Dispose();
                }
            }

        }

        /// <summary>
        /// Checks TableBase items before writing them. An invalid item throws an ArgumentException
        /// that lists its ValidationErrors, which aborts the surrounding BulkUpdate transaction.
        /// Items that are not TableBase are written without a check.
        /// </summary>
        private void RunDirectUpdate(IDbConnection con, ITableBase item, IDbTransaction transaction = null)
        {
            if (item is TableBase)
            {
                TableBase tbItem = item as TableBase;

                if (tbItem.IsValid() == false)                
                    throw new ArgumentException(string.Format("Cannot save {0} to database, first fix the following errors: {1}", item.ToString(), tbItem.ValidationErrors()));
            }

            Dapper.DAL.Update(con, item, transaction);

        }

        /// <summary>
        /// Updates only the sorting row through the base, unlike Update, which also saves the
        /// attached Line or COA.
        /// </summary>
        public void SimpleUpdate(Sorting item, bool keepCon = false)
        {
            base.Update(item, keepCon);
        }

        /// <summary>
        /// Deletes the attached Line or COA through Delete(Line, COA). A supplied transaction is
        /// refused because that method commits its own. Returns false when nothing is attached.
        /// </summary>
        public override bool Delete(Sorting item, bool keepCon = false, IDbTransaction transaction = null)
        {
            if (transaction != null) { throw new Exception("Can't use a transaction with the SortingRepository.Delete() method"); }

            if (item.Line != null)
            { return Delete(item.Line, null); }

            else if(item.COA != null)
            { return Delete(null, item.COA); }

            return false;
        }

        /// <summary>
        /// Exactly one of line or coa must be non-null, otherwise the method returns false. The
        /// line with Id 1 throws. Deleting the item at SortOrder 4 removes the Line or COA row,
        /// then shifts rows 5 and 6 up to 4 and 5 in one transaction. These commands leave the
        /// Sorting row in place; MaintainSorting removes rows whose Line or COA no longer exists.
        /// </summary>
        public bool Delete(Line line, COA coa)
        {

            if (line != null && coa != null) { return false; }
            if (line == null && coa == null) { return false; }
            if (line != null && line.Id == 1) { throw new ArgumentException("Cannot delete current year earnings account"); }

            ManagedTransaction mt = null;
            int sortOrder = 0;

            if (line != null)
            {
                // The position is read before the delete, outside the transaction, because it is
                // needed for the shift that follows.
                sortOrder = Database.ExecuteScalar("SELECT SortOrder FROM Sorting WHERE LineId = " + line.Id, false);

                mt = new ManagedTransaction();
                mt.AddCommand($"DELETE FROM {linesRepository.TableName} WHERE Id = {line.Id}");
            }
            else if (coa != null)
            {
                sortOrder = Database.ExecuteScalar("SELECT SortOrder FROM Sorting WHERE COAId = " + coa.Id, false);
                mt = new ManagedTransaction();
                mt.AddCommand($"DELETE FROM {coaRepository.TableName} WHERE Id = {coa.Id}");
            }

            if (mt != null)
            {
                mt.AddCommand($"UPDATE {TableName} SET SortOrder = SortOrder - 1 WHERE SortOrder > {sortOrder}");
                mt.Commit(false);
                mt.Dispose();
            }

            return true;

        }

        /// <summary>
        /// Reparents moveItems by setting MemberOf and then saves them with BulkUpdate. It returns
        /// silently on null input, when the target is one of the moved items, or when the target is
        /// among a moved item's GetChildren. Dropping on a line joins that line's COA (Line.COAId);
        /// dropping on a COA joins that COA.
        /// </summary>
        public void Link(IEnumerable<Sorting> moveItems, Sorting targetItem, bool keepCon = false)
        {
            if (moveItems == null || targetItem == null) { return; }

            if (moveItems.Any(s => s.Id == targetItem.Id)) { return; }

            //cant move item to one of its own children
            if (moveItems.Any(i => i.GetChildren().Any(c => c.Id == targetItem.Id))) { return; }


            LineType itemsType = ItemsType(moveItems);

            if (targetItem.Type == LineType.Line)
            {
                if (itemsType == LineType.Line)
                {
                    foreach (Sorting line in moveItems)
                    {
                        // Only items whose parent actually changes are touched, so lines dropped
                        // within their own parent keep their MatchMode.
                        if(line.Line != null && line.MemberOf != targetItem.Line.COAId)
                        {
                            // COAId is cast from a nullable value, so a target line with no COAId
                            // throws InvalidOperationException here.
                            line.MemberOf = (int)targetItem.Line.COAId;
                            line.Line.MatchMode = "Manual";
                        }
                        
                    }
                }
                else if (itemsType == LineType.COA)
                {
                    foreach (Sorting header in moveItems)
                    {

                        if(header.COA != null && header.MemberOf != targetItem.Line.COAId)
                        {
                            header.MemberOf = (int)targetItem.Line.COAId;
                        }
                    }
                }

            }
            else if (targetItem.Type == LineType.COA)
            {
                foreach (Sorting sortObject in moveItems)
                {
                    // A COA dropped onto its own row throws, unlike the earlier guards, which
                    // return quietly.
                    if (sortObject.COAId == targetItem.COAId) { throw new ArgumentException("Cannot link header to oneself"); }

                    // A target COAId of 0 or less leaves MemberOf unchanged, although the item is
                    // still saved below.
                    if (targetItem.COAId > 0)
                    { 
                        if(sortObject.Line != null)
                        {
                            if(sortObject.MemberOf != targetItem.COAId)
                            {
                                sortObject.Line.MatchMode = "Manual";
                            }
                        }

                        sortObject.MemberOf = (int)targetItem.COAId; 
                    }
                }
            }

            // When itemsType is Error because the types are mixed, a Line target changes nothing,
            // but the items are still written back.
            BulkUpdate(moveItems, true);
        }

        /// <summary>
        /// Merges lines into a target line. Each moved line's accounts are relinked by
        /// linkToNewLine, the moved line is deleted, and its row is taken out of OriginalCollection
        /// if one is given. The target line is then refreshed. Only line-onto-line drops do
        /// anything.
        /// </summary>
        public void Combine(IEnumerable<Sorting> moveItems, Sorting targetItem, ObservableCollection<Sorting> OriginalCollection = null)
        {
            if (moveItems == null || targetItem == null) { return; }
            if (targetItem.Type != LineType.Line) { return; }
            if (moveItems.Any(s => s.Id == targetItem.Id)) { return; }

            LineType itemsType = ItemsType(moveItems);

            if (itemsType == LineType.Line)
            {
                var acc = new AccountsRepository();

                foreach (Sorting sortObject in moveItems)
                {
                    acc.linkToNewLine(sortObject.Line, targetItem.Line);
                    linesRepository.Delete(sortObject.Line, false);

                    if (OriginalCollection != null) { OriginalCollection.Remove(sortObject); }
                }

                linesRepository.Refresh(targetItem.Line);
            }
        }
        
        /// <summary>
        /// Handles a drop in several steps. It requires all items to share a type and parent,
        /// adjusts the target and position when dropping onto a COA, replaces a single COA with its
        /// children, lets the base renumber SortOrder, and then has Link reparent the dropped rows
        /// under overridenTargetItem.
        /// </summary>
        public override void Reorder(IEnumerable<Sorting> dropItems, Sorting targetItem, GongSolutions.Wpf.DragDrop.RelativeInsertPosition insertPosition = GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem, ObservableCollection<Sorting> OriginalCollection = null, bool keepCon = false)
        {
            if (dropItems == null || targetItem == null)
            {
                Console.WriteLine("Missing dropItems or targetItem");
                return;
            }

            if (SameItems(dropItems) == false)
            {
                Console.WriteLine("The items to be relocated are not of the same type or in the same location");
                return;
            }

            LineType movingItemsType = ItemsType(dropItems);

            IEnumerable<Sorting> movingItems = dropItems;
            Sorting overridenTargetItem = targetItem;

            // On a COA header, a centre drop becomes "after" with the header itself as the new
            // parent. An edge drop keeps its position but reparents to the header's own parent,
            // looked up in OriginalCollection by COAId == MemberOf, so OriginalCollection must not
            // be null here. For a top-level header (MemberOf 0), no row matches, the target
            // becomes null, and Link leaves the parents as they are.
            if (targetItem.Type == LineType.COA)
            {
                if (insertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.TargetItemCenter))
                {
                    //move overrides combine
                    insertPosition = GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem;
                }
                else if (insertPosition.HasFlag(GongSolutions.Wpf.DragDrop.RelativeInsertPosition.BeforeTargetItem))
                {
                    overridenTargetItem = OriginalCollection.Where(s => s.COAId == targetItem.MemberOf).FirstOrDefault();
                    insertPosition = GongSolutions.Wpf.DragDrop.RelativeInsertPosition.BeforeTargetItem;
                }
                else 
                {
                    overridenTargetItem = OriginalCollection.Where(s => s.COAId == targetItem.MemberOf).FirstOrDefault();
                    insertPosition = GongSolutions.Wpf.DragDrop.RelativeInsertPosition.AfterTargetItem;
                }
            }

            //need to make sure all children are moved too
            if (dropItems.FirstOrDefault().Type == LineType.COA)
            {
                // Only a single COA can be moved, and only with OriginalCollection given.
                // Otherwise the method returns before anything is changed.
                if(dropItems.Count() == 1 && OriginalCollection != null)
                {
                    // The base receives the list from ReadAllChildren, while Link below still gets
                    // the original dropItems.
                    movingItems = ReadAllChildren(dropItems.FirstOrDefault());
                }
                else
                {
                    Console.WriteLine("Cannot move multiple chart of account items");
                    return;
                }
                
            }

            //base reorders the items (sortorder)
            base.Reorder(movingItems, targetItem, insertPosition, OriginalCollection, keepCon);

            // Link receives the unexpanded dropItems, so only the rows that were actually dropped
            // change parent.
            Link(dropItems, overridenTargetItem, true);

        }

        /// <summary>
        /// Reorders the children of the given sorting object (must be a 'header' type).
        /// The sort order will coincide with the value passed in by mode ('Name' or 'Number')
        /// </summary>
        /// <param name="header"></param>
        /// <param name="mode"></param>
        public void AutomatedReorder(Sorting header, string mode = "Name")
        {
            // Reorders the header's ChildAccounts, then writes each child's SortOrder as
            // header.SortOrder plus its index in the GetChildren list, and saves through
            // BulkUpdate. A header at 10 with three children gives 10, 11 and 12.
            if (header == null) { throw new ArgumentNullException("Header cannot be null"); }
            if (header.Type != LineType.COA) { new ArgumentException("Sorting object must be of Chart of Accounts (COA) type"); }
            if (mode != "Name" && mode != "Number") { new ArgumentException("mode must be 'Name' or 'Number'"); }

            if (mode == "Name")
            {
                // In Name mode a COA child is keyed by COA.AccountName and a line child by
                // Line.AccountName, so both kinds are sorted together as strings.
                header.ChildAccounts = header.ChildAccounts.OrderBy(s => s.Type == LineType.COA ? s.COA.AccountName : s.Line.AccountName);
            }
            else if (mode == "Number")
            {
                //First sort according to Account No
                header.ChildAccounts = header.ChildAccounts.OrderBy(s => s.Type == LineType.Line ? s.Line.AccountNo : "0");
                //then sort to the Sort Order already set
                header.ChildAccounts = ((IOrderedEnumerable<Sorting>)header.ChildAccounts).ThenBy(s => s.SortOrder);
            }

            // The list is materialised so that IndexOf sees a fixed order while the SortOrder
            // values are assigned.
            var items = header.GetChildren().ToList();

            //Set the sortorder
            foreach (Sorting item in items) { item.SortOrder = header.SortOrder + items.IndexOf(item); }

            BulkUpdate(items);
        }

        /// <summary>
        /// Follows the last entry of ChildAccounts downwards until a row has no children, and
        /// returns that deepest last descendant, or item itself when it has no children.
        /// </summary>
        public Sorting GetLastChild(Sorting item, IEnumerable<Sorting> collection)
        {
            if (item.ChildAccounts != null && item.ChildAccounts.Count() > 0)
                return GetLastChild(item.ChildAccounts.Last(), collection);
            else
                return item;
        }

        /// <summary>
        /// Correct problems found in the database, delete potentially erroneous items from the sorting table and add missing items from the lines and header tables 
        /// 
        /// </summary>
        /// <returns></returns>
        public bool MaintainSorting()
        {

            // Inserts a sorting row for any line or COA that has none and throws if any has more
            // than one. It then deletes rows that point at a missing line or COA, commits,
            // re-reads, and renumbers through BulkReorder.
            var headerRepo = new COARepository();
            var linesRepo = new LineRepository();

            var headersCol = headerRepo.ReadAll(true);
            var linesCol = linesRepo.ReadAll(true);
            // This goes through the overridden ReadAll, so the rows have their Lines and COAs
            // attached.
            var sortCol = ReadAll(true, null).ToList();
            bool findError = false;

            var con = Database.GetOpenConnection();

            using (var command = new SQLiteCommand(con))
            {
                using (var transaction = con.BeginTransaction())
                {

                    foreach (Line line in linesCol)
                    {
                        // Counts the distinct sorting rows that point at this line; anything other
                        // than exactly one is repaired or reported.
                        var count = sortCol.Where(s => s.LineId == line.Id).Select(s => s.Id).Distinct().Count();

                        if (count == 0)
                        {
                            command.CommandText = @"INSERT INTO Sorting(LineId) 
                                                VALUES (@LineId);";
                            command.Parameters.AddWithValue("LineId", line.Id);
                            command.ExecuteNonQuery();

                        }
                        else if (count > 1)
                        {
                            // Throwing inside the using blocks leaves the transaction uncommitted,
                            // so inserts already made in this call are rolled back when it is
                            // disposed.
                            throw new Exception("Corrupt database, more than one instance of Line, Id " + line.Id + ", Account No " + line.AccountNo + ", Account Name " + line.AccountName + " in the Sorting Table");
                        }
                    }

                    foreach (COA header in headersCol)
                    {
                        var count = sortCol.Where(s => s.COAId == header.Id).Select(s => s.Id).Distinct().Count();

                        if (count == 0)
                        {
                            command.CommandText = @"INSERT INTO Sorting(COAId) 
                                                VALUES (@COAId);";
                            command.Parameters.AddWithValue("COAId", header.Id);
                            command.ExecuteNonQuery();

                        }
                        else if (count > 1)
                        {
                            throw new Exception("Corrupt, more than one instance of Header Id " + header.Id + ", Name " + header.AccountName  + " in the Sorting Table");
                        }
                    }

                    // Orphan rows are removed only after the inserts, in the same transaction.
                    command.CommandText = "Delete from " + TableName + " where COAId is not null and COAId not in (Select Id from " + headerRepo.TableName + ")";
                    command.ExecuteNonQuery();

                    command.CommandText = "Delete from " + TableName + " where LineId is not null and LineId not in (Select Id from " + linesRepo.TableName + ")";
                    command.ExecuteNonQuery();

                    transaction.Commit();

                    try
                    {
                        con.Close();
                        con.Dispose();
                    }
                    catch
                    {
                        //throw away exception, cant help believing these will fail sometimes, but if they fail to close the conection the calling function can still save and finish its job.
                    }

                }
            }


            // Re-reading after the commit makes the newly inserted rows part of the list.
            sortCol = ReadAll(true, null).ToList();

            // Rows with SortOrder 0 are moved to the end before renumbering. For example, [a(1),
            // n(0), b(2)] becomes [a, b, n].
            List<Sorting> itemsToMove = sortCol.Where(s => s.SortOrder == 0).ToList();
            foreach (Sorting item in itemsToMove)
            {
                sortCol.Remove(item);
                sortCol.Add(item);
            }

            BulkReorder(sortCol, false);
            return !findError;
        }

        /// <summary>
        /// Returns the shared Type when every item matches the first one in Type and MemberOf,
        /// otherwise LineType.Error. Because SameItems reads the first element directly, sortItems
        /// must be non-null and non-empty.
        /// </summary>
        public LineType ItemsType(IEnumerable<Sorting> sortItems)
        {
            if ((SameItems(sortItems) == true) && (sortItems != null))
            {
                return sortItems.FirstOrDefault().Type;
            }
            return LineType.Error;
        }

        /// <summary>
        /// Returns true only if every item has the same Type and MemberOf as the first item.
        /// </summary>
        public bool SameItems(IEnumerable<Sorting> sortItems)
        {
            LineType itemsType = sortItems.FirstOrDefault().Type;
            int memberOf = sortItems.FirstOrDefault().MemberOf; ;

            foreach (Sorting sort in sortItems)
            {
                if (sort.Type != itemsType || sort.MemberOf != memberOf) { return false; }
            }

            return true;
        }

        /// <summary>
        /// A valid row points at exactly one of a COA or a Line, never both and never neither.
        /// </summary>
        public bool ValidItems(Sorting sortItem)
        {
            if (sortItem.HasCOAId && sortItem.HasLineId) { return false; }
            if (!sortItem.HasCOAId && !sortItem.HasLineId) { return false; }

            return true;
        }

        /// <summary>
        /// Applies the same rule to every item; an empty sequence gives true.
        /// </summary>
        public bool ValidItems(IEnumerable<Sorting> sortItems)
        {
            foreach (Sorting item in sortItems)
            {
                if (item.HasCOAId && item.HasLineId) { return false; }
                if (!item.HasCOAId && !item.HasLineId) { return false; }
            }

            return true;
        }


    }
}
