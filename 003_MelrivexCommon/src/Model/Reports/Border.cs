/*
 * Lists border choices for reports; Box is another name for All.
 */
namespace Melrivex.Common.Model.Reports
{
    public enum Border
    {
        None,       
        All,  
        Top,
        Bottom,
        Left,
        Right,
        Box = All
    }
}
