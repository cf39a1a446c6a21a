/*
 * Backs the account matching screen, with unallocated classifications on one side and allocated
 * sortings on the other, both read from one flat sortingCollection. The constructor loads that
 * collection and wraps both lists in sorted CollectionViewSources that share one search filter.
 * Drag-and-drop runs through ValidDrop, then Combine or Reorder in SortingRepository, then a
 * rebuild of the affected parents' child lists. After any change, RefreshMessages re-raises the
 * computed warning flags, and any raised property refreshes both views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using GongSolutions.Wpf.DragDrop;



namespace Melrivex.Views.MatchingView
{
    public class MatchingViewModel : ViewModelBase, IDropTarget
    {
        public NameSelector NameSelector { get; set; }
        public IEnumerable<EntityType> EntityTypes { get; set; }
        public IEnumerable<Division> Divisions { get; set; }
        readonly Dispatcher _currentDispatcher;
        /// <summary>
        /// Setting the text makes both views re-run AccountSearchFilter with the new value.
        /// </summary>
        public string Search
        {
            get { return _search; }
            set
            {
                _search = value;
                OnPropertyChanged("Search");
                AllocatedAccountsViewSource.View.Refresh();
                UnallocatedAccountsViewSource.View.Refresh();
            }
        }
        readonly SortingRepository sortingRepository;
        /// <summary>
        /// Flat list of every sorting; the warning flags, the filter and the drop logic all read
        /// it, and RefreshViews replaces it with a new instance.
        /// </summary>
        public ObservableCollection<Sorting> sortingCollection;
        private string _search;

        private ObservableCollection<ClassificationView> _UnallocatedAccounts;
        public ObservableCollection<ClassificationView> UnallocatedAccounts
        {
            get { return this._UnallocatedAccounts; }
            set
            {
                this._UnallocatedAccounts = value;
                this.OnPropertyChanged("UnallocatedAccounts");
            }
        }
        public CollectionViewSource UnallocatedAccountsViewSource { get; set; }

        private ObservableCollection<Sorting> _AllocatedAccounts;
        public ObservableCollection<Sorting> AllocatedAccounts
        {
            get { return this._AllocatedAccounts; }
            set
            {
                this._AllocatedAccounts = value;
                this.OnPropertyChanged("AllocatedAccounts");
            }
        }
        public CollectionViewSource AllocatedAccountsViewSource { get; set; }


        /// <summary>
        /// Each command is built with this view model, so the commands act on this object's
        /// collections and views.
        /// </summary>
        public ICommand EditLineCommand { get; set; }
        public ICommand CreateCustomHeaderCommand { get; set; }
        public ICommand EditHeaderCommand { get; set; }
        public ICommand DeleteHeaderCommand { get; set; }
        public ICommand AutoAllocateCommand { get; set; }
        public ICommand EditRulesCommand { get; set; }
        public ICommand SortByNameCommand { get; set; }
        public ICommand SortByNumberCommand { get; set; }
        public ICommand ExpandAllCommand { get; set; }
        public ICommand CollapseAllCommand { get; set; }
        public ICommand CloseMessageCommand { get; set; }

        /// <summary>
        /// Computed with no backing field, so bindings only pick up a change when the property is
        /// raised, as RefreshMessages and the OverrideHideMessage setter do.
        /// </summary>
        public bool ShowMainMessage { get { return !IsWarning && ((IsNoneAllocated || IsUnallocated) && !OverrideHideMessage); } }
        bool _OverrideHideMessage;
        public bool OverrideHideMessage
        {
            get { return _OverrideHideMessage; }
            set { _OverrideHideMessage = value; OnPropertyChanged("OverrideHideMessage"); OnPropertyChanged("ShowMainMessage"); }
        }

        //Check account selection
        public bool IsNoneAllocated { get { return !sortingCollection.Any(s => s.HasLineId && s.LineId != 1 && s.MemberOf != 99999); } }
        /// <summary>
        /// Checked only when there are accounts and some are allocated; it is then true if any
        /// classification still owns unallocated lines.
        /// </summary>
        public bool IsUnallocated
        {
            get
            {
                if (!IsNoAccounts && !IsNoneAllocated)
                    return UnallocatedAccounts.Any(c => !c.ownedUnallocatedLines.IsEmpty());
                else
                    return false;
            }
        }
        /// <summary>
        /// IsNoAccounts counts as a warning, so ShowMainMessage is also false when there are no
        /// accounts.
        /// </summary>
        public bool IsWarning { get { return IsNoAccounts || IsWarningRE1 || IsWarningRE2 || IsWarningA || IsWarningCA || IsWarningNCA || IsWarningL || IsWarningCL || IsWarningNCL || IsWarningE; } }
        /// <summary>
        /// Unlike IsNoneAllocated, this does not exclude sortings with MemberOf 99999, so lines
        /// under that header count as accounts here.
        /// </summary>
        public bool IsNoAccounts { get { return !sortingCollection.Any(s => s.HasLineId && s.LineId != 1); } }
        public bool IsWarningRE1 { get { return HasDirectMember(33000); } }
        /// <summary>
        /// Unlike HasDirectMember, this ignores children whose LineId is 1; First throws if no
        /// sorting has COAId 33200.
        /// </summary>
        public bool IsWarningRE2 { get { return sortingCollection.First(s => s.COAId == 33200).ChildAccounts.Any(s => (s.HasLineId && s.LineId != 1) || (s.Type == LineType.Header && s.COA.IsUserCreated)); } }
        public bool IsWarningA { get { return HasDirectMember(10000); } }
        public bool IsWarningCA { get { return HasDirectMember(10001); } }
        public bool IsWarningNCA { get { return HasDirectMember(15000); } }
        public bool IsWarningL { get { return HasDirectMember(20000); } }
        public bool IsWarningCL { get { return HasDirectMember(20001); } }
        public bool IsWarningNCL { get { return HasDirectMember(25000); } }
        public bool IsWarningE { get { return HasDirectMember(30000); } }

        /// <summary>
        /// Finds the sorting with this COAId (First throws if none) and reports whether any direct
        /// child is a line or a user-created header; master headers among the children do not
        /// count.
        /// </summary>
        bool HasDirectMember(int coaId)
        {
            return sortingCollection.First(s => s.COAId == coaId).ChildAccounts.Any(s => s.HasLineId || (s.Type == LineType.Header && s.COA.IsUserCreated));
        }
        /// <summary>
        /// Items that are not Sorting, such as classification rows, return without setting
        /// Accepted. For a Sorting, it stores the same predicate on sort.Filter, so the item's own
        /// children can be filtered by the same text.
        /// </summary>
        void AccountSearchFilter(object sender, FilterEventArgs e)
        {
            Sorting sort = e.Item as Sorting;
            if (sort == null)
                return;

            if (string.IsNullOrEmpty(Search))
            {
                e.Accepted = true;
                sort.Filter = null;
                return;
            }
            // Lower-cased once here, and HasSearchName lower-cases each name, so matching ignores
            // case.
            string search = Search.ToLower();
            e.Accepted = HasSearchName(sort, search);
            sort.Filter = s => HasSearchName(s, search);
        }

        /// <summary>
        /// Recursive substring match. A line matches on its own AccountName or on any owned
        /// account's name or display number. A header never matches on itself, only through
        /// ActiveChildAccounts, searched depth-first until the first match. Example: "cash" accepts
        /// a header whose child line owns an account named "Petty Cash".
        /// </summary>
        bool HasSearchName(Sorting sorting, string name)
        {
            if (sorting == null)
                return false;

            bool ret = false;
            if (sorting.Type == LineType.Line)
            {
                ret = (sorting.Line.AccountName != null && sorting.Line.AccountName.ToLower().Contains(name)) ||
                    (sorting.Line.OwnedAccounts != null &&
                    sorting.Line.OwnedAccounts.Any(a => (a.AccountName != null && a.AccountName.ToLower().Contains(name)) || (a.DisplayAccountNo != null && a.DisplayAccountNo.ToLower().Contains(name))));
            }

            if (ret)
                return ret;

            if (sorting.ActiveChildAccounts == null)
                return false;

            foreach (Sorting s in sorting.ActiveChildAccounts)
            {
                ret = HasSearchName(s, name);
                if (ret)
                    return true;
            }

            return ret;
        }

        /// <summary>
        /// Order matters. NameSelector.EntityType is set before the sortings are read with it, and
        /// sortingCollection exists before both lists are derived from it. PropertyChangedHandler
        /// is attached last, because setting UnallocatedAccounts and AllocatedAccounts raises
        /// PropertyChanged before both view sources exist.
        /// </summary>
        public MatchingViewModel()
        {
            this._currentDispatcher = Dispatcher.CurrentDispatcher;
            this.NameSelector = new NameSelector();

            List<Entity> Entities = new EntityRepository().ReadAll().ToList();
            this.EntityTypes = new EntityTypeRepository().ReadAll().ToList();

            List<Division> divisions = new DivisionRepository().ReadAll().ToList();
            // Puts an entry with a null id at the front of the list.
            divisions.Insert(0, new Division { NullableId = null });
            Divisions = divisions;

            // Uses the entity type of the first stored entity, or the type with Id 8 when there
            // are no entities; it is null if nothing matches.
            NameSelector.EntityType = EntityTypes.FirstOrDefault(t => !Entities.IsEmpty() ? t.Id == Entities.First().EntityTypeId : t.Id == 8);

            this.sortingRepository = new SortingRepository();
            this.sortingCollection = new ObservableCollection<Sorting>(this.sortingRepository.ReadAll(NameSelector, true));

            UnallocatedAccounts = new ClassificationViewRepository().ReadAll(sortingCollection);
            UnallocatedAccountsViewSource = new CollectionViewSource();
            UnallocatedAccountsViewSource.Source = UnallocatedAccounts;
            // Both views sort by SortOrder ascending and use the same AccountSearchFilter.
            UnallocatedAccountsViewSource.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
            UnallocatedAccountsViewSource.Filter += this.AccountSearchFilter;

            AllocatedAccounts = this.sortingRepository.ReadTopLayer(sortingCollection);
            AllocatedAccountsViewSource = new CollectionViewSource();
            AllocatedAccountsViewSource.Source = AllocatedAccounts;
            AllocatedAccountsViewSource.SortDescriptions.Add(new SortDescription("SortOrder", ListSortDirection.Ascending));
            AllocatedAccountsViewSource.Filter += this.AccountSearchFilter;

            this.EditLineCommand = new EditLineCommand(this);
            this.CreateCustomHeaderCommand = new CreateCustomHeaderCommand(this);
            this.EditHeaderCommand = new EditHeaderCommand(this);
            this.DeleteHeaderCommand = new DeleteHeaderCommand(this);
            this.AutoAllocateCommand = new AutoAllocateCommand(this);
            this.EditRulesCommand = new EditRulesCommand(this);
            this.SortByNameCommand = new SortByNameCommand(this);
            this.SortByNumberCommand = new SortByNumberCommand(this);
            this.ExpandAllCommand = new ExpandAllCommand(this);
            this.CollapseAllCommand = new CollapseAllCommand(this);
            this.CloseMessageCommand = new CloseMessageCommand(this);

            this.PropertyChanged += PropertyChangedHandler;
        }

        /// <summary>
        /// Runs for every raised property, including each flag raised by RefreshMessages, so each
        /// of those events re-runs both filters.
        /// </summary>
        void PropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            this.UnallocatedAccountsViewSource.View.Refresh();
            this.AllocatedAccountsViewSource.View.Refresh();
        }

        /// <summary>
        /// Call after sortingCollection or the allocations change, so bindings re-read every
        /// computed flag.
        /// </summary>
        public void RefreshMessages()
        {
            OnPropertyChanged("ShowMainMessage");
            OnPropertyChanged("IsNoneAllocated");
            OnPropertyChanged("IsUnallocated");
            OnPropertyChanged("IsWarning");
            OnPropertyChanged("IsNoAccounts");
            OnPropertyChanged("IsWarningRE1");
            OnPropertyChanged("IsWarningRE2");
            OnPropertyChanged("IsWarningA");
            OnPropertyChanged("IsWarningCA");
            OnPropertyChanged("IsWarningNCA");
            OnPropertyChanged("IsWarningL");
            OnPropertyChanged("IsWarningCL");
            OnPropertyChanged("IsWarningNCL");
            OnPropertyChanged("IsWarningE");
        }

        /// <summary>
        /// sortingCollection is replaced first, because both lists derive from it.
        /// UnallocatedAccounts is kept and updated in place. AllocatedAccounts is rebuilt and
        /// reattached as the view source's Source before refreshing.
        /// </summary>
        public void RefreshViews()
        {
            //re-read new data
            sortingCollection = new ObservableCollection<Sorting>(new SortingRepository().ReadAll(NameSelector, true));

            new ClassificationViewRepository().RefreshChildren(UnallocatedAccounts, sortingCollection);

            this.UnallocatedAccountsViewSource.View.Refresh();

            AllocatedAccounts = this.sortingRepository.ReadTopLayer(sortingCollection);
            AllocatedAccountsViewSource.Source = AllocatedAccounts;

            this.AllocatedAccountsViewSource.View.Refresh();

            RefreshMessages();
        }

        /// <summary>
        /// Dropping onto the centre of an item or onto a classification shows a highlight, which
        /// means moving into the target. Other positions show an insertion line, which means
        /// placing the items beside the target.
        /// </summary>
        void IDropTarget.DragOver(IDropInfo dropInfo)
        {
            bool forceToChild = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter) || dropInfo.TargetItem is ClassificationView;

            if (!this.ValidDrop(dropInfo))
            {
                dropInfo.Effects = DragDropEffects.None;
            }
            else if (forceToChild)
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Highlight;
                dropInfo.Effects = DragDropEffects.Move;
            }
            else
            {
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
                dropInfo.Effects = DragDropEffects.Move;
            }
        }

        void IDropTarget.Drop(IDropInfo dropInfo)
        {
            try
            {
                // If login is not confirmed, the drop is abandoned with no message.
                if (!AppState.RequireLogin())
                    return;

                Sorting target;
                ClassificationView targetClass;
                Sorting firstObject;
                int firstSourceMemberOf;
                IEnumerable<Sorting> objects;

                RelativeInsertPosition dropPosition = dropInfo.InsertPosition;

                // Any failed cast, such as a dragged item that is not a Sorting, or a target that
                // is neither type ends in the "invalid drop combination" message.
                try
                {
                    target = dropInfo.TargetItem as Sorting;
                    targetClass = dropInfo.TargetItem as ClassificationView;

                    firstObject = (Sorting)dropInfo.DragInfo.SourceItem;
                    // Read before the move, so the source's former parent can still be found and
                    // reloaded afterwards.
                    firstSourceMemberOf = firstObject.MemberOf;
                    objects = dropInfo.DragInfo.SourceItems.Cast<Sorting>().ToList<Sorting>();

                    if (target == null && targetClass == null)
                        throw new Exception("Invalid drop target");
                }
                catch
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Cannot Drop", "This is an invalid drop combination");
                    return;
                }

                // Checked again because the drop position can differ from the last DragOver check.
                if (!this.ValidDrop(dropInfo))
                {
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Cannot Drop", "This is an invalid drag/drop combination");
                    return;
                }

                // If SameItems returns false, the drop ends silently with nothing changed.
                if (!this.sortingRepository.SameItems(objects))
                    return;

                // Dropping on a classification puts the items under the header with COAId 99999,
                // which the code treats as the Unallocated header. Each dragged line takes the
                // classification's Id and is saved; headers, which have no Line, are skipped.
                if (targetClass != null)
                {
                    target = sortingCollection.FirstOrDefault(t => t.HasCOAId && t.COAId == 99999);
                    if (target == null) throw new Exception("Unable to find Unallocated header");
                    objects.ForEach(a =>
                    {
                        if (a.Line == null) return;
                        a.Line.ClassificationId = targetClass.Id;
                        new LineRepository().Save(a.Line);
                    });

                    sortingRepository.Reorder(objects, target, RelativeInsertPosition.TargetItemCenter, sortingCollection);

                    sortingRepository.GetChildCollection(sortingCollection.Where(s => s.COAId == target.COAId).FirstOrDefault(), sortingCollection);
                    // Rebuilds the child lists of the Unallocated header and of the items' former
                    // parent.
                    sortingRepository.GetChildCollection(sortingCollection.Where(s => s.COAId == firstSourceMemberOf).FirstOrDefault(), sortingCollection);
                }
                else
                {
                    // Only the first dragged item's type is checked; a line dropped on the centre
                    // of another line merges with it, and everything else is reordered.
                    if (firstObject.Type == LineType.Line && target.Type == LineType.Line && dropPosition.HasFlag(RelativeInsertPosition.TargetItemCenter))
                    {
                        sortingRepository.Combine(objects, target, sortingCollection);
                    }
                    else
                    {
                        sortingRepository.Reorder(objects, target, dropPosition, sortingCollection);
                        // Lines placed beside a line under header 99999 take that line's
                        // ClassificationId, so they join its classification.
                        if (target.Line != null && target.Line.COAId == 99999)
                        {
                            objects.ForEach(a =>
                            {
                                if (a.Line == null) return;
                                a.Line.ClassificationId = target.Line.ClassificationId;
                                new LineRepository().Save(a.Line);
                            });
                        }
                    }

                    // Rebuilds the child lists of the target itself, the target's parent and the
                    // source's former parent.
                    sortingRepository.GetChildCollection(sortingCollection.Where(s => s.COAId == target.COAId).FirstOrDefault(), sortingCollection);
                    sortingRepository.GetChildCollection(sortingCollection.Where(s => s.COAId == target.MemberOf).FirstOrDefault(), sortingCollection);
                    sortingRepository.GetChildCollection(sortingCollection.Where(s => s.COAId == firstSourceMemberOf).FirstOrDefault(), sortingCollection);
                }

                // Both branches end here: the unallocated children are rebuilt from the updated
                // collection, then the views and warning flags are refreshed.
                new ClassificationViewRepository().RefreshChildren(UnallocatedAccounts, sortingCollection);
                this.UnallocatedAccountsViewSource.View.Refresh();
                AllocatedAccountsViewSource.View.Refresh();
                RefreshMessages();
            }
            catch (Exception ex)
            {
                // The error is always reported; a dialog is shown only if a main window exists.
                AppState.Report(ex);
                if (null != AppState.MainWindow)
                    DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to perform drop. " + ex.Message);
            }
        }

        /// <summary>
        /// Rejects a drop when the dragged item or the target has LineId 1, when the target is the
        /// dragged item itself, or when the target has COAId 33200. Master headers can never move.
        /// User headers cannot go onto a classification or into the centre of a line. Only the
        /// first dragged item is checked here.
        /// </summary>
        public bool ValidDrop(IDropInfo dropInfo)
        {
            // Unlike DragOver, only the centre flag counts here; classification targets are
            // handled separately below.
            bool forceToChild = dropInfo.InsertPosition.HasFlag(RelativeInsertPosition.TargetItemCenter);
            if (!(dropInfo.TargetItem is Sorting || dropInfo.TargetItem is ClassificationView) || !(dropInfo.DragInfo.SourceItem is Sorting))
                return false;

            Sorting source = dropInfo.DragInfo.SourceItem as Sorting;
            if (source == null)
                return false;

            if (source.LineId == 1)
                return false;

            Sorting dest = dropInfo.TargetItem as Sorting;
            if (dest == null)
            {
                // Only lines may be dropped onto a classification.
                if (source.Type == LineType.Header)//source is a header
                    return false;

                return true;
            }
            
            if (source.Id == dest.Id)//dest is same as source
                return false;
            
            if (dest.LineId == 1)
                return false;

            if (dest.COAId == 33200)//dest is RE Child
                return false;

            if (source.Type == LineType.Header)
            {
                if (!source.COA.IsUserCreated)//source is master header
                    return false;

                if (dest.Type == LineType.Line && forceToChild)
                    return false;
            }

            return true;
        }


    }
}
