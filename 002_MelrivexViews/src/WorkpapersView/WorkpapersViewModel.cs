/*
 * Holds the workpaper screen's state: the entity list, the chosen entity, the Starter list and
 * selected Starter, and loading flags. The constructor reads all entities and picks one only when
 * exactly one exists. GetStarters, called by the Workpapers control, fetches starters after a
 * login check and selects the first. CreateWorkpaperCommand reads entity and Starter from here.
 */
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using Melrivex.Common.Cloud.Repositories;
using Melrivex.Common.DTOs.SmartWorkpapers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Melrivex.Views.WorkpapersView
{
    public class WorkpapersViewModel : ViewModelBase
    {
        /// <summary>
        /// This is a plain property with no change notification; it is null unless exactly one
        /// entity was loaded or something else sets it.
        /// </summary>
        public Entity entity { get; set; }
        public ObservableCollection<Entity> entities { get; set; }

        private Starter _starter;
        public Starter Starter
        {
            get { return _starter; }
            set { _starter = value; OnPropertyChanged("Starter"); }
        }

        private IEnumerable<Starter> _starters;
        public IEnumerable<Starter> Starters
        {
            get { return _starters; }
            set { _starters = value; OnPropertyChanged("Starters"); }
        }
        /// <summary>
        /// The value is read from Central on every get, with no change notification.
        /// </summary>
        public bool IsMultiEntityMode { get { return Central.IsMultiEntityMode(); } }


        private bool _IsLoading;
        public bool IsLoading { get { return _IsLoading; } set { _IsLoading = value; OnPropertyChanged("IsLoading"); } }

        private bool _IsStartersLoading;
        public bool IsStartersLoading { get { return _IsStartersLoading; } set { _IsStartersLoading = value; OnPropertyChanged("IsStartersLoading"); } }

        public ICommand CreateWorkpaperCommand { get; set; }
        
        public WorkpapersViewModel()
        {

            entities = new ObservableCollection<Entity>(new EntityRepository().ReadAll());
            // For example, with 2 entities, entity stays null and CreateWorkpaperCommand's
            // CanExecute returns false.
            if (entities.Count == 1)
            {
                entity = entities[0];
            }

            CreateWorkpaperCommand = new CreateWorkpaperCommand(this);
        }

        public async Task GetStarters()
        {
            // Get activation state
            bool loggedIn = AppState.RequireLogin();
            // Without a login the method returns before touching IsStartersLoading or the status.
            if (!loggedIn)
                return;

            IsStartersLoading = true;
            AppState.UpdateStatus("Collecting list of workpaper starter files");

            try
            {
                this.Starters = await new StartersRepository().GetStarters();
                // A non-empty list makes its first starter the default; an empty list leaves
                // Starter as it was.
                if (!this.Starters.IsEmpty())
                {
                    this.Starter = this.Starters.First();
                }
            }
            catch (Exception ex)
            {
                // The error message task is not awaited, so Report runs right after it starts.
                DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", ex.Message);
                AppState.Report(ex);
            }
            finally
            {
                // The finally block resets the status and IsStartersLoading on success and on
                // failure.
                AppState.UpdateStatus("Ready");
                IsStartersLoading = false;
            }
        }

        
    }
}
