/*
 * Bundles a firm and a user with a product id, a licensed flag and an accompanying message.
 */
namespace Melrivex.Common.DTOs.SmartWorkpapers
{
    public class LicensingPackage
    {
        public Firm Firm { get; set; }
        public User User { get; set; }
        public int ProductExcelId { get; set; }
        public bool IsLicensed { get; set; }
        public string LicensedMessage { get; set; }
    }
}
