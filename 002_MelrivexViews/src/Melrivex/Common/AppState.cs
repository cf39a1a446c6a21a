/*
 * Static application state and startup sequence. Startup configures logging from the "LogLevel"
 * config value and routes Central.UpdateStatus here. Unless Debug is set, it then checks for an
 * update and makes sure the DALDENO Excel add-in is present: at user level it offers to install
 * it, and at administrator level it registers the add-ins on first run and then checks the
 * registry. RegisterAddins runs the registrator executable for two add-ins through ProcessStart.
 * Login then AfterLoginProcesses sign in, sync policies and load report settings. UpdateStatus
 * writes to MainWindow.Status, so MainWindow must be set before any of these run.
 */
namespace Melrivex.Common
{
	using Newtonsoft.Json;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Security.Cryptography;
	using Cloud;
	using Cloud.Repositories;
	using Common.DTOs.SmartWorkpapers.Melrivex;
	using MahApps.Metro.Controls;
	using MahApps.Metro.Controls.Dialogs;
	using Serilog.Events;
	using System.Threading.Tasks;
	using Utilities;
	using Microsoft.Win32;
	using System.Diagnostics;
	using Common.Config;

	public static class AppState
	{
		/// <summary>
		/// When true, Startup skips the update and add-in checks and goes straight to "Ready".
		/// </summary>
		public static bool Debug = false;

		public static MainWindow MainWindow { get; set; }

		public static IEnumerable<Common.DTOs.SmartWorkpapers.Melrivex.ReportTemplate> CloudReportTemplates { get; set; }

		public static Guid? DefaultCloudReportTemplateId { get; set; }

		/// <summary>
		/// async void, so callers cannot await it or observe its exceptions. The update and add-in
		/// steps each catch and report their own failures.
		/// </summary>
		public static async void Startup()
		{
			var logLevelString = Config.Config.GetValue("LogLevel");
			LogEventLevel logLevel;
			// Enum.TryParse here is case-sensitive, so "Debug" parses but "debug" falls to the
			// default configuration.
			if (Enum.TryParse(logLevelString, out logLevel)) {
				MelrivexLog.Configure("Melrivex Desktop", logLevel);
			} else {
				// Information Default
				MelrivexLog.Configure("Melrivex Desktop");
			}

			// update callback for the main window status bar - it's kind of hacky but removes a circular dependency that
			// was getting too messy (UI references in multiple different libraries)
			Central.UpdateStatus = AppState.UpdateStatus;

			// lets check for updates
			if (Debug == false)
			{
				try
				{
					AppState.UpdateStatus("Checking for updates...");

					UpdaterTrack track = await UpdaterClient.GetTrack(Configuration.VersionDetailsPath, Configuration.VersionStream);
					// A null or false result is treated as no update required.
					bool? update = UpdaterClient.UpdateRequired(Configuration.Version, track);
					if (update.HasValue && update.Value)
					{
						// update required
						AppState.MainWindow.UpdateAvailable = true;
					}
				}
				catch (Exception e)
				{
					// failed to auto-update, modal error
					DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "Failed to manage auto update, please confirm you have a working internet connection. If the problem continues please contact support.");
					// The error dialog is not awaited, so startup continues to the add-in check
					// while it shows.
					AppState.Report(e);
				}

				try
				{
					AppState.UpdateStatus("Checking that the HowNow Smart Workpapers Excel Addin is installed...");

					// check DALDENO is installed, or install it

					// some installs are USER only, check HKCU first
					RegistryKey daldenoKey = null;

					// ToLower makes the level case-insensitive. Only "user" and "administrator"
					// are handled; any other value skips both add-in checks.
					if (Configuration.DALDENOInstallLevel.ToLower() == "user")
					{
						daldenoKey = Registry.CurrentUser;
						// Opened read-only. A null key means the add-in is not registered for the
						// current user.
						daldenoKey = daldenoKey.OpenSubKey(@"Software\Microsoft\Office\Excel\Addins\Workpapers.Next.AddinModule", false);

						if (daldenoKey == null)
						{
							// not found, install now
							var settings = new MetroDialogSettings
							{
								AffirmativeButtonText = "Install Now",
								NegativeButtonText = "Ask Me Later",
							};

							var result = await DialogManager.ShowMessageAsync(AppState.MainWindow,
								"Installation Requirement",
								"Melrivex requires you to install the HowNow Smart Workpapers Excel Addin before workpapers will work. Would you like us to install this silently in the background now?",
								MessageDialogStyle.AffirmativeAndNegative,
									settings);

							// Only the affirmative button installs. Choosing "Ask Me Later" leaves
							// the key missing, so the prompt appears again on the next startup.
							if (result == MessageDialogResult.Affirmative)
							{
								try
								{
									if (Configuration.InstallToRoaming)
									{
										await UpdaterClient.UpdateDALDENO("/Roaming=true");
									}
									else
									{
										await UpdaterClient.UpdateDALDENO("");
									}

									Serilog.Log.Information("Installed DALDENO to " + (Configuration.InstallToRoaming ? "roaming" : "local") +  " user profile");
								}
								catch (Exception e)
								{
									// failed to auto-update, modal error
									Serilog.Log.Error("Failed to install DALDENO to " + (Configuration.InstallToRoaming ? "roaming" : "local") + " user profile. " + e.Message);
									DialogManager.ShowMessageAsync(AppState.MainWindow, "Error", "There was a failure installing HowNow Smart Workpapers, please confirm you have a working internet connection. If the problem continues please contact support.");
									AppState.Report(e);
								}
							}
						}
					}

					if (Configuration.DALDENOInstallLevel.ToLower() == "administrator")
					{
						// May have never installed before and require HKLM run first as admin
						if (Configuration.FirstTimeRun)
						{
							// FirstTimeRun is cleared only after a successful registration, so a
							// failed attempt is retried on the next start.
							AppState.UpdateStatus("Registering HowNow Smart Workpapers Formulas");
							var reg = RegisterAddins();
							if (reg)
							{
								Serilog.Log.Information("Registered DALDENO Formulas");
								Configuration.FirstTimeRun = false;
								await Task.Delay(1500);
							}
						}

						// Checked after the possible registration above, so a first-run
						// registration can already satisfy it.
						daldenoKey = Registry.LocalMachine;
						daldenoKey = daldenoKey.OpenSubKey(@"Software\Microsoft\Office\Excel\Addins\Workpapers.Next.AddinModule", false);


						if (daldenoKey == null)
						{
							Serilog.Log.Warning("Unable to find valid installation of HowNow Smart Worpapers in the HKLM registry");
							AppState.UpdateStatus("Unable to find valid installation of HowNow Smart Worpapers in the HKLM registry. Please contact your administrator to confirm installation was correctly performed.");
							// The three-second pause keeps this warning in the status bar before
							// the final "Ready" overwrites it.
							await Task.Delay(3000);
						}
					}
				}
				catch (Exception e)
				{
					Report(e);
				}
			}

