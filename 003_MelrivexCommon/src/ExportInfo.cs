using System.Collections.Generic;
using System.Linq;

namespace Melrivex.Common
{
    /// <summary>
    /// A table for the Excel add-in to paste: header rows, content, and one number format and
    /// width per column. With FirstColumnContainsRowFormatting column 0 names each row's style.
    /// </summary>
    public class ExportInfo
    {
        public string[,] Headers { get; set; }
        public object[,] Content { get; set; }
        public List<string> ColumnNumberFormats { get; set; }
        public List<double> ColumnWidths { get; set; }
        public bool FirstColumnContainsRowFormatting { get; set; }
        public bool Portrait { get; set; }

        public int HeadersCount { get { return Headers?.GetLength(0) ?? 0; } }

        /// <summary>
        /// Headers, formats and any widths must have as many columns as Content.
        /// </summary>
        public bool IsValid()
        {
            if (Content == null) return false;
            var columns = Content.GetLength(1);
            return (Headers == null || Headers.GetLength(1) == columns)
                && (ColumnNumberFormats == null || ColumnNumberFormats.Count == columns)
                && (ColumnWidths == null || !ColumnWidths.Any() || ColumnWidths.Count == columns);
        }
    }

    /// <summary>Excel number formats for ExportInfo columns.</summary>
    public static class ExportConstants
    {
        public const string String = "@";
        public const string NumberFormat0 = "#,##0;[red] (#,##0); \"-\"";
        public const string NumberFormat2 = "#,##0.00;[red] (#,##0.00); \"-\"";
        public const string Percent = "0.00%";
        public const string ShortDateFormat = "dd/mm/yyyy";
    }
}
