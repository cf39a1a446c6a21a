/*
 * Gives the common ITableBase and ISortTableBase names in this namespace by deriving from them,
 * adding no members.
 */
namespace Melrivex.Common.Interfaces
{
    public interface ITableBase : Common.ITableBase
    {
    }

    public interface ISortTableBase : Common.ISortTableBase, ITableBase
    {
    }
}
