/*
 * Status callback; invoking it with no argument passes "Ready" as the status.
 */
namespace Melrivex.Common
{
    public delegate void UpdateStatusDelegate(string status = "Ready");
}
