using System.ComponentModel;

namespace Melrivex.Common
{
    /// <summary>
    /// Error is zero, so an unset line type reads as an error. Blank takes the next value, four
    /// plus one.
    /// </summary>
    public enum LineType
    {
        Error = 0,
        [Description("Account")]
        Line = 1,
        [Description("Header")]
        COA = 2,
        [Description("Total")]
        Total = 3,
        [Description("Note Header")]
        NoteHeader = 4,
        Blank,
        [Description("Header")]
        Header = COA,
        // A line heads the accounts it owns; divisions are set on it (Matching).
        [Description("Account")]
        RegularHeader = Line,
        // The matching rules' header list: rows that carry a COAId and a COA.
        [Description("Header")]
        A = COA,
        Totalizer = Total,
        Heading = NoteHeader,
        Accumulator = COA,
        Statistic = Blank
    }
}
