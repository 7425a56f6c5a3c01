/*
 * Runs the shared Installer.Instance through AppFixture.Update, which serves a changelog and
 * collects reported statuses until one other than Installing arrives. Each test then checks those
 * statuses, the plugin folders under SylevelHome and the entries in PluginManager.xml. The App
 * collection shares one fixture, so these tests run one at a time against the same data folder and
 * server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Status = EcoShotInstaller.Installer.Status;

namespace EcoShotInstaller.Tests
{
	[Collection("App")]
	public class InstallerTests
	{
		readonly AppFixture app;
		readonly Installer installer = Installer.Instance;
		readonly string pluginConfig = Path.Combine(Installer.Instance.VstitcherConfigPath, "Plugins", "PluginManager.xml");

		public InstallerTests(AppFixture app)
		{
			this.app = app;
		}

		/// <summary>
		/// Puts the given version in the first entry and adds a bare 0.9 entry after it.
		/// </summary>
		static string Changelog(string version) =>
			$"{{\"Versions\":[{{\"Version\":\"{version}\",\"ReleaseDate\":\"2026-12-01\",\"Changes\":[\"One\",\"Two\"]}},{{\"Version\":\"0.9\"}}]}}";

		string PluginPath(string version) => Path.Combine(installer.SylevelHome, $"EcoShot-{version}", "SylevelPreview");

		/// <summary>
		/// Turns each registered entry into "location active" so whole lists compare in order.
		/// </summary>
		List<string> Registered() =>
			new PluginManager(pluginConfig).Entries.Select(e => $"{e.Location} {e.Active}").ToList();

		[Fact]
		public void VersionInPlaceIsRegisteredOnce()
		{
			Directory.CreateDirectory(PluginPath("1.0"));
			File.WriteAllText(Path.Combine(PluginPath("1.0"), "plugin.json"), "{}");
			// With no config, any registration must come from this update; the folder already
			// holds plugin.json, so there is no download and no Installing status.
			File.Delete(pluginConfig);

			Assert.Equal(new List<Status> { Status.InstalledJustNow }, app.Update(Changelog("1.0")));
			Assert.Equal(new[] { $"{PluginPath("1.0")} True" }, Registered());
			Assert.Equal(new List<Status> { Status.Installed }, app.Update(Changelog("1.0")));
		}

		[Fact]
		public void DownloadReplacesOlderVersionsOnly()
		{
			string dev = Path.Combine(installer.SylevelHome, "EcoShot-Dev", "SylevelPreview");
			Directory.CreateDirectory(Path.GetDirectoryName(pluginConfig));
			File.WriteAllText(pluginConfig, PluginManager.ToXml(new List<PluginManager.Entry>
			{
				new PluginManager.Entry(PluginPath("1.2"), true),
				new PluginManager.Entry(@"C:\Users\me\AppData\Local\Sylevel\EcoShot-1.1\SylevelPreview", false),
				new PluginManager.Entry(dev, false),
				new PluginManager.Entry("/opt/Other/SylevelPreview", true),
			}));
			// An interrupted download left a file that the zip holds.
			Directory.CreateDirectory(PluginPath("2.0"));
			// The served 2.0 zip also holds readme.txt, so extraction has to overwrite this
			// leftover.
			File.WriteAllText(Path.Combine(installer.SylevelHome, "EcoShot-2.0", "readme.txt"), "");

			Assert.Equal(new List<Status> { Status.Installing, Status.InstalledJustNow }, app.Update(Changelog("2.0")));
			Assert.True(File.Exists(Path.Combine(PluginPath("2.0"), "plugin.json")));
			// The entries for 1.2 and the 1.1 path are dropped, the Dev and /opt/Other entries
			// keep their order, and 2.0 is appended as active.
			Assert.Equal(new[] { $"{dev} False", "/opt/Other/SylevelPreview True", $"{PluginPath("2.0")} True" }, Registered());
		}

		[Theory]
		[InlineData("{}")]
		[InlineData("{\"Versions\":[]}")]
		[InlineData("{\"Versions\":[{\"Version\":")]
		[InlineData("{\"Versions\":[{\"Version\":\"2.1\",\"Changes\":[]}]}")]
		[InlineData("{\"Versions\":[{\"Version\":\"2/3\",\"Changes\":[]}]}")]
		public void UnusableChangelogOrZipFails(string changelog)
		{
			// The cases are no Versions, an empty list, cut-off JSON, a 2.1 zip without
			// plugin.json, and a version containing a slash.
			Assert.Equal(Status.Failed, app.Update(changelog).Last());
		}
	}
}
