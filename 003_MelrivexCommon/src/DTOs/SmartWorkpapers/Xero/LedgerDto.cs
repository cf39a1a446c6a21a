/*
 * One balancing-journal line that Xero.PostJournal copies from an Accounts entry, carrying only
 * the signed balance.
 */
namespace Melrivex.Common.DTOs.SmartWorkpapers.Xero
{
    public class LedgerDto
    {
        public string AccountNo { get; set; }
       
        public string AccountName { get; set; }
       
        public string ClassificationId { get; set; }
        
        public decimal Balance { get; set; }
    }
}
