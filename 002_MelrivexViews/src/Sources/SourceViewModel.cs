/*
 * Backs the SourceView dialog for one Source. The constructor starts an edit on the source, loads
 * source types and divisions, picks an importer control from the source type and creates the four
 * commands. Changes to the source's FileName, AccountSystem or Name refresh the derived flags, may
 * scroll the window to its end zone and re-query command state, so Save's validity check follows
 * the edits. Every window close cancels the edit.
 */
using Melrivex.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Melrivex.Views.Sources
{
    public class SourceViewModel : ViewModelBase
    {
        public SourceView Window { get; set; }
        public Source Source { get; set; }
        public IEnumerable<SourceTypes> SourceTypes { get; set; }
        public IEnumerable<Division> Divisions { get; set; }
        
        /// <summary>
        /// Null values are ignored, so the type can be changed but never cleared through this
        /// setter. A new type also copies its Id into TypeId and replaces UserControlContent
        /// through ChooseContent.
        /// </summary>
        public SourceTypes SourceType {
            get => Source.SourceType;
            set {
                if (value != null)
                {
                    Source.SourceType = value;
                    Source.TypeId = value.Id;
                    
                    OnPropertyChanged("SourceType");
                    OnPropertyChanged("IsSourceTypeSelected");

                    ChooseContent();
                }
            }
        }

        /// <summary>
        /// Bindings learn of changes through the SourceType setter, which raises this property by
        /// name.
        /// </summary>
        public bool IsSourceTypeSelected => SourceType != null;
        /// <summary>
        /// Set only in the constructor and raises no change notification.
        /// </summary>
        public bool ShowSourceTypeSelector { get; set; }

        private bool _ShowAdvanced;
        public bool ShowAdvanced {
            get {
                return _ShowAdvanced;
            }
            set {
                _ShowAdvanced = value;
                OnPropertyChanged("ShowAdvanced");
                OnPropertyChanged("AdvancedButtonText");
            }
        }

        private UserControl _UserControlContent;
        public UserControl UserControlContent {
            get {
                return _UserControlContent;
            }
            set
            {
                _UserControlContent = value;
                OnPropertyChanged("UserControlContent");
            }
        }

        public string AdvancedButtonText
        {
            get
            {
                return ShowAdvanced ? "Hide advanced settings..." : "Show advanced settings...";
            }
        }

        /// <summary>
        /// True once the source has a FileName or an AccountSystem other than Unknown;
        /// NavigateToEnd acts only while this holds.
        /// </summary>
        public bool ChangeNameStage
        {
            get
            {
                return Source.FileName != null || Source.AccountSystem != AccountSystem.Unknown;
            }
        }

        /// <summary>
        /// Matches "20" followed by two digits anywhere in the name: "Budget 2023" and "X2099Y"
        /// match, while "FY23" does not.
        /// </summary>
        public bool IsYearInName
        {
            get
            {
                return Source.Name != null && Regex.IsMatch(Source.Name, @"20[\d][\d]");
            }
        }
        
        public ICommand SaveCommand { get; set; }
        public ICommand CancelCommand { get; set; }
        public ICommand ShowHideAdvancedCommand { get; set; }
        public ICommand PurgeAccountsCommand { get; set; }
        
        /// <summary>
        /// window defaults to null; the importer controls, NavigateToEnd and the commands' dialogs
        /// then have no window to use.
        /// </summary>
        public SourceViewModel(Source source, SourceView window = null)
        {
            if (source == null)
            {
                throw new Exception("Cannot open source window for a NULL source");
            }

            Source = source;
            Source.PropertyChanged += Source_PropertyChanged;
            // This BeginEdit pairs with EndEdit in SaveCommand and CancelEdit in CancelCommand and
            // OnWindowClosing.
            Source.BeginEdit();
            // Window must be set before ChooseContent, which passes it to most importer controls.
            Window = window;
            // Only a new source (Id 0) shows the type selector.
            ShowSourceTypeSelector = (source.Id == 0);
            
            var srepo = new SourceTypesRepository();
            SourceTypes = srepo.ReadAll(true);

            var divisionRepo = new DivisionRepository();
            Divisions = divisionRepo.ReadAll(); 
            
            ChooseContent();

            this.SaveCommand = new SaveCommand(this);
            this.CancelCommand = new CancelCommand(this);
            this.ShowHideAdvancedCommand = new ShowHideAdvancedCommand(this);
            this.PurgeAccountsCommand = new PurgeAccountsCommand(this);
        }

        private void Source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Either change can flip ChangeNameStage, so it is re-raised and the end zone is
            // brought into view if the stage is reached.
            if (e.PropertyName == nameof(Source.FileName) || e.PropertyName == nameof(Common.Source.AccountSystem))
            {
                OnPropertyChanged("ChangeNameStage");
                NavigateToEnd();
                // Makes WPF re-run CanExecute, so SaveCommand's IsValid check picks up the change.
                CommandManager.InvalidateRequerySuggested();
            }

            // A Name change also refreshes IsYearInName.
            if (e.PropertyName == nameof(Common.Source.Name))
            {
                OnPropertyChanged("ChangeNameStage");
                NavigateToEnd();
                OnPropertyChanged("IsYearInName");
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// Brings EndZoneControl into view once ChangeNameStage is true, except for source type 6,
        /// which ChooseContent maps to MelrivexView. Does nothing when no window is set.
        /// </summary>
        private void NavigateToEnd()
        {
            if (ChangeNameStage)
            {
                if (SourceType?.Id != 6)
                {
                    Window?.EndZoneControl.BringIntoView();
                }
                
            }
        }
        
        /// <summary>
        /// Picks the importer control by SourceType.Id; for example, Id 3 gives a XeroControl built
        /// with the source and window. A null type, or an Id outside 1 to 7, clears the content.
        /// Each call builds a new control.
        /// </summary>
        public void ChooseContent()
        {
            if (SourceType == null)
            {
                UserControlContent = null;
                return;
            }

            switch (SourceType.Id)
            {
                case 1: // Excel
                    UserControlContent = new Importers.Excel.ExcelView(Source);
                    break;
                case 2: // MYOB AR
                    UserControlContent = new Importers.MYOBARView.MYOBARControl(Source, Window);
                    break;
                case 3: // Xero
                    UserControlContent = new Importers.XeroView.XeroControl(Source, Window);
                    break;
                case 4: // MYOB Essentials
                    UserControlContent = new Importers.MYOBEssentialsView.MYOBEssentialsControl(Source, Window);
                    break;
                case 5: // QBO
                    UserControlContent = new Importers.QBOView.QBOControl(Source, Window);
                    break;
                case 6: // Melrivex
                    UserControlContent = new Importers.Melrivex.MelrivexView(Source);
                    break;
                case 7: // Class
                    UserControlContent = new Importers.ClassView.ClassControl(Source, Window);
                    break;
                default:
                    UserControlContent = null;
                    break;
            }
        }
        
        /// <summary>
        /// Runs on every close, including after SaveCommand has already called EndEdit and saved.
        /// </summary>
        public void OnWindowClosing(object sender, CancelEventArgs e)
        {
            Source.CancelEdit();
        }
    }
}
