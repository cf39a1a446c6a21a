/*
 * Backs the depreciation report screen by loading data for the settings held in Report into
 * bindable properties. RefreshData picks one of three result shapes from Report.ReportType. The
 * All type fills Assets with rows that carry both accounting and taxation values. The Accounting,
 * Private and pooling types fill DepreciationRecords with rows summarised by a grouping key.
 * TaxationDetail fills TaxReport. Each property setter raises a change notification so bound views
 * update, and the constructor loads nothing, so RefreshData must run before any data appears.
 */
#region Using Directives

using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Threading;

using Melrivex.Common;
using Melrivex.Common.Model.Assets.ReportDtos;

#endregion Using Directives

namespace Melrivex.Views.DepreciationReports
{
    public class DepreciationReportViewModel : ViewModelBase
    {
        private readonly Dispatcher _currentDispatcher;

        /// <summary>
        /// Holds the entity, year, report type and optional asset group filter that RefreshData
        /// reads on each call.
        /// </summary>
        public DepreciationReport Report { get; set; }

        private readonly DepreciationRecordRepository depreciationRecordRepository;
        private readonly AssetGroupRepository assetGroupRepository;

        private IEnumerable<DepreciationReportAssetRow> _Assets;
        public IEnumerable<DepreciationReportAssetRow> Assets
        {
            get { return _Assets; }
            set
            {
                _Assets = value;
                OnPropertyChanged("Assets");
            }
        }

        private IEnumerable<DepreciationReportRow> _DepreciationRecords;
        public IEnumerable<DepreciationReportRow> DepreciationRecords
        {
            get { return _DepreciationRecords; }
            set
            {
                _DepreciationRecords = value;
                OnPropertyChanged("DepreciationRecords");
            }
        }

        private TaxReport _TaxReport;
        public TaxReport TaxReport
        {
            get { return _TaxReport; }
            set
            {
                _TaxReport = value;
                OnPropertyChanged("TaxReport");
            }
        }

        public ICommand AddAssetCommand { get; set; }

        public ICommand EditAssetCommand { get; set; }

        public ICommand DeleteAssetCommand { get; set; }

        /// <summary>
        /// The report is stored as given and read on every refresh, so it must be non-null before
        /// RefreshData runs; EditAssetCommand gets this view model so it can work on the same data.
        /// </summary>
        public DepreciationReportViewModel(DepreciationReport report)
        {
            Report = report;
            _currentDispatcher = Dispatcher.CurrentDispatcher;
            depreciationRecordRepository = new DepreciationRecordRepository();
            assetGroupRepository = new AssetGroupRepository();
            EditAssetCommand = new EditAssetCommand(this);
        }

        /// <summary>
        /// expandPreviouslyDisposed is passed negated to SummariseReportRows, so it only affects
        /// the summarised types; All and TaxationDetail ignore it.
        /// </summary>
        public void RefreshData(bool expandPreviouslyDisposed = false)
        {
            // A null filter means all asset groups; a one-item list holding the report's group is
            // used only when IsNullOrZero reports false for the filter id.
            List<AssetGroup> groupFilter = null;
            if (!Report.AssetGroupFilterId.IsNullOrZero())
            {
                groupFilter = new List<AssetGroup>() { Report.AssetGroupFilter };
            }

            // Assets is cleared on every refresh, whatever the type, so an asset grid empties even
            // when another view is loaded; DepreciationRecords and TaxReport are not cleared and
            // keep earlier results until a matching type replaces them.
            Assets = null;

            DepreciationReportType reportType = Report.ReportType;
            switch (reportType)
            {
                case DepreciationReportType.All:
                    // This is the only branch that fills Assets; it applies the group filter and
                    // reads accounting and taxation figures together.
                    Assets = assetGroupRepository.GetDepreciationRecordsForBothAccountingAndTaxation(Report.EntityId, Report.Year, groupFilter);
                    break;

                case DepreciationReportType.Accounting:
                    // Accounting and Private differ only in the DepreciationType they request;
                    // rows are grouped by asset group name, and the null-conditional chain gives a
                    // null key when any link is missing.
                    DepreciationRecords =
                        assetGroupRepository.SummariseReportRows(
                            assetGroupRepository.GetDepreciationRecords(Report.EntityId, DepreciationType.Accounting, Report.Year, groupFilter),
                            r => r.DepreciationGroup?.Asset?.AssetGroup?.Name,
                            !expandPreviouslyDisposed);
                    break;

                case DepreciationReportType.Private:
                    DepreciationRecords =
                        assetGroupRepository.SummariseReportRows(
                            assetGroupRepository.GetDepreciationRecords(Report.EntityId, DepreciationType.Private, Report.Year, groupFilter),
                            r => r.DepreciationGroup?.Asset?.AssetGroup?.Name,
                            !expandPreviouslyDisposed);
                    break;

                case DepreciationReportType.PoolingAccounting:
                    // Pooling views group rows by pool description and pass a null group filter, so
                    // the report's asset-group filter does not apply here.
                    DepreciationRecords =
                        assetGroupRepository.SummariseReportRows(
                            assetGroupRepository.GetDepreciationRecords(Report.EntityId, DepreciationType.Accounting, Report.Year, null, true),
                            r => r.DepreciationPool.GetDescription(),
                            !expandPreviouslyDisposed);
                    break;

                case DepreciationReportType.PrivateTaxation:
                    // Same pooling summary as PoolingAccounting but over Private records, grouped
                    // by pool description with no group filter.
                    DepreciationRecords =
                        assetGroupRepository.SummariseReportRows(
                            assetGroupRepository.GetDepreciationRecords(Report.EntityId, DepreciationType.Private, Report.Year, null, true),
                            r => r.DepreciationPool.GetDescription(),
                            !expandPreviouslyDisposed);
                    break;

                case DepreciationReportType.TaxationDetail:
                    // The detail view takes unfiltered taxation records with the final flag
                    // false, unlike the summarised pooling views, which pass true.
                    List<DepreciationRecord> records = assetGroupRepository.GetDepreciationRecords(Report.EntityId, DepreciationType.Taxation, Report.Year, null, false);

                    // A new TaxReport replaces the old one, and its figures are computed from
                    // these records each time a binding reads them.
                    TaxReport = new TaxReport(records);
                    break;
                // Report types not listed here change nothing but the cleared Assets.
                default:
                    break;
            }
        }
    }
}
