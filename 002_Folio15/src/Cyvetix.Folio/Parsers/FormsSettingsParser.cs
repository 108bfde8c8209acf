/*
 * Reads a "forms" element under root, records its startup attribute and parses each form child
 * with a fresh FormSettingsParser. A form whose parse returns false is left out. When no startup
 * id is given, the id of the first loaded form is used. A missing root or forms element still
 * returns true.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Parsers
{
	public class FormsSettingsParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, ref FormsSettings settings)
		{
			try {
				if(root != null) {
					XElement node = root.Element("forms");

					if(node != null) {
						settings.StartupId = LoadAttribute(node, "startup", false, "");

						foreach(XElement item in TryParseItems(node, "form")) {
							FormSettingsParser parser = new FormSettingsParser();

							FormSettings form = new FormSettings();
							if(parser.LoadFromXml(item, packageId, packagePath, ref form)) {
								settings.Forms.Add(form);
							}
						}

						// Ensure we always have a start up form
						if(string.IsNullOrWhiteSpace(settings.StartupId) && settings.Forms.Count > 0) {
							// For example, with no startup attribute and forms "a" then "b",
							// StartupId becomes "a".
							settings.StartupId = settings.Forms.First().Id;
						}
					}
				}

				return true;
			} catch(Exception ex) {
				Diagnostics.WriteWarning("FormsSettings threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
