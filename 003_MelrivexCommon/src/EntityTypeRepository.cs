/*
 * Repository access to EntityType records in the EntityTypes table.
 */
namespace Melrivex.Common
{
    public sealed class EntityTypeRepository : Repository<EntityType>
    {
        public EntityTypeRepository() : base("EntityTypes")
        {
        }
    }
}
