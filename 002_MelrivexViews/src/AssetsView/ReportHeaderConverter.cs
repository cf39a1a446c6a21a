/*
 * Supplies per-group column totals for grouped depreciation report rows. It sums the
 * DepreciationRecord property named by the converter parameter over the items of a
 * CollectionViewGroup. The raw decimal is returned, so any formatting is left to the binding.
 * Conversion is one-way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Melrivex.Common;

namespace Melrivex.Views.AssetsView {

    public class ReportHeaderConverter : IValueConverter {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Every item must be a DepreciationRecord; any other item makes the as-cast yield null
            // and the property access throw.
            var group =  value as CollectionViewGroup;

            // An empty group sums to 0. An unrecognised parameter returns the string "Bad Param",
            // so the binding receives text instead of a number.
            switch (parameter as string) {
                case "ClosingCost":
                    return group.Items.Sum(x => (x as DepreciationRecord).ClosingCost);
                case "OpeningCarryingAmount":
                    return group.Items.Sum(x => (x as DepreciationRecord).OpeningCarryingAmount);
                case "CarryingAmountAdjustments":
                    return group.Items.Sum(x => (x as DepreciationRecord).CarryingAmountAdjustments);
                case "AdditionsAndDisposals":
                    return group.Items.Sum(x => (x as DepreciationRecord).AdditionsAndDisposals);
                case "Depreciation":
                    return group.Items.Sum(x => (x as DepreciationRecord).Depreciation);
                case "PrivateDepreciation":
                    return group.Items.Sum(x => (x as DepreciationRecord).PrivateDepreciation);
                case "BalancingAdjustment":
                    return group.Items.Sum(x => (x as DepreciationRecord).BalancingAdjustment);
                case "ClosingCarryingAmount":
                    return group.Items.Sum(x => (x as DepreciationRecord).ClosingCarryingAmount);

                default:
                    return "Bad Param";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
