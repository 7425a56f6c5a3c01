/*
 * Windows helpers for the installer: they query running processes by name, read the light/dark app
 * theme from the registry, and register the executable to start at login. Registration goes either
 * through the Run registry key or through a Startup-folder shortcut. Both registration methods
 * compare the stored target with the entry assembly's location and write only when they differ, so
 * calling them on every launch rewrites nothing that is already current.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using Microsoft.Win32;
using IWshRuntimeLibrary;

namespace EcoShotInstaller {
	class OSUtil
	{

		public static Process[] GetProcessesStartingWith(string startsWith)
		{
			// Case-insensitive prefix match, so "vst" matches a process named VStitcher.
			return Array.FindAll(Process.GetProcesses(), (process) => process.ProcessName.StartsWith(startsWith, StringComparison.OrdinalIgnoreCase));
		}

		public static bool IsProcessRunning(string processName, int instanceCount = 1)
		{
			// ProcessName excludes the .exe extension; instanceCount lets a caller count itself,
			// as Main does by passing 2.
			return Process.GetProcessesByName(processName).Length >= instanceCount;
		}

		public static bool IsDarkModeEnabled()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Themes\\Personalize"))
			{
				if (key != null)
				{
					var value = key.GetValue("AppsUseLightTheme");
					if (value != null && int.TryParse(value.ToString(), out int appsUseLightTheme))
					{
						// If 0, it means dark mode is enabled; if 1, light mode is enabled
						return appsUseLightTheme == 0;
					}
				}
			}

			return false; // Default to light mode if registry key isn't found or value is invalid
		}


		public static void InstallRegistryStartupItem(string appName)
		{
			// Opened writable so SetValue below can change the entry.
			RegistryKey reg = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true);
			string startValue = reg.GetValue(appName) as string;
			string applicationPath = Assembly.GetEntryAssembly().Location;

			if (startValue != applicationPath)
			{
				try
				{
					reg.SetValue(appName, applicationPath);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceError("Error installing startup item: " + ex.Message);
				}
			}
		}

		public static void InstallLoginItem(string appName, string workingDirectory)
		{
			string shortcutPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), $"{appName}.lnk");
			string applicationPath = Assembly.GetEntryAssembly().Location;
			string shortcutTarget = "";
			string shortcutWorkingDirectory = "";

			WshShell shell = new WshShell();


			// Loading an existing shortcut reads its current target; when none exists, both values
			// stay empty and the comparison below forces creation.
			if (System.IO.File.Exists(shortcutPath))
			{
				IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
				shortcutTarget = shortcut.TargetPath;
				shortcutWorkingDirectory = shortcut.WorkingDirectory;
			}

			if (shortcutTarget != applicationPath || shortcutWorkingDirectory != workingDirectory)
			{
				// CreateShortcut returns an object for the path without touching disk; Save writes
				// or overwrites the .lnk file.
				IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
				shortcut.TargetPath = applicationPath;
				shortcut.WorkingDirectory = workingDirectory;
				shortcut.Description = appName;
				shortcut.Save();
			}
		}
	}
}
