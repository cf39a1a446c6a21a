/*
 * Turns a WPF collection group of asset report rows into a subtotal string for its group header.
 * The ConverterParameter string names one column, with an Accounting or Taxation prefix that picks
 * which part of each row is read, and the matching values are summed over every item in the group.
 * A row with no Accounting or Taxation part adds zero. The total is returned as whole-number text
 * with group separators. An unknown parameter gives the literal text "Bad Param".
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
    public class AssetReportHeaderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var group = value as CollectionViewGroup;
            var parameterString = parameter as string;

            decimal displayValue = default(decimal);
            // The value must be a CollectionViewGroup, and every item in it must be a
            // DepreciationReportAssetRow, because Cast throws when the sum enumerates an item of
            // another type.
            IEnumerable<DepreciationReportAssetRow> items = group.Items.Cast<DepreciationReportAssetRow>();

            switch (parameterString)
            {
                case "Taxation.ClosingCost":
                    // The null-conditional read plus ?? lets rows with no Taxation part add zero
                    // instead of failing, so rows with ClosingCost 1000, no Taxation and 250 sum
                    // to 1250.
                    displayValue = items.Sum(x => x.Taxation?.ClosingCost ?? decimal.Zero);
                    break;
                case "Taxation.AdditionsAndDisposals":
                    displayValue = items.Sum(x => x.Taxation?.AdditionsAndDisposals ?? decimal.Zero);
                    break;
                case "Accounting.OpeningCarryingAmount":
                    displayValue = items.Sum(x => x.Accounting?.OpeningCarryingAmount ?? decimal.Zero);
                    break;
                case "Accounting.Depreciation":
                    displayValue = items.Sum(x => x.Accounting?.Depreciation ?? decimal.Zero);
                    break;
                case "Accounting.ClosingCarryingAmount":
                    displayValue = items.Sum(x => x.Accounting?.ClosingCarryingAmount ?? decimal.Zero);
                    break;
                case "Accounting.BalancingAdjustment":
                    displayValue = items.Sum(x => x.Accounting?.BalancingAdjustment ?? decimal.Zero);
                    break;
                case "Taxation.OpeningCarryingAmount":
                    displayValue = items.Sum(x => x.Taxation?.OpeningCarryingAmount ?? decimal.Zero);
                    break;
                case "Taxation.Depreciation":
                    displayValue = items.Sum(x => x.Taxation?.Depreciation ?? decimal.Zero);
                    break;
                case "Taxation.ClosingCarryingAmount":
                    displayValue = items.Sum(x => x.Taxation?.ClosingCarryingAmount ?? decimal.Zero);
                    break;
                case "Taxation.BalancingAdjustment":
                    displayValue = items.Sum(x => x.Taxation?.BalancingAdjustment ?? decimal.Zero);
                    break;
                default:
                    // An unrecognised parameter returns this text instead of a number, so a
                    // mistyped binding parameter shows up in the header rather than throwing.
                    return "Bad Param";
            }

            // N0 drops the fraction and adds group separators using the current thread culture,
            // not the culture argument, so 1234567.4 shows as "1,234,567" under an English
            // culture.
            return string.Format("{0:N0}", displayValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, since converting a header back always
            // throws.
            throw new NotImplementedException();
        }
    }
}
