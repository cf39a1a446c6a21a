namespace Melrivex.Common
{
    /// <summary>
    /// Taxation is zero, so an unset value reads as Taxation.
    /// </summary>
    public enum DepreciationType : int
    {
        Taxation = 0,
        Accounting = 1,
        // Decline in value is the tax term (no residual value), so it names the Taxation type.
        DeclineInValue = Taxation,
        Private = Taxation,
    }
}
