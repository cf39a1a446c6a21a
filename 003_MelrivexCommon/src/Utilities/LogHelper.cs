/*
 * Builds Serilog's global logger with one shared level switch and two sinks: a Seq server whose
 * address and API key come from configuration, the key stored encrypted and decrypted here, and a
 * local log.txt. Both sinks accept every level, so the switch alone decides what is written, and
 * SetLoggingLevel can change it at run time without rebuilding the logger. Configure has to run
 * before logging is used, since until then Log.Logger is not this logger.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using static Melrivex.Common.Cloud.Licensing;
using Melrivex.Common.Config;
using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Melrivex.Common.Utilities
{
    public static class MelrivexLog
    {
        private const string EncryptionKey = "<ENCRYPTION_KEY>";
        private const string Iv = "<IV>";

        private static readonly LoggingLevelSwitch LevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);

        public static void Configure(string applicationName, LogEventLevel level = LogEventLevel.Information)
        {
            var logApiKey = Config.Config.GetValue("SeqApiKey");
            // A blank or whitespace setting leaves the API key null, so Seq is written to without
            // one.
            var decryptedKey = string.IsNullOrWhiteSpace(logApiKey)
                ? null
                : AesEncryptionHelper.Decrypt(logApiKey, EncryptionKey, Iv);

            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.ControlledBy(LevelSwitch)
                .Enrich.With(new UserEnricher())
                .Enrich.With(new AppEnvironmentEnricher(applicationName,
                    FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion))
                .WriteTo.Seq(Config.Config.GetValue("SeqUri"),
                    restrictedToMinimumLevel: LogEventLevel.Verbose,
                    apiKey: decryptedKey)
                .WriteTo.File("log.txt", LogEventLevel.Verbose, "{Timestamp:HH:mm} [{Level}] ({User}) {Message}{NewLine}{Exception}",
                    fileSizeLimitBytes: 10000000)
                .CreateLogger();

            // The switch is set before the next message, so with Warning both this method's and
            // SetLoggingLevel's Information messages are filtered out.
            SetLoggingLevel(level);

            Log.Information("The global logger has been initialised");
        }

        public static void SetLoggingLevel(LogEventLevel level)
        {
            LevelSwitch.MinimumLevel = level;
            Log.Information("Set logging level to {LoggingLevel}", level);
        }
    }

    /// <summary>
    /// Adds Firm and User as structured objects holding only an Id, and only while logged in; the
    /// {User} token in the file template renders empty otherwise, and AddPropertyIfAbsent keeps any
    /// value already set on the event.
    /// </summary>
    public class UserEnricher : ILogEventEnricher
    {
        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            if (Service.IsLoggedIn)
            {
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("Firm", new { Id = Service.FirmId }, true));
                logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("User", new { Id = Service.UserId }, true));
            }
        }
    }
}
