/*
 * Prepares the state a depreciation report screen binds to. The constructor loads the entity's
 * years and asset groups, resolves the report's selected year and asset-group filter, and then
 * subscribes to the report's property changes. From then on, a change of report type toggles which
 * filter is shown, and a change of year copies that year's dates and saves the chosen year.
 * Dispose removes that subscription.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Win32.SafeHandles;
using Melrivex.Common;

namespace Melrivex.Views.DepreciationReports
{
    public class WrapperViewModel:ViewModelBase, IDisposable
    {
        private ObservableCollection<AssetGroup> _AssetGroups;
        public ObservableCollection<AssetGroup> AssetGroups
        {
            get => _AssetGroups;
            set
            {
                _AssetGroups= value;
                OnPropertyChanged("AssetGroups");
            }
        }

        private ObservableCollection<DepreciationYear> _Years;
        public ObservableCollection<DepreciationYear> Years
        {
            get => _Years;
            set { _Years = value; OnPropertyChanged("DepreciationYears"); }
        }

        private UserControl _ReportContent;
        public UserControl ReportContent
        {
            get => _ReportContent;
            set { _ReportContent = value; OnPropertyChanged("ReportContent"); }
        }

        public DepreciationReport Report { get; set; }

        private readonly Dispatcher CurrentDispatcher;

        public readonly AssetGroupRepository AssetGroupRepository;
        public readonly DepreciationRecordRepository DepreciationRecordRepository;
        public readonly SettingsRepository SettingsRepository;

        private bool _ShowAssetGroupFilter = false;
        public bool ShowAssetGroupFilter
        {
            get => _ShowAssetGroupFilter;
            set { _ShowAssetGroupFilter = value; OnPropertyChanged("ShowAssetGroupFilter"); }
        }

        private bool _ShowPoolFilter = false;
        public bool ShowPoolFilter
        {
            get => _ShowPoolFilter;
            set { _ShowPoolFilter = value; OnPropertyChanged("ShowPoolFilter"); }
        }

        private bool _IsLoading;
        public bool IsLoading
        {
            get => _IsLoading;
            set { _IsLoading = value; OnPropertyChanged("IsLoading"); }
        }
        public ICommand GenerateReportCommand { get; set; }
        public ICommand ExportExcelCommand { get; set; }
        
        // Flag: Has Dispose already been called?
        bool disposed = false;

        // Instantiate a SafeHandle instance.
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        public WrapperViewModel(DepreciationReport report, MahApps.Metro.Controls.MetroWindow _window=null)
        {
            this.Report = report;

            // Years for the report's entity are loaded first because the next line looks up the
            // report's year in this collection by YearId.
            Years = new ObservableCollection<DepreciationYear>(new DepreciationYearRepository().ReadAll(report.EntityId,true));
            Report.Year = Years.GetYear(report.YearId);

            AssetGroups = new ObservableCollection<AssetGroup>(new AssetGroupRepository().Find(new { report.EntityId },false));
            // A "Show All" entry with a null NullableId goes to index 0, ahead of the loaded
            // groups, so the filter list offers no restriction as its first choice.
            AssetGroups.Insert(0,new AssetGroup() {  NullableId=null,Name = "Show All"});
            // The stored AssetGroupFilterId is matched against each group's Id; when none matches,
            // the filter falls back to the group whose Id is 0, and First throws
            // InvalidOperationException if there is no such group.
            Report.AssetGroupFilter = AssetGroups.FirstOrDefault(ag => ag.Id == Report.AssetGroupFilterId);
            if (Report.AssetGroupFilter == null)
                Report.AssetGroupFilter = AssetGroups.First(a => a.Id == 0);

            ShowAssetGroupFilter = true;

            // Dispatcher.CurrentDispatcher returns the dispatcher of the thread running this
            // constructor, normally the UI thread that created the view.
            this.CurrentDispatcher = Dispatcher.CurrentDispatcher;
            Window = _window;

            SettingsRepository = new SettingsRepository();

            // The handler is attached only after Report.Year was set and SettingsRepository was
            // created, so that initial assignment does not run it and the handler's call to
            // SettingsRepository finds an instance.
            Report.PropertyChanged += Report_PropertyChanged;
            // Both commands receive this view model, giving them access to its Report and other
            // members.
            this.GenerateReportCommand = new GenerateReportCommand(this);
            this.ExportExcelCommand = new ExportExcelCommand(this);
        }

       

        public MahApps.Metro.Controls.MetroWindow Window { get; set; }

        private void Report_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are compared as literal strings, so renaming a Report property would
            // stop these branches from running without any compile error.
            if (e.PropertyName == "ReportType")
            {
              
                // Pool statements show only the pool filter, the cost limit statement shows
                // neither filter, and every other report type shows only the asset-group filter.
                if (Report.ReportType == DepreciationReportType.AccountRightPoolStatement || Report.ReportType == DepreciationReportType.LowValuePoolStatement)
                {
                    ShowAssetGroupFilter = false;
                    ShowPoolFilter = true;
                }
                else if (Report.ReportType == DepreciationReportType.DepreciationCostLimitStatement)
                {
                    ShowAssetGroupFilter = false;
                    ShowPoolFilter = false;
                }
                else {
                    ShowAssetGroupFilter = true;
                    ShowPoolFilter = false;
                }
                 
            }
            else if (e.PropertyName == "Year")
            {
                // A null year leaves the dates and the saved setting unchanged.
                if (Report.Year != null)
                {
                    Report.StartDate = Report.Year.StartDate;
                    Report.EndDate = Report.Year.EndDate;
                    // The year number is stored as text under "AssetYearSelected", so the choice
                    // is persisted each time the year changes.
                    SettingsRepository.SetSetting("AssetYearSelected", Report.Year.Year.ToString()); ;
                }
            }

        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls do nothing.
            if (disposed)
                return;

            if (disposing)
            {
                // Detaching the handler stops the report, which may outlive this view model, from
                // keeping it reachable and from running its filter and settings logic after
                // disposal.
                Report.PropertyChanged -= Report_PropertyChanged;
                handle.Dispose();
            }

            disposed = true;
        }
    }
}
