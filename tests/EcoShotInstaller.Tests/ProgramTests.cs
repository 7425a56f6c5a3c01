/*
 * Builds EcoShotApplicationContext on the shared App fixture and reads its private trayIcon and
 * timer fields by reflection. It waits on tray menu texts while AppFixture.WaitFor pumps messages.
 * Another test checks the startup shortcut that OSUtil.InstallLoginItem writes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IWshRuntimeLibrary;
using Xunit;

namespace EcoShotInstaller.Tests
{
	[Collection("App")]
	public class ProgramTests
	{
		readonly AppFixture app;

		public ProgramTests(AppFixture app)
		{
			this.app = app;
		}

		static NotifyIcon TrayIcon(EcoShotApplicationContext context) =>
			(NotifyIcon)typeof(EcoShotApplicationContext).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context);

		static string[] Menu(NotifyIcon trayIcon) =>
			trayIcon.ContextMenu.MenuItems.Cast<MenuItem>().Select(item => item.Text).ToArray();

		[Fact]
		public void LoginItemIsWrittenOnlyWhenTargetOrWorkingDirectoryDiffer()
		{
			string appName = Process.GetCurrentProcess().ProcessName;
			string shortcutPath = Path.GetFullPath(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Startup), $"{appName}.lnk"));
			// Deleting the shortcut first means the first call has to create it; WshShortcut then
			// reads it back as three lines.
			File.Delete(shortcutPath);

			OSUtil.InstallLoginItem(appName, Installer.Instance.SylevelHome);
			var shortcut = (WshShortcut)new WshShell().CreateShortcut(shortcutPath);
			Assert.Equal(Assembly.GetEntryAssembly().Location, shortcut.TargetPath);
			Assert.Equal(Installer.Instance.SylevelHome, shortcut.WorkingDirectory);

			var old = new DateTime(2000, 1, 1);
			// An old timestamp shows whether the next call, with unchanged values, rewrites the
			// file; it must not.
			File.SetLastWriteTime(shortcutPath, old);
			OSUtil.InstallLoginItem(appName, Installer.Instance.SylevelHome);
			Assert.Equal(old, File.GetLastWriteTime(shortcutPath));

			OSUtil.InstallLoginItem(appName, "elsewhere");
			Assert.Equal("elsewhere", ((WshShortcut)new WshShell().CreateShortcut(shortcutPath)).WorkingDirectory);
			File.Delete(shortcutPath);
		}

		[Fact]
		public void TrayShowsTheInstalledVersionAndOneChangesItem()
		{
			app.Serve("{\"Versions\":[{\"Version\":\"2.2\",\"Changes\":[\"One\"]}]}");
			var context = new EcoShotApplicationContext();
			var trayIcon = TrayIcon(context);

			AppFixture.WaitFor(() => Menu(trayIcon)[0] == "🎉 Latest: v2.2 (Installed)");
			Assert.Equal(new[] { "🎉 Latest: v2.2 (Installed)", "Changes", "Exit" }, Menu(trayIcon));

			// The poll updates the tray only through the messages of the thread that made it.
			app.Serve("{\"Versions\":[]}");
			// This is the context's Forms timer. Shortening its interval makes a poll fall due
			// while the thread sleeps without pumping messages, so the menu must stay unchanged
			// until WaitFor pumps. Disposing the timer stops further polls.
			using (var timer = (Timer)typeof(EcoShotApplicationContext).GetField("timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(context))
			{
				timer.Interval = 500;
				System.Threading.Thread.Sleep(1500);
				Assert.Equal("🎉 Latest: v2.2 (Installed)", Menu(trayIcon)[0]);
				AppFixture.WaitFor(() => Menu(trayIcon)[0] == "❌ Latest: ? (Failed)");
			}
		}

		[Fact]
		public void ExitHidesTheIconAndEndsTheProgram()
		{
			app.Serve("{\"Versions\":[]}");
			var context = new EcoShotApplicationContext();
			var trayIcon = TrayIcon(context);
			AppFixture.WaitFor(() => Menu(trayIcon)[0] == "❌ Latest: ? (Failed)");
			// With no usable version, the first item is disabled and no Changes item appears, so
			// Exit is second.
			Assert.False(trayIcon.ContextMenu.MenuItems[0].Enabled);
			Assert.Equal("Exit", Menu(trayIcon)[1]);

			bool ended = true;
			// If Exit leaves the loop running, this watchdog records the failure and ends the loop
			// after five seconds, so the test cannot hang.
			var watchdog = new Timer { Interval = 5000, Enabled = true };
			watchdog.Tick += (sender, e) => { ended = false; context.ExitThread(); };
			EventHandler clickExit = (sender, e) => trayIcon.ContextMenu.MenuItems[1].PerformClick();
			// Idle fires once Run's loop goes idle, so the click happens inside the loop. The
			// handler is removed afterwards so later loops do not click again.
			Application.Idle += clickExit;
			Application.Run(context);
			Application.Idle -= clickExit;
			watchdog.Dispose();
			Assert.True(ended, "Exit did not end the message loop");
			Assert.False(trayIcon.Visible);
		}
	}
}
