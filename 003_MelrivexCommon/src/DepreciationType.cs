namespace Melrivex.Common
{
    /// <summary>
    /// Taxation is zero, so an unset value reads as Taxation.
    /// </summary>
    public enum DepreciationType : int
    {
        Taxation = 0,
        Accounting = 1,
    }
}
