/*
 * Holds one division's profit and loss data as a report source of its own, taking its column count
 * from the parent report.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
	public class TradingAccount : IReportSource
	{
		public ReportData ReportData { get; private set; }

		public int ColumnsCount
		{
			get { return ReportData.ColumnsCount; }
		}

		public Division Division { get; private set; }

		/// <summary>
		/// Appends " Account" unless the name already ends with Account, so Retail becomes Retail
		/// Account. Returns null when there is no division name.
		/// </summary>
		public string SheetName
		{
			get
			{
				if (Division != null && Division.Name != null)
				{
					if (Division.Name.EndsWith("Account"))
					{
						return Division.Name;
					}
					else
					{
						return Division.Name + " Account";
					}
				}
				return null;
			}
		}

		public IEnumerable<ReportLine> RawDataMain { get; set; }
		public IEnumerable<ReportLine> RawData { get; set; }
		public IEnumerable<ReportLine> ReportLines { get; set; }
		public IEnumerable<ReportLine> ProfitAndLoss { get; set; }

		public bool IsVisible
		{
			// Needs at least two report lines; no lines, or only one, counts as hidden.
			get { return ReportLines != null && ReportLines.Count() > 1; }
		}

		public TradingAccount(ReportData report, Division division)
		{
			// Both arguments are required, and a null for either throws ArgumentException.
			if (report == null)
			{
				throw new ArgumentException("Can't create TradingAccount with null ReportData object");
			}
			if (division == null)
			{
				throw new ArgumentException("Can't create TradingAccount with null Division object");
			}
			ReportData = report;
			Division = division;
		}
	}
}
