using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Base of the content parsers: typed reads of attributes, child values and options of package XML,
	/// file and folder resolution against the package path, and the diagnostics they write.
	/// </summary>
	public class Parserbase : IDisposable
	{
		string _parsingName = "";

		public Diagnostics Diagnostics { get; private set; }

		public Parserbase() : this(new Diagnostics())
		{
		}

		public Parserbase(Diagnostics diagnostics)
		{
			Diagnostics = diagnostics;
		}

		public virtual void Dispose()
		{
		}

		public void TrackParsingBegin(string name)
		{
			_parsingName = name;
		}

		public string GetParsingName()
		{
			return _parsingName;
		}

		public IEnumerable<XElement> TryParseItems(XElement parent, string name, bool required = false)
		{
			var items = (parent != null) ? parent.Elements(name).ToList() : new List<XElement>();
			if (required && items.Count == 0)
				throw new Exception(string.Format("Missing required element '{0}'", name));
			return items;
		}

		public string LoadAttribute(XElement node, string name, bool required = false, string def = "")
		{
			var attribute = (node != null) ? node.Attribute(name) : null;
			if (attribute == null)
			{
				if (required)
					throw new Exception(string.Format("Missing required attribute '{0}'", name));
				return def;
			}
			return attribute.Value;
		}

		public T LoadAttribute<T>(XElement node, string name, bool required, T def)
		{
			return ConvertValue(LoadAttribute(node, name, required, null), def);
		}

		public bool LoadAttributeAsBool(XElement node, string name, bool required, bool def)
		{
			return LoadAttribute<bool>(node, name, required, def);
		}

		public int LoadAttributeAsInt(XElement node, string name, bool required, int def)
		{
			return LoadAttribute<int>(node, name, required, def);
		}

		public string LoadChildValue(XElement parent, string child, bool required = false, string def = "")
		{
			var element = (parent != null) ? parent.Element(child) : null;
			if (element == null)
			{
				if (required)
					throw new Exception(string.Format("Missing required element '{0}'", child));
				return def;
			}
			return element.Value;
		}

		public T LoadChildValue<T>(XElement parent, string child, bool required, T def = default(T))
		{
			return ConvertValue(LoadChildValue(parent, child, required, null), def);
		}

		public T LoadChildAttribute<T>(XElement parent, string child, string name, bool required, T def)
		{
			var element = (parent != null) ? parent.Element(child) : null;
			if (element == null && required)
				throw new Exception(string.Format("Missing required element '{0}'", child));
			return LoadAttribute<T>(element, name, required, def);
		}

		/// <summary>
		/// Reads the node's &lt;options&gt;&lt;option key="..."&gt;value&lt;/option&gt;&lt;/options&gt; into the list; a node without
		/// &lt;options&gt; that is itself a list of keyed values (&lt;metadata&gt;&lt;meta key="..."&gt;value&lt;/meta&gt;) gives those.
		/// </summary>
		public void LoadOptions(XElement node, ref OptionsList options)
		{
			if (options == null)
				options = new OptionsList();

			if (node == null)
				return;

			foreach (var option in (node.Element("options") ?? node).Elements())
			{
				string key = LoadAttribute(option, "key", false, "");
				if (!string.IsNullOrEmpty(key))
					options.Set(key, option.Value);
			}
		}

		/// <summary>
		/// Resolves a file name against the package path; the default when there is no such file (an exception when it is required).
		/// </summary>
		public string MakeFileValue(string basePath, string value, string def, bool required = false)
		{
			return MakeValue(basePath, value, def, required, File.Exists);
		}

		/// <summary>
		/// Resolves a folder name against the package path; the default when there is no such folder (an exception when it is required).
		/// </summary>
		public string MakePathValue(string basePath, string value, string def, bool required = false)
		{
			return MakeValue(basePath, value, def, required, Directory.Exists);
		}

		string MakeValue(string basePath, string value, string def, bool required, Func<string, bool> exists)
		{
			if (!string.IsNullOrWhiteSpace(value))
			{
				string path = Path.Combine(basePath ?? "", value.TrimStart('/'));
				if (exists(path))
					return path;
				if (exists(value))
					return value;
			}

			if (required)
			{
				Diagnostics.WriteWarning("'{0}': missing '{1}'", _parsingName, value);
				throw new Exception(string.Format("Required '{0}' was not found", value));
			}
			return def;
		}

		T ConvertValue<T>(string value, T def)
		{
			if (value == null)
				return def;

			try
			{
				if (typeof(T) == typeof(bool))
				{
					switch (value.Trim().ToLower())
					{
						case "true": case "1": case "yes": return (T)(object)true;
						case "false": case "0": case "no": return (T)(object)false;
					}
				}
				return (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				Diagnostics.WriteWarning("'{0}': '{1}' is not a {2}", _parsingName, value, typeof(T).Name);
				return def;
			}
		}
	}
}
