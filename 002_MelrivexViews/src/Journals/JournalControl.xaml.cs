using System.Windows.Controls;
using Melrivex.Common;

namespace Melrivex.Views.Journals
{
    /// <summary>
    /// Shows one journal and its lines, read only.
    /// </summary>
    public partial class JournalControl : UserControl
    {
        public JournalControl(Journal journal)
        {
            InitializeComponent();
            // A journal read from the file has no lines in memory until they are attached.
            if (journal.OwnedLedgers == null)
                journal.AttachOwnedLedgers();
            DataContext = journal;
        }
    }
}
