/*
 * Configuration setting whose value is a Serilog log event level.
 */
using ConfigInjector;
using Serilog.Events;

namespace ExcelAddin.Configuration
{
    public class LogLevel : ConfigurationSetting<LogEventLevel>
    {
    }
}
