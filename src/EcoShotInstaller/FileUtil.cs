/*
 * Small filesystem helpers: one makes sure a directory exists and reports failure as false instead
 * of throwing, the other overwrites a text file as UTF-8.
 */
using System;
using System.IO;

namespace EcoShotInstaller {
	class FileUtil
	{
		public static bool CreateFolderIfMissing(string path)
		{
			if (Directory.Exists(path))
			{
				return true;
			}

			try
			{
				Directory.CreateDirectory(path);
				System.Diagnostics.Trace.TraceInformation("Directory created successfully: " + path);
				return true;
			}
			catch (Exception ex)
			{
				Console.WriteLine("Error creating directory: " + ex.Message);
			}

			return false;
		}

		public static void WriteTextFile(string path, string text)
		{
			// Append is false, so any existing file is replaced; Encoding.UTF8 also writes a
			// byte-order mark.
			using (StreamWriter writer = new StreamWriter(path, false, System.Text.Encoding.UTF8))
			{
				writer.Write(text);
			}
		}
	}
}
