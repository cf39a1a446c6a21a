/*
 * Maps rows of the EntityTypes table, via Dapper's Table attribute, to a record of a type's name
 * and its singular and plural labels.
 */
namespace Melrivex.Common
{
    using Dapper;

    [Table("EntityTypes")]
    public class EntityType : TableBase, ITableBase
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string WorkpaperName { get; set; }

        public string ResponsibleSingular { get; set; }

        public string ResponsiblePlural { get; set; }

        public string OwnerSingular { get; set; }

        public string OwnerPlural { get; set; }

        public string Extension { get; set; }
    }
}