			// Reached in every path, including Debug mode and after reported failures.
			AppState.UpdateStatus("Ready");
		}


		/// <summary>
		/// Registers the Melrivex add-in first, then the DALDENO add-in. A failure in the first skips
		/// the second. Any failure is reported and gives false.
		/// </summary>
		public static bool RegisterAddins(bool unInstall = false, bool ShowConfirmation = false)
		{
			// register addins
			string installDir = "";
			try
			{

				// The Melrivex add-in folder is ExcelAddin, a sibling of the executable's folder.
				// Install arguments come out as /install="ExcelAddin.dll" /privileges=admin
				// /logFileLocation="<that folder>".
				installDir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\..\ExcelAddin");
				string arguments = string.Format("/{0}=\"{1}\" /privileges={2} /logFileLocation=\"{3}\"",
					unInstall ? "uninstall" : "install",
					"ExcelAddin.dll",
					"admin",
					installDir);

				ProcessStart(installDir + @"\adxregistrator.exe", arguments);
				Serilog.Log.Information("Registered/Unregistered Melrivex Excel Addin");

				// daldeno addin
				bool admin = Configuration.DALDENOInstallLevel.ToLower() == "administrator";
				if (admin)
				{
					// At administrator level the DALDENO add-in is looked up two levels above the
					// executable's folder.
					installDir = Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\..\..\Business Fitness\HowNow Smart Workpapers");
				}
				else
				{
					// local or roaming profile
					installDir = System.Environment.GetFolderPath(Configuration.InstallToRoaming ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.LocalApplicationData) + @"\Business Fitness\HowNow Smart Workpapers";
					// A missing profile folder throws from GetDirectories and falls to the outer
					// catch. Subfolders sort by name as strings, so "1.10" sorts before "1.2" and
					// "1.2" is chosen.
					var workDir = new DirectoryInfo(installDir);

					var versions = workDir.GetDirectories().OrderBy(d => d.Name);
					try
					{
						// Last throws when there are no subfolders; that case is turned into a
						// HandledException.
						installDir = versions.Last().FullName;
					}
					catch
					{ 
						Serilog.Log.Error("Cannot find a version subfolder within local/roaming user profile installation directory");
						throw new HandledException("Could not find valid installation of HowNow Smart Workpapers");
					}
				}

				arguments = string.Format("/{0}=\"{1}\" /privileges={2} /logFileLocation=\"{3}\"",
					unInstall ? "uninstall" : "install",
					"Workpapers.Next.Addin.dll",
					"user",
					installDir);

				// The second add-in is always registered with privileges=user, whatever the
				// install level.
				ProcessStart(installDir + @"\adxregistrator.exe", arguments);
				Serilog.Log.Information("Registered/Unregistered DALDENO Addin");

				if (ShowConfirmation)
				{
					DialogManager.ShowMessageAsync(AppState.MainWindow, "Registered", "Successfully registered Excel Addins");
				}

				return true;
			}
			catch (Exception e)
			{
				if (ShowConfirmation)
				{
					DialogManager.ShowMessageAsync(AppState.MainWindow, "Failure", "Failed to register Excel Addins at " + installDir + ". Please contact support. Details: " + e.Message);
				}

				// The wrapper keeps the original exception as its inner exception and is tagged
				// "Startup".
				AppState.Report(new Exception("Failed to register addins at " + installDir + ". " + e.Message, e), new[] { "Startup" });

				return false;
			}

		}

