/*
 * Report input held as two sequences of ReportLine, RawDataMain and RawData, plus a read-only
 * column count.
 */
using System.Collections.Generic;

namespace Melrivex.Common
{
    public interface IReportSource
    {
        IEnumerable<ReportLine> RawDataMain { get; set; }
        IEnumerable<ReportLine> RawData { get; set; }        
        int ColumnsCount { get; }
    }
}
