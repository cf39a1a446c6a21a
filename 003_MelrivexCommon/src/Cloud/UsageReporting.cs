/*
 * Sends usage events to Keen in a fire-and-forget way. The project settings and client are created
 * on first use and reused afterwards. Report queues each event on the thread pool under its
 * EventName collection. When IsActivity is set, it also queues an Activity event whose
 * ActivityType is the original event name. Errors are swallowed at both levels, so reporting never
 * throws to callers.
 */
using System;
using Keen.Core;
using Keen.Core.DataEnrichment;

namespace Melrivex.Common.Cloud
{
    public static class UsageReporting
    {
        private static ProjectSettingsProvider _prjSettings;

        private static ProjectSettingsProvider prjSettings
        {
            get
            {
                if (_prjSettings == null)
                {
                    _prjSettings = new ProjectSettingsProvider(
                    "YOUR_KEEN_PROJECT_ID", "", "YOUR_KEEN_WRITE_KEY",
                    "");
                }

                return _prjSettings;
            }
        }

        private static KeenClient _keenClient;

        public static KeenClient KeenClient
        {
            get
            {
                if (_keenClient == null)
                {
                    _keenClient = new KeenClient(prjSettings);
                }

                return _keenClient;
            }
        }

        /// <summary>
        /// Reports event and creates Activity if applicable
        /// </summary>
        public static void Report(IReportEvent reportEvent)
        {
            try
            {
#pragma warning disable 4014
                // Not awaited, so Report returns at once. The two sends may complete in either
                // order.
                System.Threading.Tasks.Task.Run(() =>
                {
                    SendEvent(reportEvent.EventName, reportEvent);
                });
#pragma warning restore 4014
                
                if (reportEvent.IsActivity)
                {
                    // For example, a LoginEvent is sent to "Login", plus an Activity sent to
                    // "Activity" with ActivityType "Login". The Activity goes straight to
                    // SendEvent, so it does not produce a further Activity.
                    var activity = new Activity(reportEvent.EventName);
#pragma warning disable 4014
                    System.Threading.Tasks.Task.Run(() =>
                    {
                        SendEvent(activity.EventName, activity);
                    });
#pragma warning restore 4014
                }
            }
            catch
            {
                // ignored
            }
        }
        
        /// <summary>
        /// Any exception from the Keen client is caught and dropped.
        /// </summary>
        private static void SendEvent(string collection, object eventInfo)
        {
            try
            {
                KeenClient.AddEvent(collection, eventInfo, null);
            }
            catch (Exception e)
            {
            }
        }
    }
}
