/*
 * Parses the whole file in the constructor into one map per section, keyed by the trimmed section
 * name, and keeps the names in the order they first appear. The getters then read from those maps
 * and fall back to defaults.
 */
using System.Collections.Generic;
using System.IO;
using Fennedor.Common.Context;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Reads an INI file: [section] headers, key=value lines and ; comments.
	/// </summary>
	public class IniFileParser
	{
		private readonly List<string> sectionNames = new List<string>();

		private readonly Dictionary<string, FennedorMap> sections = new Dictionary<string, FennedorMap>();

		public IniFileParser(string iniFile)
		{
			FennedorMap section = null;
			foreach (string rawLine in File.ReadAllLines(iniFile))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith(";"))
				{
					continue;
				}
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					string name = line.Substring(1, line.Length - 2).Trim();
					// A repeated section header reopens the existing map, so its keys go into the
					// first one.
					if (!sections.TryGetValue(name, out section))
					{
						section = new FennedorMap();
						sections[name] = section;
						sectionNames.Add(name);
					}
					continue;
				}
				int index = line.IndexOf('=');
				// Key lines before any section header, lines without '=' and lines starting with
				// '=' are dropped. Splitting at the first '=' turns "a = b=c" into key "a" and
				// value "b=c".
				if (section != null && index > 0)
				{
					section.SetValue(line.Substring(0, index).Trim(), line.Substring(index + 1).Trim());
				}
			}
		}

		public string[] GetSectionNames()
		{
			return sectionNames.ToArray();
		}

		public FennedorMap GetSection(string section)
		{
			FennedorMap map;
			// An unknown section yields a new empty map, so values set on it are not stored.
			return sections.TryGetValue(section, out map) ? map : new FennedorMap();
		}

		public string GetValue(string section, string key, string defaultValue)
		{
			return GetSection(section).GetStringValueOrDefault(key, defaultValue);
		}

		public int GetValueInt(string section, string key, int defaultValue)
		{
			int value;
			// A missing key, or text that int.TryParse rejects such as "abc", gives defaultValue.
			return int.TryParse(GetValue(section, key, null), out value) ? value : defaultValue;
		}
	}
}
