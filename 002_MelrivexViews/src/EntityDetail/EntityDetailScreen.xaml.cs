/*
 * Backs a WPF dialog for editing one Entity. EntityDetailViewModel wraps the entity, exposes its
 * fields for binding and calls BeginEdit on it when constructed. Three commands end or extend the
 * session: OK commits, saves through EntityRepository and closes every window whose DataContext is
 * the view model; Cancel rolls the edit back and closes the same way; View Contacts opens a
 * contacts dialog and then derives ResponsiblePersons from the signing contacts. The entity type
 * id decides which fields show and, for two types, fixes the plural settings, while the ABN and
 * ACN setters regroup digit strings into spaced blocks.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows.Input;
using Melrivex.Common;
using Melrivex.Views.MatchingRulesView;
using Melrivex.Views.ContactsView;
using Serilog;

namespace Melrivex.Views.EntityDetail
{
    /// <summary>
    /// Commits the pending edit, saves the entity and closes the dialog; any exception goes to
    /// AppState.Report and leaves the window open.
    /// </summary>
    class OKCommand : CommandBase
    {
        private readonly EntityDetailViewModel _viewModel;
        public OKCommand(EntityDetailViewModel viewModel) { this._viewModel = viewModel; }

        public override void Execute(object parameter)
        {
            try
            {
                // EndEdit runs before Save, so the saved object carries the committed values.
                _viewModel.entity.EndEdit();

                var repo = new EntityRepository();
                repo.Save(_viewModel.entity, false);
                // Closes every open window bound to this view model rather than one known window,
                // so the command works from whichever window hosts it.
                foreach (Window w in Application.Current.Windows)
                {
                    if (w.DataContext == this._viewModel)
                    {
                        w.Close();
                    }
                }
            }
            catch (Exception e)
            {
                AppState.Report(e);
            }
        }
        /// <summary>
        /// Enabled only while the validation target, which the constructor sets to the same entity,
        /// passes IsValid.
        /// </summary>
        public override bool CanExecute(object parameter)
        {
            return _viewModel.validationItem.IsValid();
        }
    }

    class CancelCommand : CommandBase
    {
        private readonly EntityDetailViewModel _viewModel;
        public CancelCommand(EntityDetailViewModel viewModel) { this._viewModel = viewModel; }

        /// <summary>
        /// Discards uncommitted edits before closing the windows bound to this view model.
        /// </summary>
        public override void Execute(object parameter)
        {
            _viewModel.entity.CancelEdit();

            foreach (Window w in Application.Current.Windows)
            {
                if (w.DataContext == this._viewModel)
                {
                    w.Close();
                }
            }
        }
    }

    class ViewContactsCommand : CommandBase
    {
        readonly EntityDetailViewModel ViewModel;
        public ViewContactsCommand(EntityDetailViewModel viewModel) { this.ViewModel = viewModel; }

        public override void Execute(object parameter)
        {
            try
            {
                // An entity with Id 0 is saved before the contacts dialog opens, and BeginEdit is
                // then called again so a later OK or Cancel still acts on an open edit; Cancel can
                // then discard only the changes made after this save.
                if (ViewModel.entity.Id == 0)
                {
                    ViewModel.entity.EndEdit();
                    var repo = new EntityRepository();
                    repo.Save(ViewModel.entity, false);
                    ViewModel.entity.BeginEdit();
                }
                ContactsScreen contScreen = new ContactsScreen(ViewModel.entity, ContactType.Person) { ShowInTaskbar = false, Owner = Application.Current.MainWindow };
                contScreen.ShowDialog();
                // After returning, update the summary fields
                var contactRepo = new ContactRepository();
                // Counts signing persons among the entity's Person contacts once the dialog
                // closes: three give "Multiple" and one gives "One"; with none, ResponsiblePersons
                // keeps its current value.
                int signingRols = contactRepo.Find(ViewModel.entity, ContactType.Person).Where(c => c.IsSigning).Count();
                if (signingRols > 1)
                {
                    ViewModel.ResponsiblePersons = "Multiple";
                }
                else if (signingRols == 1)
                {
                    ViewModel.ResponsiblePersons = "One";
                }
            }
            catch (Exception e)
            {
                AppState.Report(e);
            }
        }
    }

    /// <summary>
    /// Bindable wrapper around one Entity: most properties read and write the entity directly and
    /// raise PropertyChanged, while ShowACN and ShowPluralSettings are view-only flags.
    /// </summary>
    class EntityDetailViewModel : ValidationViewModelBase<Entity>
    {
        private readonly Dispatcher _currentDispatcher;

        public Entity entity;

        private bool _showPluralSettings;
        public bool IsWelcome { get; set; }
        private readonly EntityRepository entityRepository;

        public string ClientCode
        {
            get { return entity.ClientCode; }
            set
            {
                entity.ClientCode = value;
                OnPropertyChanged("ClientCode");
            }
        }

        public string Name
        {
            get { return entity.Name; }
            set
            {
                entity.Name = value; OnPropertyChanged("Name");
            }
        }

        public string TradingName
        {
            get { return entity.TradingName; }
            set
            {
                entity.TradingName = value;
                OnPropertyChanged("TradingName");
            }
        }

        private readonly EntityTypeRepository entityTypeRepository;
        /// <summary>
        /// Setting the type reruns OnTypeChange before notifying. It also raises "entityType"
        /// because that property is looked up from the id on every read.
        /// </summary>
        public int EntityTypeId
        {
            get { return entity.EntityTypeId; }
            set
            {
                entity.EntityTypeId = value;
                OnTypeChange(value);
                OnPropertyChanged("EntityTypeId");
                OnPropertyChanged("entityType");
            }
        }
        public EntityType entityType => entityTypeRepository.FindById(EntityTypeId);
        public ObservableCollection<EntityType> entityTypes { get; set; }

        public string ABN
        {
            get { return entity.ABN; }
            set
            {
                // A null value is ignored, leaving the stored ABN unchanged.
                if (value is null)
                {
                    return;
                }

                entity.ABN = value;
                string withoutSpaces = value.Replace(" ", "");
                // Spaces are stripped and an 11-character result is regrouped 2-3-3-3, so
                // "12345678901" becomes "12 345 678 901"; any other length is stored as typed.
                if (withoutSpaces.Length == 11)
                {
                    entity.ABN = withoutSpaces.Substring(0, 2) + @" " + withoutSpaces.Substring(2, 3) + @" " + withoutSpaces.Substring(5, 3) + @" " + withoutSpaces.Substring(8, 3);
                    // For type 1 (Company) with an empty ACN, the last nine digits of the
                    // formatted ABN fill the ACN: "12 345 678 901" gives "345 678 901".
                    if (EntityTypeId == 1 & entity.ABN.Length == 14)
                    {
                        if (entity.ACN == null || entity.ACN.Length == 0)
                        {
                            entity.ACN = entity.ABN.Substring(3, 11);
                            OnPropertyChanged("ACN");
                        }
                    }

                    OnPropertyChanged("ABN");
                }
                else
                {
                    entity.ABN = value;
                }
            }
        }

        public string ACN
        {
            get { return entity.ACN; }
            set
            {
                if (value is null)
                {
                    return;
                }
                // Same handling as ABN but grouped 3-3-3: "123456789" or "123 456789" becomes "123
                // 456 789", and other lengths are stored unchanged.
                string withoutSpaces = value.Replace(" ", "");
                if (withoutSpaces.Length == 9)
                {
                    entity.ACN = withoutSpaces.Substring(0, 3) + @" " + withoutSpaces.Substring(3, 3) + @" " + withoutSpaces.Substring(6, 3);
                    OnPropertyChanged("ACN");
                }
                else
                {
                    entity.ACN = value;
                }
            }
        }

        public string Description
        {
            get { return entity.Description; }
            set
            {
                entity.Description = value;
                OnPropertyChanged("Description");
            }
        }

        private bool _showACN;
        public bool ShowACN
        {
            get { return _showACN; }
            set
            {
                _showACN = value;
                OnPropertyChanged("ShowACN");
            }
        }

        public string ResponsiblePersons
        {
            get { return entity.ResponsiblePersons; }
            set
            {
                entity.ResponsiblePersons = value; OnPropertyChanged("ResponsiblePersons");
            }
        }

        public string Owners
        {
            get { return entity.Owners; }
            set
            {
                entity.Owners = value; OnPropertyChanged("Owners");
            }
        }

        public bool IsConsolidatedGroup
        {
            get { return entity.IsConsolidatedGroup; }
            set
            {
                entity.IsConsolidatedGroup = value;
                OnPropertyChanged("IsConsolidatedGroup");
            }
        }

        public string Partner
        {
            get { return entity.Partner; }
            set
            {
                entity.Partner = value;
                OnPropertyChanged("Partner");
            }
        }

        public bool ShowPluralSettings
        {
            get { return _showPluralSettings; }
            set
            {
                _showPluralSettings = value;
                OnPropertyChanged("ShowPluralSettings");
            }
        }

        public ICommand OKCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ViewContactsCommand { get; set; }
        /// <summary>
        /// The order matters here: entity and validationItem are set before OnTypeChange reads
        /// EntityTypeId through the entity, and BeginEdit is called before the commands are
        /// created.
        /// </summary>
        public EntityDetailViewModel(Entity _entity, bool isWelcome = false)
        {
            _currentDispatcher = Dispatcher.CurrentDispatcher;

            IsWelcome = isWelcome;

            entityRepository = new EntityRepository();
            entityTypeRepository = new EntityTypeRepository();

            validationItem = _entity;
            this.entity = _entity;

            // Loads all entity types for the type selector.
            entityTypes = new ObservableCollection<EntityType>(entityTypeRepository.ReadAll(false));

            // Applies the current type's display flags and, for types 4 and 5, its fixed plural
            // values before the edit begins.
            OnTypeChange(this.EntityTypeId);
            entity.BeginEdit();

            OKCommand = new OKCommand(this);
            CancelCommand = new CancelCommand(this);
            ViewContactsCommand = new ViewContactsCommand(this);
        }

        /// <summary>
        /// Uses two independent switches. The first decides ACN visibility and the second the
        /// plural settings, so type 1 matters only to the first.
        /// </summary>
        private void OnTypeChange(int id)
        {
            switch (id)
            {
                case 1:         // Company
                    ShowACN = true;
                    break;
                default:
                    ShowACN = false;
                    break;
            }

            // Partnership and Trust force ResponsiblePersons and Owners and hide the plural
            // settings. Every other type, including 1, leaves those values as they are and shows
            // the settings.
            switch (id)
            {
                case 4:         // Partnership
                    ResponsiblePersons = "Multiple";
                    Owners = "Multiple";
                    ShowPluralSettings = false;
                    break;
                case 5:         // Trust
                    ResponsiblePersons = "One";
                    Owners = "One";
                    ShowPluralSettings = false;
                    break;
                default:
                    ShowPluralSettings = true;
                    break;
            }
        }

        /// <summary>
        /// As a Closing handler this runs on every close, including closes made by OK and Cancel.
        /// The entity's CancelEdit must therefore be harmless after EndEdit or after an earlier
        /// CancelEdit.
        /// </summary>
        public void OnWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            entity.CancelEdit();
        }
    }
}
