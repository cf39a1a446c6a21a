/*
 * Base for the usage events sent by UsageReporting. Version, user, firm, OS and machine name are
 * computed each time they are read, not at construction, so they reflect the Licensing.Service
 * state at that moment. IsActivity starts true, which makes Report also send an Activity event.
 */
using System.Reflection;

namespace Melrivex.Common.Cloud
{
    public class ReportEventBase : IReportEvent
    {
        public string EventName { get; set; }
        public string ApplicationVersion => System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        
        public string Firm => Licensing.Service.Firm;
        public string UserName => Licensing.Service.UserDisplay;
        public string UserEmail => Licensing.Service.Email;
        public System.OperatingSystem OperatingSystem => System.Environment.OSVersion;
        public string OperatingPlatform => OperatingSystem.Platform.ToString();
        public string ComputerName => System.Environment.MachineName;
        
        public bool IsActivity { get; set; }

        public ReportEventBase(string eventName)
        {
            EventName = eventName;
            IsActivity = true;
        }
    }
}
