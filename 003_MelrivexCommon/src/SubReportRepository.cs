/*
 * Binds the SubReport sort repository to the SubReports table name.
 */
namespace Melrivex.Common
{
	#region Tables
	public sealed class SubReportRepository : SortRepository<SubReport>
	{
		public SubReportRepository()
			: base("SubReports")
		{
		}
	}
	#endregion
}
