/*
 * Gives Addition records the shared repository behaviour and points it at the Additions table
 * through the base constructor.
 */
using System.Data.SQLite;

namespace Melrivex.Common
{
    public sealed class AdditionRepository : Repository<Addition>
    {
        public AdditionRepository()
        : base("Additions")
        {
        }
    }
}
