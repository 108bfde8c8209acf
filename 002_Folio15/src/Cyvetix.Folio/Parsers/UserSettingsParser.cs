/*
 * Fills user settings in place from a user-settings element and returns false only when parsing
 * throws.
 */
using System;
using System.Xml.Linq;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Parsers
{
	public class UserSettingsParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, ref UserSettings settings)
		{
			try {
				// A null root is not an error: the settings stay as they were and true is
				// returned.
				if(root != null) {
					settings.Enabled = LoadAttributeAsBool(root, "enabled", false, true);

					if(settings.Enabled == true) {
						// Authentication
						XElement authNode = root.Element("authentication");
						if(authNode != null) {
							settings.Authentication.Enabled = LoadAttributeAsBool(authNode, "enabled", false, true);
							// The URL is required only when authentication is enabled.
							settings.Authentication.Url = LoadAttribute(authNode, "url", settings.Authentication.Enabled, "");
							settings.Authentication.SuccessContains = LoadAttribute(authNode, "success-contains", false, "");

							foreach(XElement node in TryParseItems(authNode, "bypass")) {
								// Bypass names are appended to the existing list.
								settings.Authentication.BypassUsernames.Add(node.Value);
							}
						}

						// Forms settings are read from the same root element, and only when user
						// settings are enabled.
						FormsSettingsParser parser = new FormsSettingsParser();
						FormsSettings formsSettings = settings.FormsSettings;
						parser.LoadFromXml(root, packageId, packagePath, ref formsSettings);
					}
				}

				return true;
			} catch(Exception ex) {
				Diagnostics.WriteWarning("UserSettings threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
