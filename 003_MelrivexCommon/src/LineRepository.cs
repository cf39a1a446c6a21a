/*
 * Reads, guards and creates Line rows. ReadAll attaches each line's accounts and a division
 * summary, while ReadAllPOCO returns the bare rows. Saving or deleting the line with Id 1 is
 * refused, and the parameterless Create is blocked. New lines therefore come from SplitLine, which
 * puts one account on its own line beside an existing sorting row, or from BulkCreateLines.
 * BulkCreateLines links each unlinked account to a matching or newly created line in one
 * transaction, then has the sorting maintained.
 */
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;

namespace Melrivex.Common
{
    public sealed class LineRepository : Repository<Line>
    {
        public LineRepository() : base("Lines") { }

        #region Overrides with new Behaviors

        /// <summary>
        /// The account and line reads pass true for keepCon; only the division read receives the
        /// caller's keepCon.
        /// </summary>
        public override IEnumerable<Line> ReadAll(bool keepCon = false, IDbTransaction transaction = null)
        {
            IEnumerable<Line> result = base.ReadAll(true, transaction);
            IEnumerable<Accounts> allAccounts = new AccountsRepository().ReadAll(true, transaction);
            IEnumerable<Division> divisions = new DivisionRepository().ReadAll(keepCon, transaction);
            foreach (Line line in result)
            {
                // OwnedAccounts is a deferred filter over allAccounts, so it is evaluated again
                // each time it is enumerated.
                line.OwnedAccounts = allAccounts.Where(a => (a.LineId == line.Id));
                line.DivisionCode = LineDivision(line.OwnedAccounts, divisions);
            }
            return result;
        }

        /// <summary>
        /// Fills OwnedAccounts by querying accounts with this LineId but does not compute
        /// DivisionCode; Refresh computes both.
        /// </summary>
        public override Line FindById(int id, Boolean keepCon = false)
        {
            var result = base.FindById(id, keepCon);
            result.OwnedAccounts = new AccountsRepository().Find(new { LineId = id });
            return result;
        }

        /// <summary>
        /// Returns lines without OwnedAccounts or DivisionCode.
        /// </summary>
        public IEnumerable<Line> ReadAllPOCO(bool keepCon = false)
        {
            IEnumerable<Line> result = base.ReadAll(keepCon);
            return result;
        }

        /// <summary>
        /// The row with Id 1 is refused here and in Save, and BulkCreateLines never links an
        /// account to a line whose Id is 1 or lower.
        /// </summary>
        public override bool Delete(Line item, bool keepCon = false, IDbTransaction transaction = null)
        {
            if (item.Id == 1)
            {
                throw new ArgumentException("Cannot delete current year earnings account");
            }
            return base.Delete(item, keepCon, transaction);
        }

        public override bool Save(Line item, bool keepCon = false, IDbTransaction transaction = null)
        {
            if (item.Id == 1)
            {
                throw new ArgumentException("Cannot save changes to current year earnings account");
            }
            return base.Save(item, keepCon, transaction);
        }

        /// <summary>
        /// Blocks only this overload; SplitLine still inserts through the two-argument Create.
        /// </summary>
        public override Line Create(Boolean keepCon = false)
        {
            throw new NotImplementedException("Can't create a line directly");
        }

        #endregion Overerride with new Behaviours

        #region Linkage Methods

        /// <summary>
        /// Returns null when previousSorting has no line. Otherwise the new line takes its number,
        /// name, classification and division from the account, and its COA code, match mode, rule
        /// and consolidation flag from previousSorting.Line. The account is then pointed at the new
        /// line's Id.
        /// </summary>
        public Line SplitLine(Accounts account, Sorting previousSorting, IEnumerable<Sorting> originalCollection = null, Boolean keepCon = false)
        {
            if (previousSorting.Line == null)
            {
                return null;
            }
            Line prev = previousSorting.Line;
            Line l = new Line()
            {
                //Set COA properties
                DisplayAccountNo = account.DisplayAccountNo,
                AccountNo = account.AccountNo,
                AccountName = account.AccountName,
                ClassificationId = account.ClassificationId,
                DivisionId = account.DivisionId,
                //Set matching mode AND rule properties
                COAId = prev.COAId,
                MatchMode = prev.MatchMode,
                MatchRuleId = prev.MatchRuleId,
                IsConsolidated = prev.IsConsolidated
            };

            this.Create(l, true);
            SortingRepository sortRep = new SortingRepository();
            //Insert new coa line directly after coa's parent COA(memberof), so sortOrder = prevSort.SortOrder + 1
            sortRep.CreateInPlace(l, previousSorting);

            if (originalCollection != null)
            {
                //Insert children that were previously pointing to prev coa sorting memberOf
                sortRep.GetChildCollection(originalCollection.Where(s => s.COAId == previousSorting.MemberOf).FirstOrDefault(), originalCollection);
            }

            account.LineId = l.Id;
            //Update the account with the new line id.
            new AccountsRepository().Update(account, keepCon);

            return l;
        }

