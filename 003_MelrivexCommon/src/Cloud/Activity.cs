/*
 * Usage event recorded under the name "Activity", carrying the name of the event that caused it.
 */
namespace Melrivex.Common.Cloud
{
    public class Activity : ReportEventBase
    {
        public string ActivityType { get; set; }
        public Activity(string activityType) : base("Activity")
        {
            ActivityType = activityType;
        }
    }
}
