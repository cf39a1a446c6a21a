/*
 * Holds the list of stored sources plus a trailing placeholder "direct" source, the optional
 * dataset whose source is being chosen, and the add, edit and delete commands. Collection changes
 * refresh NoSources and ShowSelectMessage. Selecting a source writes it to the dataset.
 */
using MahApps.Metro.Controls;
using Melrivex.Common;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Melrivex.Views.Sources
{
    public class SourcesViewModel : ViewModelBase
    {
        public MetroWindow Window { get; set; }
        public DataSet Dataset { get; set; }

        private ObservableCollection<Source> _Sources;
        public ObservableCollection<Source> Sources
        {
            get 
            {
                return _Sources;
            }
            set
            {
                _Sources = value;
                OnPropertyChanged("Sources");
            }
        }

        /// <summary>
        /// The placeholder direct source counts as no sources, so this is true for an empty list or
        /// for a list holding only that entry.
        /// </summary>
        public bool NoSources
        {
            get
            {
                return Sources.IsEmpty() || Sources.Count() == 1;
            }
        }

        /// <summary>
        /// True when a dataset has no source yet and at least one stored source exists besides the
        /// direct one, for example Count 2 with SourceId 0.
        /// </summary>
        public bool ShowSelectMessage
        {
            get
            {
                return Dataset != null && Dataset.SourceId.IsNullOrZero() && Sources != null && Sources.Count() > 1;
            }
        }

        private Source _selectedSource;
        public Source selectedSource
        {
            get { return _selectedSource; }
            set
            {
                // Assigning the same reference skips both the Dataset write and the notifications.
                if (_selectedSource != value)
                {
                    _selectedSource = value;

                    if (Dataset != null)
                    {
                        Dataset.Source = value;
                    }

                    OnPropertyChanged("selectedSource");
                    OnPropertyChanged("ShowSelectMessage");
                }
            }
        }

        public ICommand AddSourceCommand { get; set; }
        public ICommand EditSourceCommand { get; set; }
        public ICommand DeleteSourceCommand { get; set; }

        public SourcesViewModel(DataSet _dataset = null, MetroWindow window = null)
        {
            Window = window;
            Dataset = _dataset;

            var srepo = new SourceRepository();
            this.Sources = new System.Collections.ObjectModel.ObservableCollection<Source>(srepo.ReadAll());
            // Subscribed before the direct source is added, so that Add already raises the
            // notifications.
            this.Sources.CollectionChanged += Sources_CollectionChanged;

            // This entry must stay last, because AddSourceCommand inserts new sources at Count -
            // 1.
            this.Sources.Add(new Source()); // Create a 'direct' source to allow data to be entered via CSV etc

            if (Dataset != null)
            {
                if (Dataset.SourceId.HasValue)
                {
                    // FirstOrDefault gives null when no source has that Id, and the setter then
                    // does nothing because _selectedSource is still null.
                    selectedSource = this.Sources.FirstOrDefault(a => a.Id == Dataset.SourceId);
                }
            }

            this.AddSourceCommand = new AddSourceCommand(this);
            this.EditSourceCommand = new EditSourceCommand(this);
            this.DeleteSourceCommand = new DeleteSourceCommand(this);
        }

        private void Sources_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("NoSources");
            OnPropertyChanged("ShowSelectMessage");
        }
    }
}
