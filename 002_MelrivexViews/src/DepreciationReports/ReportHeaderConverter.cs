/*
 * Turns a WPF collection group of summarised report rows into a subtotal string for the group
 * header. The ConverterParameter names the DepreciationReportRow column, which is summed over
 * every item in the group. The result is whole-number text with group separators. An unknown
 * parameter gives "Bad Param".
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
    public class ReportHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var group = value as CollectionViewGroup;
            var parameterString = parameter as string;

            decimal displayValue = default(decimal);
            // Every item in the group must be a DepreciationReportRow, since Cast throws when the
            // sum reaches an item of another type.
            IEnumerable<DepreciationReportRow> items = group.Items.Cast<DepreciationReportRow>();

            switch (parameterString)
            {
                case "ClosingCost":
                    // Unlike the asset row converter, these columns are read directly with no null
                    // fallback, because each row holds the values itself.
                    displayValue = items.Sum(x => x.ClosingCost);
                    break;
                case "OpeningCarryingAmount":
                    displayValue = items.Sum(x => x.OpeningCarryingAmount);
                    break;
                case "CarryingAmountAdjustments":
                    displayValue = items.Sum(x => x.CarryingAmountAdjustments);
                    break;
                case "AdditionsAndDisposals":
                    displayValue = items.Sum(x => x.AdditionsAndDisposals);
                    break;
                case "Depreciation":
                    displayValue = items.Sum(x => x.Depreciation);
                    break;
                case "PrivateDepreciation":
                    displayValue = items.Sum(x => x.PrivateDepreciation);
                    break;
                case "BalancingAdjustment":
                    displayValue = items.Sum(x => x.BalancingAdjustment);
                    break;
                case "ClosingCarryingAmount":
                    displayValue = items.Sum(x => x.ClosingCarryingAmount);
                    break;
                default:
                    // An unrecognised parameter shows this text in the header instead of throwing.
                    return "Bad Param";
            }

            // The fraction is dropped and separators use the current thread culture, so 2500.3
            // shows as "2,500" under an English culture.
            return string.Format("{0:N0}", displayValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since ConvertBack always throws.
            throw new NotImplementedException();
        }
    }
}
