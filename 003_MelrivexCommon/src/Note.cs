/*
 * Maps rows of the COANames table, holding an account name for each COAId and EntityTypeId pair,
 * with a plain repository.
 */
using Dapper;

namespace Melrivex.Common
{
	[Table("COANames")]
	public class COAName : TableBase, ITableBase
	{
		public int Id { get; set; }
		public int COAId { get; set; }
		public int EntityTypeId { get; set; }
		public string AccountName { get; set; }
    }

	public sealed class COANamesRepository : Repository<COAName>
	{
		public COANamesRepository() : base("COANames") { }
	}
}
