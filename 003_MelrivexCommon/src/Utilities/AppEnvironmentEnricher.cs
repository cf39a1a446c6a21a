/*
 * A Serilog enricher that stamps each log event with an Application and a Version property, taken
 * from the two strings given to its constructor.
 */
using Serilog.Core;
using Serilog.Events;

namespace Melrivex.Common.Utilities
{
    /// <summary>
    /// Adds the application's name and version to every log event.
    /// </summary>
    public class AppEnvironmentEnricher : ILogEventEnricher
    {
        private readonly string _appName;
        private readonly string _version;

        public AppEnvironmentEnricher(string appName, string version)
        {
            _appName = appName;
            _version = version;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            // AddPropertyIfAbsent leaves any property of the same name already on the event in
            // place, so a value set there is kept over these.
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Application", _appName));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Version", _version));
        }
    }
}
