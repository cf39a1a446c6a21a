/*
 * Runs the client data screens end to end (entities, contacts, datasets, sources, account
 * classification, matching rules, rollover, consolidation and divisions), each test inside its own
 * ClientFile. AddMyobSource writes a JSON company file next to the database and saves a source
 * pointing at it. LoadData then saves a dataset and pulls its ledger from that file through
 * Import, so most tests start from the same five accounts with known balances. Several view models
 * are internal or private, so they are built and driven by reflection through their properties and
 * commands. Results are read back through repositories or counted with raw SQL.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using GongSolutions.Wpf.DragDrop;
using Melrivex.Common;
using Melrivex.Common.Model.Reports;
using Xunit;

namespace Melrivex.Tests
{
    public class ClientDataTests
    {
        /// <summary>
        /// Entities added one after another take SortOrder 1, 2 and 3, as the first test checks.
        /// </summary>
        internal static Entity AddEntity(string name)
        {
            var entity = new Entity(autoAssign: true) { Name = name };
            new EntityRepository().Save(entity, false);
            return entity;
        }

        /// <summary>
        /// The period defaults to the year from 1 July 2023 to 30 June 2024, given as SQL date
        /// strings. Passing no source leaves the dataset without one.
        /// </summary>
        internal static DataSet AddDataSet(Entity entity, string name, string start = "2023-07-01", string end = "2024-06-30", Source source = null)
        {
            var dataset = new DataSet(entity) { Name = name, PeriodStartDate = start, PeriodEndDate = end, Source = source };
            new DataSetsRepository().Save(dataset, true, null);
            return dataset;
        }

        /// <summary>
        /// A local AccountRight company file (the stand-in server's JSON) in a folder of the client file, and a MYOB
        /// AccountRight source on it, as SourceView's MYOBARControl leaves it before SaveCommand.
        /// </summary>
        internal static Source AddMyobSource(string name = "Clearwater MYOB")
        {
            // Database.ConnectionString is used as a file path here, so the company file is
            // written into the client file's own folder.
            var server = Path.Combine(Path.GetDirectoryName(Database.ConnectionString), "myob");
            Directory.CreateDirectory(Path.Combine(server, "accountright"));
            // The same Guid is the company file's Id and the source's FileId, which ties the
            // source to this file.
            var id = Guid.NewGuid();
            // Acc and Reg build the JSON for an account and for one month of its activity. Doubled
            // braces produce literal braces in interpolated strings.
            string Acc(string no, string accName, decimal ob = 0) => $"{{\"UID\": \"{Guid.NewGuid()}\", \"DisplayID\": \"{no}\", \"Name\": \"{accName}\", \"OpeningBalance\": {ob}}}";
            string Reg(string no, int year, int month, decimal activity) => $"{{\"Account\": {{\"DisplayID\": \"{no}\"}}, \"Year\": {year}, \"Month\": {month}, \"Activity\": {activity}}}";
            // The figures later tests rely on: cash opens at 1000, with 250 in June 2023 and 500
            // in March 2024; sales has 900 in May 2023 and 700 in March 2024; wages 200 and the
            // loan 400 in March 2024. One journal moves 480 from sales to cash on 31 March 2024,
            // and Current Year Earnings has no activity.
            File.WriteAllText(Path.Combine(server, "accountright", "clearwater.json"), $@"{{""Id"": ""{id}"", ""Name"": ""Clearwater Pty Ltd"",
 ""Accounts"": [{Acc("1-1100", "Cash at Bank", 1000)}, {Acc("2-1000", "Bank Loan")}, {Acc("3-8000", "Retained Earnings")}, {Acc("3-9000", "Current Year Earnings")},
   {Acc("4-1000", "Sales")}, {Acc("6-1000", "Wages")}],
 ""AccountRegisters"": [{Reg("1-1100", 2023, 6, 250)}, {Reg("1-1100", 2024, 3, 500)}, {Reg("4-1000", 2023, 5, 900)}, {Reg("4-1000", 2024, 3, 700)}, {Reg("6-1000", 2024, 3, 200)}, {Reg("2-1000", 2024, 3, 400)}],
 ""LinkedAccounts"": [{{""Description"": ""EquityAccountRetainedEarnings"", ""Account"": {{""DisplayID"": ""3-8000"", ""Name"": ""Retained Earnings""}}}},
   {{""Description"": ""EquityAccountCurrentEarnings"", ""Account"": {{""DisplayID"": ""3-9000"", ""Name"": ""Current Year Earnings""}}}}],
 ""JournalTransactions"": [{{""DisplayID"": ""CR000001"", ""DateOccurred"": ""2024-03-31T10:00:00"", ""Description"": ""Sales banked"",
   ""Lines"": [{{""Account"": {{""DisplayID"": ""1-1100""}}, ""Amount"": 480, ""IsCredit"": false}}, {{""Account"": {{""DisplayID"": ""4-1000""}}, ""Amount"": 480, ""IsCredit"": true}}]}}]}}");
            var source = new Source(2) { Name = name, FileId = id.ToString(), FileName = "Clearwater Pty Ltd", IsMYOBCloud = false, MyobServer = server, Username = "Administrator" };
            new SourceRepository().Save(source);
            // The source is read back by Id, so the caller gets the stored form, including its
            // SourceType.
            return new SourceRepository().FindById(source.Id);
        }

        /// <summary>LoadDataCommand: the dataset is saved, its ledger read from the source and stored.</summary>
        internal static void LoadData(DataSet dataset)
        {
            // The dataset is saved before its ledgers are read. GetAPILedgers is asynchronous, and
            // .Result blocks until the ledgers arrive, before they are stored.
            new DataSetsRepository().Save(dataset, true, null);
            var ledgers = Import.GetAPILedgers(dataset).Result;
            Import.ImportLedgerIntoDatabase(ledgers);
        }

        [Fact]
        public void EntitiesAreAddedReorderedAndDeletedWithTheirDataSets()
        {
            using (new ClientFile())
            {
                var repo = new EntityRepository();
                var first = AddEntity("First Pty Ltd");
                var second = AddEntity("Second Trust");
                var third = AddEntity("Third Partnership");
                Assert.Equal(new[] { 1, 2, 3 }, new[] { first, second, third }.Select(e => e.SortOrder));
                // With three entities saved, multi-entity mode reports true.
                Assert.True(Central.IsMultiEntityMode());

                // Datasets are added in reverse entity order, and each must belong only to its own
                // entity.
                var ds2 = AddDataSet(second, "FY2024");
                var ds1 = AddDataSet(first, "FY2024");
                Assert.Equal(new[] { ds1.Id }, first.OwnedDataSets.Value.Select(d => d.Id));
                Assert.Equal(new[] { ds2.Id }, second.OwnedDataSets.Value.Select(d => d.Id));

                var entities = new ObservableCollection<Entity>(repo.ReadAll());
                // Third is dropped on the centre of First and takes First's place, pushing First
                // and Second down.
                repo.Reorder(entities.Where(e => e.Id == third.Id), entities.First(e => e.Id == first.Id), RelativeInsertPosition.TargetItemCenter, entities);
                Assert.Equal(new[] { "Third Partnership", "First Pty Ltd", "Second Trust" }, repo.ReadAll().OrderBy(e => e.SortOrder).Select(e => e.Name));
                // Dropped before its target, an entity takes the target's place; two dropped before the last of them stay put.
                repo.Reorder(entities.Where(e => e.Id == second.Id), entities.First(e => e.Id == third.Id), RelativeInsertPosition.BeforeTargetItem, entities);
                repo.Reorder(entities.Where(e => e.Id != second.Id).OrderBy(e => e.SortOrder), entities.First(e => e.Id == first.Id), RelativeInsertPosition.BeforeTargetItem, entities);
                // After both drops the order is Second, Third, First, numbered 1 to 3 without
                // gaps.
                Assert.Equal(new[] { "Second Trust", "Third Partnership", "First Pty Ltd" }, repo.ReadAll().OrderBy(e => e.SortOrder).Select(e => e.Name));
                Assert.Equal(new[] { 1, 2, 3 }, repo.ReadAll().OrderBy(e => e.SortOrder).Select(e => e.SortOrder));

                // Deleting First removes its dataset and closes the sort orders up to 1 and 2.
                Assert.True(repo.Delete(first));
                Assert.Equal(new[] { ds2.Id }, new DataSetsRepository().ReadAll().Select(d => d.Id));
                Assert.Equal(new[] { 1, 2 }, repo.ReadAll().OrderBy(e => e.SortOrder).Select(e => e.SortOrder));
            }
        }

        [Fact]
        public void ContactsOfAnEntityAreSavedFoundAndDeletedWithTheRestRenumbered()
        {
            using (new ClientFile())
            {
                var entity = AddEntity("Contacts Pty Ltd");
                var repo = new ContactRepository();
                // AddContactCommand, then the view model saves each valid contact as the selection moves off it.
                var first = new Contact(entity) { FirstName = "Ann", LastName = "Lee", IsSigning = true };
                var second = new Contact(entity) { FirstName = "Bob", LastName = "Ng" };
                // A contact with no names fails IsValid.
                Assert.False(new Contact(entity).IsValid());
                Assert.True(repo.Save(first));
                Assert.True(repo.Save(second));
                // Both contacts are found under ContactType.Responsible, although neither sets a
                // type, and they are listed by SortOrder.
                Assert.Equal(new[] { "Lee", "Ng" }, repo.Find(entity, ContactType.Responsible).OrderBy(c => c.SortOrder).Select(c => c.LastName));

                // DeleteContactCommand
                repo.Delete(first);

                // After the first contact is deleted, the one left is renumbered to 1.
                var left = repo.Find(entity, ContactType.Responsible).Single();
                Assert.Equal(("Ng", 1), (left.LastName, left.SortOrder));
                // Assert.Throws matches the exact type, so Find on Unspecified must throw
                // System.Exception itself and not a subclass.
                Assert.Throws<Exception>(() => repo.Find(entity, ContactType.Unspecified));
            }
        }

        [Fact]
        public void DataSetIsAddedEditedAndDeletedWithItsRows()
        {
            using (new ClientFile())
            {
                var entity = AddEntity("Clearwater Pty Ltd");
                var dataset = new DataSet(entity) { Name = "FY2024" };
                var fy = new FYDates(DateTime.Today);
                // A new dataset's PeriodEndDate defaults to the end of the prior financial year,
                // counted from today, as an SQL date string.
                Assert.Equal(DateConv.DateToSQL(fy.priorFYEnd), dataset.PeriodEndDate);
                new DataSetsRepository().Save(dataset, true, null);

                // Saving again after a rename updates the same row, which is then read back by Id.
                dataset.Name = "Year to 30 June";
                new DataSetsRepository().Save(dataset, true, null);
                var stored = new DataSetsRepository().FindById(dataset.Id);
                Assert.Equal("Year to 30 June", stored.Name);
                Assert.Equal(entity.Id, stored.Entity.Id);

                // A ledger row is inserted directly, so the delete must remove rows that were
                // never created through the repository.
                Database.ExecuteQuery($"INSERT INTO Ledger (DataSetsId, ClassificationId, AccountName, Balance) VALUES ({dataset.Id}, 'A', 'Cash', 10)");
                new DataSetsRepository().Delete(stored);
                Assert.Empty(entity.OwnedDataSets.Value);
                Assert.Equal(0, Database.ExecuteScalar("SELECT COUNT(*) FROM Ledger"));
            }
        }

        [Fact]
        public void SourceIsSavedItsUnusedAccountsPurgedAndItIsDeletedOnlyWhenNoDataSetUsesIt()
        {
            using (new ClientFile())
            {
                var source = AddMyobSource();
                // The type name comes from the stored source, which is local and not cloud.
                Assert.Equal("MYOB AccountRight Live", source.SourceType.Name);
                Assert.False(source.IsMYOBCloud);
                var dataset = AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: source);
                LoadData(dataset);
                // Clearing the loan's LineId gives an account that is in use but has no line.
                Database.ExecuteQuery("UPDATE Accounts SET LineId = NULL WHERE AccountNo = '2-1000'");
                // An old account 6-9000 on this source, tied to the line inserted just before it
                // (MAX(Id) picks that line). No loaded ledger mentions it.
                Database.ExecuteQuery("INSERT INTO Lines (AccountNo, AccountName, ClassificationId) VALUES ('6-9000', 'Old account', 'X')");
                Database.ExecuteQuery($"INSERT INTO Accounts (SourceId, DisplayAccountNo, AccountNo, AccountName, ClassificationId, LineId) VALUES ({source.Id}, '6-9000', '6-9000', 'Old account', 'X', (SELECT MAX(Id) FROM Lines))");

                // The purge keeps the accounts the dataset's ledger uses and drops 6-9000.
                new AccountsRepository().PurgeUnusedAccounts(source);
                var accounts = new AccountsRepository().Find(new { SourceId = source.Id }).Select(a => a.AccountNo).ToList();
                Assert.DoesNotContain("6-9000", accounts);
                Assert.Contains("1-1100", accounts);
                // The old account's line goes with it, though an account in use has no line yet.
                Assert.Equal(0, Database.ExecuteScalar("SELECT COUNT(*) FROM Lines WHERE AccountNo = '6-9000'"));

                // DeleteSourceCommand: purge, then delete, which the dataset still using the source prevents.
                new AccountsRepository().PurgeUnusedAccounts(source);
                // While a dataset still refers to the source, Delete throws exactly
                // InvalidOperationException.
                Assert.Throws<InvalidOperationException>(() => new SourceRepository().Delete(source));

                // Once the dataset is gone, a purge followed by Delete leaves no source and no
                // account.
                new DataSetsRepository().Delete(dataset);
                new AccountsRepository().PurgeUnusedAccounts(source);
                Assert.True(new SourceRepository().Delete(source));
                Assert.Empty(new SourceRepository().ReadAll());
                Assert.Empty(new AccountsRepository().ReadAll());
            }
        }

        [Fact]
        public void MyobImportWritesTheDataSetsLedgerAndAccounts()
        {
            using (new ClientFile())
            {
                var source = AddMyobSource();
                var dataset = AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: source);

                LoadData(dataset);
                // An account left without a line is linked again to the line of its number and name, not to a new one.
                Database.ExecuteQuery("UPDATE Accounts SET LineId = NULL WHERE AccountNo = '2-1000'");
                // Loading again must not duplicate lines: 2-1000 still has exactly one.
                LoadData(dataset);
                Assert.Equal(1, Database.ExecuteScalar("SELECT COUNT(*) FROM Lines WHERE AccountNo = '2-1000'"));

                // Keyed by account number. Current Year Earnings gets no entry.
                var ledger = new LedgerRepository().Find(new { DataSetsId = dataset.Id }).ToDictionary(l => l.AccountNo, l => l.Balance);
                // Cash carries its opening balance and every register to June 2024; Sales and Wages only the year's; retained
                // earnings balances the rest.
                Assert.Equal(1750m, ledger["1-1100"]);
                // Cash is 1000 + 250 + 500 = 1750. Sales takes only March 2024's 700, as a credit,
                // because May 2023 falls before the 1 July 2023 start. Then 1750 - 700 + 200 - 400
                // = 850, so retained earnings at -850 brings the total to zero.
                Assert.Equal(-700m, ledger["4-1000"]);
                Assert.Equal(200m, ledger["6-1000"]);
                Assert.Equal(-400m, ledger["2-1000"]);
                Assert.Equal(-850m, ledger["3-8000"]);
                Assert.Equal(5, ledger.Count);
                // Only the five accounts with ledger rows are stored for the source, each linked
                // to a line.
                var accounts = new AccountsRepository().Find(new { SourceId = source.Id }).ToDictionary(a => a.AccountNo);
                Assert.Equal(new[] { "1-1100", "2-1000", "3-8000", "4-1000", "6-1000" }, accounts.Keys.OrderBy(k => k));
                Assert.Equal("R", accounts["4-1000"].ClassificationId);
                Assert.Equal("Sales", accounts["4-1000"].AccountName);
                Assert.All(accounts.Values, a => Assert.NotNull(a.LineId));
                // The import stamps the dataset's LastUpdatedDate.
                Assert.NotNull(new DataSetsRepository().FindById(dataset.Id).LastUpdatedDate);

                // LoadDataCommand's confirmation (LedgerView): the difference view zeroes a stored account that the import lacks.
                var imported = Import.GetAPILedgers(dataset).Result.Where(l => l.DisplayAccountNo != "6-1000").ToList();
                // LedgerViewModel is found through the assembly holding ExcelInteractions. It is
                // built with the imported ledgers minus wages, the dataset Id and null.
                var viewModel = Activator.CreateInstance(typeof(Melrivex.Views.ExcelInteractions).Assembly.GetType("Melrivex.Views.LedgerViewModel"), imported, dataset.Id, null);
                var toggle = (System.Windows.Input.ICommand)viewModel.GetType().GetProperty("ToggleViewCommand").GetValue(viewModel);
                // Execute(null) switches to the difference view. Only wages differs: stored 200
                // against nothing imported, shown as -200.
                toggle.Execute(null);
                Func<ObservableCollection<Ledger>> shown = () => (ObservableCollection<Ledger>)viewModel.GetType().GetProperty("Ledger").GetValue(viewModel);
                Assert.Equal(-200m, shown().Single().Balance);
                // A second click on the difference view shows the same, and the imported view still the imports.
                toggle.Execute("Difference");
                Assert.Equal(-200m, shown().Single().Balance);
                toggle.Execute("Imported");
                Assert.Equal(imported.Count, shown().Count);
            }
        }

        [Fact]
        public void AccountBalanceIsReviewedAndItsLedgerDownloadedFromTheSource()
        {
            using (new ClientFile())
            {
                var dataset = AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: AddMyobSource());
                LoadData(dataset);
                // DataSetsDetailViewModel.ChangeFilter(Complete), then BalanceDetailCommand on the cash account.
                var repo = new AccountsRepository();
                var accounts = repo.ReadAll().ToList();
                // The ledgers loaded onto the accounts leave out lines of exported journals. None
                // exist yet, so cash shows its full 1750.
                repo.GetOwnedLedgers(accounts, dataset.Id, l => l.Journal == null || !l.Journal.IsExported);
                var cash = accounts.Single(a => a.AccountNo == "1-1100");
                Assert.Equal(1750m, cash.Balance);
                // A source of this kind can download a single account's ledger.
                Assert.True(Import.GetImportRepository(dataset).CanImportAccountLedger());

                // GetLedgerCommand on the imported value: opening balance, the period's journal lines, and a line for the rest.
                var imported = cash.OwnedLedgers.Single(l => l.IsOriginalImportValue);
                // 1250 is the opening 1000 plus June 2023's 250 before the period; 480 comes from
                // journal CR000001; and 20 = 1750 - 1250 - 480 is the rest.
                var downloaded = repo.GetAPILedgers(dataset, cash, imported.Balance).Result;
                Assert.Equal(new[] { 1250m, 480m, 20m }, downloaded.Select(l => l.Balance));
                Assert.Equal("CR000001", downloaded[1].Journal.JournalNo);
            }
        }

        /// <summary>
        /// Picks the sorting row that carries the named account's line. Header rows have no Line
        /// and are skipped, and Single throws if the name appears on none or on several.
        /// </summary>
        static Sorting LineOf(System.Collections.Generic.IEnumerable<Sorting> sortings, string accountName)
        {
            return sortings.Single(s => s.Line != null && s.Line.AccountName == accountName);
        }

        [Fact]
        public void AccountsAreClassifiedByDroppingOnAHeaderAndCombiningLines()
        {
            using (new ClientFile())
            {
                var dataset = AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: AddMyobSource());
                LoadData(dataset);
                var repo = new SortingRepository();
                // Headers and lines go into one ObservableCollection, the form the drag-and-drop
                // list holds.
                var sortings = new ObservableCollection<Sorting>(repo.ReadAll(new NameSelector(), true));

                // MatchingViewModel.Drop onto the centre of the Direct Costs header.
                var wages = LineOf(sortings, "Wages");
                // Dropping Wages on the centre of the 54000 header moves its line to that COAId
                // and marks the match Manual.
                repo.Reorder(new[] { wages }, sortings.Single(s => s.COAId == 54000), RelativeInsertPosition.TargetItemCenter, sortings);
                var line = new LineRepository().FindById(wages.LineId.Value);
                Assert.Equal(54000, line.COAId);
                Assert.Equal("Manual", line.MatchMode);

                // A line dropped onto the centre of another line combines them: the accounts follow the target line.
                repo.Combine(new[] { LineOf(sortings, "Bank Loan") }, LineOf(sortings, "Cash at Bank"), sortings);
                // After the combine, the loan account points at the Cash at Bank line.
                var accounts = new AccountsRepository().ReadAll().ToDictionary(a => a.AccountNo);
                Assert.Equal(accounts["1-1100"].LineId, accounts["2-1000"].LineId);
                // Lines come only from accounts; none is created empty.
                Assert.Throws<NotImplementedException>(() => new LineRepository().Create());
            }
        }

        [Fact]
        public void MatchingRulesAllocateLinesAndTheLastMatchingRuleWins()
        {
            using (new ClientFile())
            {
                var dataset = AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: AddMyobSource());
                LoadData(dataset);
                // MatchingRuleScreen's Header column lists the view model's accounts by COA.AccountName, valued by COAId.
                var viewModel = Activator.CreateInstance(Type.GetType("Melrivex.Views.MatchingRulesView.MatchingRulesViewModel, Melrivex"), new object[] { null });
                // The view model was built with new object[] { null }, which passes one null
                // constructor argument, where a bare null would be read as the whole argument
                // array. Its header list is the property named accounts, spelled as it stands.
                var headers = (ObservableCollection<Sorting>)viewModel.GetType().GetProperty("accounts").GetValue(viewModel);
                Assert.All(headers, h => Assert.NotNull(h.COA));
                Assert.Equal("Other Expenses", headers.Single(h => h.COAId == 72000).COA.AccountName);
                var rules = new MatchingRuleRepository();
                // AddRuleCommand, then UpdateRecord once the row is left.
                var rule = new MatchingRule { IsUserCreated = true, SortOrder = rules.ReadAll().Max(r => r.SortOrder) + 1, ClassificationId = "X", CompareString = "6-1", MatchType = MatchType.AccountNumber, MatchMode = "Begins With", COAId = 72000 };
                // SortOrder one past the highest places the user rule last. Wages (6-1000 begins
                // with "6-1") then takes the rule's COAId over the default match.
                rules.Save(rule, false);

                // ApplyMatching sets each line's COAId and MatchRuleId from the rules.
                rules.ApplyMatching();

                var lines = new LineRepository().ReadAll().Where(l => l.AccountName != null).ToDictionary(l => l.AccountName);
                // The default rules account for the other lines.
                Assert.Equal(11000, lines["Cash at Bank"].COAId);
                Assert.Equal(40000, lines["Sales"].COAId);
                Assert.Equal(33100, lines["Retained Earnings"].COAId);
                Assert.Equal(72000, lines["Wages"].COAId);
                Assert.Equal(rule.Id, lines["Wages"].MatchRuleId);

                // DeleteRuleCommand: the rule goes and the others close up.
                Assert.True(rules.Delete(rule));
                // After the delete, the sort orders run from 1 to n without gaps.
                Assert.Equal(Enumerable.Range(1, rules.ReadAll().Count()), rules.ReadAll().Select(r => r.SortOrder).OrderBy(o => o));
                // DeleteRuleCommand on a rule just added to the grid: the selection moving off it does not save it.
                var added = new MatchingRule { IsUserCreated = true, SortOrder = rule.SortOrder, ClassificationId = "X", CompareString = "7-", MatchType = MatchType.AccountNumber, MatchMode = "Begins With", COAId = 72000 };
                var shown = (ObservableCollection<MatchingRule>)viewModel.GetType().GetProperty("Rules").GetValue(viewModel);
                shown.Add(added);
                viewModel.GetType().GetProperty("selectedRule").SetValue(viewModel, added);
                ((System.Windows.Input.ICommand)viewModel.GetType().GetProperty("DeleteRuleCommand").GetValue(viewModel)).Execute(added);
                // Moving the selection off a row is the step on which the view model saves. The
                // deleted rule must not reach the repository.
                viewModel.GetType().GetProperty("selectedRule").SetValue(viewModel, shown.First());
                Assert.DoesNotContain(rules.ReadAll(), r => r.CompareString == "7-");
            }
        }

        [Fact]
        public void RollOverCarriesBalanceSheetLinesAndFoldsProfitIntoRetainedEarnings()
        {
            using (new ClientFile())
            {
                var entity = AddEntity("Clearwater Pty Ltd");
                var source = AddMyobSource();
                var prior = AddDataSet(entity, "FY2024", source: source);
                LoadData(prior);
                // The prior year's lines are matched before its balances are rolled over.
                new MatchingRuleRepository().ApplyMatching();
                // The next year runs from 1 July 2024 to 30 June 2025 on the same source.
                var next = AddDataSet(entity, "FY2025", "2024-07-01", "2025-06-30", source);

                // Import.ImportOpeningBalanceLedgers shows MahApps dialogs, which can't load here: its steps without them.
                var opening = (System.Collections.Generic.List<Ledger>)typeof(Import).GetMethod("GetOpeningBalanceLedgers", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { next, prior.Id });
                // GetOpeningBalanceLedgers is private and static, so it is reached by reflection
                // with the next dataset and the prior dataset's Id. Its ledgers are then stored
                // like an import.
                Assert.True(Import.ImportLedgerIntoDatabase(opening));

                var ledger = new LedgerRepository().Find(new { DataSetsId = next.Id }).ToDictionary(l => l.AccountNo, l => l.Balance);
                // Cash 1750 and the loan -400 carry over. Profit of -700 + 200 = -500 joins
                // retained earnings, -850 - 500 = -1350, while sales and wages drop out, leaving
                // three rows that still sum to zero.
                Assert.Equal(1750m, ledger["1-1100"]);
                Assert.Equal(-400m, ledger["2-1000"]);
                Assert.Equal(-1350m, ledger["3-8000"]);
                Assert.Equal(3, ledger.Count);
            }
        }

        [Fact]
        public void ConsolidatedDataSetShowsItsChildrensBalances()
        {
            using (new ClientFile())
            {
                var source = AddMyobSource();
                var child = AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: source);
                LoadData(child);
                var groupEntity = new Entity(true) { Name = "Clearwater Group", IsConsolidatedGroup = true };
                new EntityRepository().Save(groupEntity, false);
                // The group dataset covers the same period as its child.
                var group = new DataSet(groupEntity, true) { Name = "FY2024 Consolidated", PeriodStartDate = child.PeriodStartDate, PeriodEndDate = child.PeriodEndDate };
                new DataSetsRepository().Save(group, true, null);

                // AddDataSetCommand adds the picked child, then Save stores the group's children.
                new DataSetGroupRepository().BulkUpdateChildDataSetsList(new[] { new DataSetGroup { DataSetId = group.Id, ChildDataSet = child, ChildDataSetId = child.Id } }, group.Id, false);
                // The stored children of the group are exactly the one child dataset.
                Assert.Equal(new[] { child.Id }, new DataSetsRepository().GetChildDataSets(group).Select(d => d.Id));

                // The group shows the child's five ledger rows, which sum to zero.
                var balances = new GeneralLedgerService().ClientBalances(group.Id, ConsolidationMode.ConsolidatedBalances).ToList();
                Assert.Equal(5, balances.Count);
                Assert.Equal(0m, balances.Sum(b => b.Balance));

                // A journal of 100 on wages posted to the child's source: Show Ledger on the group's wages line leaves its lines out.
                var journal = new Journal(child) { JournalNo = "JN1", Memo = "Accrued wages", IsExportable = true, IsExported = true, OwnedLedgers = new ObservableCollection<EditableLedger> {
                    new EditableLedger { DataSetsId = child.Id, DisplayAccountNo = "6-1000", AccountName = "Wages", ClassificationId = "X", Balance = 100m },
                    new EditableLedger { DataSetsId = child.Id, DisplayAccountNo = "2-1000", AccountName = "Bank Loan", ClassificationId = "L", Balance = -100m } } };
                // The journal is saved as exported against the child dataset.
                new JournalRepository().Save(journal);
                var wages = new LineRepository().FindById(new AccountsRepository().ReadAll().Single(a => a.AccountNo == "6-1000").LineId.Value);
                // The group's wages line shows the imported 200 without the journal's 100.
                Assert.Equal(200m, new LedgerRepository().GetConsolidatedSummary(group, wages).Single().Balance);
            }
        }

        [Fact]
        public void DivisionsAreAddedReorderedAndDeletedClearingTheirAccounts()
        {
            using (new ClientFile())
            {
                var repo = new DivisionRepository();
                var retail = new Division { Code = "R", Name = "Retail" };
                var wholesale = new Division { Code = "W", Name = "Wholesale" };
                repo.Save(retail);
                repo.Save(wholesale);
                var divisions = new ObservableCollection<Division>(repo.ReadAll());
                // Wholesale is dropped on Retail's centre and takes first place.
                repo.Reorder(divisions.Where(d => d.Id == wholesale.Id), divisions.First(d => d.Id == retail.Id), RelativeInsertPosition.TargetItemCenter, divisions, false);
                Assert.Equal(new[] { "Wholesale", "Retail" }, repo.ReadAll().OrderBy(d => d.SortOrder).Select(d => d.Name));

                var source = AddMyobSource();
                // Every account imported through this source is given the Retail division.
                source.DefaultDivisionId = retail.Id;
                new SourceRepository().Save(source);
                LoadData(AddDataSet(AddEntity("Clearwater Pty Ltd"), "FY2024", source: source));
                Assert.All(new AccountsRepository().ReadAll(), a => Assert.Equal(retail.Id, a.DivisionId));

                // Deleting Retail clears DivisionId on every account and clears the source's
                // default division.
                repo.Delete(repo.FindById(retail.Id));
                Assert.Equal(new[] { "Wholesale" }, repo.ReadAll().Select(d => d.Name));
                Assert.All(new AccountsRepository().ReadAll(), a => Assert.Null(a.DivisionId));
                Assert.Null(new SourceRepository().FindById(source.Id).DefaultDivisionId);
            }
        }
    }
}
