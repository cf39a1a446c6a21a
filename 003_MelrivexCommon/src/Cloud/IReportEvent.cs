/*
 * Contract for a reported event: a settable name and activity flag, plus a read-only application
 * version.
 */
namespace Melrivex.Common.Cloud
{
    public interface IReportEvent
    {
        string EventName { get; set; }
        string ApplicationVersion { get;  }
        bool IsActivity { get; set; }
    }
}
