/*
 * Turns a WPF collection group of pooling report rows into the text for its group header. The
 * ConverterParameter picks one pool column to sum over the group's items. Two derived figures and
 * a summary label are also available: assessed balance, deductions, and the group name followed by
 * "Summary". Numbers come back as whole-number text, and an unknown parameter gives "Bad Param".
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using Melrivex.Common.Model.Assets.ReportDtos;

#endregion Using Directives

namespace Melrivex.Views.DepreciationReports
{
    public class PoolingHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var group = value as CollectionViewGroup;
            var parameterString = parameter as string;

            decimal displayValue = default(decimal);
            // Every group item must be a DepreciationReportRow, or Cast throws during the sum.
            IEnumerable<DepreciationReportRow> items = group.Items.Cast<DepreciationReportRow>();

            switch (parameterString)
            {
                case "PoolOpeningBalance":
                    displayValue = items.Sum(x => x.PoolOpeningBalance);
                    break;
                case "PoolAdditions":
                    displayValue = items.Sum(x => x.PoolAdditions);
                    break;
                case "PoolDisposals":
                    displayValue = items.Sum(x => x.PoolDisposals);
                    break;
                case "PoolDepreciation":
                    displayValue = items.Sum(x => x.PoolDepreciation);
                    break;
                case "PoolClosingBalance":
                    displayValue = items.Sum(x => x.PoolClosingBalance);
                    break;
                case "PoolWriteOffs":
                    displayValue = items.Sum(x => x.PoolWriteOffs);
                    break;
                case "PoolBalanceAssessed":
                    // Clamping is applied to the group total, not per row, so write-offs of 200
                    // and -300 net to -100 and display 0, while a total of 450 displays 450.
                    displayValue = Math.Max(decimal.Zero, items.Sum(x => x.PoolWriteOffs));
                    break;
                case "PoolDeductions":
                    // Subtracting the clamped negative write-off total adds it as a positive
                    // deduction: depreciation 1000 with write-offs -300 gives 1000 - (-300) =
                    // 1300, while write-offs of 450 give 1000 - 0 = 1000.
                    displayValue = items.Sum(x => x.PoolDepreciation) - Math.Min(decimal.Zero, items.Sum(x => x.PoolWriteOffs));
                    break;
                case "SummaryText":
                    // The label uses the group's key text, so a group keyed "Pool A" shows "Pool A
                    // Summary", and no number is summed.
                    return string.Format(@"{0} Summary", group.Name.ToString());
                default:
                    return "Bad Param";
            }

            // Whole units with group separators in the current thread culture, so 9876.4 shows as
            // "9,876" under an English culture.
            return string.Format("{0:N0}", displayValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since ConvertBack always throws.
            throw new NotImplementedException();
        }
    }
}
