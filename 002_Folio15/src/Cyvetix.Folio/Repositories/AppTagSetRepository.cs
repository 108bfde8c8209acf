/*
 * Builds one TagSet for each tagset child of root. Each TagSet gets a lower-cased id, a title that
 * defaults to "Tagset", an options map from lower-cased value to display text, and a list of
 * defaults with no repeats. An exception ends parsing, logs a warning with the package id and
 * returns the tag sets completed so far.
 */
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Cyvetix.Folio.Repositories
{
	public class TagSetRepository : Parserbase
	{
		public List<TagSet> LoadFromXml(XElement root, string packageId, string packagePath)
		{
			List<TagSet> tagsets = new List<TagSet>();

			try {
				foreach(XElement node in TryParseItems(root, "tagset")) {
					TagSet tagset = new TagSet();

					tagset.Id = LoadAttribute(node, "id", true, "").ToLower();
					tagset.Title = LoadChildValue(node, "title", true, "Tagset");

					foreach(XElement option in TryParseItems(node.Element("options"), "option", true)) {
						// The value attribute falls back to the option's lower-cased text. The
						// first option with a given key wins, so values "Red" then "red" keep only
						// the first.
						string value = LoadAttribute(option, "value", true, option.Value.ToLower());

						if(!tagset.Options.ContainsKey(value.ToLower())) {
							tagset.Options.Add(value.ToLower(), option.Value);
						}
					}

					XElement optionsNode = node.Element("options");
					if(optionsNode != null) {
						// A default of "Red, blue,,Green" yields red, blue and green: empty
						// entries are dropped and each name is trimmed and lower-cased.
						foreach(string defaultName in LoadAttribute(optionsNode, "default", false, "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) {
							if(!tagset.Defaults.Contains(defaultName.Trim().ToLower())) {
								tagset.Defaults.Add(defaultName.Trim().ToLower());
							}
						}
					}

					tagsets.Add(tagset);
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("Package '{0}' threw exception '{1}' while parsing TagSets", packageId, ex.Message);
			}

			return tagsets;
		}
	}
}
