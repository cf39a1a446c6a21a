/*
 * Holds the list of report templates and the currently selected one, and rebuilds a ReportsView
 * whenever that selection changes. The constructor asks the layout and sub-report repositories to
 * create missing records, loads every template, then selects the one flagged as default. Setting
 * ReportTemplate raises the change notification and calls SelectTemplate, which puts a new view
 * bound to that template and to this view model into content. The copy and delete commands keep a
 * reference back to this object and change both the list and the selection.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows.Input;
using System.Windows.Threading;

namespace Melrivex.Views.ReportsView
{
    public class ReportsTemplateViewModel : ViewModelBase
    {
        


        private readonly Dispatcher _currentDispatcher;

        private ReportsView _content;
        public ReportsView content
        {
            get
            {
                return _content;
            }

            set
            {
                if (_content != value)
                {
                    _content = value;
                    OnPropertyChanged("content");
                }
            }
        }



        private ReportTemplate _ReportTemplate;
        public ReportTemplate ReportTemplate
        {
            get
            {
                return _ReportTemplate;
            }

            set
            {
                // Reassigning the same template does nothing, so the view is not rebuilt.
                if (_ReportTemplate != value)
                {
                    _ReportTemplate = value;
                    OnPropertyChanged("ReportTemplate");
                    // Runs after the notification, so each accepted change, including a change to
                    // null, ends in a new ReportsView.
                    SelectTemplate();
                }
            }
        }

        private readonly ReportTemplatesRepository reportTemplatesRepository;
        private ObservableCollection<ReportTemplate> _reportTemplates;
        public ObservableCollection<ReportTemplate> reportTemplates
        {
            get
            {
                return _reportTemplates;
            }
            set
            {
                _reportTemplates = value;
                OnPropertyChanged("reportTemplates");
            }
        }

        public ICommand CopyTemplateCommand { get; set; }
        public ICommand DeleteTemplateCommand { get; set; }

        public ReportsTemplateViewModel()
        {
            _currentDispatcher = Dispatcher.CurrentDispatcher;

            reportTemplatesRepository = new ReportTemplatesRepository();
            new LayoutRecordsRepository().CreateMissingRecords();
            new ReportSubReportRepository().CreateMissingRecords();

            // The list is filled before the default is picked, because the selection is looked up
            // in it.
            reportTemplates = new ObservableCollection<ReportTemplate>(
                reportTemplatesRepository.ReadAll());

            // get the default report template       
            ReportTemplate = reportTemplates.Where(t => t.IsDefault == true).FirstOrDefault();

            CopyTemplateCommand = new CopyTemplateCommand(this);
            DeleteTemplateCommand = new DeleteTemplateCommand(this);

        }



        public void SelectTemplate()
        {

            // If no template has been selected select the default template
            if (ReportTemplate == null)
            {
                // With no default in the list this assignment is null to null and does nothing, so
                // the view below is built with a null template. When a default exists, the setter
                // calls SelectTemplate again for it before this call builds a second view.
                ReportTemplate = reportTemplates.Where(t => t.IsDefault == true).FirstOrDefault();
            }

            content = new ReportsView(ReportTemplate, this);
        }
    }
}
