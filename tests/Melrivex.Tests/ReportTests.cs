/*
 * Tests report templates against trial balances imported into a ClientFile. A template is
 * duplicated, given columns and saved under a new name; its report data is built, including
 * percentage and variance columns; depreciation sections go through the workbook round trip; and
 * policy paragraphs are stored in order. Before a template is opened, DefaultTemplate creates its
 * missing records. OpenTemplate then gathers the same six collections that
 * ReportTemplatesRepository.Save and Create take back. Excel parts run through Office interop and
 * call non-public members by reflection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Melrivex.Common;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;
using Utils = ExcelAddin.Common.Utils;

namespace Melrivex.Tests
{
    public class ReportTests
    {
        // An entity with a source and a dataset whose trial balance is imported and matched to the chart,
        // the way the program's import and Accounts tab do it.
        private static DataSet ImportTrialBalance(Entity entity, string name, string end, params (string cls, string account, decimal balance)[] rows)
        {
            // The entity is saved only while it has no Id. This lets CurrentYear and PriorYear
            // share one entity in a single test.
            if (entity.Id == 0) new EntityRepository().Save(entity);
            var source = new Source { Name = name, TypeId = 1 };
            new SourceRepository().Save(source);
            // The period start is the day after one year before the end: 2024-06-30 gives
            // 2023-07-01.
            var dataset = new DataSet(entity) { Name = name, PeriodStartDate = DateConv.DateToSQL(DateConv.SQLToDate(end).AddYears(-1).AddDays(1)), PeriodEndDate = end, Source = source };
            new DataSetsRepository().Save(dataset);
            Import.ImportLedgerIntoDatabase(rows.Select(r => new Ledger { DataSetsId = dataset.Id, ClassificationId = r.cls, AccountName = r.account, Balance = r.balance }).ToList());
            // Matching runs after the import so that the accounts carry chart items and appear in
            // the report lines.
            new MatchingRuleRepository().ApplyMatching();
            return dataset;
        }

        private static ReportTemplate DefaultTemplate()
        {
            // ReportsTemplateViewModel: missing records first, then the default template.
            new LayoutRecordsRepository().CreateMissingRecords();
            new ReportSubReportRepository().CreateMissingRecords();
            // Single requires exactly one default template once the missing records exist.
            return new ReportTemplatesRepository().ReadAll().Single(t => t.IsDefault);
        }

        // ReportsViewModel's constructor: what it reads for a template and hands to the template commands.
        private static (IEnumerable<Sorting>, ObservableCollection<ReportColumn>, IEnumerable<LayoutRecord>, IEnumerable<ReportSubReport>, IEnumerable<ReportPolicy>, ObservableCollection<DepreciationReport>) OpenTemplate(ReportTemplate template)
        {
            var sortingRepository = new SortingRepository();
            // ReadAll(true) fills in the COA of each sorting row that has one, and
            // AttachLayoutRecord then links the template's layout records to those COAs.
            var sorting = new ObservableCollection<Sorting>(sortingRepository.ReadAll(true));
            var layout = new LayoutRecordsRepository().Find(new { ReportTemplateId = template.Id }, true);
            new COARepository().AttachLayoutRecord(sorting.Where(s => s.COA != null).Select(s => s.COA), layout, template.Id);
            // ReadTopLayer runs after the layout records are attached, on the same sorting
            // collection.
            sortingRepository.ReadTopLayer(sorting, true);
            var divisions = new ObservableCollection<Division>(new DivisionRepository().ReadAll(false));
            // A division with a null Id is put first, ahead of the stored divisions read for the
            // columns.
            divisions.Insert(0, new Division { NullableId = null });
            var columns = new ObservableCollection<ReportColumn>(new ReportColumnRepository().ReadTemplateColumns(template.Id, divisions, true));
            return (sorting, columns, layout,
                new ReportSubReportRepository().Find(new { ReportTemplateId = template.Id }, false).ToList(),
                new ReportPoliciesRepository().Find(new { ReportTemplateId = template.Id }, false).OrderBy(n => n.Policy.SortOrder),
                new ObservableCollection<DepreciationReport>(new DepreciationReportRepository().Find(new { ReportTemplateId = template.Id }, false)));
        }

        /// <summary>
        /// The lines net to zero, and sales of 1,000 less wages of 600 leaves a profit of 400.
        /// </summary>
        private static DataSet CurrentYear(Entity entity) =>
            ImportTrialBalance(entity, "FY2024", "2024-06-30", ("R", "Sales", -1000m), ("X", "Wages", 600m), ("A", "Cash at Bank", 400m));

        /// <summary>
        /// The lines net to zero, for a profit of 300: 800 - 500, with rounding, sundries, tax and
        /// interest cancelling out. Rounding and Sundries have balances in this year only.
        /// </summary>
        private static DataSet PriorYear(Entity entity) =>
            ImportTrialBalance(entity, "FY2023", "2023-06-30", ("R", "Sales", -800m), ("X", "Wages", 500m), ("A", "Cash at Bank", 300m), ("X", "Rounding", -0.5m), ("X", "Sundries", 0.5m), ("X", "Income Tax", 100m), ("R", "Interest Received", -100m));

        [Fact]
        public void TemplateIsCopiedGivenColumnsSavedAndSavedAs()
        {
            using (new ClientFile())
            {
                var entity = new Entity(true) { Name = "Acme Pty Ltd" };
                var dataset = CurrentYear(entity);
                var repo = new ReportTemplatesRepository();
                var template = DefaultTemplate();
                // Duplicate creates a new template from the default under the name given; later
                // assertions check that the default is left unchanged.
                var copy = repo.Duplicate(template, "Client report");

                var divisions = new[] { new Division() };
                var (sorting, columns, layout, subReports, policies, depreciation) = OpenTemplate(copy);
                // The copy has as many layout records as the default template.
                Assert.Equal(new LayoutRecordsRepository().Find(new { ReportTemplateId = template.Id }).Count(), layout.Count());
                Assert.Equal(13, subReports.Count());
                Assert.Empty(columns);

                columns.Add(ReportColumn.Create(copy.Id));
                // A data column with no dataset is not valid.
                Assert.False(columns.All(c => c.IsValid()));
                columns[0].DataSet = dataset;
                columns.Add(ReportColumn.Create(copy.Id, false, "Variance"));
                // The note flag is set through the COA's layout record. Saving the template stores
                // it for the copy.
                sorting.Single(r => r.COAId == 40000).COA.LayoutRecord.IncludeNote = true;
                subReports.Single(s => s.SubReport.Name == "Cover").IsIncluded = false;
                Assert.True(repo.Save(copy, columns, layout, subReports, policies, depreciation));

                var saved = new ReportColumnRepository().ReadTemplateColumns(copy.Id, divisions).OrderBy(c => c.SortOrder).ToList();
                Assert.Equal(new[] { "Data", "Calculation" }, saved.Select(c => c.Type));
                // The data column stores the dataset's Id; the calculation column has none.
                Assert.Equal(new int?[] { dataset.Id, null }, saved.Select(c => c.DataSetId));
                Assert.Equal(new[] { "2024", "Variance" }, saved.Select(c => c.PeriodText));
                Assert.True(new LayoutRecordsRepository().Find(new { ReportTemplateId = copy.Id }).Single(l => l.COAId == 40000).IncludeNote);
                Assert.False(new ReportSubReportRepository().Find(new { ReportTemplateId = copy.Id }).Single(s => s.SubReport.Name == "Cover").IsIncluded);
                // The default template still has no columns of its own.
                Assert.Empty(new ReportColumnRepository().ReadTemplateColumns(template.Id, divisions));

                columns.RemoveAt(1);
                repo.Save(copy, columns, layout, subReports, policies, depreciation);
                // Saving after the removal leaves only the data column stored.
                Assert.Single(new ReportColumnRepository().ReadTemplateColumns(copy.Id, divisions));

                var saveAs = (ReportTemplate)copy.Clone();
                // Resetting Id to 0 on the clone makes Create store a new template, not overwrite
                // the copy.
                saveAs.Id = 0;
                saveAs.Name = "Second report";
                repo.Create(saveAs, columns, layout, subReports, policies, depreciation);
                Assert.Equal(new[] { "Default", "Client report", "Second report" }, repo.ReadAll().Select(t => t.Name));
                // The saved-as template gets its own data column, pointing to the same dataset.
                Assert.Equal(dataset.Id, new ReportColumnRepository().ReadTemplateColumns(saveAs.Id, divisions).Single().DataSetId);
                Assert.Single(new ReportColumnRepository().ReadTemplateColumns(copy.Id, divisions));
                Assert.True(new LayoutRecordsRepository().Find(new { ReportTemplateId = saveAs.Id }).Single(l => l.COAId == 40000).IncludeNote);
            }
        }

        [Fact]
        public void ReportDataIsBuiltForATemplateFromTheClientFile()
        {
            using (new ClientFile())
            {
                var entity = new Entity(true) { Name = "Acme Pty Ltd", EntityTypeId = 1 };
                var prior = PriorYear(entity);
                var current = CurrentYear(entity);
                var template = DefaultTemplate();
                var (_, columns, layout, subReports, policies, depreciation) = OpenTemplate(template);
                // Two data columns (prior year, then current year) come first, followed by three
                // calculation columns in the order their balances are read below.
                columns.Add(ReportColumn.Create(template.Id, true));
                columns.Add(ReportColumn.Create(template.Id, true));
                columns.Add(ReportColumn.Create(template.Id, false, "% of Sales"));
                columns.Add(ReportColumn.Create(template.Id, false, "Variance"));
                columns.Add(ReportColumn.Create(template.Id, false, "% Variance"));
                columns[0].DataSet = prior;
                columns[1].DataSet = current;
                new ReportTemplatesRepository().Save(template, columns, layout, subReports, policies, depreciation);

                // What the add-in reads back from the report workbook (Reports.GetReportData).
                var report = new ExcelReportData(new ReportColumnRepository().ReadTemplateColumns(template.Id, new Division[0]).OrderBy(c => c.SortOrder).ToList(),
                    layout, subReports, new EntityTypeRepository().Find(new { Name = "Company" }).Single(), template.UseTradingAccounts);

                // Takes the first four balances of the named line: prior, current, % of Sales and
                // Variance.
                Func<IEnumerable<ReportLine>, string, decimal[]> balances = (lines, name) => lines.Single(l => l.Type == LineType.Line && l.AccountName == name).Balances.Take(4).ToArray();
                // The test's figures fit current balances over 1,000 of sales (-1000 gives -1, 600
                // gives 0.6) and variance as current less prior (-1000 - -800 = -200).
                Assert.Equal(new[] { -800m, -1000m, -1m, -200m }, balances(report.ProfitAndLoss, "Sales"));
                Assert.Equal(new[] { 500m, 600m, 0.6m, 100m }, balances(report.ProfitAndLoss, "Wages"));
                Assert.Equal(new[] { 300m, 400m, 0.4m, -100m }, balances(report.BalanceSheet, "Cash at Bank"));
                // Current Year Earnings carries the profit as a credit: -300 for the prior year
                // and -400 for this one, with a variance of -100.
                Assert.Equal(new[] { -300m, -400m, -0.4m, -100m }, balances(report.BalanceSheet, "Current Year Earnings"));
                // % Variance where this year is nil takes the sign of the variance, even one between 0 and 1.
                Assert.Equal(new[] { 1m, -1m }, new[] { "Rounding", "Sundries" }.Select(n => report.ProfitAndLoss.Single(l => l.Type == LineType.Line && l.AccountName == n).Balances[4]));
                // The appropriation statement recasts the income tax header as equity on a copy; the profit and loss keeps it.
                Assert.Equal(Location.ProfitAndLoss, report.ReportLines.Single(l => l.COAId == 76000).AccountAttributes.location);

                // Reports.LoadDataBase then shows or hides the sub-report sheets: a 1.2 report's notes are on "Policies",
                // hidden with the excluded Notes sub-report before the stand-in's sheet fails to be released.
                subReports.Single(s => s.SubReport.Name == "Notes").IsIncluded = false;
                // An Excel workbook with Notes and Policies sheets for the sub-reports to show or
                // hide.
                var workbook = new Excel.ApplicationClass().Workbooks.Add();
                foreach (var name in new[] { "Notes", "Policies" }) workbook.Worksheets.Add().Name = name;
                var refresh = new ExcelAddin.Common.Reports();
                // ReportVersion is non-public, so it is set to 1.2 by reflection.
                typeof(ExcelAddin.Common.Reports).GetProperty("ReportVersion", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(refresh, new Version(1, 2));
                // A method invoked through reflection has any exception it throws wrapped in
                // TargetInvocationException; that is the exception the test expects.
                Assert.Throws<TargetInvocationException>(() => typeof(ExcelAddin.Common.Reports).GetMethod("ShowHideSubReports", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(refresh, new object[] { workbook, report }));
                // The Policies sheet is already hidden when the exception is thrown.
                Assert.Equal(Excel.XlSheetVisibility.xlSheetHidden, workbook.Worksheets["Policies"].Visible);
            }
        }

        [Fact]
        public void DepreciationSectionIsAddedToATemplateSavedCopiedAndExported()
        {
            using (new ClientFile())
            {
                var entity = new Entity(true) { Name = "Acme Pty Ltd" };
                new EntityRepository().Save(entity);
                var year = new DepreciationYear(entity) { Year = 2024, TaxYear = 2024, StartDate = "2023-07-01", EndDate = "2024-06-30" };
                new DepreciationYearRepository().Save(year);
                var repo = new ReportTemplatesRepository();
                var template = DefaultTemplate();

                // AddDepreciationReportCommand opens DepreciationReportDetail with defaults; Cancel rolls them back, Update keeps them.
                var section = new DepreciationReport(entity, null, template.Id);
                // The first pass cancels the edit, and the second keeps it.
                for (var update = 0; update < 2; update++)
                {
                    section.BeginEdit();
                    // GetYear picks the depreciation year that contains 30 June 2024, which is the
                    // year saved above.
                    section.ResetDefaults(section.Entity, new DepreciationYearRepository().ReadAll(entity.Id).GetYear(new DateTime(2024, 6, 30)), section.ReportTemplateId);
                    Assert.True(section.IsValid());
                    if (update == 0) section.CancelEdit(); else section.EndEdit();
                    // After the cancel, YearId is back to 0. After EndEdit, it holds the saved
                    // year's Id.
                    Assert.Equal(update == 0 ? 0 : year.Id, section.YearId);
                }
                var (_, columns, layout, subReports, policies, sections) = OpenTemplate(template);
                sections.Add(section);
                repo.Save(template, columns, layout, subReports, policies, sections);

                var saved = new DepreciationReportRepository().Find(new { ReportTemplateId = template.Id }).Single();
                // The section is expected to have taken the entity, the year and its dates, and
                // the full summary type.
                Assert.Equal(new object[] { entity.Id, year.Id, "2023-07-01", "2024-06-30", DepreciationReportType.FullSummary },
                    new object[] { saved.EntityId, saved.YearId, saved.StartDate, saved.EndDate, saved.ReportType });
                var copy = repo.Duplicate(template, "Copy");
                // Duplicating the template copies its depreciation section as well.
                Assert.Single(new DepreciationReportRepository().Find(new { ReportTemplateId = copy.Id }));

                // The desktop writes the section to Rep_Depr (ExcelInteractions.WriteTable: its Columns, enums as numbers). The
                // add-in reads it back by ReadRow's rule (ReadRow itself releases each cell, which Mono refuses): each property
                // that Utils.IsEditable names takes its column's value, or its default where no column was written.
                var written = ((IEnumerable<PropertyInfo>)typeof(Melrivex.Views.ExcelInteractions).GetMethod("Columns", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { typeof(DepreciationReport) })).ToList();
                Excel.Worksheet sheet = new Excel.ApplicationClass().Workbooks.Add().ActiveSheet;
                for (var c = 0; c < written.Count; c++)
                {
                    var value = written[c].GetValue(saved);
                    // Row 1 holds each written property's name, and row 2 its value.
                    sheet.Cells[1, c + 1].Value2 = written[c].Name;
                    sheet.Cells[2, c + 1].Value2 = value is Enum ? Convert.ToInt32(value) : value;
                }
                var fromSheet = new DepreciationReport();
                foreach (var property in typeof(DepreciationReport).GetProperties().Where(Utils.IsEditable))
                {
                    var c = written.FindIndex(x => x.Name == property.Name);
                    // A property with no written column is set to null.
                    property.SetValue(fromSheet, c < 0 ? null : Utils.ConvertValue(sheet.Cells[2, c + 1].Value2, property.PropertyType));
                }
                var info = new DepreciationReportRepository().GetExportInfo(fromSheet);
                Assert.True(info.IsValid());
                Assert.Equal("Acme Pty Ltd", info.Headers[0, 1]);
                // The period heading gives the section's dates in day/month/year form.
                Assert.Equal("For the period 01/07/2023 to 30/06/2024", info.Headers[2, 1]);
                // The last content row is the grand total.
                Assert.Equal("Grand Total", info.Content[info.Content.GetLength(0) - 1, 1]);

                sections.Clear();
                // Saving with an empty section list removes the stored section.
                repo.Save(template, columns, layout, subReports, policies, sections);
                Assert.Empty(new DepreciationReportRepository().Find(new { ReportTemplateId = template.Id }));
            }
        }

        [Fact]
        public void PolicyAndItsParagraphsAreSavedReadAndReordered()
        {
            using (new ClientFile())
            {
                var repo = new PolicyRepository();
                var policy = Policy.Create();
                policy.Name = "Leases";
                policy.Title = "Leases policy";
                var paragraphs = new ObservableCollection<PolicyParagraph>(new[] { "First", "Second", "Third" }.Select(c => PolicyParagraph.Create(policy.Id, c)));
                // The paragraphs are saved with the policy.
                repo.Save(policy, paragraphs);

                Assert.Contains(repo.ReadAll(), p => p.Id == policy.Id && p.Name == "Leases");
                var read = new ObservableCollection<PolicyParagraph>(repo.GetParagraphs(policy.Id));
                // Paragraphs come back in the order they were saved.
                Assert.Equal(new[] { "First", "Second", "Third" }, read.Select(p => p.Content));

                read.Remove(read[0]);
                // Removing "First" leaves Second, Third; the move then gives Third, Second, and
                // "Fourth" is added at the end.
                read.Move(1, 0);
                read.Add(PolicyParagraph.Create(policy.Id, "Fourth"));
                // The policy is read again by Id, then saved with the reordered paragraphs.
                repo.Save(repo.FindById(policy.Id), read);

                // The stored order follows the collection order, not the order the paragraphs were
                // first created in.
                Assert.Equal(new[] { "Third", "Second", "Fourth" }, repo.GetParagraphs(policy.Id).Select(p => p.Content));

                // Maintain File (or the policy sync) links the policy to every report template.
                new ReportPoliciesRepository().CreateMissingRecords();
                // The new policy's link to the default template is expected to be included.
                Assert.True(new ReportPoliciesRepository().Find(new { ReportTemplateId = DefaultTemplate().Id }).Single(p => p.PolicyId == policy.Id).IsIncluded);
            }
        }
    }
}
