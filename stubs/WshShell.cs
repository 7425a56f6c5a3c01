// Stand-in for the COM Windows Script Host's WshShell, which this machine does not have.
// CreateShortcut returns a shortcut that reads back what an earlier Save wrote at its path;
// Save writes TargetPath, WorkingDirectory and Description there as three plain text lines.
using System.IO;

namespace IWshRuntimeLibrary
{
	public class WshShell
	{
		public object CreateShortcut(string pathLink)
		{
			return new WshShortcut(pathLink);
		}
	}

	public class WshShortcut : IWshShortcut
	{
		public WshShortcut(string fullName)
		{
			FullName = fullName;

			if (File.Exists(fullName))
			{
				string[] lines = File.ReadAllLines(fullName);
				TargetPath = lines[0];
				WorkingDirectory = lines[1];
				Description = lines[2];
			}
		}

		public string FullName { get; }
		public string Description { get; set; }
		public string TargetPath { get; set; }
		public string WorkingDirectory { get; set; }

		public void Save()
		{
			File.WriteAllLines(FullName, new[] { TargetPath, WorkingDirectory, Description });
		}
	}
}
