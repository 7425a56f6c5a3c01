/*
 * Reads and rewrites VStitcher's plugin list XML, where each plugin is an Obj element with Atr
 * children named Location and Active. The constructor flattens the file into Entries.
 * WithoutOlderEcoShotPlugins computes a filtered list plus a changed flag, and ToXml serializes a
 * list back into the same layout. Installer.UpdateVStitcherConfig chains the three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace EcoShotInstaller {
	public class PluginManager {
		public struct Entry
		{
		    public string Location { get; }
		    public bool Active { get; }

		    public Entry(string location, bool active)
		    {
		        Location = location;
		        Active = active;
		    }
		}

		public PluginManager(String xmlPath)
		{
			var xDocument = XDocument.Load(xmlPath);
		    // Every Obj at any depth is scanned, including the root PluginManager container;
		    // objects that lack either attribute are skipped.
		    var entries = xDocument.Descendants("Obj")
				.Select(entry => new
				{
					entry,
					Location = entry.Elements("Atr")
		        		.FirstOrDefault(e => e.Attribute("N")?.Value == "Location")
		        		?.Attribute("V")?.Value
		    	})
		    	.Select(e => new
				{
					e.entry,
					e.Location,
		        	Active = e.entry.Elements("Atr")
		            	.FirstOrDefault(v => v.Attribute("N")?.Value == "Active")
		            	?.Attribute("V")?.Value
		    	})
		    	.Where(e => e.Location != null && e.Active != null)
		    	.Select(e => new Entry(e.Location, bool.Parse(e.Active)));
				
			// bool.Parse throws FormatException for any Active value other than True or False in
			// any casing, so one malformed entry stops loading.
			Entries = entries.ToList();
		}

		public List<Entry> Entries { get; set; }

        public override string ToString() {
		    string entriesString = string.Join(",\n", Entries.Select(entry => {
		        string active = entry.Active ? "[O]" : "[X]";
		        return $"\t{active} {entry.Location}";
		    }));
		    return "Plugins: \n" + entriesString;
        }

		public (List<Entry>, bool) WithoutOlderEcoShotPlugins(string latest) {
			bool found = false;
			bool hasChanged = false;
			// Each entry is checked in order: an exact match with latest is kept first, so the
			// current install is never removed by the EcoShot rule below.
			var list = Entries.FindAll((entry) => {
				if (entry.Location == latest)
				{
					found = true;
					return true;
				}

				var parts = entry.Location.Split('\\', '/');
				// Example: when latest is ...\EcoShot-1.3\SylevelPreview,
				// ...\EcoShot-1.2\SylevelPreview is dropped, while ...\EcoShot-Dev\SylevelPreview
				// and non-EcoShot plugins are kept.
				if (parts[parts.Length - 1] == "SylevelPreview") {
					var versionFolder = parts[parts.Length - 2];

					if (versionFolder.Contains("EcoShot") && !versionFolder.Contains("EcoShot-Dev")) {
						hasChanged = true;
						return false;
					}
				}

				return true;
			});

			if (!found) {
				// A missing current install is appended as active, which also counts as a change.
				list.Add(new Entry(latest, true));
				hasChanged = true;
			}

			return (list, hasChanged);
		}

		public static string ToXml(List<Entry> entries) {
			var sb = new StringBuilder();

			sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
			sb.AppendLine("<BW_XML>");
			sb.AppendLine("<Obj N=\"PluginManager\">");

			for (int i = 0; i < entries.Count; i++)
			{
				var entry = entries[i];
				// Objects are renumbered from 0 in list order, and only Location and Active are
				// written, so other Atr children from the loaded file are not carried over.
				sb.AppendLine($"<Obj N=\"{i}\">");
				sb.AppendLine($"<Atr N=\"Location\" V=\"{System.Security.SecurityElement.Escape(entry.Location)}\" />");
				// bool.ToString yields True or False, which the constructor's bool.Parse reads
				// back.
				sb.AppendLine($"<Atr N=\"Active\" V=\"{entry.Active.ToString()}\" />");
				sb.AppendLine($"</Obj>");
			}

			sb.AppendLine("</Obj>");
			sb.AppendLine("</BW_XML>");

			return sb.ToString();

		}
	}
}
