/*
 * Static wrappers over the application's Settings.Default values. The Stream, FirstTimeRun and
 * server path setters save immediately. When reading fails, InstallToRoaming falls back to false,
 * DALDENOInstallLevel to "User" and FirstTimeRun to false, and only FirstTimeRun reports that
 * failure. Version is the executing assembly's file version.
 */
namespace Melrivex.Common
{
	using Properties;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System;

	public static class Configuration
	{
		public static string VersionStream
		{
			get
			{
				return Settings.Default.Stream;
			}
			set
			{
				Settings.Default.Stream = value;
				Settings.Default.Save();
			}
		}

		public static string Version
		{
			get
			{
				string file = Assembly.GetExecutingAssembly().Location;
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(file);

				return info.FileVersion;
			}
		}


		public static string VersionDetailsPath
		{
			get
			{
				return Settings.Default.VersionPath;
			}
		}

		public static bool InstallToRoaming
		{
			get
			{
				try
				{
					return Settings.Default.InstallToRoaming;
				}
				catch
				{
					return false;
				}
			}
		}

		public static string DALDENOInstallLevel
		{
			get
			{
				try
				{
					return Settings.Default.DALDENOInstallLevel;
				}
				catch
				{
					// "User" matches AppState's case-insensitive "user" branch, so a failed read
					// leads to the per-user add-in check.
					return "User";
				}
			}
		}

		public static bool FirstTimeRun
		{
			get
			{
				try
				{
					return Settings.Default.FirstTimeRun;
				}
				catch (Exception e)
				{
					// Returning false on a read failure means first-run add-in registration is
					// skipped.
					AppState.Report(new Exception("Failed to read user config settings. " + (e.Message == null ? "" : e.Message), e), new[] { "Startup" });
					return false;
				}
			}
			set
			{
				try
				{
					Settings.Default.FirstTimeRun = value;
					Settings.Default.Save();
				}
				catch (Exception e)
				{
					AppState.Report(new Exception("Failed to write to user config settings. " + (e.Message == null ? "" : e.Message), e), new[] { "Startup" });
				}
			}
		}

		public static string MYOBServerPath
		{
			get
			{
				return Settings.Default.MYOBServerPath;
			}
			set
			{
				Settings.Default.MYOBServerPath = value;
				Settings.Default.Save();
			}
		}
	}
}
