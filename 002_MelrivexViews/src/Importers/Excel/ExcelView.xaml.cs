/*
 * Edits an import Source through a WPF user control that acts as its own binding context; choosing
 * an account system writes through to the Source, derives its file name and display name, and
 * raises change notifications.
 */
using Melrivex.Common;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Melrivex.Views.Importers.Excel
{
  public partial class ExcelView : UserControl, INotifyPropertyChanged
  {


    public Source Source { get; set; }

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

        if (!string.IsNullOrEmpty(Source.FileName))
        {
          // Except in multi-entity mode or for the first entity, the name gets a space and the
          // name of the first stored entity appended to the file name.
          if (Central.IsMultiEntityMode() || Central.IsFirstEntity())
          {
            Source.Name = Source.FileName;
          }
          else
          {
            Source.Name = Source.FileName + " " + new EntityRepository().ReadAll().First().Name;
          }

        }

        OnPropertyChanged("Account");
        OnPropertyChanged("AccountSystemChosen");
      }
    }


    public bool AccountSystemChosen
    {
      get
      {
        return AccountSystem != AccountSystem.None;
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    public ExcelView(Source source)
    {
      InitializeComponent();
      Source = source;
      // Source is assigned before DataContext because bound properties such as AccountSystem read
      // through it.
      DataContext = this;
    }


  }
}
