// Stand-in for ConfigInjector (the package is not served here). A setting is a class deriving from
// ConfigurationSetting<T>; its value is read from the appSettings key that carries the class name
// (LogLevel -> <add key="LogLevel" .../>) and converted to T.
using System;
using System.ComponentModel;
using System.Configuration;

namespace ConfigInjector
{
    public abstract class ConfigurationSetting<T>
    {
        public T Value { get; set; }

        public static implicit operator T(ConfigurationSetting<T> setting) => setting.Value;

        public override string ToString() => Convert.ToString(Value);
    }

    public class MissingSettingException : ConfigurationErrorsException
    {
        public MissingSettingException(string key) : base("No appSettings value was found for the setting " + key) { }
    }
}

namespace ConfigInjector.QuickAndDirty
{
    public static class DefaultSettingsReader
    {
        public static T Get<T>() where T : new()
        {
            var key = typeof(T).Name;
            var text = ConfigurationManager.AppSettings[key];
            if (text == null) throw new MissingSettingException(key);
            var setting = new T();
            var valueProperty = typeof(T).GetProperty("Value");
            valueProperty.SetValue(setting, TypeDescriptor.GetConverter(valueProperty.PropertyType).ConvertFromInvariantString(text), null);
            return setting;
        }
    }
}
