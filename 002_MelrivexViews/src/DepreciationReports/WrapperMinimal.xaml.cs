/*
 * Hosts a depreciation report screen. The constructor builds a WrapperViewModel from the given
 * report and binds it as DataContext. Dispose releases the handle and the view model once, guarded
 * by the disposed flag.
 */
using Melrivex.Common;
using System;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Melrivex.Views.DepreciationReports
{
    /// <summary>
    /// Interaction logic for WrapperMinimal.xaml
    /// </summary>
    public partial class WrapperMinimal : UserControl, IDisposable
    {
        WrapperViewModel ViewModel { get; set; }

        // Flag: Has Dispose already been called?
        bool disposed = false;

        // Instantiate a SafeHandle instance.
        private SafeHandle handle = new SafeFileHandle(IntPtr.Zero, true);

        public WrapperMinimal(DepreciationReport report)
        {
            InitializeComponent();
            ViewModel = new WrapperViewModel(report);
            // Setting DataContext makes every binding in the markup resolve against the view
            // model's properties and commands.
            DataContext = ViewModel;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the view model is disposed at most once.
            if (disposed)
                return;

            if (disposing)
            {
                handle.Dispose();

                if (ViewModel != null)
                    ViewModel.Dispose();
            }

            disposed = true;
        }
    }
}
