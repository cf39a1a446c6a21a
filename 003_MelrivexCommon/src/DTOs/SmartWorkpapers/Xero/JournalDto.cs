/*
 * Header for the balancing journal that Xero.PostJournal fills from the export's display id and
 * the dataset's name and date range.
 */
using System;

namespace Melrivex.Common.DTOs.SmartWorkpapers.Xero
{
    public class JournalDto
    {
        public string DisplayId { get; set; }
        public string DataSetName { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }
}
