using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace EcoShotInstaller.Tests
{
	// Gives every test one LocalApplicationData in a temporary folder and the download server stand-in
	// (stubs/download-server/server.py) serving a folder whose changelog each test writes.
	public class AppFixture : IDisposable
	{
		readonly string served;
		readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
		readonly Process server;

		public AppFixture()
		{
			served = Path.Combine(root, "served");
			// The server zips each version's folder; EcoShot-2.1 lacks plugin.json, EcoShot-2.0 holds a readme first.
			foreach (var (version, file) in new[] { ("2.0", "plugin.json"), ("2.1", "readme.txt"), ("2.2", "plugin.json") })
			{
				string plugin = Path.Combine(served, $"EcoShot-{version}", "SylevelPreview");
				Directory.CreateDirectory(plugin);
				File.WriteAllText(Path.Combine(plugin, file), "{}");
			}
			File.WriteAllText(Path.Combine(served, "EcoShot-2.0", "readme.txt"), "{}");

			Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
			Properties.Settings.Default["PluginUrl"] = "http://127.0.0.1:8000";
			Directory.CreateDirectory(Installer.Instance.VstitcherConfigPath);

			string dir = typeof(AppFixture).Assembly.Location;
			while (!Directory.Exists(Path.Combine(dir, "stubs")))
			{
				dir = Path.GetDirectoryName(dir);
			}
			string script = Path.Combine(dir, "stubs", "download-server", "server.py");
			server = Process.Start(new ProcessStartInfo("python3", $"\"{script}\" \"{served}\"") { UseShellExecute = false });

			WaitFor(() =>
			{
				try { using (new TcpClient("127.0.0.1", 8000)) return true; }
				catch (SocketException) { return false; }
			});
		}

		public void Serve(string changelog)
		{
			File.WriteAllText(Path.Combine(served, "changelog2.json"), changelog);
		}

		// Runs Installer.Update against the served changelog and returns the statuses it reported.
		internal List<Installer.Status> Update(string changelog)
		{
			Serve(changelog);
			var reported = new BlockingCollection<Installer.Status>();
			Installer.Instance.Update((entry, status) => reported.Add(status));

			var statuses = new List<Installer.Status>();
			Installer.Status last;
			do
			{
				Assert.True(reported.TryTake(out last, 10000), "no status reported");
				statuses.Add(last);
			} while (last == Installer.Status.Installing);
			return statuses;
		}

		// Pumps the messages by which the tray's updates arrive, as Application.Run does in the program.
		public static void WaitFor(Func<bool> condition)
		{
			for (int i = 0; !condition(); i++)
			{
				Assert.True(i < 100, "timed out");
				Thread.Sleep(100);
				Application.DoEvents();
			}
		}

		public void Dispose()
		{
			server.Kill();
			Directory.Delete(root, true);
		}
	}

	[CollectionDefinition("App")]
	public class AppCollection : ICollectionFixture<AppFixture> { }
}