        /// <summary>
        /// Links every account whose LineId is null or zero to a line. The account, line and
        /// sorting lists are read before the transaction opens. Line saves, account saves and the
        /// AccountNo updates all run before one commit, and any exception rolls back and is
        /// rethrown.
        /// </summary>
        public Boolean BulkCreateLines()
        {
            SortingRepository sortRep = new SortingRepository();
            AccountsRepository accRep = new AccountsRepository();
            IEnumerable<Accounts> accounts = accRep.ReadAll(true);

            List<Line> lineMasterList = this.ReadAll(true).ToList();
            IEnumerable<Sorting> rows = sortRep.ReadAll(true);

            SQLiteConnection con = Database.GetOpenConnection();
            bool result = false;
            using (SQLiteCommand cmd = new SQLiteCommand(con))
            {
                using (SQLiteTransaction transaction = con.BeginTransaction())
                {
                    try
                    {
                        Line lineStore = null;
                        foreach (Accounts account in accounts.Where(a => a.LineId.IsNullOrZero()))
                        {
                            // First reuses the line of another linked account with the same number
                            // and name, compared case-insensitively; failing that, it reuses a
                            // line with the same number and name. Example: an unlinked
                            // "4000"/"Sales" account takes the line of a linked "4000"/"SALES"
                            // account.
                            Accounts existingAccount = accounts.Where(a => a.AccountNo != null && a.AccountNo.ToLower() == account.AccountNo.ToLower() && a.AccountName != null && a.AccountName.ToLower() == account.AccountName.ToLower() && !a.LineId.IsNullOrZero()).FirstOrDefault();
                            if (existingAccount != null)
                            {
                                lineStore = lineMasterList.FirstOrDefault(l => l.Id == existingAccount.LineId.Value);
                            }
                            else
                            {
                                lineStore = lineMasterList.FirstOrDefault(l => l.AccountNo != null && l.AccountNo.ToLower() == account.AccountNo.ToLower() && l.AccountName != null && l.AccountName.ToLower() == account.AccountName.ToLower());
                            }
                            // A line with Id 1 or lower is never reused, so a match on it still
                            // produces a new line.
                            if (lineStore == null || lineStore.Id <= 1)
                            {
                                //This is a new line - create and sort it - otherwise replace the Id in the Coa
                                Line l = new Line()
                                {
                                    //Set coa properties
                                    DisplayAccountNo = account.DisplayAccountNo,
                                    AccountName = account.AccountName,
                                    ClassificationId = account.ClassificationId,
                                    DivisionId = account.DivisionId
                                };

                                // The new line gets no AccountNo here; the UPDATE statements below
                                // derive it. If Save fails, lineStore keeps its earlier null or
                                // low-Id value, and the check below skips the account.
                                if (Save(l, true, transaction))
                                {
                                    lineStore = l;
                                    lineMasterList.Add(l);
                                }
                            }
                            if (lineStore != null && lineStore.Id > 1)
                            {
                                account.LineId = lineStore.Id;
                                account.DivisionId = lineStore.DivisionId;
                                accRep.Save(account, keepCon: true, transaction: transaction);
                            }
                        }

                        // Sets each line's AccountNo to its DisplayAccountNo, or to AccountName
                        // when the display number is null or empty. Example: DisplayAccountNo ''
                        // with AccountName 'Rent' gives AccountNo 'Rent'.
                        cmd.CommandText = @"UPDATE Lines
                                                SET AccountNo = AccountName
                                                WHERE (DisplayAccountNo Is Null) OR (DisplayAccountNo = '')";
                        cmd.ExecuteNonQuery();

                        cmd.CommandText = @"UPDATE Lines
                                                SET AccountNo = DisplayAccountNo
                                                WHERE (DisplayAccountNo Is Not Null) AND (DisplayAccountNo <> '')";
                        cmd.ExecuteNonQuery();
                        transaction.Commit();
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
                // Runs after the transaction block has ended, so a sorting failure does not undo
                // the committed links; its result is the method's return value.
                result = sortRep.MaintainSorting();
            }
            return result;
        }

        #endregion Linkage Methods

        #region Helper boxes

        /// <summary>
        /// Returns "None" when no divisions exist, null when there are no accounts, "Multiple" when
        /// any DivisionId differs from the first, "None" when the shared id is null or zero, and
        /// otherwise the matching division's Code. Example: ids 3 and 3 give division 3's code,
        /// while 3 and null give "Multiple".
        /// </summary>
        public string LineDivision(IEnumerable<Accounts> accounts, IEnumerable<Division> divisions)
        {
            if (divisions == null)
            {
                return "None";
            }
            if (divisions.Count() < 1)
            {
                return "None";
            }
            Accounts pacc = accounts.FirstOrDefault();
            if (pacc == null)
            {
                return null;
            }
            int? divId = pacc.DivisionId;
            foreach (Accounts acc in accounts)
            {
                if (acc.DivisionId != divId)
                {
                    return "Multiple";
                }
            }
            if (divId.IsNullOrZero())
            {
                return "None";
            }
            else
            {
                return divisions.Where(d => d.Id == divId).FirstOrDefault().Code;
            }
        }

        /// <summary>
        /// Reloads every account and division to recompute OwnedAccounts and DivisionCode for one
        /// line, the same way ReadAll does for all lines.
        /// </summary>
        public void Refresh(Line line)
        {
            IEnumerable<Accounts> allAccounts = new AccountsRepository().ReadAll();
            IEnumerable<Division> divisions = new DivisionRepository().ReadAll();
            line.OwnedAccounts = allAccounts.Where(a => (a.LineId == line.Id));
            line.DivisionCode = LineDivision(line.OwnedAccounts, divisions);
        }

        #endregion Helper boxes
    }
}
