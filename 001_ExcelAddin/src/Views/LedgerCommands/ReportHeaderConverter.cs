/*
 * WPF converter that totals one column of a grouped ledger view for the group header. The
 * parameter string picks the column: Debit, Credit or Balance. Any other parameter yields "Bad
 * Param", and ConvertBack is not supported.
 */
using Melrivex.Common;
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Linq;


namespace ExcelAddin.Views.LedgerCommands
{

    public class ReportHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var g = value as CollectionViewGroup;
            var type = parameter as string;

            // Debit and Credit sums fall through to the plain two-decimal format at the end of the
            // method.
            var res = 0.0M;
            switch (type)
            {
                case "Debit":
                    res = g.Items.Sum(x => (x as Ledger).Debit);

                    break;
                case "Credit":
                    res = g.Items.Sum(x => (x as Ledger).Credit);
                    break;
                case "Balance":
                    res = g.Items.Sum(x => (x as Ledger).Balance);

                    // A positive balance is shown as debit, and zero or negative as credit with
                    // the sign dropped. For example, -150.5 becomes "150.50 Cr" and 0 becomes
                    // "0.00 Cr".
                    if(res > 0)
                    {
                        return string.Format("{0:N2} Dr", res);

                    }
                    else
                    {
                        return string.Format("{0:N2} Cr", res * -1);

                    }
                default:
                    return "Bad Param";
            }

            return string.Format("{0:N2}", res);

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
