/*
 * Looks up a setting by key in appSettings; missing keys yield null.
 */
using System.Configuration;

namespace Melrivex.Common.Config
{
    public static class Config
    {
        public static string GetValue(string setting)
        {
            return ConfigurationManager.AppSettings[setting];
        }
    }
}
