/*
 * Backs the journal screen: the journal's own line collection is edited in place, and the debit
 * and credit totals are recalculated from the lines on every read. The constructor wires change
 * handlers on each line and on the collection, so any Debit or Credit edit, added line or removed
 * line raises change notifications for both totals. Once the lines are attached, the journal is
 * put into edit mode. The save, cancel, add-line and delete-line commands all receive this view
 * model.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using MahApps.Metro.Controls;
using Melrivex.Common;
using ExcelAddin.Views.Journals;

namespace ExcelAddin.Views
{
    /// <summary>
    /// View model of the journal screen. The lines are the journal's own OwnedLedgers, so saving
    /// the journal saves them; the journal is in edit mode until it is saved or cancelled.
    /// </summary>
    public class JournalViewModel : ViewModelBase
    {
        public readonly JournalRepository journalRepository = new JournalRepository();
        public Journal journal { get; }
        public ObservableCollection<EditableLedger> journalLines { get; }
        public MetroWindow Window { get; }

        /// <summary>
        /// Summed fresh on each read, e.g. lines with Debit 100 and 50 give 150; CalculateTotals
        /// only tells bindings to read them again.
        /// </summary>
        public decimal TotalDebit => journalLines.Sum(l => l.Debit);
        public decimal TotalCredit => journalLines.Sum(l => l.Credit);

        public ICommand SaveJournalCommand { get; }
        public ICommand CancelJournalCommand { get; }
        public ICommand AddJournalLineCommand { get; }
        public ICommand DeleteJournalLineCommand { get; }

        public JournalViewModel(Journal journal, MetroWindow window)
        {
            this.journal = journal;
            Window = window;

            // A new journal starts with no lines; a stored one reads its lines from the file.
            if (journal.OwnedLedgers == null)
            {
                if (journal.Id == 0)
                    journal.OwnedLedgers = new ObservableCollection<EditableLedger>();
                else
                    journal.AttachOwnedLedgers();
            }
            journalLines = journal.OwnedLedgers;
            // Lines already in the collection are hooked here; CollectionChanged reports only
            // lines added later.
            foreach (var line in journalLines)
                line.PropertyChanged += Line_PropertyChanged;
            journalLines.CollectionChanged += JournalLines_CollectionChanged;

            // Runs after the line collection has been hooked, so the commands start from a journal
            // already in edit mode.
            journal.BeginEdit();

            SaveJournalCommand = new SaveJournalCommand(this);
            CancelJournalCommand = new CancelJournalCommand(this);
            AddJournalLineCommand = new AddJournalLineCommand(this);
            DeleteJournalLineCommand = new DeleteJournalLineCommand(this);
        }

        private void JournalLines_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
                foreach (EditableLedger line in e.NewItems)
                    line.PropertyChanged += Line_PropertyChanged;
            // Removed lines are unhooked, so edits to a deleted line no longer recalculate the
            // totals.
            if (e.OldItems != null)
                foreach (EditableLedger line in e.OldItems)
                    line.PropertyChanged -= Line_PropertyChanged;
            // Adding or removing a line changes the sums even when no amount was edited.
            CalculateTotals();
        }

        private void Line_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the two amount properties affect the totals; other line edits are ignored.
            if (e.PropertyName == nameof(EditableLedger.Debit) || e.PropertyName == nameof(EditableLedger.Credit))
                CalculateTotals();
        }

        public void CalculateTotals()
        {
            OnPropertyChanged(nameof(TotalDebit));
            OnPropertyChanged(nameof(TotalCredit));
        }
    }
}
