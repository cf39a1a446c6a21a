/*
 * Reads and writes named values in the Settings table. A name must already exist: unknown names
 * throw ArgumentException instead of creating a row.
 */
using Melrivex.Common;
using System;
using System.Data.SQLite;
using System.Linq;
using Dapper;

namespace Melrivex.Common
{
    [Table("Settings")]
    public class Setting : TableBase, ITableBase
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public sealed class SettingsRepository: Repository<Setting>
    {
        public SettingsRepository() : base("Settings") { }

        public string GetSetting(string name)
        {
            // If several rows share a name, the first one Find returns is used.
            var setting = this.Find(new { Name = name }).FirstOrDefault();
            if(setting == null) { throw new ArgumentException("Not a valid setting name"); }
            return setting.Value;
        }

        public void SetSetting(string name, string value)
        {
            var setting = this.Find(new { Name = name }).FirstOrDefault();
            if (setting == null) { throw new ArgumentException("Not a valid setting name"); }
            // Only the found row's Value changes before Update writes it back.
            setting.Value = value;
            Update(setting);
        }

    }

}
