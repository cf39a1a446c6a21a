/*
 * Keeps one setting, the last file path, as JSON in a file and exposes it as a property that goes
 * back to the file on every access. Each get reads and parses the whole file, and each set reads
 * it, changes the one field and writes it all back, so a set only succeeds when the file already
 * exists and parses. Failures are passed to Central.ReportError instead of being thrown, and a
 * failed get returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace Melrivex.Common.CommonConfig
{
    internal class CommonConfig
    {
        public string LastFilePath { get; set; }
    }


    public class CommonConfigRepo
    {
        private string ConfigPath { get; set; }

        public string LastFilePath
        {
            get
            {
                try
                {
                    return ReadConfig().LastFilePath;
                }
                catch (Exception ex)
                {
                    Central.ReportError(new Exception($"Unable to read config file. {ex.Message}", ex));
                    return string.Empty;
                }
            }

            // Read-modify-write: if ReadConfig throws (missing file, bad JSON) the new value is
            // never written, and the caller sees no exception.
            set
            {
                try
                {
                    CommonConfig currentConfig = ReadConfig();
                    currentConfig.LastFilePath = value;
                    WriteConfig(currentConfig);
                }
                catch (Exception ex)
                {
                    Central.ReportError(new Exception($"Unable to read/write to config file. {ex.Message}", ex));
                }
            }
        }

        public CommonConfigRepo(string path)
        {
            ConfigPath = path;
        }

        public CommonConfigRepo(bool useDefault)
        {
            // The path is built one level above the executing assembly's folder, e.g. an assembly
            // in C:\App\bin gives C:\App, then C:\App\CommonConfig.json.
            List<string> pathDirs = new List<string>(Directory.GetParent(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)).FullName.Split('\\'));

            pathDirs.Add("CommonConfig.json");

            ConfigPath = String.Join("\\", pathDirs);
        }

        private CommonConfig ReadConfig()
        {
            using (StreamReader streamReader = new StreamReader(ConfigPath))
            {
                string json = streamReader.ReadToEnd();

                try
                {
                    var commonConfig = JsonConvert.DeserializeObject<CommonConfig>(json);

                    // Newtonsoft returns null rather than throwing for empty text, so an empty
                    // file is turned into an exception here.
                    if (commonConfig == null)
                    {
                        throw new Exception($"Unable to read config file, returned null.");
                    }

                    return commonConfig;
                }
                catch (Exception ex)
                {
                    // Wraps both parse errors and the null case, so the message the property
                    // reports nests two levels of text.
                    throw new Exception($"Failed to read config file. {ex.Message}", ex);
                }
            }
        }

        private void WriteConfig(CommonConfig config)
        {
            string json = JsonConvert.SerializeObject(config);

            // This StreamWriter constructor overwrites the file and creates it if absent.
            using (StreamWriter streamWriter = new StreamWriter(ConfigPath))
            {
                streamWriter.Write(json);
            }

        }

        /// <summary>
        /// Replaces the whole file with a config holding a fixed path, creating the file if needed,
        /// after which the property's set path can succeed.
        /// </summary>
        public void CreateTestConfig()
        {
            CommonConfig commonConfig = new CommonConfig()
            {
                LastFilePath = "testPath1"

            };

            WriteConfig(commonConfig);

        }

    }
}
