/*
 * Supplies the matching rules grid with its rules, the classifications and the type A sortings,
 * saves rules as the user moves between them, and reorders rules by drag and drop. Choosing a new
 * selectedRule first moves the old selection into previousSelectedRule, and that change
 * notification reaches PropertyChangedHandler, which saves the rule through UpdateRecord. Drop
 * passes the dragged rules to the repository for reordering, commits any pending grid edit and
 * reloads Rules, so the grid shows the stored order.
 */
using System.Data;
using Melrivex.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using System.Collections.ObjectModel;
using System.Linq;
using Serilog;

namespace Melrivex.Views.MatchingRulesView
{
    class MatchingRulesViewModel : ViewModelBase, IDropTarget
    {
        private readonly Dispatcher _currentDispatcher;

        private ObservableCollection<MatchingRule> _rules;
        public ObservableCollection<MatchingRule> Rules
        {
            get { return _rules; }
            set
            {
                _rules = value;
                OnPropertyChanged("Rules");
            }
        }

        public ObservableCollection<Classification> classifications { get; set; }
        public ObservableCollection<Sorting> accounts { get; set; }
        
        private MatchingRule _selectedRule;
        public MatchingRule selectedRule
        {
            get { return _selectedRule; }
            set
            {
                // The old selection is recorded before the new one is stored, and assigning
                // previousSelectedRule raises the notification that triggers the save.
                previousSelectedRule = _selectedRule;
                _selectedRule = value;
                OnPropertyChanged("selectedRule");
            }
        }

        private MatchingRule _previousSelectedRule;
        public MatchingRule previousSelectedRule
        {
            get { return _previousSelectedRule; }
            set
            {
                _previousSelectedRule = value;
                OnPropertyChanged("previousSelectedRule");
            }
        }


        public ICommand AddRuleCommand { get; set; }
        public ICommand DeleteRuleCommand { get; set; }

        public MatchingRuleScreen thisScreen { get; set; }


        public MatchingRulesViewModel(MatchingRuleScreen window)
        {
            thisScreen = window;

            _currentDispatcher = Dispatcher.CurrentDispatcher;
            LoadData();
            classifications = new ObservableCollection<Classification>(new ClassificationRepository().ReadAll(false) );
            // Only sortings of LineType.A are offered.
            accounts = new ObservableCollection<Sorting>(new SortingRepository().ReadAll(false)
                .Where(s => s.Type == LineType.A));

            AddRuleCommand = new AddRuleCommand(this);
            DeleteRuleCommand = new DeleteRuleCommand(this);

            // The handler is subscribed after LoadData and the collections are built, so saving
            // starts only with the user's selection changes.
            this.PropertyChanged += PropertyChangedHandler;
        }

        public void LoadData()
        {
            Rules = new ObservableCollection<MatchingRule>(new MatchingRuleRepository().ReadAll(false));            

        }

        /// <summary>
        /// Saving happens only on a previousSelectedRule change. The first selection has no
        /// previous rule (null), so nothing is saved; nor is a rule that has left Rules, deleted
        /// or replaced by a reload.
        /// </summary>
        private void PropertyChangedHandler(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "previousSelectedRule")
            {
                if(previousSelectedRule != null && Rules.Contains(previousSelectedRule))
                {
                    UpdateRecord(previousSelectedRule);
                }
            }
        }

        public void UpdateRecord(MatchingRule item)
        {
            // A null rule or one failing IsValid gets a debug log of its validation errors and is
            // not saved.
            if (item == null || !item.IsValid())
            {
                Log.Debug("Unable to save as rule is invalid. {validationErrors}.", item?.ValidationErrors());
                return;
            }
            new MatchingRuleRepository().Save(item, false);
        }

        public void DragOver(IDropInfo dropInfo)
        {
            try
            {
                // Every hover shows an insert marker with a move effect, switched to no effect
                // when the pointer is over no item.
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = System.Windows.DragDropEffects.Move;

                if (dropInfo.TargetItem == null)
                {
                    dropInfo.Effects = System.Windows.DragDropEffects.None;
                }
            }
            catch
            {
            }
        }

        public void Drop(IDropInfo dropInfo)
        {
            try
            {
                var sourceItems = dropInfo.DragInfo.SourceItems.Cast<MatchingRule>();
                // Reorder receives the dragged rules, the target rule, the insert position and the
                // current Rules.
                new MatchingRuleRepository().Reorder(sourceItems, dropInfo.TargetItem as MatchingRule, dropInfo.InsertPosition, Rules);
                if (thisScreen != null)
                {
                    // Commits a pending cell edit before the reload replaces Rules.
                    thisScreen.RulesDataGrid.CommitEdit();
                }
                LoadData();
            }
            catch (System.NullReferenceException)
            {
            }
            catch (System.Exception e)
            {
                // A NullReferenceException ends the drop with no message; other exceptions are
                // shown in a message box.
                MessageBox.Show("Unable to move item: " + e.Message);
            }
        }
    }
}
