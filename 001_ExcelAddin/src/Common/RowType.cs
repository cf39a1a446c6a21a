namespace ExcelAddin.Common
{
    /// <summary>
    /// Identification of the kind of row we are acting
    /// </summary>
    internal enum RowType
    {
        /// <summary>
        /// The header of a section
        /// </summary>
        Header = 0,

        /// <summary>
        /// A section with content lines
        /// </summary>
        Content = 1,

        /// <summary>
        /// A totalising type line
        /// </summary>
        Total = 2,

        /// <summary>
        /// A blank 
        /// </summary>
        Blank = 3
    }
}
