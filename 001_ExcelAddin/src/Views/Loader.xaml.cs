/*
 * Window whose code-behind only loads its XAML layout, with no state or logic of its own.
 */
using System.Windows;
using System.Windows.Threading;
using Melrivex.Common;
using MahApps.Metro;
using MahApps.Metro.Controls.Dialogs;
using MahApps.Metro.Controls;
using ExcelAddin.Common;

namespace ExcelAddin.Views
{
	public partial class Loader : MahApps.Metro.Controls.MetroWindow
	{
		public Loader()
		{
			this.InitializeComponent();
		}
	}
}
