/*
 * Fetches a changelog JSON and ZIP archives over HTTP, and reports each outcome through a callback
 * instead of a return value. GetJSON downloads and deserializes the changelog. It passes the
 * result to its completion, or null when the request or parsing fails. GetUnzipped streams an
 * archive straight into ExtractToDirectory and calls its completion whether or not extraction
 * worked, so callers must inspect the destination themselves. Both methods create their own
 * HttpClient for each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace EcoShotInstaller
{
	/// <summary>
	/// One release from the changelog; Json.NET fills these properties by name.
	/// </summary>
	public class ChangelogVersion
	{
		public string Version { get; set; }
		public string ReleaseDate { get; set; }
		public List<string> Changes { get; set; }

		public override string ToString()
		{
			string changes = string.Join(", ", Changes);
			return $"Version: {Version}, ReleaseDate: {ReleaseDate}, Changes: {changes}";
		}
	}

	public class Changelog
	{
		/// <summary>
		/// A public field, which Json.NET fills just as it does properties; it stays null when the
		/// JSON has no Versions key.
		/// </summary>
		public List<ChangelogVersion> Versions;
	}


	class Client
    {
        public static async Task GetJSON(string url, Action<Changelog> completion)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    string jsonString = await client.GetStringAsync(url);
					Changelog value = JsonConvert.DeserializeObject<Changelog>(jsonString);

					// DeserializeObject returns null for an empty body or the literal null, so
					// that case is reported the same way as a parse failure.
					if (value != null)
					{
						completion(value);
					} else {
						Console.WriteLine($"Invalid JSON format ({url})");
						completion(null);
					}		
                }
                catch (HttpRequestException ex)
                {
                    Console.WriteLine($"Error: {ex.Message}");
					completion(null);
                } catch (JsonException ex) {
					Console.WriteLine($"JSON parsing error: {ex} ({url})");
						completion(null);
				}
            }
        }

        public static async Task GetUnzipped(string url, string destinationFolder, Action completion)
        {
            using (HttpClient client = new HttpClient())
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {
                        // A non-success status throws HttpRequestException here, and the catch
                        // below logs it instead of extracting the error body.
                        response.EnsureSuccessStatusCode();

                        using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                        using (ZipArchive archive = new ZipArchive(contentStream))
                        {
                            // ExtractToDirectory throws if any file it would write already exists,
                            // so the destination is expected to be empty.
                            archive.ExtractToDirectory(destinationFolder);
                        }
                    }

					System.Diagnostics.Trace.TraceInformation("ZIP file extracted successfully.");
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Error extracting ZIP file: " + ex.Message);
                }
            }

            // This runs after the try block, so it fires on success and on failure alike.
            completion();
        }
    }
}
