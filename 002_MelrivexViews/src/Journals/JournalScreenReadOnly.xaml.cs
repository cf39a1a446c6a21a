using System.Windows;
using MahApps.Metro.Controls;
using Melrivex.Common;

namespace Melrivex.Views.Journals
{
    /// <summary>
    /// Shows a journal, such as an automatic journal preview, without letting it be changed.
    /// </summary>
    public partial class JournalScreenReadOnly : MetroWindow
    {
        public JournalScreenReadOnly(Journal journal)
        {
            InitializeComponent();
            JournalHost.Content = new JournalControl(journal);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
