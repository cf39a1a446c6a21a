/*
 * Builds per-group pool totals for grouped depreciation views. It takes a CollectionViewGroup of
 * DepreciationRecord items, sums the field named by the converter parameter across them, and
 * returns the sum as a whole-number string. The "SummaryText" parameter returns a title instead.
 * Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melrivex.Common;

namespace Melrivex.Views.AssetsView {

    public class PoolingHeaderConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // returns the pool info for the asset group

            var group =  value as CollectionViewGroup;
            var ret = (decimal) 0.0;

            switch (parameter as string) {
                case "PoolOpeningBalance":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolOpeningBalance);
                    break;
                case "PoolAdditions":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolAdditions);
                    break;
                case "PoolDisposals":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolDisposals);
                    break;
                case "PoolDepreciation":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolDepreciation);
                    break;
                case "PoolClosingBalance":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolClosingBalance);
                    break;
                case "PoolWriteOffs":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolWriteOffs);
                    break;

                case "PoolBalanceAssessed":
                    ret = Math.Max(0M, group.Items.Sum(x => (x as DepreciationRecord).PoolWriteOffs));
                    break;

                // A negative write-off total is added on top of depreciation and a positive one is
                // ignored. Depreciation 500 with write-offs -200 gives 500 - (-200) = 700; with
                // write-offs 300 it gives 500 - 0 = 500.
                case "PoolDeductions":
                    ret = group.Items.Sum(x => (x as DepreciationRecord).PoolDepreciation)
                        - Math.Min(0M, group.Items.Sum(x => (x as DepreciationRecord).PoolWriteOffs));
                    break;


                case "SummaryText":
                    return group.Name.ToString() + " Summary";

                default:
                    return "Bad Param";
            }

            // Interpolation formats with the current culture and N0 drops decimals, so 1234.4
            // shows as "1,234" under an English culture.
            return $"{ret:N0}";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
