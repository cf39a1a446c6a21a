/*
 * Chooses the worksheet format name used to write a policy paragraph.
 */
namespace ExcelAddin.Common
{
    using Melrivex.Common;

    internal static class ReportExtensions
    {
        internal static string GetFormatString(this PolicyParagraph paragraph, bool first)
        {
            if (string.IsNullOrEmpty(paragraph.Content))
            {
                return "Blank";
            }

            // A paragraph whose content equals its title is a header. Only the first one becomes
            // NoteHeader.
            if (paragraph.PolicyTitle == paragraph.Content)
            {
                return first ? "NoteHeader" : "PolicyHeader";
            }

            return "NoteText";
        }
    }
}
