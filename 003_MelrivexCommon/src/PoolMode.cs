/*
 * Lists pool modes with values 0, 1 and 2; None is the default.
 */
namespace Melrivex.Common
{
    public enum PoolMode
    {
        None = 0x0,
        Classic = 0x1,
        Pattern = 0x2,
    }
}
