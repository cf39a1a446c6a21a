/*
 * Shows add-in windows over Excel and runs work behind a loading window. OpenWindow places a modal
 * window relative to Excel's position and blocks until it closes. RunLoader shows a Loader on its
 * own STA thread with its own dispatcher, waits until that window exists, then runs the given
 * method on the calling thread. The static loader and dispatcher fields are set by the loader
 * thread and then used from the calling thread. On success the loader is closed; on failure
 * HandleException shows the error inside the loader and then closes it.
 */
using System;
using System.Data;
using System.Threading;

using System.Windows;
using System.Windows.Threading;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using static System.Windows.MessageBox;

namespace ExcelAddin.Common
{
    public static class UIHelpers
    {
        private static Dispatcher _currentDispatcher;
        private static Views.Loader _loader;
        public delegate void BackgroundMethod();
        public static bool? OpenWindow(MetroWindow window)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            // Excel reports Left and Top in points. Dividing by 72 and multiplying by 96 gives WPF
            // units, so Left 300 becomes 400, and with the 200 offset the window sits at 600.
            window.Left = Convert.ToDouble(AddinModule.CurrentInstance.ExcelApp.Left) / 72 * 96 + 200;
            window.Top = Convert.ToDouble(AddinModule.CurrentInstance.ExcelApp.Top) / 72 * 96 + 150;
            window.Topmost = true;
            return window.ShowDialog();
        }

        public async static void RunLoader(BackgroundMethod method)
        {             
            var error = false;
            var ready = new ManualResetEventSlim(false);
            Thread thread = new Thread(new ThreadStart(() =>
            {
                // Create our context, and install it:
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherSynchronizationContext(
                        Dispatcher.CurrentDispatcher));
                // Read in finally. The calling thread waits until this is set and the loader
                // window has been created before it runs method.
                _currentDispatcher = Dispatcher.CurrentDispatcher;
                _loader = null;
                try
                {
                    _loader = new Views.Loader();
                    // Closing the loader shuts down this thread's dispatcher, which lets the
                    // thread finish.
                    _loader.Closed += (s, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                    _loader.WindowStartupLocation = WindowStartupLocation.Manual;
                    _loader.Left = Convert.ToDouble(AddinModule.CurrentInstance.ExcelApp.Left) / 72 * 96 + 450;
                    _loader.Top = Convert.ToDouble(AddinModule.CurrentInstance.ExcelApp.Top) / 72 * 96 + 350;
                    // ready is set before ShowDialog because ShowDialog blocks this thread until
                    // the loader closes. The catch also sets it, so the calling thread is released
                    // even when the window cannot be created.
                    ready.Set();
                    _loader.ShowDialog();
                }
                catch { ready.Set(); }
                Dispatcher.Run();
            }));
            // WPF windows need an STA thread, and IsBackground keeps this thread from holding the
            // process open.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            ready.Wait();
            try
            {
                method();
            }
            catch (DataException e)
            {
                error = true;
                HandleException(e, false, "Connection Error", "Unable to connect to database, please check Connection Settings");
            }
            catch (Exception e)
            {
                error = true;
                HandleException(e);
            }
            finally
            {
                // Closing has to run on the loader's thread, so it goes through that thread's
                // dispatcher. After an error the loader stays open here, because HandleException
                // closes it once the message is dismissed.
                _currentDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    if (!error)
                    {
                        _loader?.Close();
                    }

                }));
            }
        }

        /// <summary>
        /// The first descendant of type T in the visual tree, searched depth first; null if none.
        /// </summary>
        public static T GetFirstChildByType<T>(this DependencyObject parent) where T : DependencyObject
        {
            for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                // The child itself is tested before its subtree, so a match deep inside an earlier
                // child wins over a direct later child.
                var found = child as T ?? child.GetFirstChildByType<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private  static void HandleException(Exception e, bool report = true, string title = null, string message = null)
        {
            try
            {
                if (e == null) { return; }
                if (report)
                {
                    Utils.ReportError(e);
                }

                // The loader belongs to the other thread, so resizing it, stopping the animation
                // and showing the message all run through its dispatcher. The loader closes after
                // the message is dismissed.
                _currentDispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _currentDispatcher.Invoke(DispatcherPriority.Normal, new Func<System.Threading.Tasks.Task>(async () =>
                   {
                       _loader.Width = 500;
                       _loader.Height = 300;
                       _loader.LoadingAnimation.IsActive = false;
                       await _loader.ShowMessageAsync(title ?? "Error", message ?? e.GetBestMessage());
                       _loader.Close();
                   }));
                }));
            }
            catch
            {
                // If the loader cannot be reached, for example when _currentDispatcher is null,
                // the exception falls back to e.Show().
                e.Show();
            }
            
        }
    }




}
