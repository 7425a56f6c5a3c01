/*
 * Decides whether the newest EcoShot plugin from the remote changelog is unpacked under the local
 * app-data folder. If not, it downloads and extracts it, then registers it with VStitcher's plugin
 * list. Update fetches the changelog and passes its first entry to CheckInstallation, which calls
 * UpdateVStitcherConfig once plugin.json is present. Progress goes through one callback, which can
 * fire twice per check: Installing, then a final status. A single lazily created instance holds
 * the derived paths.
 */
using System;
using System.Collections.Generic;
using System.IO;


namespace EcoShotInstaller {
	class Installer
	{
		private readonly string pluginUrl = Properties.Settings.Default.PluginUrl;

		private readonly string changeLogUrl;
		// %LocalAppData%\Metail
		public readonly string SylevelHome;
		// %LocalAppData%\Browzwear\VStitcher\Plugins\PluginManager.xml
		readonly string vstitcherPluginConfigPath;
		public string VstitcherConfigPath { get; private set; }

		private Installer()
		{
			// If PluginUrl is U, the changelog is read from U/changelog2.json and version 1.2's
			// archive from U/EcoShot-1.2.zip.
			changeLogUrl = $"{pluginUrl}/changelog2.json";

			string localAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
			SylevelHome = Path.Combine(localAppData, "Sylevel");
			VstitcherConfigPath = Path.Combine(localAppData, "Browzwear", "VStitcher");
			vstitcherPluginConfigPath = Path.Combine(VstitcherConfigPath, "Plugins", "PluginManager.xml");

			Console.WriteLine(vstitcherPluginConfigPath);
		}

		/// <summary>
		/// Lazy&lt;T&gt; creates the instance thread-safely by default, so every caller shares one
		/// Installer and its paths are computed once.
		/// </summary>
		static readonly Lazy<Installer> instance = new Lazy<Installer>(() => new Installer());
		public static Installer Instance => instance.Value;

		public void Update(Action<ChangelogVersion, Status> update)
		{
			Client.GetJSON(changeLogUrl, (changelog) =>
			{
				if (changelog == null || changelog.Versions == null)
				{
					System.Diagnostics.Trace.TraceError("Missing Versions");
					update(null, Status.Failed);
					return;
				}

				Console.WriteLine($"{changelog.Versions.Count} versions found");

				if (changelog.Versions.Count > 0)
				{
					// The first listed version is treated as the latest; the rest are ignored.
					var entry = changelog.Versions[0];
					Console.WriteLine(entry);
					CheckInstallation(entry, update);
				}
				else
				{
					System.Diagnostics.Trace.TraceError("Missing Versions");
					update(null, Status.Failed);
				}
			});
		}

		public bool IsVStitcherInstalled()
		{
			return Directory.Exists(VstitcherConfigPath);
		}


		public enum Status
		{
			MissingVStitcher,
			Installing,
			Installed,
			InstalledJustNow,
			Failed
		}

		/// <summary>
		/// Program.Update looks up every status it receives in both maps, so any new Status value
		/// needs an entry here to avoid KeyNotFoundException.
		/// </summary>
		public static Dictionary<Status, string> StatusNames = new Dictionary<Status, string>()
		{
			{Status.MissingVStitcher, "Missing:VStitcher" },
			{Status.Installing, "Installing" },
			{Status.Installed, "Installed" },
			{Status.InstalledJustNow, "Installed" },
			{Status.Failed, "Failed" },
		};

		public static Dictionary<Status, string> StatusEmoji = new Dictionary<Status, string>()
		{
			{Status.MissingVStitcher, "❌" },
			{Status.Installing, "⏳" },
			{Status.Installed, "✅" },
			{Status.InstalledJustNow, "🎉" },
			{Status.Failed, "❌" },
		};


		public void CheckInstallation(ChangelogVersion entry, Action<ChangelogVersion, Status> update)
		{
			// The version becomes part of a folder name and a URL, so versions containing path
			// separators or other characters invalid in a file name are rejected; a null version
			// is treated as empty and passes.
			if ((entry.Version ?? string.Empty).IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				System.Diagnostics.Trace.TraceError($"Invalid version name: {entry.Version}");
				update(entry, Status.Failed);
				return;
			}

			// For version 1.2 this gives <SylevelHome>\EcoShot-1.2\SylevelPreview\plugin.json,
			// whose presence marks a complete install.
			string ecoShotHome = Path.Combine(SylevelHome, $"EcoShot-{entry.Version}");
			string pluginPath = Path.Combine(ecoShotHome, "SylevelPreview");
			string pluginFile = Path.Combine(pluginPath, "plugin.json");

			if (File.Exists(pluginFile))
			{
				var changed = UpdateVStitcherConfig(pluginPath);
				update(entry, changed ? Status.InstalledJustNow : Status.Installed);
			}
			else
			{
				// A folder without plugin.json is a partial or failed extraction; it is deleted
				// first because extraction fails on files that already exist.
				if (Directory.Exists(ecoShotHome))
				{
					Directory.Delete(ecoShotHome, true);
				}
				FileUtil.CreateFolderIfMissing(ecoShotHome);

				string downloadUrl = $"{pluginUrl}/EcoShot-{entry.Version}.zip";
				update(entry, Status.Installing);
				Console.WriteLine($"Downloading {entry.Version}...");

				// GetUnzipped always calls back, so success is judged only by whether plugin.json
				// now exists.
				Client.GetUnzipped(downloadUrl, ecoShotHome, () =>
				{
					if (File.Exists(pluginFile))
					{
						UpdateVStitcherConfig(pluginPath);
						update(entry, Status.InstalledJustNow);
					}
					else
					{
						System.Diagnostics.Trace.TraceError("The ZIP file doesn't contain the plugin.json file");
						update(entry, Status.Failed);
					}
				});
			}
		}

		public bool UpdateVStitcherConfig(string pluginPath)
		{
			string pluginManagerDir = Path.Combine(VstitcherConfigPath, "Plugins");
			FileUtil.CreateFolderIfMissing(pluginManagerDir);

			// Seeds an empty PluginManager document so the parser below has a file to load.
			if (!File.Exists(vstitcherPluginConfigPath))
			{
				string xmlContent = "<?xml version=\"1.0\" encoding=\"utf-8\"?><BW_XML><Obj N=\"PluginManager\"></Obj></BW_XML>";
				FileUtil.WriteTextFile(vstitcherPluginConfigPath, xmlContent);
			}

			var pluginManager = new PluginManager(vstitcherPluginConfigPath);
			Console.WriteLine(pluginManager.ToString());

			var (without, hasChanged) = pluginManager.WithoutOlderEcoShotPlugins(pluginPath);

			// The file is rewritten only when older EcoShot entries were dropped or the current
			// one was added; the return value tells the caller whether VStitcher's list changed.
			if (hasChanged)
			{
				var xmlContent = PluginManager.ToXml(without);
				FileUtil.WriteTextFile(vstitcherPluginConfigPath, xmlContent);

				return true;
			}

			return false;
		}
	}
}
