/*
 * Turns exceptions into user-facing text: aggregates unwrap recursively to their inner exception,
 * null-reference errors get a generic apology, and any other exception shows its own message.
 */
using System;
using System.Windows.Forms;

namespace ExcelAddin.Common
{
    public static class Extensions
    {
        public static void Show(this Exception e)
        {
            MessageBox.Show(e.GetBestMessage());
        }

        public static string GetBestMessage(this Exception e)
        {
            if (e is AggregateException && e.InnerException != null)
            {
                return e.InnerException.GetBestMessage();
            }

            if (e is NullReferenceException)
            {
                return "Sorry, an unexpected error occurred";
            }

            return e.Message;
        }
    }
}
