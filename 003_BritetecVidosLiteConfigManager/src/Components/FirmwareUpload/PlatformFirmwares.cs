/*
 * Reads a JSON document that maps each platform name to its firmware files per version and to a
 * list of intermediate versions, and builds a dictionary keyed by FirmwarePlatform from it.
 * ParseFromFile checks the path and reads the text. ParseFromJson walks the top-level properties
 * and builds one PlatformFirmwares per recognised platform, and ParseFilesElement turns each
 * platform's "files" object into a version-to-file-list map. An entry with an unknown platform
 * name or an unparsable version is logged as a warning and skipped, and the rest of the document
 * is still parsed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Garnerex.DormeTra.ConfigManager.Shared.Enumerators.Logging;
using Britetec.VidosLite.ConfigManager.FirmwareUpload;
using Britetec.VidosLite.ConfigManager.Logging;

namespace Britetec.VidosLite.ConfigManager.Components.FirmwareUpload
{
	public class PlatformFirmwares
	{
		public FirmwarePlatform Platform { get; set; }
		/// <summary>
		/// Starts empty, so a platform with no "files" key still yields a usable map; ParseFromJson
		/// replaces it only when the key is present.
		/// </summary>
		public Dictionary<Version, List<string>> Firmwares { get; set; } = new Dictionary<Version, List<string>>();
		/// <summary>
		/// Stays empty when the "intermediate" key is absent; items keep the order of the JSON
		/// array.
		/// </summary>
		public List<Version> Intermediate { get; set; } = new List<Version>();
	}

	public class FirmwareDependencies : Dictionary<FirmwarePlatform, PlatformFirmwares>
	{
	}

	public class FirmwareDependencyParser
	{
		public static FirmwareDependencies ParseFromFile(string filePath)
		{
			if (!File.Exists(filePath))
			{
				throw new FileNotFoundException($"Firmware files file not found: {filePath}");
			}

			string jsonContent = File.ReadAllText(filePath);
			return ParseFromJson(jsonContent);
		}

		private static FirmwareDependencies ParseFromJson(string jsonContent)
		{
			try
			{
				var dependencies = new FirmwareDependencies();
				var document = JsonDocument.Parse(jsonContent);
				
				foreach (var platformElement in document.RootElement.EnumerateObject())
				{
					// Enum.TryParse here is case-sensitive and also accepts numeric strings, so a
					// key such as "2" yields the enum value 2 instead of being skipped.
					if (Enum.TryParse<FirmwarePlatform>(platformElement.Name, out var platform) == false)
					{
						CmLog.Log(LoggingType.Warning, $"Can not convert firmware platform to FirmwarePlatform enum: {platformElement.Name}");
						continue;
					}

					var platformFirmwares = new PlatformFirmwares{Platform = platform};

					if (platformElement.Value.TryGetProperty("files", out var filesElement))
					{
						platformFirmwares.Firmwares = ParseFilesElement(filesElement);
					}

					if (platformElement.Value.TryGetProperty("intermediate", out var intermediateElement))
					{
						foreach (var intermediate in intermediateElement.EnumerateArray())
						{
							// A non-string array item makes GetString throw
							// InvalidOperationException, which the JsonException handler below
							// does not catch.
							if (Version.TryParse(intermediate.GetString(), out var version))
							{
								platformFirmwares.Intermediate.Add(version);
							}
							else
							{
								CmLog.Log(LoggingType.Warning, $"Can not convert firmware intermediate version to System.Version: {intermediate.GetString()}");
							}
						}
					}

					// Indexer assignment means that if a platform key appears twice, the later
					// entry wins.
					dependencies[platform] = platformFirmwares;
				}

				return dependencies;
			}
			catch (JsonException ex)
			{
				// Only malformed JSON is wrapped here; a missing file is reported earlier by
				// ParseFromFile as FileNotFoundException.
				throw new InvalidOperationException($"Failed to parse firmware files JSON: {ex.Message}", ex);
			}
		}

		private static Dictionary<Version, List<string>> ParseFilesElement(JsonElement filesElement)
		{
			var dependencyMap = new Dictionary<Version, List<string>>();

			foreach (var filesVersionPair in filesElement.EnumerateObject())
			{
				var files = new List<string>();

				// A version may name one file as a plain string or several as an array, e.g.
				// "1.2": "a.bin" gives [a.bin]; any other kind (number, null, object) leaves an
				// empty list, which is still stored.
				if (filesVersionPair.Value.ValueKind == JsonValueKind.String)
				{
					files.Add(filesVersionPair.Value.GetString());
				}
				else if (filesVersionPair.Value.ValueKind == JsonValueKind.Array)
				{
					foreach (var file in filesVersionPair.Value.EnumerateArray())
					{
						files.Add(file.GetString());
					}
				}

				// Version.TryParse needs at least major.minor, so a key "2" is logged and dropped
				// while "1.2.3" parses; a repeated version keeps the later list.
				if (Version.TryParse(filesVersionPair.Name, out var version))
				{
					dependencyMap[version] = files;
				}
				else
				{
					CmLog.Log(LoggingType.Warning, $"Can not convert firmware version to System.Version: {filesVersionPair.Name}");
				}
			}

			return dependencyMap;
		}
	}
}
