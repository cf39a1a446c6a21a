/*
 * Builds workpaper lines. The base constructor always loads raw data with keepCon true and without
 * trading accounts. ReadAllFlat then flattens those lines and keeps only the visible ones.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
	public class WorkpaperData : ReportData
	{
		public WorkpaperData(IEnumerable<ReportColumn> reportColumns, EntityType entityType, bool showSubtotals = true, bool keepCon = false)
			: base(reportColumns, entityType, false, keepCon: true)
		{
			ReportLines = new ReportLineRepository()
										.ReadAllFlat(RawDataMain, this, showSubtotals, keepCon)
										.Where(r => r.IsVisible);
		}
	}
}
