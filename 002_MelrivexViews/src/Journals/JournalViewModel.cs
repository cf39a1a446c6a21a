/*
 * Edits a journal's lines in a grid and keeps the debit and credit totals current. The view model
 * creates or loads the journal's line collection, subscribes to it and to each line, and then
 * opens the journal's edit. The four commands share the view model and read its journal, lines,
 * repository and window. Save commits the edit only after the repository write succeeds and then
 * closes the window, Cancel reverts and closes, and the screen's Closing handler also calls
 * CancelEdit. Adding or removing a line, or changing a line's Debit or Credit, raises change
 * notifications for both totals.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;

namespace Melrivex.Views.Journals
{
    /// <summary>
    /// Edits one journal and its lines. The journal is put into edit mode here; Save commits the
    /// edit, while Cancel or closing the window puts the old values back.
    /// </summary>
    public class JournalViewModel : ViewModelBase
    {
        /// <summary>
        /// Used by SaveJournalCommand, which passes it the journal; each view model creates its own
        /// instance.
        /// </summary>
        public readonly JournalRepository journalRepository = new JournalRepository();
        public Journal journal { get; }
        public ObservableCollection<EditableLedger> journalLines { get; }
        public MetroWindow Window { get; }

        /// <summary>
        /// Computed on every read rather than stored; CalculateTotals only raises change
        /// notifications so bindings read them again. Lines with Debit 100 and 50 give 150.
        /// </summary>
        public decimal TotalDebit { get { return journalLines.Sum(l => l.Debit); } }
        public decimal TotalCredit { get { return journalLines.Sum(l => l.Credit); } }

        public ICommand SaveJournalCommand { get; }
        public ICommand CancelJournalCommand { get; }
        public ICommand AddJournalLineCommand { get; }
        public ICommand DeleteJournalLineCommand { get; }

        public JournalViewModel(Journal journal, MetroWindow window)
        {
            this.journal = journal;
            Window = window;

            // A new journal starts with no lines; a stored one loads its lines from the file.
            if (journal.OwnedLedgers == null)
            {
                // Id 0 marks a journal not yet stored, so there are no lines to load and it gets
                // an empty collection.
                if (journal.Id == 0)
                    journal.OwnedLedgers = new ObservableCollection<EditableLedger>();
                else
                    journal.AttachOwnedLedgers();
            }
            // The view model works on the journal's own collection, so lines added or removed here
            // are the journal's lines.
            journalLines = journal.OwnedLedgers;
            // Lines already present are hooked here; lines added later are hooked in
            // JournalLines_CollectionChanged.
            foreach (var line in journalLines)
                line.PropertyChanged += Line_PropertyChanged;
            journalLines.CollectionChanged += JournalLines_CollectionChanged;

            // Paired with EndEdit in SaveJournalCommand and with CancelEdit in
            // CancelJournalCommand and the screen's Closing handler.
            journal.BeginEdit();

            SaveJournalCommand = new SaveJournalCommand(this);
            CancelJournalCommand = new CancelJournalCommand(this);
            AddJournalLineCommand = new AddJournalLineCommand(this);
            DeleteJournalLineCommand = new DeleteJournalLineCommand(this);
        }

        /// <summary>
        /// Moves the PropertyChanged subscription along with each line, so a removed line no longer
        /// triggers totals. The totals are then refreshed because the set of lines being summed has
        /// changed.
        /// </summary>
        private void JournalLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (EditableLedger line in e.NewItems)
                    line.PropertyChanged += Line_PropertyChanged;
            if (e.OldItems != null)
                foreach (EditableLedger line in e.OldItems)
                    line.PropertyChanged -= Line_PropertyChanged;
            CalculateTotals();
        }

        private void Line_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other properties, such as the account, leave the sums unchanged, so only these two
            // trigger a refresh. Changing a Debit from 100 to 70 on lines of 100 and 50 moves
            // TotalDebit from 150 to 120.
            if (e.PropertyName == nameof(EditableLedger.Debit) || e.PropertyName == nameof(EditableLedger.Credit))
                CalculateTotals();
        }

        public void CalculateTotals()
        {
            OnPropertyChanged(nameof(TotalDebit));
            OnPropertyChanged(nameof(TotalCredit));
        }
    }

    class SaveJournalCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public SaveJournalCommand(JournalViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            try
            {
                // A false result is turned into an exception so it reaches the same report and
                // message path as a thrown failure; the window and the edit both stay open.
                if (!ViewModel.journalRepository.Save(ViewModel.journal))
                    throw new Exception("unable to save");
                // EndEdit must follow a successful save, or closing the window restores the old
                // values.
                ViewModel.journal.EndEdit();
                ViewModel.Window?.Close();
            }
            catch (Exception x)
            {
                AppState.Report(x);
                if (ViewModel.Window != null)
                    ViewModel.Window.ShowMessageAsync("Error", "Failed to save journal: " + x.Message);
            }
        }

        public override bool CanExecute(object parameter)
        {
            // Save is enabled only while the journal passes IsValid(true).
            return ViewModel.journal.IsValid(true);
        }
    }

    class CancelJournalCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public CancelJournalCommand(JournalViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            ViewModel.journal.CancelEdit();
            ViewModel.Window?.Close();
        }
    }

    /// <summary>
    /// Appends five blank lines at a time.
    /// </summary>
    class AddJournalLineCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public AddJournalLineCommand(JournalViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            // Each Add raises its own CollectionChanged, so every new line is hooked and the
            // totals are refreshed five times.
            for (var x = 1; x <= 5; x++)
                ViewModel.journalLines.Add(new EditableLedger(ViewModel.journal));
        }
    }

    class DeleteJournalLineCommand : CommandBase
    {
        private readonly JournalViewModel ViewModel;
        public DeleteJournalLineCommand(JournalViewModel viewModel) { ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            // The cast relies on CanExecute, which accepts only an EditableLedger parameter.
            var line = (EditableLedger)parameter;
            // Commits a pending grid edit on the line before it leaves the list.
            line.EndEdit();
            // Removing the line raises CollectionChanged, which unhooks it and refreshes the
            // totals.
            ViewModel.journalLines.Remove(line);
        }

        public override bool CanExecute(object parameter)
        {
            return parameter is EditableLedger;
        }
    }
}
