/*
 * Hosts a dialog for editing a depreciation report: the report enters edit mode on construction,
 * the user picks an entity, and a WrapperMinimal control is built to display the report for it.
 * Changing SelectedEntity after construction resets the report's defaults for the new entity and
 * its depreciation year, then rebuilds the control and disposes the old one. The Live flag keeps
 * the constructor's own entity assignment from triggering that rebuild. Update commits the edit
 * and closes with a true DialogResult, while cancelling disposes the control and cancels the edit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Melrivex.Common;
using Melrivex.Views.DepreciationReports;
using Control = System.Windows.Controls.Control;

namespace Melrivex.Views.ReportsView
{
    public partial class DepreciationReportDetail : MetroWindow, INotifyPropertyChanged
    {
        public DepreciationReport Report { get; set; }

        public IEnumerable<Entity> Entities { get; set; }
        public DateTime Date { get; set; }

        private UserControl _ReportControl;
        public UserControl ReportControl {
            get { return _ReportControl; }
            set {
                _ReportControl = value;
                // ReportEmpty follows whether a control exists, so it becomes true whenever null
                // is assigned.
                ReportEmpty = _ReportControl == null;
                OnPropertyChanged("ReportControl");
            }
        }

        private bool _ReportEmpty;
        public bool ReportEmpty {
            get { return _ReportEmpty; }
            set {
                if (_ReportEmpty != value) {
                    _ReportEmpty = value;
                }
                // Notification is raised even when the value did not change.
                OnPropertyChanged("ReportEmpty");
            }
        }

        /// <summary>
        /// Stays false during construction so that assigning SelectedEntity there does not call
        /// NewReport early.
        /// </summary>
        private bool Live { get; set; }
        private Entity _SelectedEntity;

        public Entity SelectedEntity {
            get { return _SelectedEntity; }
            set {
                // Only a different instance triggers a rebuild, and re-selecting the same entity
                // just re-raises notification.
                if (ReferenceEquals(_SelectedEntity, value) == false) {
                    _SelectedEntity = value;

                    if (Live)
                        NewReport();
                }
                OnPropertyChanged("SelectedEntity");
            }
        }

        public DepreciationReportDetail(DepreciationReport report, DateTime defaultDate, bool setDefaults = false)
        {
            Report = report;
            Report.BeginEdit();

            Entities = new EntityRepository().ReadAll();

            if (report != null)
                SelectedEntity = Entities.FirstOrDefault(e => e.Id == report.EntityId);

            Date = defaultDate;

            // With setDefaults, the report is reset from its own entity and the year covering
            // defaultDate. NewReport below skips ResetDefaults because Live is still false.
            if (setDefaults)
                Report.ResetDefaults(report.Entity, DefaultYear(defaultDate), report.ReportTemplateId);

            NewReport();
            Live = true;

            InitializeComponent();
            DataContext = this;
            Loaded += MainWindow_Loaded;
        }

        /// <summary>
        /// Returns the selected entity's depreciation year that contains date, or the last year if
        /// none does, for example when the date is after every stored year. With no years, it also
        /// clears ReportControl.
        /// </summary>
        private DepreciationYear DefaultYear(DateTime date)
        {
            if (SelectedEntity == null)
                return null;

            var depyears = new DepreciationYearRepository().ReadAll(SelectedEntity.Id);

            if (depyears.IsEmpty()) {
                ReportControl = null;
                return null;
            }

            var year = depyears.GetYear(date);

            return year ?? depyears.LastOrDefault(); 
        }

        private void NewReport()
        {
            ResetReportControl();

            // An entity with an Id of zero or less gets no control, which leaves ReportEmpty true.
            if (SelectedEntity != null && SelectedEntity.Id > 0) {

                if (Live)
                    Report.ResetDefaults(SelectedEntity, DefaultYear(Report.EndDate_DateTime), Report.ReportTemplateId);

                ReportControl = new WrapperMinimal(Report);
            }
        }

        private void ResetReportControl()
        {
            // The cast assumes every assigned control is a WrapperMinimal, as NewReport creates.
            if (ReportControl != null)
                ((WrapperMinimal)ReportControl).Dispose();

            ReportControl = null;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var request = new TraversalRequest(FocusNavigationDirection.Next);

            // Update the keyboard focus.
            MoveFocus(request);
            // Unsubscribing limits the focus move to the first load.
            Loaded -= MainWindow_Loaded;
        }

        private void Update_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Report.EndEdit();
            DialogResult = true;
            Close();
        }

        private void Update_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The Update command is enabled only while the report validates.
            e.CanExecute = Report.IsValid();
            e.Handled = true;
        }

        #region Page close actions

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            ResetReportControl();
            Report.CancelEdit();
            Close();
        }

        private void DataSetsScreen_Closing(object sender, CancelEventArgs e)
        {
            ResetReportControl();
            Report.CancelEdit();
        }

        #endregion

        #region Property Changed

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
