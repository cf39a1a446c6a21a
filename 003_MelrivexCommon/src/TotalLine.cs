/*
 * Holds one report total row: its name, one balance per report column, visibility, total kind,
 * account attributes and linked line. The balance array is created lazily, sized from the required
 * report source's column count.
 */
using System;

namespace Melrivex.Common
{
    public class TotalLine
    {
        public string Name;
        private decimal[] _Balances;
        public IReportSource ReportData { get; set; }

        public decimal[] Balances
        {
            get
            {
                // Allocated on first read, so a line that was never given balances reads as zeros,
                // one per column.
                if (_Balances == null)
                {
                    _Balances = new decimal[ReportData.ColumnsCount];
                }
                return _Balances;
            }
            set { _Balances = value; }
        }

        public bool IsVisible { get; set; }
        public TotalType TotalType { get; set; }
        public AccountAttributes AccountAttributes { get; set; }
        public ReportLine LinkedHeader { get; set; }

        public TotalLine(IReportSource reportData)
        {
            if (reportData == null)
            {
                throw new ArgumentException("cannot create a total line with null ReportData object");
            }

            ReportData = reportData;
        }

        public string FormatOverride { get; set; }
        
        public TotalLine ShallowCopy()
        {
            // MemberwiseClone copies field references, so the copy shares the same Balances array
            // and ReportData.
            return (TotalLine)MemberwiseClone();
        }
    }
}
