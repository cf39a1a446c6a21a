namespace ExcelAddin.Common
{
    /// <summary>
    /// Where is this line positioned in the worksheet object
    /// </summary>
    public enum Pos
    {
        /// <summary>
        /// Values run from 0 to 5 in this order, so code that uses them as indexes relies on these
        /// numbers.
        /// </summary>
        Left = 0,
        Right = 1,
        Top = 2,
        Bottom = 3,
        HMiddle = 4,
        VMiddle = 5
    }
}
