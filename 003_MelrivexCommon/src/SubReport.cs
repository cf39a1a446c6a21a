/*
 * Maps a row of the SubReports table: an Id, a SortOrder for its position, a Name and a Type
 * string.
 */
using System;

namespace Melrivex.Common
{
    [Dapper.Table("SubReports")]
    public class SubReport : TableBase, ISortTableBase, ITableBase
    {
        public int Id { get; set; }

        public int SortOrder { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }


    }
}
