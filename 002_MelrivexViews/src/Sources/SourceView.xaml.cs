/*
 * Modal window for one Source. It builds a SourceViewModel with itself as Window, binds it, and
 * hooks OnWindowClosing so every close calls Source.CancelEdit.
 */
using MahApps.Metro.Controls;
using System.Windows.Controls;

namespace Melrivex.Views.Sources
{
    public partial class SourceView : MetroWindow
    {
        private SourceViewModel viewModel;

        public SourceView(Common.Source source)
        {
            this.InitializeComponent();

            viewModel = new SourceViewModel(source, this);
            DataContext = viewModel;

            this.Closing += viewModel.OnWindowClosing;
        }
    }
}
