/*
 * Holds the columns, raw lines and optional divisions that feed a report. Both constructors set
 * ReportColumns and EntityType first, then call the overridable CreateRawData. CreateRawData
 * passes this object to ReportLineRepository, so the columns must already be in place. RawData
 * starts out as the same sequence as RawDataMain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace Melrivex.Common
{
	public class ReportData : IReportSource
	{
		#region Properties
		public EntityType EntityType;

		public int ColumnsCount { get { return ReportColumns.Count(); } }

		public IEnumerable<ReportColumn> ReportColumns { get; set; }

		public IEnumerable<ReportLine> RawDataMain { get; set; }
		public IEnumerable<ReportLine> RawData { get; set; }
		public IEnumerable<ReportLine> ReportLines { get; set; }
		public IEnumerable<Division> Divisions { get; set; }
		/// <summary>
		/// Returns false if Divisions was never set, which happens when the tool was built without trading
		/// accounts.
		/// </summary>
		public bool UseTradingAccounts { get { return Divisions != null && !Divisions.IsEmpty(); } }
		#endregion
		public ReportData(IEnumerable<ReportColumn> reportColumns, EntityType entityType, bool useTradingAccounts, bool keepCon = false)
		{
			EntityType = entityType;

			ReportColumns = reportColumns;

			// When trading accounts are off, Divisions stays null, which makes UseTradingAccounts
			// false. Divisions whose location is None are filtered out.
			if (useTradingAccounts)
			{
				Divisions = new DivisionRepository()
					.ReadAll()
					.Where(d => d.DivisionLocation != DivisionLocation.None);
			}

			CreateRawData(keepCon);
		}

		/// <summary>
		/// Wraps one dataset as a single Data column. This constructor never sets Divisions.
		/// </summary>
		public ReportData(DataSet dataset, ConsolidationMode mode = ConsolidationMode.None, bool keepCon = false)
		{
			EntityType = new EntityTypeRepository().FindById(dataset.Entity.EntityTypeId);

			ReportColumns = new List<ReportColumn>() {
				new ReportColumn {
					DataSet = dataset,
					ConsolidationMode = mode,
					Type = "Data"
				}
			};

			CreateRawData(keepCon);
		}
		protected virtual void CreateRawData(bool keepCon = false)
		{
			RawDataMain = new ReportLineRepository()
								.ReadAll(this, keepCon: keepCon);

			RawData = RawDataMain;
		}

	}
}
