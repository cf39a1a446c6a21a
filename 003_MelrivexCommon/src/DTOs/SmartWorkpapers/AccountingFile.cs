/*
 * Describes one accounting file returned by the QuickBooks and Xero file listings: its id, name,
 * URI and entity type.
 */
namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class AccountingFile
    {
        public string FileId { get; set; }
        public string FileName { get; set; }
        public string Uri { get; set; }
        public EntityType EntityType { get; set; }
    }
}
