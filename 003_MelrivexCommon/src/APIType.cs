namespace Melrivex.Common
{
    /// <summary>
    /// APIs supported
    /// </summary>
    public enum APIType
    {
        /// <summary>
        /// default
        /// </summary>
        None = 0x00,

        /// <summary>
        /// MYOB Accountright Live
        /// </summary>
        MYOBAccountRightLive = 0x01,

        /// <summary>
        /// Myob Essentials
        /// </summary>
        MYOBEssentials = 0x02,

        /// <summary>
        /// Xero
        /// </summary>
        Xero = 0x03,

        /// <summary>
        /// QuickbooksOnline
        /// </summary>
        QuickbooksOnline = 0x04,

        /// <summary>
        /// Class
        /// </summary>
        Class = 0x05,

        /// <summary>
        /// File sources (Excel), which have no API (same as None)
        /// </summary>
        File = None,
    }
}
