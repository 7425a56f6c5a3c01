/*
 * Runs the installer as a tray-only Windows Forms app. Main refuses to start a second instance,
 * makes sure a Startup shortcut points at this executable, then hands control to
 * EcoShotApplicationContext. The context checks for VStitcher, triggers an install check and
 * repeats it hourly on a UI timer. Every result flows into Update, which rewrites the tray's
 * status line. Update also adds a Changes item once a version is known, and warns when a fresh
 * install needs VStitcher restarted.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace EcoShotInstaller
{
	static class Program
	{
		/// <summary>
		///  The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);

			string appName = System.Diagnostics.Process.GetCurrentProcess().ProcessName;

			// The current process counts itself, so a threshold of 2 means another instance with
			// the same name exists.
			if (OSUtil.IsProcessRunning(appName, 2))
			{
				EcoShotApplicationContext.PopInfo($"{appName} is already running", "EcoShot Installer");
				return;
			}

			// Reading Instance here constructs the Installer singleton before the UI starts.
			string workingDirectory = Installer.Instance.SylevelHome;

			OSUtil.InstallLoginItem(appName, workingDirectory);

			Application.Run(new EcoShotApplicationContext());
		}
	}

	public class EcoShotApplicationContext : ApplicationContext
	{
		NotifyIcon trayIcon;
		ChangelogVersion latestVersion;

		public EcoShotApplicationContext()
		{
			this.trayIcon = new NotifyIcon()
			{
				Icon = Properties.Resources.AppIcon,
				ContextMenu = new ContextMenu(new MenuItem[]
				{
					new MenuItem("?"),
					new MenuItem("Exit", Exit)
				}),
				Visible = true
			};

			// Item 0 is a disabled label used only to show status text.
			trayIcon.ContextMenu.MenuItems[0].Enabled = false;
			Setup();

		}

		void Setup()
		{
			Installer installer = Installer.Instance;

			// Without VStitcher, the error is shown and no check or polling starts; the tray icon
			// stays with only Exit usable.
			if (!installer.IsVStitcherInstalled())
			{
				PopError($"VStitcher doesn't seem to be installed ({installer.VstitcherConfigPath} not found)", "EcoShot Installer");
				return;
			}

			installer.Update(Update);
			StartPolling();
		}

	    void Update(ChangelogVersion entry, Installer.Status status)
	    {
			string versionString = "?";

			if (entry != null)
			{
				versionString = $"v{entry.Version}";
				SetEntry(entry);
			}

			// Both lookups throw if a status has no entry in Installer's maps.
			string statusString = Installer.StatusNames[status];
			string statusEmoji = Installer.StatusEmoji[status];

			trayIcon.ContextMenu.MenuItems[0].Text = $"{statusEmoji} Latest: {versionString} ({statusString})";

			// The restart warning appears only when a new install landed while VStitcher is
			// running.
			if (status == Installer.Status.InstalledJustNow && IsVStitcherRunning())
			{
				PopWarn($"\"EcoShot {versionString} has been installed. Please restart VStitcher to see the changes.", "EcoShot Installer");
			}
        }

        void SetEntry(ChangelogVersion entry) {
			// Count is 2 only before the first call, so Changes is inserted once, between the
			// status label and Exit.
			if (trayIcon.ContextMenu.MenuItems.Count == 2)
			{
				trayIcon.ContextMenu.MenuItems.Add(1, new MenuItem("Changes", OnChanges));
			}

			latestVersion = entry;
        }

        public static void PopInfo(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static void PopWarn(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

		public static void PopError(string message, string caption)
        {
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }


		bool IsVStitcherRunning() {
			return OSUtil.IsProcessRunning("VStitcher", 1);
        }

		Timer timer;

		/// <summary>
		/// 3,600,000 ms is one hour between checks.
		/// </summary>
		int pollIntervalMs = 3600000;

		void StartPolling()
		{
			// Prevents a second timer from being stacked if StartPolling is called again.
			if (timer != null)
			{
				return;
			}

  			// A Windows Forms timer, so Tick fires on the UI thread.
  			timer = new Timer { Interval = pollIntervalMs };
			timer.Tick += TimerElapsed;
			timer.Start();
		}

		void TimerElapsed(Object sender, EventArgs e) {
			Console.WriteLine("Polling...");
			Installer.Instance.Update(Update);
		}

		void OnChanges(object sender, EventArgs e) {
			if (latestVersion == null)
			{
				System.Diagnostics.Trace.TraceError("Latest entry is not set");
				return;
			}

			// One bullet per change; a null Changes list throws here.
			string[] lines = latestVersion.Changes.Select(v => $"• {v}").ToArray();

			PopInfo(string.Join("\n", lines), $"EcoShot v{latestVersion.Version} Changelist");
        }

		void Exit(object sender, EventArgs e)
		{
			// Hiding the icon first keeps it from lingering in the tray after exit.
			trayIcon.Visible = false;
			Application.Exit();
		}
	}
}