		/// <summary>
		/// Runs the executable hidden and without the shell. Standard output is read to the end
		/// before WaitForExit, so a child process that fills the output pipe cannot block the wait.
		/// A non-zero exit code throws with that output as the message; standard error is not
		/// captured.
		/// </summary>
		static void ProcessStart(string processName, string arguments)
		{
			var p = new Process();
			var ps = new ProcessStartInfo();
			ps.FileName = processName;
			ps.Arguments = arguments;
			ps.UseShellExecute = false;
			ps.CreateNoWindow = true;
			ps.RedirectStandardOutput = true;
			p.StartInfo = ps;
			p.Start();
			string output = p.StandardOutput.ReadToEnd();
			p.WaitForExit();

			if (p.ExitCode != 0)
			{
				// output error message
				string errorMessage = output;
				p.Close();

				// throw
				throw new Exception(processName + " did not execute successfully. " + errorMessage);
			}

			p.Close();
		}


		/// <summary>
		/// Returns true only when a licence is already held. Otherwise it starts the prompted login
		/// without waiting for it and returns false, so the caller has to try again after login
		/// finishes.
		/// </summary>
		public static bool RequireLogin()
		{
			try
			{
				if (Licensing.Service.IsLicensed)
				{
					return true;
				}

				AppState.Login();
			}
			catch (Exception e)
			{
				Report(e);
			}

			return false;
		}

		/// <summary>
		/// With prompt false it attempts a login without user interaction. Either way the result is
		/// the licence state after the post-login steps have run.
		/// </summary>
		public static async Task<bool> Login(bool prompt = true)
		{
			if (!prompt)
			{
				// try non user prompted auth first
				await Licensing.Service.AttemptLoginAsync();
			}
			else
			{
				await Licensing.Service.LoginAsync();
			}

			await AppState.AfterLoginProcesses();

			return Licensing.Service.IsLicensed;
		}

		/// <summary>
		/// Does nothing when unlicensed. Otherwise it reports the login, syncs policies when the
		/// database is active, and loads the primary colour and default report template id. Status
		/// returns to "Ready" even when a step fails.
		/// </summary>
		private static async Task AfterLoginProcesses()
		{
			// after login stuff
			if (!Licensing.Service.IsLicensed)
			{
				// nothing to do
				return;
			}

			try
			{
				UsageReporting.Report(new LoginEvent("Melrivex"));

				UpdateStatus("Checking Accounting Policies...");
				if (Database.IsActive == true)
				{
					// check that accounting policies are synced with master library
					var accountingPolicyRepository = new PolicyRepository();
					await accountingPolicyRepository.UpdatePoliciesToMaster();
				}

				UpdateStatus("Getting Report Settings...");

				Central.PrimaryColor = await new ReportSettingsCloudRepository().GetPrimaryColour();
				AppState.DefaultCloudReportTemplateId = await new ReportSettingsCloudRepository().GetDefaultReportTemplateId();
			}
			catch (Exception e)
			{
				Report(e, new[] { "AfterLoginProcess" });
			}
			finally
			{
				UpdateStatus("Ready");
			}
		}

		public static void Report(Exception e, IList<string> tags = null)
		{
			Central.ReportError(e, tags);
		}

		/// <summary>
		/// "Ready" is not logged. The text is queued on the main window's dispatcher at Background
		/// priority, so it changes later rather than before this method returns.
		/// </summary>
		public static void UpdateStatus(string message = "Ready")
		{
			if (message != "Ready")
			{
				Serilog.Log.Information(message);
			}

			AppState.MainWindow.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
			{
				AppState.MainWindow.Status.Text = message;
			}));
		}
	}
}
