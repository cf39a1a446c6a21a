/*
 * Lets the user pick an MYOB Essentials business from a list and records it on the shared Source
 * object. CompanyFilesLoad fetches the businesses through MYOBEssentials and preselects the one
 * whose Uid matches Source.FileId. Unlike the AccountRight picker, the cloud flag is kept in a
 * local field and copied to Source only in Connect_Click, which stores the selection without
 * testing a connection. Properties raise PropertyChanged for the XAML bindings, with the control
 * as its own DataContext.
 */
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using MYOB.Essentials.Model;
using Newtonsoft.Json;
using Melrivex.Common;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.Importers.MYOBEssentialsView
{
	/// <summary>
	/// Interaction logic for MYOBEssentialsControl.xaml
	/// </summary>
	public partial class MYOBEssentialsControl : UserControl, INotifyPropertyChanged
	{
		public MetroWindow Window { get; set; }

		public Common.Source Source { get; set; }

		private bool _UseCloud;
		private bool _IsConnecting;
		private string lastFileId;

		public bool UseCloud
		{
			get
			{
				return _UseCloud;
			}
			// Has no change check, so every assignment reloads the list. It does not notify
			// ShowPath, so a binding on ShowPath is not refreshed by this setter.
			set
			{
				_UseCloud = value;
				this.OnPropertyChanged("UseCloud");
				CompanyFilesLoad();
			}
		}

		public bool IsConnecting
		{
			get { return _IsConnecting; }
			set { _IsConnecting = value; OnPropertyChanged("IsConnecting"); }
		}

		public Visibility ShowPath
		{
			get
			{
				if (UseCloud)
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		private Business _SelectedFile;
		public Business SelectedFile
		{
			get
			{
				return _SelectedFile;
			}
			set
			{
				_SelectedFile = value;
				this.OnPropertyChanged("SelectedFile");
				this.OnPropertyChanged("IsFileSelected");
				this.OnPropertyChanged("LoginMessage");
				if (value != null)
				{
					this.ConnectControl.BringIntoView();
				}
			}
		}

		public bool IsFileSelected
		{
			get
			{
				if (SelectedFile != null)
				{
					return true;
				}
				return false;
			}
		}

		public string LoginMessage
		{
			get
			{
				if (!IsFileSelected)
				{
					return "Click 'Connect to MYOB' to establish a connection with the selected file.";
				}
				else
				{
					return "Click 'Connect to MYOB' to establish a connection with " + this.SelectedFile.Name + ".";
				}
			}
		}

		private System.Collections.Generic.List<Business> _CompanyFiles;
		public System.Collections.Generic.List<Business> CompanyFiles
		{
			get
			{
				return _CompanyFiles;
			}
			set
			{
				_CompanyFiles = value;
				this.OnPropertyChanged("CompanyFiles");
			}
		}

		public MYOBEssentialsControl(Common.Source source, MetroWindow parent)
		{
			this.Window = parent;
			InitializeComponent();
			this.Source = source;
			this.lastFileId = this.Source.FileId;
			// The UseCloud setter starts the first list load here, before DataContext is set; no
			// other load call exists in the constructor.
			this.UseCloud = this.Source.IsMYOBCloud;
			if (String.IsNullOrEmpty(this.Source.Username))
			{
				this.Source.Username = "Administrator";
			}
			this.DataContext = this;
		}

		private void RefreshMYOB_Click(object sender, RoutedEventArgs e)
		{
			// Calls Logout on a new MYOBEssentials for this Source, then fetches the list again.
			new Common.MYOBEssentials(this.Source).Logout();
			CompanyFilesLoad();
		}

		private async void CompanyFilesLoad()
		{
			this.Loader.IsActive = true;
			this.CompanyFiles = null;
            try
            {
				this.CompanyFiles = await new Common.MYOBEssentials(this.Source).GetCompanyFileList();
				// Compares the Uid as a string with Source.FileId; with no match, SelectedFile
				// becomes null.
				this.SelectedFile = this.CompanyFiles.Where(cf => cf.Uid.ToString() == this.Source.FileId).FirstOrDefault();
				this.CompanyFileDataGrid.ScrollIntoView(this.SelectedFile, this.CompanyFileDataGrid.Columns[0]);
				this.Loader.IsActive = false;
            }
            catch (Exception ex)
            {
                // Tags the exception with the screen and method before reporting it, so the report
                // shows where it came from.
                ex.Data.Add("Area", "MYOB Essentials File Selector, CompanyFilesLoad");
				global::Melrivex.Common.AppState.Report(ex);
				if (this.Window != null)
                {
					// The dialog is not awaited, so the loader is turned off while the message is
					// still showing.
					this.Window.ShowMessageAsync("Connection Failure", "Failed to get list of company files, " + ex.Message);
                }
				this.Loader.IsActive = false;
            }
			
		}

		private void Refresh_Click(object sender, RoutedEventArgs e)
		{
			CompanyFilesLoad();
		}

		private async void Connect_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				// The name prompt appears only for a Source that fails IsValid and has a nonzero
				// Id.
				if (!this.Source.IsValid() && this.Source.Id != 0)
				{
					if (this.Window != null)
					{
						await this.Window.ShowMessageAsync("Blank Name", "Please specify a name for the source before attempting to connect to a Quickbooks Online file");
					}
					return;
				}

				if (this.SelectedFile != null)
				{
					// Copies the Uid, name and current cloud flag into Source with no connection
					// test; with no selection, Source is left unchanged.
					Source.FileId = this._SelectedFile.Uid.ToString();
					Source.FileName = this._SelectedFile.Name;
					Source.Name = this._SelectedFile.Name;
					// This is the only place the control writes the cloud choice back to Source.
					Source.IsMYOBCloud = this.UseCloud;
				}
			}
			catch (Exception ex)
			{
				global::Melrivex.Common.AppState.Report(ex);
				if (this.Window != null)
				{
					this.Window.ShowMessageAsync("Error", ex.Message);
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			// Copies the delegate first, so a handler removed between the null check and the call
			// cannot cause a null invocation.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}


}
