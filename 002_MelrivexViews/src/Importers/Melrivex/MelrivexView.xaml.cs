using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Melrivex.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.Importers.Melrivex
{
	/// <summary>
	/// Interaction logic for MelrivexControl.xaml
	/// </summary>
	public partial class MelrivexView : UserControl, INotifyPropertyChanged
	{
		public Common.Source Source { get; set; }

        /// <summary>
        /// FileName always becomes the chosen system's description. Name is set only when that
        /// description is non-empty.
        /// </summary>
        public AccountSystem AccountSystem
        {
            get
            {
				return Source.AccountSystem;
            }
            set
            {
				Source.AccountSystem = value;
				Source.FileName = value.GetDescription();
				if (!String.IsNullOrEmpty(Source.FileName))
                {
                    // In multi-entity mode or for the first entity, Name is plain "Melrivex".
                    // Otherwise it is suffixed with the first entity name returned by ReadAll.
                    if (Central.IsMultiEntityMode() || Central.IsFirstEntity())
                    {
						Source.Name = "Melrivex";
                    }
                    else
                    {
						Source.Name = "Melrivex " + new EntityRepository().ReadAll().First().Name;
					}
				}
				this.OnPropertyChanged("Account");
				this.OnPropertyChanged("AccountSystemChosen");
			}
        }

		public bool AccountSystemChosen
        {
            get
            {
				return this.AccountSystem != AccountSystem.None;
            }
        }

		/// <summary>
		/// FileName is always reset to "Melrivex" here, while an existing Name is kept.
		/// </summary>
		public MelrivexView(Common.Source source)
        {
			InitializeComponent();
			this.Source = source;
			this.DataContext = this;
			Source.FileName = "Melrivex";
			if (String.IsNullOrEmpty(Source.Name))
			{
				Source.Name = "Melrivex";
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}

}
