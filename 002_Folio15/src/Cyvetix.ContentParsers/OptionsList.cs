using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Cymetra.UI;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Key/value options of a content element (&lt;options&gt;&lt;option key="..."&gt;value&lt;/option&gt;&lt;/options&gt;), read as typed values.
	/// </summary>
	public class OptionsList
	{
		Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public OptionsList()
		{
		}

		public OptionsList(OptionsList copyFrom)
		{
			foreach (var pair in copyFrom._values)
				_values[pair.Key] = pair.Value;
		}

		public IEnumerable<string> Keys
		{
			get { return _values.Keys; }
		}

		public bool Has(string key)
		{
			return _values.ContainsKey(key);
		}

		public void Set(string key, string value)
		{
			_values[key] = value;
		}

		public string GetAsString(string key, string def = "")
		{
			string value;
			return _values.TryGetValue(key, out value) ? value : def;
		}

		public int GetAsInt(string key, int def = 0)
		{
			int value;
			return int.TryParse(GetAsString(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : def;
		}

		public float GetAsFloat(string key, float def)
		{
			float value;
			return float.TryParse(GetAsString(key, ""), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : def;
		}

		public bool GetAsBool(string key, bool def)
		{
			switch (GetAsString(key, "").Trim().ToLower())
			{
				case "true": case "1": case "yes": return true;
				case "false": case "0": case "no": return false;
				default: return def;
			}
		}

		/// <summary>
		/// Reads a colour written "#RRGGBB", "#AARRGGBB" or "r,g,b[,a]".
		/// </summary>
		public Color GetAsColor(string key, Color def)
		{
			string value = GetAsString(key, "").Trim();

			try
			{
				if (value.StartsWith("#"))
				{
					uint argb = uint.Parse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
					if (value.Length == 7)
						return Color.FromRGBA((int)(argb >> 16) & 255, (int)(argb >> 8) & 255, (int)argb & 255, 255);
					if (value.Length == 9)
						return Color.FromRGBA((int)(argb >> 16) & 255, (int)(argb >> 8) & 255, (int)argb & 255, (int)(argb >> 24) & 255);
				}
				else
				{
					var parts = value.Split(',');
					if (parts.Length == 3 || parts.Length == 4)
						return Color.FromRGBA(int.Parse(parts[0].Trim()), int.Parse(parts[1].Trim()), int.Parse(parts[2].Trim()), parts.Length == 4 ? int.Parse(parts[3].Trim()) : 255);
				}
			}
			catch (FormatException)
			{
			}
			catch (OverflowException)
			{
			}

			return def;
		}

		/// <summary>
		/// Sets an option to a file path (as resolved by Parserbase.MakeFileValue).
		/// </summary>
		public void SetAsFile(string key, string path)
		{
			Set(key, path);
		}

		public bool HasFile(string key)
		{
			return File.Exists(GetAsString(key, ""));
		}

		/// <summary>
		/// Gets an option as a path to an existing file, else the default.
		/// </summary>
		public string GetAsFile(string key, string def)
		{
			return HasFile(key) ? GetAsString(key, "") : def;
		}

		/// <summary>
		/// The options as a JSON object for page scripts, with the given caption colour as "caption-color" unless an option sets it.
		/// </summary>
		public string ToJSON(Color captionColor)
		{
			var values = new Dictionary<string, string>(_values);
			if (!values.ContainsKey("caption-color"))
				values["caption-color"] = "#" + captionColor.ToHex();
			return JsonConvert.SerializeObject(values);
		}
	}
}
