/*
 * Lists total kinds. MajorTotal is 0 and so the default, while None is 2.
 */
namespace Melrivex.Common
{
    public enum TotalType
    {
        MajorTotal = 0,
        SubTotal = 1,
        None = 2,
        BottomDiv = 3,
    }
}
