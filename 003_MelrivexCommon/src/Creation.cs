/*
 * Builds a new SQLite file with its full schema and starting data. CreateDatabase checks the file
 * name and creates the empty file. It passes the path to Database.Setup, then calls CreateTables
 * and finally the policy update on PolicyRepository. If any of these steps fails, it clears
 * Database.IsActive and rethrows the failure as a plain Exception. CreateTables adds every CREATE
 * statement to one ManagedTransaction and commits it, then adds the seed INSERTs to a second
 * transaction and commits that. After both commits it runs InputCOASortOrder, which reads the
 * seeded COA rows, and three repositories' CreateMissingRecords calls.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Serilog;

namespace Melrivex.Common
{
    /// <summary>
    /// Static class with no fields; every member is a public static method, so the steps share
    /// state only through the database file and the static Database and Migrate members they touch.
    /// </summary>
    public static class Creation
    {
        #region CreateDatabase

        #region Methods

        /// <summary>
        /// Entry point for a new file. A name that fails the extension check is rejected before
        /// anything touches the disk. The later steps run in a fixed order: the file exists before
        /// Database.Setup is given its path, Setup is called before any ManagedTransaction is
        /// created, and UpdatePoliciesToMaster runs only after CreateTables has committed the
        /// schema and seed rows.
        /// </summary>
        public static void CreateDatabase(string fileName)
        {
            // The extension is compared ignoring case, so "x.REP" and "x.Rep" pass. A name with no
            // extension gives an empty string and is rejected.
            if (!string.Equals(Path.GetExtension(fileName), ".rep", StringComparison.OrdinalIgnoreCase))
            {
                // Thrown before the try block, so it reaches the caller unchanged as an
                // ArgumentException, and Database.IsActive keeps whatever value it had.
                throw new ArgumentException("File save location must have a .Rep file extension");
            }

            // Everything from file creation to the policy update sits in one try, so a failure at
            // any of these steps ends in the same catch and produces the same kind of exception.
            try
            {
                // Creates the database file first, so that Database.Setup, called next, is given a
                // path that already exists.
                SQLiteConnection.CreateFile(fileName);

                // Log is Serilog's static logger. These entries are written around CreateTables,
                // so a log that shows Start but not Finish places a failure inside CreateTables.
                Log.Information("Created SQLite File");

                // Receives the same path plus false; what that flag selects is decided inside
                // Database, not here. It must come before CreateTables, whose transactions are
                // created without any path argument.
                Database.Setup(fileName, false);

                Log.Information("Created Tables in SQLite File: Start");

                // Schema and seed rows are committed in two separate transactions inside this
                // call. If the seed step throws, the tables already committed stay in the file
                // when control reaches the catch below.
                CreateTables();

                Log.Information("Created Tables in SQLite File: Finish");
                // CreateTables inserts no Policies rows; this repository is created and used only
                // after that call returns, so the Policies table exists but is empty when it
                // starts.
                var repository = new PolicyRepository();

                // Wait blocks this thread until the asynchronous update finishes. A failure inside
                // the update surfaces as an AggregateException, so e.Message in the catch is the
                // wrapper's message rather than the inner exception's message alone.
                repository.UpdatePoliciesToMaster().Wait();

            }
            catch (Exception e)
            {
                // Any failure after the extension check clears Database.IsActive. The file made by
                // CreateFile, with whatever schema or rows were already committed, is left on
                // disk; nothing here deletes it.
                Database.IsActive = false;
                // Only the text of e.Message goes into the new exception. For example, a failure
                // whose message reads 'disk I/O error' produces 'Failed to create database file
                // disk I/O error'. The caught exception is not attached as InnerException, so its
                // type and stack trace do not reach the caller.
                throw new Exception($"Failed to create database file {e.Message}");
            }
        }

        #endregion

        #region Create Database

        #region CreateTables

        /// <summary>
        /// Works in two phases. The first transaction holds only CREATE TABLE and CREATE INDEX
        /// statements; the second holds only seed INSERTs and starts after the first is committed.
        /// Most tables are created after the tables their foreign keys point to, for example
        /// Classification before COA and COA before COANames and Lines. The steps after the second
        /// commit then order the COA rows and call three repositories.
        /// </summary>
        public static void CreateTables()
        {
            // Each Create*Table method below only adds its commands to this shared transaction.
            // Nothing in the schema phase is committed until trans.Commit runs after the last
            // table.
            var trans = new ManagedTransaction();

            // EntityTypes and Classification come first because COA, COANames, Entity, Ledger,
            // Lines and several later tables declare foreign keys to their ids.
            CreateEntityTypesTable(trans);
            CreateClassificationTable(trans);
            CreateCOATable(trans);
            CreateCOANamesTable(trans);
            // Entity is created before Contacts, DataSets, DepreciationYears and AssetGroups,
            // which all cascade from it.
            CreateEntityTable(trans);
            CreateContactTable(trans);
            // SourceTypes precedes Sources, whose TypeId refers to it with ON DELETE RESTRICT.
            CreateSourceTypesTable(trans);
            CreateSourcesTable(trans);
            CreateDataSetsTable(trans);
            CreateDataSetGroupsTable(trans);
            CreateJournalExportTable(trans);
            CreateJournalTable(trans);
            CreateLedgerTable(trans);
            CreateDistributionRowTable(trans);
            // Divisions is created after Sources even though Sources.DefaultDivisionId points to
            // it. SQLite does not look for a foreign key's parent table when the child table is
            // created, so this order is accepted. Lines, Accounts and the report column tables,
            // which also point to Divisions, come after it.
            CreateDivisionsTable(trans);
            CreateLinesTable(trans);
            CreateMatchingRulesTable(trans);
            CreateSortingTable(trans);
            CreateAccountsTable(trans);
            CreateSettingsTable(trans);

            // Report group: ReportTemplates is created before LayoutRecords, ReportSubReports,
            // ReportColumns and ReportPolicies, which all cascade from it. SubReports and Policies
            // are each created before the join table that references them.
            CreateReportTemplatesTable(trans);
            CreateLayoutRecordsTable(trans);
            CreateSubReportsTable(trans);
            CreateReportSubReportsTable(trans);
            CreateReportColumnsTable(trans);
            CreateReportColumnsDataTable(trans);
            CreatePoliciesTable(trans);
            CreatePolicyParagraphsTable(trans);
            CreateReportPoliciesTable(trans);

            // Depreciation group: DepreciationYears and AssetGroups come before Assets, Additions,
            // DepreciationGroups, DepreciationRecords, DepreciationReports and
            // DepreciationJournalRows, which reference them directly or through each other.
            CreateDepreciationYearTable(trans);
            CreateAssetGroupTable(trans);
            CreateAssetTable(trans);
            CreateAdditionsTable(trans);
            CreateDepreciationGroupTable(trans);
            CreateDepreciationRecordTable(trans);
            CreateDepreciationReportTable(trans);
            CreateDepreciationJournalRowTable(trans);

            // Committing here makes every table exist before dataTrans starts adding INSERTs
            // against them.
            trans.Commit();
            trans.Dispose();

            // Second transaction that collects all seed rows; they are committed together at
            // dataTrans.Commit below.
            var dataTrans = new ManagedTransaction();
            // These progress lines go to the console through Console.WriteLine, not through the
            // Serilog logger used in CreateDatabase.
            Console.WriteLine("Create Data: Add Settings");
            // Migrate.DatabaseVersion is concatenated into the SQL as text, so the Version row
            // holds whatever ToString returns; for example, a version of 12 is stored as '12'. The
            // other three names get SQL NULL values. Settings has no UNIQUE constraint on Name, so
            // the schema would also accept a second row with any of these names.
            dataTrans.AddCommand(@"
                                                INSERT INTO Settings (Name, Value) VALUES ('Version', '" + Migrate.DatabaseVersion.ToString() + @"');
                                                INSERT INTO Settings (Name, Value) VALUES ('GroupName', null);
                                                INSERT INTO Settings (Name, Value) VALUES ('AssetEntitySelected', null);
                                                INSERT INTO Settings (Name, Value) VALUES ('AssetYearSelected', null);
                                            ");

            // Id 8, 'Unspecified', is the value Entity.EntityTypeId falls back to, both as its
            // column default and through ON DELETE SET DEFAULT, so later entity rows depend on
            // this row existing.
            Console.WriteLine("Create Data: Add EntityTypes");
            // Values are positional over Id, Name, WorkpaperName, ResponsibleSingular,
            // ResponsiblePlural, OwnerSingular, OwnerPlural and Extension, so a new EntityTypes
            // column would need a column list here. In this verbatim C# string each pair of double
            // quotes becomes one quote character. Ids 1, 2, 3, 6 and 7 therefore store =" of " &
            // ClientName as Extension. Ids 4, 5 and 8 store an empty string, because the column is
            // NOT NULL.
            dataTrans.AddCommand(@"
                                    INSERT INTO EntityTypes VALUES (1, 'Company', 'Company', 'Director', 'Directors', 'Shareholder', 'Shareholders', '="" of "" & ClientName');
                                    INSERT INTO EntityTypes VALUES (2, 'Unit Trust', 'Trust', 'Trustee', 'Trustees', 'Unitholder', 'Unitholders', '="" of "" & ClientName');
                                    INSERT INTO EntityTypes VALUES (3, 'Discretionary Trust', 'Trust', 'Trustee', 'Trustees', 'Beneficiary', 'Beneficiaries', '="" of "" & ClientName');
                                    INSERT INTO EntityTypes VALUES (4, 'Partnership', 'Partnership', 'Partner', 'Partners', 'Partner', 'Partners', '');
                                    INSERT INTO EntityTypes VALUES (5, 'Individual', 'Sole Trader', 'Proprietor', 'Proprietor', 'Proprietor', 'Proprietor', '');
                                    INSERT INTO EntityTypes VALUES (6, 'Superannuation Fund', 'SMSF', 'Trustee', 'Trustees', 'Member', 'Members', '="" of "" & ClientName');
                                    INSERT INTO EntityTypes VALUES (7, 'Association', 'Association', 'Officer', 'Officers', 'Member', 'Members', '="" of "" & ClientName');
                                    INSERT INTO EntityTypes VALUES (8, 'Unspecified', 'Other', 'Manager', 'Managers', 'Owner', 'Owners', '');
                                        ");

            Console.WriteLine("Create Data: Add Classifications");
            // Seven single-letter ids with SortOrder 1 to 7. The ClassificationId columns in COA,
            // Lines, Ledger, MatchingRules and other tables hold these letters directly; for
            // example, 'X' is Expenses and 'O' is Other.
            dataTrans.AddCommand(@"
                                    INSERT INTO Classification VALUES ('A', 1,'Assets');
                                    INSERT INTO Classification VALUES ('L',2,'Liabilities');
                                    INSERT INTO Classification VALUES ('E',3,'Equity');
                                    INSERT INTO Classification VALUES ('R',4,'Revenue');
                                    INSERT INTO Classification VALUES ('C',5,'Cost of Sales');
                                    INSERT INTO Classification VALUES ('X',6,'Expenses');
                                    INSERT INTO Classification VALUES ('O',7,'Other');
                                        ");

            Console.WriteLine("Create Data: Add SourceTypes");
            // Ids are given explicitly and do not follow SortOrder: id 6 has SortOrder 1, ids 1 to
            // 5 have SortOrder 2 to 6, and id 7 is last. Ordering by SortOrder and ordering by Id
            // therefore give different lists. Only ids 6 and 1 have IsCloudEnabled 0. ShortName
            // and LargeImageFile are not listed and stay NULL.
            dataTrans.AddCommand(@"
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (6, 1, 'Melrivex',0,'/Melrivex;component/Resources/Images/Icons/Icon_Melrivex.png');
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (1, 2, 'Excel',0,'/Melrivex;component/Resources/Images/Icons/Icon_Excel.png');       
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (2, 3, 'MYOB AccountRight Live', 1,'/Melrivex;component/Resources/Images/Icons/Icon_MYOBAccountrightLive.png');
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (3, 4, 'Xero', 1,'/Melrivex;component/Resources/Images/Icons/Icon_Xero.jpg');
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (4, 5, 'MYOB Essentials', 1,'/Melrivex;component/Resources/Images/Icons/Icon_MYOBEssentials.png');
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (5, 6, 'Quickbooks Online', 1,'/Melrivex;component/Resources/Images/Icons/Icon_QBO.png');
                                        INSERT INTO SourceTypes (Id, SortOrder, Name, IsCloudEnabled, ImageFile) VALUES (7, 7, 'Class', 1,'/Melrivex;component/Resources/Images/Icons/Icon_Class.png');
                                            ");

            // Natural is 1 on the Assets, Cost of Sales and Expenses rows and -1 on the
            // Liabilities, Equity and Income rows. The Other rows mix both; for example, 72000 has
            // 1 and 71000 has -1. Row 99999, 'Unallocated', is the default COAId for Lines and
            // MatchingRules, so those defaults need it to exist.
            Console.WriteLine("Create Data: Add COA's");
            // Values are positional: Id, ClassificationId, AccountName, Description, Natural,
            // HeaderId, Level, IsUserCreated, Section, MasterTotals, AnalysisLine and CashGoLine,
            // so each row must keep exactly twelve values in that order. HeaderId links a row to
            // its parent row. For example, 14510 (Level 4) points to 14500 (Level 3), which points
            // to 10001 (Level 2), which points to the top-level 10000 (Level 1, HeaderId NULL).
            // Every seeded row sets IsUserCreated to 0, while the column default is 1.
            dataTrans.AddCommand(@"
                                            INSERT INTO COA VALUES (10000, 'A', 'Assets', NULL, 1, NULL , 1, 0, 'F', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (10001, 'A',  'Current Assets', NULL, 1, 10000, 2, 0, 'F', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (11000, 'A',  'Cash and Cash Equivalents', NULL, 1, 10001, 3, 0, 'F', NULL, 'CASH', 'Net Cash Movements');
                                            INSERT INTO COA VALUES (11500, 'A',  'Short-Term Investments', NULL, 1, 10001, 3, 0, 'F', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (12000, 'A',  'Trade and Other Receivables', NULL, 1, 10001, 3, 0, 'F', NULL, 'DEBTORS', 'Accounts Receivable');
                                            INSERT INTO COA VALUES (13000, 'A',  'Inventories', NULL, 1, 10001, 3, 0, 'F', NULL, 'STOCK', 'Stock/Wip');
                                            INSERT INTO COA VALUES (14000, 'A',  'Other Current Assets', NULL, 1, 10001, 3, 0, 'F', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (14500, 'A',  'Related Party Loans', NULL, 1, 10001, 3, 0, 'F', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (14510, 'A', 'Member Loans', NULL, 1, 14500, 4, 0, 'F', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (14520, 'A', 'Inter-Entity Loans', NULL, 1, 14500, 4, 0, 'F', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (14530, 'A', 'Other Related Party Loans', NULL, 1, 14500, 4, 0, 'F', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (15000, 'A',  'Non Current Assets', NULL, 1, 10000, 2, 0, 'G', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (16000, 'A',  'Investments', NULL, 1, 15000, 3, 0, 'G', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (16400, 'A',  'Other Financial Assets', NULL, 1, 15000, 3, 0, 'G', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (16800, 'A',  'Receivables', NULL, 1, 15000, 3, 0, 'G', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (17000, 'A',  'Property, Plant and Equipment', NULL, 1, 15000, 3, 0, 'G', NULL, 'CAPITAL', 'Purchases of Plant & Equipment');
                                            INSERT INTO COA VALUES (17200, 'A',  'Land', NULL, 1, 17000, 4, 0, 'G', NULL, 'CAPITAL', 'Purchases of Plant & Equipment');
                                            INSERT INTO COA VALUES (17400, 'A',  'Buildings', NULL, 1, 17000, 4, 0, 'G', NULL, 'CAPITAL', 'Purchases of Plant & Equipment');
                                            INSERT INTO COA VALUES (17600, 'A',  'Plant & Equipment', NULL, 1, 17000, 4, 0, 'G', NULL, 'CAPITAL', 'Purchases of Plant & Equipment');
                                            INSERT INTO COA VALUES (18000, 'A',  'Intangibles', NULL, 1, 15000, 3, 0, 'G', NULL, 'CAPITAL', 'Purchases of Plant & Equipment');
                                            INSERT INTO COA VALUES (19000, 'A',  'Other Non Current Assets', NULL, 1, 15000, 3, 0, 'G', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (19500, 'A',  'Related Party Loans', NULL, 1, 15000, 3, 0, 'G', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (19510, 'A', 'Member Loans', NULL, 1, 19500, 4, 0, 'G', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (19520, 'A', 'Inter-Entity Loans', NULL, 1, 19500, 4, 0, 'G', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (19530, 'A', 'Other Related Party Loans', NULL, 1, 19500, 4, 0, 'G', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (20000, 'L',  'Liabilities', NULL, -1, NULL , 1, 0, 'H', 'NetAssets', 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (20001, 'L', 'Current Liabilities', NULL, -1, 20000, 2, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (21000, 'L', 'Credit Cards and Overdrafts', NULL, -1, 20001, 3, 0, 'H', NULL, 'CASH', 'Net Cash Movements');
                                            INSERT INTO COA VALUES (22000, 'L', 'Payables', NULL, -1, 20001, 3, 0, 'H', NULL, 'CREDITORS', 'Accounts Payable');
                                            INSERT INTO COA VALUES (22100, 'L', 'GST Payable', NULL, -1, 22000, 4, 0, 'J', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (22200, 'L', 'Payroll Liabilities', NULL, -1, 22000, 4, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (22500, 'L', 'Accrued and Deferred Items', NULL, -1, 20001, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (23000, 'L', 'Borrowings', NULL, -1, 20001, 3, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (23500, 'L', 'Related Party Loans', NULL, -1, 20001, 3, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (23510, 'L', 'Member Loans', NULL, -1, 23500, 4, 0, 'H', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (23520, 'L', 'Inter-Entity Loans', NULL, -1, 23500, 4, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (23530, 'L', 'Other Related Party Loans', NULL, -1, 23500, 4, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (24000, 'L', 'Provisions', NULL, -1, 20001, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (24100, 'L', 'Provision for Income Tax', NULL, -1, 24000, 4, 0, 'C', NULL, 'TAX', 'Taxes');
                                            INSERT INTO COA VALUES (24500, 'L', 'Other Current Liabilities', NULL, -1, 20001, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (25000, 'L', 'Non Current Liabilities', NULL, -1, 20000, 2, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (26000, 'L', 'Payables', NULL, -1, 25000, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (27000, 'L', 'Borrowings', NULL, -1, 25000, 3, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (27500, 'L', 'Related Party Loans', NULL, -1, 27000, 4, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (27510, 'L', 'Member Loans', NULL, -1, 27500, 4, 0, 'H', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (27520, 'L', 'Inter-Entity Loans', NULL, -1, 27500, 4, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (27530, 'L', 'Other Related Party Loans', NULL, -1, 27500, 4, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (27800, 'L', 'Capital Lease', NULL, -1, 27000, 4, 0, 'H', NULL, 'LOANS', 'Loan Increases/Decreases');
                                            INSERT INTO COA VALUES (28000, 'L', 'Provisions', NULL, -1, 25000, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (28500, 'L', 'Deferred Liabilities', NULL, -1, 25000, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (29000, 'L', 'Other Liabilities', NULL, -1, 25000, 3, 0, 'H', NULL, 'OTHER', 'GST, Payroll and Other');
                                            INSERT INTO COA VALUES (30000, 'E', 'Equity', NULL, -1, NULL , 1, 0, 'K', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (31000, 'E', 'Capital', NULL, -1, 30000, 2, 0, 'K', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (32000, 'E', 'Reserves', NULL, -1, 30000, 2, 0, 'K', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (33000, 'E', 'Retained Earnings', NULL, -1, 30000, 2, 0, 'K', NULL, 'RE', 'Retained Earnings');
                                            INSERT INTO COA VALUES (33100, 'E', 'Opening Balance', NULL, -1, 33000, 3, 0, 'K', NULL, 'RE', 'Retained Earnings');
                                            INSERT INTO COA VALUES (33200, 'E', 'Current Year Earnings ', NULL, -1, 33000, 3, 0, 'K', NULL, 'BALANCE', 'Balancing');
                                            INSERT INTO COA VALUES (33300, 'E', 'Distributions', NULL, -1, 33000, 3, 0, 'K', NULL, 'DISTRIBUTION', 'R_Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (33400, 'E', 'Transfers to or from Reserves', NULL, -1, 33000, 3, 0, 'K', NULL, 'OWNERS', 'R_Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (33500, 'E', 'Adjustments to Retained Earnings', NULL, -1, 33000, 3, 0, 'K', NULL, 'EXTRA', 'R_GST, Payroll and Other');
                                            INSERT INTO COA VALUES (34000, 'E', 'Minority Interest', NULL, -1, 30000, 2, 0, 'K', NULL, 'OWNERS', 'Drawings, Dividends and Owners Transactions');
                                            INSERT INTO COA VALUES (40000, 'R', 'Income', NULL, -1, NULL , 1, 0, 'M', NULL, 'INCOME', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (50000, 'C', 'Cost of Sales', NULL, 1, NULL , 1, 0, 'N', 'GrossProfit', 'COGS', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (51000, 'C', 'Opening Stock', NULL, 1, 50000, 2, 0, 'N', NULL, 'COGS', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (52000, 'C', 'Purchases', NULL, 1, 50000, 2, 0, 'N', NULL, 'COGS', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (53000, 'C', 'Closing Stock', NULL, 1, 50000, 2, 0, 'N', NULL, 'COGS', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (54000, 'C', 'Direct Costs', NULL, 1, 50000, 2, 0, 'N', NULL, 'COGS', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (60000, 'X', 'Expenses', NULL, 1, NULL , 1, 0, 'N', 'ProfitFromOperations', 'EXPENSE', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (71000, 'O', 'Other Income', NULL, -1, NULL , 1, 0, 'M', NULL, 'EXTRA', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (72000, 'O', 'Other Expenses', NULL, 1, NULL , 1, 0, 'N', 'EBITDA', 'EXTRA', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (73000, 'O', 'Depreciation and Amortisation', NULL, 1, NULL , 1, 0, 'N', 'EBIT', 'DA', 'Depreciation and Amortisation');
                                            INSERT INTO COA VALUES (73100, 'O', 'Depreciation', NULL, 1, 73000, 2, 0, 'N', NULL, 'DA', 'Depreciation and Amortisation');
                                            INSERT INTO COA VALUES (73200, 'O', 'Amortisation', NULL, 1, 73000, 2, 0, 'N', NULL, 'DA', 'Depreciation and Amortisation');
                                            INSERT INTO COA VALUES (74000, 'O', 'Interest', NULL, -1, NULL , 1, 0, 'M', 'EarningsBeforeTax', 'INTEREST', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (74100, 'O', 'Interest Income', NULL, -1, 74000, 2, 0, 'M', NULL, 'INTEREST', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (74200, 'O', 'Interest Expense', NULL, -1, 74000, 2, 0, 'N', NULL, 'INTEREST', 'Net Profit before tax');
                                            INSERT INTO COA VALUES (76000, 'O', 'Income Tax', NULL, 1, NULL , 1, 0, 'C', NULL, 'ITAX', 'Taxes');
                                            INSERT INTO COA VALUES (99999, 'O', 'Unallocated', NULL, 1, NULL , 1, 0, 'A', 'NetProfit', 'BALANCE', 'Out of Balance');
                                        ");

            // Each COAId used below (14510, 19510, 23510, 27510, 31000, 33000 and 33300) is one of
            // the COA rows inserted just above. Each EntityTypeId is between 1 and 7, within the
            // eight EntityTypes rows.
            Console.WriteLine("Create Data: Add COA Name's");
            // Gives account names per entity type for a few COA ids; for example, 31000 reads
            // 'Share Capital' for type 1 and 'Issued Units' for type 2. Not every type gets a row:
            // 33000 has names only for types 2, 3, 6 and 7, and 33300 only for types 1 to 5. Id is
            // left to AUTOINCREMENT, so on the new table these 34 rows are numbered 1 to 34 in the
            // order written.
            dataTrans.AddCommand(@"

                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (14510, 1, 'Shareholder Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (14510, 2, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (14510, 3, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (14510, 4, 'Partner Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (14510, 5, 'Proprietor Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (19510, 1, 'Shareholder Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (19510, 2, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (19510, 3, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (19510, 4, 'Partner Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (19510, 5, 'Proprietor Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (23510, 1, 'Shareholder Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (23510, 2, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (23510, 3, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (23510, 4, 'Partner Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (23510, 5, 'Proprietor Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (27510, 1, 'Shareholder Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (27510, 2, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (27510, 3, 'Beneficiary Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (27510, 4, 'Partner Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (27510, 5, 'Proprietor Loans');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (31000, 1, 'Share Capital');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (31000, 2, 'Issued Units');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (31000, 3, 'Settlement Sum');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (31000, 4, 'Partner Funds');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (31000, 5, 'Proprietor Funds');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 2, 'Accumulated Income (Losses)');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 3, 'Accumulated Income (Losses)');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 6, 'Accumulated Income (Losses)');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33000, 7, 'Retained Association Funds');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33300, 1, 'Dividends');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33300, 2, 'Profit Distribution');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33300, 3, 'Profit Distribution');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33300, 4, 'Profit Distribution');
                                            INSERT INTO COANames(COAId, EntityTypeId, AccountName) VALUES (33300, 5, 'Profit Distribution');   
 
                                        ");

            // Only four columns are set on the Lines row. DisplayAccountNo, DivisionId,
            // OverrideCOAId and the rest take their column defaults, for example MatchMode 'Auto'
            // and IsConsolidated 0.
            Console.WriteLine("Create Data: Add Lines");
            // This is the first row in the new Lines table, so AUTOINCREMENT gives it Id 1.
            // InputCOASortOrder inserts LineId 1, and the Accounts CHECK rejects LineId 1, so both
            // depend on this row having that id. The row maps to COA 33200, and its AccountNo
            // holds the text 'Current Year Earnings' rather than a number.
            dataTrans.AddCommand(@"
                                                INSERT INTO Lines(AccountNo,AccountName,ClassificationId,COAId) VALUES ('Current Year Earnings', 'Current Year Earnings', 'E', 33200);
                                            ");

            // IsUserCreated is 0 on every seeded rule, against the column default of 1. Some
            // targets lie outside the rule's own classification; for example, rule 79 under 'E'
            // points to 76000, an 'O' account, and rule 50 under 'A' points to 22000, an 'L'
            // account.
            Console.WriteLine("Create Data: Add MatchingRules");
            // One hundred rules with SortOrder 1 to 100. Each names a ClassificationId, a
            // CompareString, MatchMode 'Anywhere' and a target COAId; MatchType is not listed and
            // takes its default of 0. The same text can appear under several classifications with
            // different targets: 'Interest' maps to 74100 under R and O but to 74200 under X. The
            // R, C and X groups each contain a '*' string, at SortOrder 82, 88 and 91.
            dataTrans.AddCommand(@"
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (1, 'A', 'Bank', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (2, 'A', 'Cheque', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (3, 'A', 'Chq', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (4, 'A', 'ANZ', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (5, 'A', 'CBA', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (6, 'A', 'NAB', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (7, 'A', 'Westpac', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (8, 'A', 'Mystate', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (9, 'A', 'ING', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (10, 'A', 'Bendigo', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (11, 'A', 'Hand', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (12, 'A', 'Petty', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (13, 'A', 'Undeposited', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (14, 'A', 'Electronic Cl', 'Anywhere', 11000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (15, 'A', 'Prepay', 'Anywhere', 12000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (16, 'A', 'Prepaid', 'Anywhere', 12000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (17, 'A', 'Bond', 'Anywhere', 12000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (18, 'A', 'Debtor', 'Anywhere', 12000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (19, 'A', 'Receivable', 'Anywhere', 12000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (20, 'A', 'Finished Good', 'Anywhere', 13000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (21, 'A', 'Stock', 'Anywhere', 13000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (22, 'A', 'Inventor', 'Anywhere', 13000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (23, 'A', 'Shareholder', 'Anywhere', 14510, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (24, 'A', 'Director', 'Anywhere', 14510, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (25, 'A', 'Loan', 'Anywhere', 14000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (26, 'A', 'Accum', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (27, 'A', 'Depr', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (28, 'A', 'Plant', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (29, 'A', 'Office', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (30, 'A', 'Furniture', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (31, 'A', 'Vehicle', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (32, 'A', 'MV', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (33, 'A', 'Chattel', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (34, 'A', 'Building', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (35, 'A', 'Freehold', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (36, 'A', 'Leasehold', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (37, 'A', 'Motor', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (38, 'A', 'Property', 'Anywhere', 17400, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (39, 'A', 'improv', 'Anywhere', 17400, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (40, 'A', 'Pool', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (41, 'A', 'Low Value', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (42, 'A', 'LVP', 'Anywhere', 17000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (43, 'A', 'Investment', 'Anywhere', 16000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (44, 'A', 'Share', 'Anywhere', 16000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (45, 'A', 'Goodwill', 'Anywhere', 18000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (46, 'A', 'Formation', 'Anywhere', 18000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (47, 'A', 'Prelim', 'Anywhere', 18000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (48, 'A', 'Borrowing Co', 'Anywhere', 18000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (49, 'A', 'Borrowing Exp', 'Anywhere', 18000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (50, 'A', 'Suspense', 'Anywhere', 22000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (51, 'L', 'Suspense', 'Anywhere', 22000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (52, 'L', 'Visa', 'Anywhere', 21000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (53, 'L', 'Mastercard', 'Anywhere', 21000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (54, 'L', 'Amex', 'Anywhere', 21000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (55, 'L', 'American', 'Anywhere', 21000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (56, 'L', 'Creditor', 'Anywhere', 22000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (57, 'L', 'Accounts Payable', 'Anywhere', 22000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (58, 'L', 'Income Tax', 'Anywhere', 24100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (59, 'L', 'for Tax', 'Anywhere', 24100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (60, 'L', 'Provision', 'Anywhere', 24000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (61, 'L', 'GST', 'Anywhere', 22100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (62, 'L', 'Input Tax', 'Anywhere', 22100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (63, 'L', 'Super', 'Anywhere', 22200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (64, 'L', 'PAYG', 'Anywhere', 22200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (65, 'L', 'Withholding', 'Anywhere', 22200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (66, 'L', 'Empl', 'Anywhere', 22200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (67, 'L', 'Leave', 'Anywhere', 22200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (68, 'L', 'Unexp', 'Anywhere', 27000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (69, 'L', 'Loan', 'Anywhere', 27000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (70, 'L', 'Shareholder', 'Anywhere', 23500, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (71, 'L', 'Director', 'Anywhere', 23500, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (72, 'L', 'Chattel', 'Anywhere', 27000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (73, 'E', 'Share', 'Anywhere', 31000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (74, 'E', 'Issued', 'Anywhere', 31000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (75, 'E', 'Unit', 'Anywhere', 31000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (76, 'E', 'Reserve', 'Anywhere', 32000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (77, 'E', 'Revaluation', 'Anywhere', 32000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (78, 'E', 'Dividend', 'Anywhere', 33300, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (79, 'E', 'Tax', 'Anywhere', 76000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (80, 'E', 'Retained', 'Anywhere', 33100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (81, 'E', 'Adj', 'Anywhere', 33500, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (82, 'R', '*', 'Anywhere', 40000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (83, 'R', 'Interest', 'Anywhere', 74100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (84, 'R', 'Employ', 'Anywhere', 71000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (85, 'R', 'Insur', 'Anywhere', 71000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (86, 'R', 'Misc', 'Anywhere', 71000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (87, 'R', 'Other', 'Anywhere', 71000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (88, 'C', '*', 'Anywhere', 50000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (89, 'C', 'Op', 'Anywhere', 50000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (90, 'C', 'Cl', 'Anywhere', 50000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (91, 'X', '*', 'Anywhere', 60000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (92, 'X', 'Depreciation', 'Anywhere', 73100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (93, 'X', 'Interest', 'Anywhere', 74200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (94, 'O', 'Income', 'Anywhere', 71000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (95, 'O', 'Interest', 'Anywhere', 74100, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (96, 'O', 'Interest Exp', 'Anywhere', 74200, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (97, 'O', 'Dividend', 'Anywhere', 33300, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (98, 'O', 'Income Tax', 'Anywhere', 76000, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (99, 'X', 'Dividend', 'Anywhere', 33300, 0);
                                            INSERT INTO MatchingRules (SortOrder, ClassificationId, CompareString, MatchMode, COAId, IsUserCreated) VALUES (100, 'X', 'Income Tax', 'Anywhere', 76000, 0);
                                        ");

            // The template below is the first row of ReportTemplates, so AUTOINCREMENT gives it Id
            // 1 on the new table.
            Console.WriteLine("Create Data: Add ReportTemplates");
            // Only Name and IsDefault are set. EntityId and EntityTypeId stay at their NULL
            // defaults, HeaderLine1 and HeaderLine2 stay NULL, and UseTradingAccounts takes its
            // FALSE default.
            dataTrans.AddCommand(@"
                                            INSERT INTO ReportTemplates (Name, IsDefault) VALUES ('Default', 1);
                                        ");

            Console.WriteLine("Create Data: Add SubReports");
            // Thirteen sub-reports with SortOrder 1 to 13 in three Type groups: two
            // 'Presentation', seven 'Statutory' and four 'Story Board'. DefaultInclude is not
            // listed, so every row takes the default of 1.
            dataTrans.AddCommand(@"
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (1, 'Cover', 'Presentation');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (2, 'Contents', 'Presentation');

                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (3, 'Compilation Report', 'Statutory');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (4, 'Client Declaration', 'Statutory');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (5, 'Balance Sheet', 'Statutory');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (6, 'Profit and Loss', 'Statutory');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (7, 'Appropriation Statement', 'Statutory');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (8, 'Taxable Income Reconciliation', 'Statutory');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (9, 'Notes', 'Statutory');

                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (10, 'Income Results', 'Story Board');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (11, 'Investment Results', 'Story Board');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (12, 'Cashflow Results', 'Story Board');
                                            INSERT INTO SubReports(SortOrder, Name, Type) VALUES (13, 'Working Capital', 'Story Board');
                                        ");
            // Commits all seed rows at once. The steps below open their own transactions or
            // repositories and read or add to these rows, so they run after this commit.
            dataTrans.Commit();
            dataTrans.Dispose();


            // Runs after the 78 COA rows and the Lines row with Id 1 are committed, because it
            // copies COA ids into Sorting and adds a Sorting row for LineId 1.
            InputCOASortOrder();

            // The three repository calls below run last, after the seed rows and the Sorting rows
            // are committed.
            var layoutRecordsRepository = new LayoutRecordsRepository();

            // Each CreateMissingRecords call is given false and null; what those arguments select
            // is decided inside the repositories, not here.
            layoutRecordsRepository.CreateMissingRecords(false, null);

            // At this point the Policies table is still empty, because nothing in CreateTables
            // inserts policies; PolicyRepository runs only later, in CreateDatabase.
            var reportPolicyRepository = new ReportPoliciesRepository();

            reportPolicyRepository.CreateMissingRecords(false, null);

            // Runs after the 13 SubReports rows and the 'Default' template have been committed by
            // dataTrans.
            ReportSubReportRepository subReportRepository = new ReportSubReportRepository();

            subReportRepository.CreateMissingRecords(false, null);

        }

        /// <summary>
        /// Every column except Id is TEXT NOT NULL, so each seeded row in CreateTables supplies all
        /// eight values, using an empty string where there is no Extension.
        /// </summary>
        public static void CreateEntityTypesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Entity Type Table");
            // Id is INTEGER PRIMARY KEY without AUTOINCREMENT, and the seed gives ids 1 to 8
            // explicitly. Entity, COANames and ReportTemplates refer to these ids.
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS EntityTypes (
                                    Id INTEGER PRIMARY KEY, 
                                    Name TEXT NOT NULL,
                                    WorkpaperName TEXT NOT NULL,
                                    ResponsibleSingular TEXT NOT NULL,
                                    ResponsiblePlural TEXT NOT NULL,
                                    OwnerSingular TEXT NOT NULL,
                                    OwnerPlural TEXT NOT NULL,
                                    Extension TEXT NOT NULL
                                );
                            ");
        }

        /// <summary>
        /// The Id is TEXT, so the foreign keys in COA, Ledger, DistributionRows, Lines,
        /// MatchingRules, Accounts and DepreciationJournalRows store the letter itself. Each of
        /// them is ON DELETE RESTRICT and ON UPDATE CASCADE. When SQLite enforces foreign keys on
        /// the connection, a letter still in use cannot be deleted, and changing a letter carries
        /// the change to those rows.
        /// </summary>
        public static void CreateClassificationTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Classification Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Classification (
                                    Id TEXT PRIMARY KEY, 
                                    SortOrder INTEGER NOT NULL, 
                                    Name TEXT NOT NULL
                                );
                            ");
        }

        /// <summary>
        /// With AUTOINCREMENT, SQLite never reuses an id, and a row added without an id gets one
        /// above the largest id used so far. After the seed, whose highest id is 99999, the first
        /// such row gets 100000. IsUserCreated defaults to 1, so rows count as user-created unless
        /// they set it, as the seeded rows do with 0.
        /// </summary>
        public static void CreateCOATable(ManagedTransaction trans)
        {
            Console.WriteLine("Create COA Table");
            // Section, MasterTotals, AnalysisLine and CashGoLine are declared STRING, a type name
            // to which SQLite gives NUMERIC affinity rather than TEXT. A value that looks like a
            // number is therefore stored as a number. The seeded letters and words stay text.
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS COA (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT, 
                                    ClassificationId TEXT, 
                                    AccountName TEXT,
                                    Description TEXT, 
                                    Natural INTEGER, 
                                    HeaderId INTEGER,
                                    Level INTEGER, 
                                    IsUserCreated BOOLEAN DEFAULT 1, 
                                    Section STRING,
                                    MasterTotals STRING,
                                    AnalysisLine STRING,
                                    CashGoLine STRING,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE
                                );
                            ");
        }

        /// <summary>
        /// Each row depends on both a COA row and an entity type through ON DELETE CASCADE. When
        /// foreign keys are enforced, deleting a COA row or an entity type removes its names, and
        /// renumbering either one carries over to these rows.
        /// </summary>
        public static void CreateCOANamesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create COANames Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS COANames (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    COAId INTEGER NOT NULL, 
                                    EntityTypeId INTEGER NOT NULL, 
                                    AccountName TEXT NOT NULL,
                                    UNIQUE (Id, EntityTypeId) ON CONFLICT REPLACE,
                                    FOREIGN KEY(COAId) REFERENCES COA(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(EntityTypeId) REFERENCES EntityTypes(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                            ");
        }

        /// <summary>
        /// EntityTypeId defaults to 8 and is reset to 8 when its entity type is deleted (ON DELETE
        /// SET DEFAULT). For that reset to find a parent, the seeded 'Unspecified' row with id 8
        /// has to exist. SortOrder and Name are the other NOT NULL columns.
        /// </summary>
        public static void CreateEntityTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Entity Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Entity (
                                    Id INTEGER PRIMARY KEY, 
                                    SortOrder INTEGER NOT NULL,
                                    ClientCode TEXT, 
                                    Name TEXT NOT NULL, 
                                    TradingName TEXT, 
                                    EntityTypeId INTEGER DEFAULT 8 NOT NULL, 
                                    ABN TEXT, 
                                    ACN TEXT, 
                                    Description TEXT,
                                    ResponsiblePersons TEXT,
                                    Owners TEXT,
                                    IsConsolidatedGroup BOOLEAN DEFAULT 0,
                                    Partner TEXT,
                                    FOREIGN KEY(EntityTypeId) REFERENCES EntityTypes(Id) ON DELETE SET DEFAULT ON UPDATE CASCADE
                                );
                            ");
        }

        /// <summary>
        /// Each contact belongs to one Entity and is deleted with it; the index on EntityId covers
        /// lookups by entity. ContactType is a required INTEGER whose values are not defined in
        /// this class.
        /// </summary>
        public static void CreateContactTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Contacts Table");
            // The CREATE INDEX statements here and in the other table methods have no IF NOT
            // EXISTS. Unlike CREATE TABLE IF NOT EXISTS, they fail if an index with that name is
            // already in the file, so these commands only succeed on a database that does not yet
            // have them.
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Contacts (
                                    Id INTEGER PRIMARY KEY, 
                                    SortOrder INTEGER NOT NULL,
                                    Title TEXT,
                                    FirstName TEXT,
                                    LastName TEXT NOT NULL,
                                    EntityId INTEGER NOT NULL,
                                    ContactType INTEGER NOT NULL,
                                    IsSigning BOOLEAN DEFAULT 0,
                                    FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX ContactsEntityIndex ON Contacts(EntityId);
                            ");
        }

        /// <summary>
        /// Lookup table with explicit INTEGER ids and no foreign keys. Sources.TypeId refers to it
        /// with ON DELETE RESTRICT, so while foreign keys are enforced, a type still used by a
        /// source cannot be deleted.
        /// </summary>
        public static void CreateSourceTypesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create SourceTypes Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS SourceTypes (
                                    Id INTEGER PRIMARY KEY,
                                    SortOrder INTEGER,
                                    Name TEXT,
                                    ShortName TEXT,
                                    IsCloudEnabled BOOLEAN, 
                                    ImageFile TEXT,
                                    LargeImageFile TEXT
                                );
                            ");
        }
        /// <summary>
        /// Each source needs a TypeId. DefaultDivisionId points to Divisions, which is created
        /// later in CreateTables, and becomes NULL when that division is deleted. DataSets,
        /// JournalExports and Accounts all refer to Sources.
        /// </summary>
        public static void CreateSourcesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Sources Table");
            // The index named SourcesEntityIndex is built on TypeId; Sources has no entity column.
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Sources (
                                    Id INTEGER PRIMARY KEY, 
                                    Name TEXT NOT NULL, 
                                    TypeId INTEGER NOT NULL, 
                                    FileId TEXT, 
                                    FileName TEXT, 
                                    UserName TEXT, 
                                    Password TEXT, 
                                    IsMYOBCloud BOOLEAN DEFAULT 1, 
                                    MyobServer TEXT,
                                    IncludeNulls BOOLEAN,
                                    AccessToken TEXT, 
                                    DefaultDivisionId INTEGER,
                                    AccountSystem INTEGER,
                                    FOREIGN KEY(TypeId) REFERENCES SourceTypes(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(DefaultDivisionId) REFERENCES Divisions(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                );
                                CREATE INDEX SourcesEntityIndex ON Sources(TypeId);
                            ");
        }

        /// <summary>
        /// A data set belongs to one Entity and is deleted with it, while a Source still used by
        /// any data set cannot be deleted (RESTRICT). OpeningDataSetId points back into DataSets.
        /// Its default is NULL, so deleting the data set it names sets it to NULL through ON DELETE
        /// SET DEFAULT.
        /// </summary>
        public static void CreateDataSetsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create DataSets Table");
            // PeriodStartDate and PeriodEndDate have no type name, so SQLite stores their values
            // as given, without converting them. EntityId and SourceId are declared NUMERIC, while
            // the Id columns they point to are INTEGER.
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS DataSets (
                                    Id INTEGER PRIMARY KEY, 
                                    Name TEXT NOT NULL,
                                    PeriodStartDate NOT NULL,
                                    PeriodEndDate NOT NULL,
                                    DataType TEXT,
                                    EntityId NUMERIC NOT NULL,
                                    SourceId NUMERIC,
                                    SubPeriods TEXT,
                                    IsGroupDataSet BOOLEAN,
                                    LastUpdatedDate TEXT,
                                    LastUpdatedBy TEXT,
                                    OpeningDataSetId INT DEFAULT NULL,
                                    FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    FOREIGN KEY(SourceId) REFERENCES Sources(Id) ON DELETE RESTRICT ON UPDATE CASCADE
                                    FOREIGN KEY(OpeningDataSetId) REFERENCES DataSets(Id) ON DELETE SET DEFAULT ON UPDATE CASCADE
                                );
                                CREATE INDEX DataSetsEntityIndex ON DataSets(EntityId);
                                CREATE INDEX DataSetsSourceIndex ON DataSets(SourceId);
                            ");
        }

        /// <summary>
        /// Links a parent data set to a child data set. The UNIQUE pair stops the same child from
        /// being added twice under one parent, and both foreign keys cascade, so deleting either
        /// data set removes the link. The two indexes cover lookups from each side.
        /// </summary>
        public static void CreateDataSetGroupsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create DataSetGroups Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS DataSetGroups (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    DataSetId INTEGER, 
                                    ChildDataSetId INTEGER,
                                    UNIQUE (DataSetId, ChildDataSetId),
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    FOREIGN KEY(ChildDataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX DataSetGroupsDataSetIndex ON DataSetGroups(DataSetId);
                                CREATE INDEX DataSetGroupsChildDataSetIndex ON DataSetGroups(ChildDataSetId);
                            ");
        }

        /// <summary>
        /// Records an export of one data set to one source, with CreatedDate required. A row is
        /// deleted with its DataSet or Source. Journal rows that point here keep their data but
        /// have JournalExportId set to NULL when the export row is deleted.
        /// </summary>
        public static void CreateJournalExportTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Journal Export Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS JournalExports (
                                    Id INTEGER PRIMARY KEY,
                                    DataSetId INTEGER NOT NULL,
                                    SourceId INTEGER NOT NULL,
                                    CreatedDate TEXT NOT NULL,
                                    CreatedBy TEXT,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(SourceId) REFERENCES Sources(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX JournalExportsDataSetIdIndex ON JournalExports(DataSetId);
                                CREATE INDEX JournalExportsSourceIdIndex ON JournalExports(SourceId);
                            ");
        }

        /// <summary>
        /// Each journal belongs to a data set through DataSetsId (plural, unlike DataSetId in most
        /// other tables) and is deleted with it. IsExportable and IsExported default to FALSE,
        /// which SQLite stores as 0, and JournalType defaults to 0.
        /// </summary>
        public static void CreateJournalTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Journal Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Journal (
                                    Id INTEGER PRIMARY KEY,
                                    SortOrder NUMERIC, 
                                    Date TEXT,
                                    DataSetsId NUMERIC NOT NULL,
                                    JournalNo TEXT,
                                    SubPeriod NUMERIC,
                                    Memo TEXT,
                                    IsExportable BOOLEAN DEFAULT FALSE,
                                    IsExported BOOLEAN DEFAULT FALSE,
                                    JournalExportId INTEGER,
                                    JournalType INTEGER DEFAULT 0,
                                    FOREIGN KEY(DataSetsId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(JournalExportId) REFERENCES JournalExports(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                );
                                CREATE INDEX JournalDataSetsIndex ON Journal(DataSetsId);
                            ");
        }

        /// <summary>
        /// Ledger rows carry a required DataSetsId and an optional JournalId, and deleting either
        /// parent deletes the rows. Account details are stored as text columns (DisplayAccountNo,
        /// AccountNo, AccountName) with no foreign key to Accounts or Lines. Six indexes cover the
        /// data set, journal, account and classification columns.
        /// </summary>
        public static void CreateLedgerTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Ledger Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Ledger (
                                    Id INTEGER PRIMARY KEY, 
                                    DataSetsId INTEGER NOT NULL, 
                                    JournalId INTEGER,
                                    ClassificationId TEXT NOT NULL, 
                                    DisplayAccountNo TEXT,
                                    AccountNo TEXT, 
                                    AccountName TEXT NOT NULL, 
                                    Balance NUMERIC, 
                                    SubPeriod INTEGER,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(DataSetsId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(JournalId) REFERENCES Journal(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX LedgerDataSetsIndex ON Ledger(DataSetsId);
                                CREATE INDEX LedgerJournalIndex ON Ledger(JournalId);
                                CREATE INDEX LedgerAccountNameIndex ON Ledger(AccountName);
                                CREATE INDEX LedgerAccountNoIndex ON Ledger(AccountNo);
                                CREATE INDEX LedgerDisplayAccountNoIndex ON Ledger(DisplayAccountNo);
                                CREATE INDEX LedgerClassificationIdIndex ON Ledger(ClassificationId);
                            ");
        }
        /// <summary>
        /// Uses the same account columns as Ledger but joins its data set by DataSetId, with a
        /// Percent column and two flags, ExcludeIfLoss and IsDistributionAccount, that default to
        /// FALSE. There is no journal link, so rows are deleted only with their data set.
        /// </summary>
        public static void CreateDistributionRowTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Distribution Row Table");
            trans.AddCommand(@"
                               CREATE TABLE IF NOT EXISTS DistributionRows (
                                    Id INTEGER PRIMARY KEY, 
                                    DataSetId INTEGER NOT NULL, 
                                    ClassificationId TEXT NOT NULL, 
                                    DisplayAccountNo TEXT,
                                    AccountNo TEXT, 
                                    AccountName TEXT NOT NULL, 
                                    Balance NUMERIC, 
                                    Percent NUMERIC,
                                    ExcludeIfLoss BOOLEAN DEFAULT FALSE,
                                    IsDistributionAccount BOOLEAN DEFAULT FALSE,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX DistributionRowsDataSetsIndex ON DistributionRows(DataSetId);
                                CREATE INDEX DistributionRowsAccountNameIndex ON DistributionRows(AccountName);
                                CREATE INDEX DistributionRowsAccountNoIndex ON DistributionRows(AccountNo);
                                CREATE INDEX DistributionRowsDisplayAccountNoIndex ON DistributionRows(DisplayAccountNo);
                                CREATE INDEX DistributionRowsClassificationIdIndex ON DistributionRows(ClassificationId);
                            ");
        }

        /// <summary>
        /// Code and Name are required, and DivisionLocation defaults to 0. Deleting a division sets
        /// the division column to NULL in Sources, Lines and Accounts, but deletes the
        /// ReportColumns and ReportColumnsData rows that reference it through ON DELETE CASCADE.
        /// </summary>
        public static void CreateDivisionsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Divisions Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Divisions (
                                    Id INTEGER PRIMARY KEY, 
                                    SortOrder INTEGER, 
                                    Code TEXT NOT NULL, 
                                    Name TEXT NOT NULL,
                                    DivisionLocation INTEGER DEFAULT 0 NOT NULL
                                );
                            ");
        }

        /// <summary>
        /// COAId defaults to 99999, the seeded 'Unallocated' account, and ON DELETE SET DEFAULT
        /// moves a line back to it if its COA row is deleted; OverrideCOAId instead becomes NULL.
        /// MatchRuleId has no foreign key, so the schema does not tie it to a MatchingRules row.
        /// </summary>
        public static void CreateLinesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Lines Table");
            // AUTOINCREMENT gives the first inserted line Id 1, which is the Current Year Earnings
            // row seeded in CreateTables. The Accounts CHECK and the Sorting entry for LineId 1
            // both refer to that id.
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Lines (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT, 
                                    DisplayAccountNo TEXT,
                                    AccountNo TEXT, 
                                    AccountName TEXT NOT NULL, 
                                    ClassificationId TEXT NOT NULL,
                                    DivisionId INTEGER,
                                    COAId INTEGER DEFAULT 99999 NOT NULL, 
                                    OverrideCOAId INTEGER,
                                    MatchMode TEXT DEFAULT 'Auto', 
                                    MatchRuleId INTEGER,
                                    IsConsolidated BOOLEAN DEFAULT 0,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(COAId) REFERENCES COA(Id) ON DELETE SET DEFAULT ON UPDATE CASCADE
                                    FOREIGN KEY(DivisionId) REFERENCES Divisions(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                    FOREIGN KEY(OverrideCOAId) REFERENCES COA(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                );
                                CREATE INDEX LinesCOAIndex ON Lines(COAId);
                            ");
        }

        /// <summary>
        /// COAId also defaults to 99999 and falls back to it when the target COA row is deleted.
        /// SortOrder, ClassificationId, CompareString and MatchMode are required, so each seeded
        /// rule supplies all four. IsUserCreated defaults to 1 and MatchType to 0.
        /// </summary>
        public static void CreateMatchingRulesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create MatchingRules Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS MatchingRules (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT, 
                                    SortOrder NUMERIC NOT NULL, 
                                    ClassificationId TEXT NOT NULL, 
                                    CompareString TEXT NOT NULL, 
                                    MatchMode TEXT NOT NULL, 
                                    COAId NUMERIC DEFAULT 99999 NOT NULL,
                                    IsUserCreated NUMERIC DEFAULT 1,
                                    MatchType INT NOT NULL DEFAULT 0,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(COAId) REFERENCES COA(Id) ON DELETE SET DEFAULT ON UPDATE CASCADE
                                );
                                CREATE INDEX MatchingRulesCOAIndex ON MatchingRules(COAId);
                            ");
        }

        /// <summary>
        /// Holds one ordering entry per COA row or per line, as InputCOASortOrder fills it: each
        /// row sets either COAId or LineId. Both columns are UNIQUE, but SQLite allows many NULLs
        /// in a UNIQUE column, so the COA rows (LineId NULL) and the line row (COAId NULL) do not
        /// clash. Entries cascade away with their line or COA row.
        /// </summary>
        public static void CreateSortingTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Sorting Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Sorting (    
                                    Id INTEGER PRIMARY KEY, 
                                    SortOrder INTEGER, 
                                    LineId INTEGER UNIQUE, 
                                    COAId INTEGER UNIQUE, 
                                    IsExpanded BOOLEAN DEFAULT 0,
                                    FOREIGN KEY(LineId) REFERENCES Lines(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(COAId) REFERENCES COA(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX SortingLinesIndex ON Sorting(LineId);
                                CREATE INDEX SortingCOAIndex ON Sorting(COAId);
                            ");
        }

        /// <summary>
        /// Each account belongs to a Source (RESTRICT on delete) and may point to a line; a line
        /// still referenced here cannot be deleted. The CHECK rejects LineId 1, the Current Year
        /// Earnings line seeded in CreateTables. A NULL LineId passes the CHECK, because NULL IS
        /// NOT 1 evaluates to true.
        /// </summary>
        public static void CreateAccountsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Accounts Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Accounts (
                                    Id INTEGER PRIMARY KEY,
                                    SourceId INTEGER NOT NULL,
                                    ClassificationId TEXT,
                                    DisplayAccountNo TEXT, 
                                    AccountNo TEXT,
                                    AccountName TEXT,
                                    LineId INTEGER CHECK(LineId Is Not 1),
                                    DivisionId INTEGER,
                                    FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(SourceId) REFERENCES Sources(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(LineId) REFERENCES Lines(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                    FOREIGN KEY(DivisionId) REFERENCES Divisions(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                );
                                CREATE INDEX AccountsSourceIndex ON Accounts(SourceId);
                                CREATE INDEX AccountsLineIndex ON Accounts(LineId);
                                CREATE INDEX AccountsDivisionIndex ON Accounts(DivisionId);
                            ");
        }

        /// <summary>
        /// Name/Value pairs with only Name required. There is no UNIQUE constraint on Name, so
        /// nothing in the schema prevents two rows with the same name. CreateTables seeds four
        /// rows.
        /// </summary>
        public static void CreateSettingsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Settings Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Settings (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    Name TEXT NOT NULL, 
                                    Value TEXT);

                            ");
        }

        /// <summary>
        /// IsDefault, EntityId and EntityTypeId default to NULL, and deleting the referenced entity
        /// or entity type resets them to that NULL default. UseTradingAccounts defaults to FALSE.
        /// LayoutRecords, ReportSubReports, ReportColumns, ReportPolicies and DepreciationReports
        /// all cascade from this table, so deleting a template removes their rows for it.
        /// </summary>
        public static void CreateReportTemplatesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create ReportTemplates Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS ReportTemplates (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT, 
                                    Name TEXT NOT NULL,
                                    IsDefault BOOLEAN DEFAULT NULL,
                                    EntityId INTEGER DEFAULT NULL,
                                    EntityTypeId INTEGER DEFAULT NULL,
                                    HeaderLine1 TEXT,
                                    HeaderLine2 TEXT,
                                    UseTradingAccounts BOOLEAN DEFAULT FALSE,
                                    FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE SET DEFAULT ON UPDATE CASCADE,
                                    FOREIGN KEY(EntityTypeId) REFERENCES EntityTypes(Id) ON DELETE SET DEFAULT ON UPDATE CASCADE
                                );

                            ");
        }

        /// <summary>
        /// One row per template and COA pair (UNIQUE), deleted when either side is deleted.
        /// IsExpanded defaults to 1 and IncludeNote to 0.
        /// </summary>
        public static void CreateLayoutRecordsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create LayoutRecords Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS LayoutRecords (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    ReportTemplateId INTEGER NOT NULL, 
                                    COAId INTEGER NOT NULL,
                                    IsExpanded BOOLEAN DEFAULT 1,
                                    IncludeNote BOOLEAN DEFAULT 0,
                                    UNIQUE(ReportTemplateId, COAId),
                                    FOREIGN KEY(ReportTemplateId) REFERENCES ReportTemplates(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(COAId) REFERENCES COA(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX LayoutRecordsTemplateIndex ON LayoutRecords(ReportTemplateId);
                                CREATE INDEX LayoutRecordsCOAIdIndex ON LayoutRecords(COAId);
                            ");
        }



        /// <summary>
        /// Lookup of sub-report names with a required SortOrder and Type. DefaultInclude defaults
        /// to 1, and the table has no foreign keys.
        /// </summary>
        public static void CreateSubReportsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create SubReports Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS SubReports (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    SortOrder INTEGER NOT NULL,
                                    Name TEXT NOT NULL,
                                    Type TEXT NOT NULL,
                                    DefaultInclude BOOLEAN DEFAULT 1
                                );

                            ");
        }

        /// <summary>
        /// Joins templates to sub-reports, one row per pair, with IsIncluded defaulting to 1. The
        /// foreign key names the parent table as Subreports; SQLite treats table names
        /// case-insensitively, so it matches SubReports.
        /// </summary>
        public static void CreateReportSubReportsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create ReportSubReports Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS ReportSubReports (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    ReportTemplateId INTEGER NOT NULL, 
                                    SubReportId INTEGER NOT NULL,
                                    IsIncluded BOOLEAN DEFAULT 1,
                                    UNIQUE(ReportTemplateId, SubReportId),
                                    FOREIGN KEY(ReportTemplateId) REFERENCES ReportTemplates(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(SubReportId) REFERENCES Subreports(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX ReportSubReportsReportTemplateIndex ON ReportSubReports(ReportTemplateId);
                                CREATE INDEX ReportSubReportsSubReportIndex ON ReportSubReports(SubReportId);

                            ");
        }

        /// <summary>
        /// Columns of a report template, ordered by the required SortOrder. Type defaults to 'Data'
        /// and ConsolidationMode to 0. DataSetGroupId has no foreign key, while deleting the
        /// referenced template, data set or division deletes the column.
        /// </summary>
        public static void CreateReportColumnsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create ReportColumns Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS ReportColumns (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    SortOrder INTEGER NOT NULL,
                                    ReportTemplateId INTEGER NOT NULL,
                                    DataSetId INTEGER,
                                    DataSetGroupId INTEGER,
                                    DivisionId INTEGER,
                                    Type STRING NOT NULL DEFAULT 'Data',
                                    CalculationType STRING,
                                    HeaderText STRING,
                                    PeriodText STRING,
                                    SignText STRING,
                                    ConsolidationMode INTEGER DEFAULT 0,
                                    FOREIGN KEY(ReportTemplateId) REFERENCES ReportTemplates(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(DivisionId) REFERENCES Divisions(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX ReportColumnsReportTemplateIndex ON ReportColumns(ReportTemplateId);
                                CREATE INDEX ReportColumnsDataSetIdIndex ON ReportColumns(DataSetId);
                                CREATE INDEX ReportColumnsDivisionIdIndex ON ReportColumns(DivisionId);
                            ");
        }

        /// <summary>
        /// Child rows of a report column. SubColumnId also points into ReportColumns, so deleting a
        /// column also removes the rows that name it as their sub-column. PeriodId has an index but
        /// no foreign key.
        /// </summary>
        public static void CreateReportColumnsDataTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create ReportColumnsData Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS ReportColumnsData (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    ReportColumnId INTEGER NOT NULL,
                                    DataSetId INTEGER,
                                    DivisionId INTEGER,
                                    PeriodId INTEGER,
                                    SubColumnId INTEGER,
                                    FOREIGN KEY(ReportColumnId) REFERENCES ReportColumns(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(DivisionId) REFERENCES Divisions(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(SubColumnId) REFERENCES ReportColumns(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX ReportColumnsDataReportColumnIndex ON ReportColumnsData(ReportColumnId);
                                CREATE INDEX ReportColumnsDataDataSetIdIndex ON ReportColumnsData(DataSetId);
                                CREATE INDEX ReportColumnsDataDivisionIdIndex ON ReportColumnsData(DivisionId);
                                CREATE INDEX ReportColumnsDataPeriodIdIndex ON ReportColumnsData(PeriodId);
                            ");
        }

        /// <summary>
        /// Name is required and UNIQUE, so two policies cannot share a name. MasterPolicyId is
        /// declared STRING and defaults to NULL; MasterPolicyVersion and
        /// MasterPolicyVersionConfirmed are NOT NULL and both default to 1.
        /// </summary>
        public static void CreatePoliciesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Policies Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS Policies (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    SortOrder INTEGER NOT NULL,
                                    Name STRING NOT NULL UNIQUE,
                                    Title STRING NOT NULL,
                                    Description STRING,
                                    IsSystemNote BOOLEAN DEFAULT 0,
                                    IsArchived BOOLEAN DEFAULT 0,
                                    DefaultInclude BOOLEAN DEFAULT 1,
                                    MasterPolicyId STRING DEFAULT NULL,
                                    MasterPolicyVersion INTEGER NOT NULL DEFAULT 1,
                                    MasterPolicyVersionConfirmed INTEGER NOT NULL DEFAULT 1
                                );

                            ");
        }

        /// <summary>
        /// Ordered paragraphs of one policy, with SortOrder defaulting to 1. Paragraphs are deleted
        /// with their policy, and the index on PolicyId covers lookups by policy.
        /// </summary>
        public static void CreatePolicyParagraphsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create PolicyParagraphs Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS PolicyParagraphs (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    PolicyId INTEGER NOT NULL, 
                                    Content STRING,
                                    SortOrder INTEGER NOT NULL DEFAULT 1,
                                    FOREIGN KEY(PolicyId) REFERENCES Policies(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX PolicyParagraphsPolicyIdIndex ON PolicyParagraphs(PolicyId);

                            ");
        }


        /// <summary>
        /// One row per template and policy pair, with IsIncluded defaulting to 1. Like
        /// ReportSubReports, rows cascade from both sides.
        /// </summary>
        public static void CreateReportPoliciesTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create ReportPolicies Table");
            trans.AddCommand(@"
                                CREATE TABLE IF NOT EXISTS ReportPolicies (
                                    Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                    ReportTemplateId INTEGER NOT NULL, 
                                    PolicyId INTEGER NOT NULL,
                                    IsIncluded BOOLEAN DEFAULT 1,
                                    UNIQUE(ReportTemplateId, PolicyId),
                                    FOREIGN KEY(ReportTemplateId) REFERENCES ReportTemplates(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                    FOREIGN KEY(PolicyId) REFERENCES Policies(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                );
                                CREATE INDEX ReportPoliciesReportTemplateIndex ON ReportPolicies(ReportTemplateId);
                                CREATE INDEX ReportPoliciesPolicyIdIndex ON ReportPolicies(PolicyId);

                            ");
        }

        /// <summary>
        /// One row per entity and Year (UNIQUE), with TaxYear also required. Deleting the entity
        /// deletes its year rows, while deleting the linked data set only sets DataSetsId to NULL.
        /// DepreciationGroups, DepreciationRecords and DepreciationReports refer to these ids.
        /// </summary>
        public static void CreateDepreciationYearTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Depreciation Years Table");
            trans.AddCommand(@"
                                        CREATE TABLE IF NOT EXISTS DepreciationYears (
                                            Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                            EntityId INTEGER NOT NULL,
                                            Year INTEGER NOT NULL,
                                            TaxYear INTEGER NOT NULL,
                                            UseSmallBusinessDepreciation BOOLEAN,
                                            StartDate STRING,
                                            EndDate STRING,
                                            IsLocked BOOLEAN,
                                            DataSetsId INTEGER,
                                            UNIQUE(EntityId, Year),
                                            FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                            FOREIGN KEY(DataSetsId) REFERENCES DataSets(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                        );
                                        CREATE INDEX DepreciationYearEntityIndex ON DepreciationYears(EntityId);
                                    ");
        }

        /// <summary>
        /// Groups the assets of one entity and holds default tax and accounting depreciation values
        /// (methods, pools, rates, private percent). DepreciationAccountId and
        /// AccumulationAccountId have no foreign key in this schema.
        /// </summary>
        public static void CreateAssetGroupTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create AssetGroups Table");
            trans.AddCommand(@"
                                    CREATE TABLE IF NOT EXISTS AssetGroups (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        SortOrder INTEGER, 
                                        EntityId INTEGER NOT NULL, 
                                        Name STRING,
                                        DepreciationAccountId INTEGER,
                                        AccumulationAccountId INTEGER,
                                        DefaultTaxDepreciationMethod INTEGER,
                                        DefaultTaxDepreciationPool INTEGER,
                                        DefaultTaxRate NUMERIC,
                                        DefaultTaxPrivatePercent NUMERIC,
                                        DefaultAccountingDepreciationMethod INTEGER,
                                        DefaultAccountingDepreciationPool INTEGER,
                                        DefaultAccountingRate NUMERIC,
                                        FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    );
                                    CREATE INDEX AssetGroupEntityIndex ON AssetGroups(EntityId);

                                ");
        }

        /// <summary>
        /// Each asset belongs to one group and is deleted with it. AcquisitionDate is declared
        /// STRING, like the other date columns in these depreciation tables.
        /// </summary>
        public static void CreateAssetTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Assets Table");
            trans.AddCommand(@"
                                    CREATE TABLE IF NOT EXISTS Assets (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        AssetGroupId INTEGER NOT NULL, 
                                        Name STRING,
                                        Identifier STRING,
                                        Description STRING,
                                        AcquisitionDate STRING,
                                        IsIntangible BOOLEAN,
                                        IsMotorVehicle BOOLEAN,
                                        FOREIGN KEY(AssetGroupId) REFERENCES AssetGroups(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    );
                                    CREATE INDEX AssetAssetGroupIndex ON Assets(AssetGroupId);

                                ");
        }

        /// <summary>
        /// Cost additions recorded against one asset, deleted with the asset; the index on AssetId
        /// covers lookups by asset.
        /// </summary>
        public static void CreateAdditionsTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Additions Table");
            trans.AddCommand(@"
                                    CREATE TABLE IF NOT EXISTS Additions (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        AssetId INTEGER NOT NULL, 
                                        Cost NUMERIC,
                                        Date STRING,
                                        Description STRING,
                                        FOREIGN KEY(AssetId) REFERENCES Assets(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    );
                                    CREATE INDEX AdditionsAssetIndex ON Additions(AssetId);

                                ");
        }

        /// <summary>
        /// Depreciation settings per asset; DepreciationType is required and indexed.
        /// YearEnteredPool and CommenceCalculationYear hold DepreciationYears ids, not calendar
        /// years, and become NULL if that year row is deleted.
        /// </summary>
        public static void CreateDepreciationGroupTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Depreciation Group Table");
            trans.AddCommand(@"
                                    CREATE TABLE IF NOT EXISTS DepreciationGroups (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        AssetId INTEGER NOT NULL, 
                                        DepreciationType INTEGER NOT NULL,
                                        Cost NUMERIC,
                                        CommenceDepreciationDate STRING,
                                        DepreciationMethod INTEGER,
                                        Rate NUMERIC,
                                        ResidualValue NUMERIC,
                                        PrivatePercent NUMERIC,
                                        DepreciationPool INTEGER,
                                        YearEnteredPool INTEGER,
                                        ProvideOpeningbalances BOOLEAN,
                                        CommenceCalculationYear INTEGER,
                                        OpeningCarryingAmount NUMERIC,
                                        OpeningDeclineNotDeducted NUMERIC,
                                        DisposalValue NUMERIC,
                                        DisposalDate STRING,
                                        DisposalAveragePrivatePercent NUMERIC,
                                        IsRateSelfAssessed BOOLEAN,
                                        FOREIGN KEY(AssetId) REFERENCES Assets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                        FOREIGN KEY(YearEnteredPool) REFERENCES DepreciationYears(Id) ON DELETE SET NULL ON UPDATE CASCADE,
                                        FOREIGN KEY(CommenceCalculationYear) REFERENCES DepreciationYears(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                    );
                                    CREATE INDEX DepreciationGroupAssetIndex ON DepreciationGroups(AssetId);
                                    CREATE INDEX DepreciationGroupDepreciationTypeIndex ON DepreciationGroups(DepreciationType);
                                    CREATE INDEX DepreciationGroupDepreciationMethodIndex ON DepreciationGroups(DepreciationMethod);
                                    CREATE INDEX DepreciationGroupDepreciationPoolIndex ON DepreciationGroups(DepreciationPool);

                                ");
        }

        /// <summary>
        /// Holds one year's figures for a depreciation group. It has its own DepreciationMethod,
        /// DepreciationPool and Rate columns, separate from those on DepreciationGroups, and rows
        /// are deleted with their year or their group.
        /// </summary>
        public static void CreateDepreciationRecordTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Depreciation Records Table");
            trans.AddCommand(@"
                                    CREATE TABLE IF NOT EXISTS DepreciationRecords (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        YearId INTEGER NOT NULL,
                                        DepreciationGroupId INTEGER NOT NULL,
                                        OpeningCarryingAmount NUMERIC,
                                        CarryingAmountAdjustments NUMERIC,
                                        Additions NUMERIC,
                                        DisposalValue NUMERIC,
                                        Depreciation NUMERIC,
                                        BalancingAdjustment NUMERIC,   
                                        Cost NUMERIC,
                                        AdjustedCost NUMERIC,
                                        CostAdjustment NUMERIC,
                                        ResidualValue NUMERIC,
                                        DepreciationMethod INTEGER,
                                        DepreciationPool INTEGER,
                                        PrivatePercent NUMERIC,
                                        PrivateCumulative NUMERIC,
                                        Rate NUMERIC,
                                        IsRateChanged BOOLEAN,
                                        IsRateSelfAssessed BOOLEAN,
                                        PoolAdjustmentToPrivatePercent NUMERIC,
                                        PreviouslyDisposed BOOLEAN,
                                        FOREIGN KEY(YearId) REFERENCES DepreciationYears(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                        FOREIGN KEY(DepreciationGroupId) REFERENCES DepreciationGroups(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    );
                                    CREATE INDEX DepreciationRecordYearIndex ON DepreciationRecords(YearId);
                                    CREATE INDEX DepreciationrecDepreciationGroupIndex ON DepreciationRecords(DepreciationGroupId);
                                    CREATE INDEX DepreciationRecordDepreciationMethodIndex ON DepreciationRecords(DepreciationMethod);
                                    CREATE INDEX DepreciationRecordDepreciationPoolIndex ON DepreciationRecords(DepreciationPool);

                                ");
        }

        /// <summary>
        /// ReportTemplateId is optional but cascades, so a template's depreciation reports are
        /// deleted with it. AssetGroupFilterId becomes NULL if its group is deleted. EntityId,
        /// YearId, SortOrder and ReportType are required.
        /// </summary>
        public static void CreateDepreciationReportTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create Depreciation Reports Table");
            trans.AddCommand(@"
                                    CREATE TABLE IF NOT EXISTS DepreciationReports (
                                        Id INTEGER PRIMARY KEY AUTOINCREMENT,
                                        SortOrder INTEGER NOT NULL,
                                        ReportTemplateId INTEGER,
                                        EntityId INTEGER NOT NULL,
                                        YearId INTEGER NOT NULL,
                                        StartDate STRING,
                                        EndDate STRING,
                                        ReportType INTEGER NOT NULL,
                                        AssetGroupFilterId INTEGER,
                                        PoolFilter INTEGER,
                                        FOREIGN KEY(ReportTemplateId) REFERENCES ReportTemplates(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                        FOREIGN KEY(EntityId) REFERENCES Entity(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                        FOREIGN KEY(YearId) REFERENCES DepreciationYears(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                        FOREIGN KEY (AssetGroupFilterId) REFERENCES AssetGroups(Id) ON DELETE SET NULL ON UPDATE CASCADE
                                    );
                                    CREATE INDEX DepreciationReportTemplateIndex ON DepreciationReports(ReportTemplateId);
                                    CREATE INDEX DepreciationReportEntityIndex ON DepreciationReports(EntityId);
                                    CREATE INDEX DepreciationReportYearIndex ON DepreciationReports(YearId);
                                    CREATE INDEX DepreciationReportAssetGroupIndex ON DepreciationReports(AssetGroupFilterId);

                                ");
        }

        /// <summary>
        /// Account rows for an asset group within a data set, deleted with either parent.
        /// AssetGroupId is declared NUMERIC while AssetGroups.Id is INTEGER. Classification letters
        /// follow the same RESTRICT rule as in Ledger.
        /// </summary>
        public static void CreateDepreciationJournalRowTable(ManagedTransaction trans)
        {
            Console.WriteLine("Create DepreciationJournalRow Table");
            trans.AddCommand(@"
                                   CREATE TABLE IF NOT EXISTS DepreciationJournalRows (
                                        Id INTEGER PRIMARY KEY, 
                                        DataSetId INTEGER NOT NULL, 
                                        AssetGroupId NUMERIC NOT NULL, 
                                        Type NUMERIC NOT NULL,
                                        ClassificationId TEXT NOT NULL, 
                                        DisplayAccountNo TEXT,
                                        AccountNo TEXT, 
                                        AccountName TEXT NOT NULL, 
                                        FOREIGN KEY(ClassificationId) REFERENCES Classification(Id) ON DELETE RESTRICT ON UPDATE CASCADE,
                                        FOREIGN KEY(DataSetId) REFERENCES DataSets(Id) ON DELETE CASCADE ON UPDATE CASCADE,
                                        FOREIGN KEY(AssetGroupId) REFERENCES AssetGroups(Id) ON DELETE CASCADE ON UPDATE CASCADE
                                    );
                                    CREATE INDEX DepreciationJournalRowsDataSetsIndex ON DepreciationJournalRows(DataSetId);
                                    CREATE INDEX DepreciationJournalRowsAccountNameIndex ON DepreciationJournalRows(AccountName);
                                    CREATE INDEX DepreciationJournalRowsAccountNoIndex ON DepreciationJournalRows(AccountNo);
                                    CREATE INDEX DepreciationJournalRowsDisplayAccountNoIndex ON DepreciationJournalRows(DisplayAccountNo);
                                    CREATE INDEX DepreciationJournalRowsClassificationIdIndex ON DepreciationJournalRows(ClassificationId);
                                    CREATE INDEX DepreciationJournalRowsAssetGroupIdIndex ON DepreciationJournalRows(AssetGroupId);
                                ");
        }

        /// <summary>
        /// Builds the starting display order: one Sorting row per COA id in ascending order, then
        /// the Current Year Earnings line placed right after COA 33200. With the 78 seeded COA rows
        /// and an empty Sorting table, 33200 is the 57th id and gets SortOrder 57. Every later row
        /// moves up by one (33300 goes from 58 to 59, and 99999 from 78 to 79). The line takes 58,
        /// which leaves the orders 1 to 79 without gaps.
        /// </summary>
        public static void InputCOASortOrder()
        {
            var trans = new ManagedTransaction();

            // Sorting.Id is INTEGER PRIMARY KEY, so each inserted row gets the next id as it
            // arrives. On an empty table the ids run from 1 upward in the ORDER BY order, and
            // LineId stays NULL on these rows.
            trans.AddCommand(@"INSERT INTO Sorting (COAId) SELECT Id AS COAId FROM COA ORDER BY COAId;");
            // Copies each row's Id into SortOrder, so the initial order matches the ascending COA
            // ids.
            trans.AddCommand(@"UPDATE Sorting SET SortOrder = Id;");
            // Opens a one-place gap after 33200. The subquery returns 33200's SortOrder, and its
            // own row is not greater than itself, so it stays in place. If no row has COAId 33200,
            // the subquery is NULL, the comparison is never true, and no row is updated.
            trans.AddCommand(@"UPDATE Sorting SET SortOrder = SortOrder + 1 WHERE SortOrder > (SELECT SortOrder FROM Sorting WHERE COAId = 33200 );");
            // Fills the gap with a row for LineId 1 whose COAId is NULL. The Lines row with Id 1
            // must already be committed. If 33200 were absent, the new SortOrder would be NULL +
            // 1, which is NULL.
            trans.AddCommand(@"INSERT INTO Sorting (LineId, SortOrder) VALUES (1, (SELECT SortOrder FROM Sorting WHERE COAId = 33200 ) + 1);");

            // Commits the four Sorting statements together, after the seed transaction in
            // CreateTables has already been committed.
            trans.Commit();
            trans.Dispose();
        }

        #endregion

        #endregion

        #endregion
    }
}
