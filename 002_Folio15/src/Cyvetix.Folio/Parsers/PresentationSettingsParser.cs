/*
 * Fills PresentationSettings from root. It reads an enabled flag that defaults to true. Only when
 * that flag is true does it load categories, the send and share server settings, the send copy
 * texts, and the forms nested inside the send element. A null root returns true, and an exception
 * is logged and returns false.
 */
using System;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Parsers;

namespace Cyvetix.Folio.Parsers
{
	public class PresentationSettingsParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, ref PresentationSettings settings)
		{
			try {
				if(root != null) {
					settings.Enabled = LoadAttributeAsBool(root, "enabled", false, true);

					// When enabled="false", the categories, send, share and forms settings are
					// left as they were.
					if(settings.Enabled == true) {
						foreach(XElement node in TryParseItems(root.Element("categories"), "category")) {
							settings.Categories.Add(node.Value);
						}

						// Send
						XElement sendNode = root.Element("send");
						// The send settings, their copy texts and the forms all come from the same
						// "send" element.
						settings.SendPackageServerURL = LoadAttribute(sendNode, "server", true, "");
						settings.SendPackageServerAPI = LoadAttribute(sendNode, "api", true, "");
						settings.SendHistoryURL = LoadAttribute(sendNode, "history", false, "");
						settings.SendIntroCopy = LoadChildValue(sendNode, "intro", false, "");
						settings.SendBodyCopy = LoadChildValue(sendNode, "body", false, "");
						settings.SendProposedCopy = LoadChildValue(sendNode, "proposed", false, "");
						settings.SendClosingCopy = LoadChildValue(sendNode, "closing", false, "");

						Diagnostics.WriteInfo("Send package server: {0}", settings.SendPackageServerURL);

						// Share
						XElement shareNode = root.Element("share");
						settings.SharePackageServerURL = LoadAttribute(shareNode, "server", true, "");
						settings.SharePackageServerAPI = LoadAttribute(shareNode, "api", true, "");

						Diagnostics.WriteInfo("Share package server: {0}", settings.SharePackageServerURL);

						FormsSettingsParser parser = new FormsSettingsParser();
						// A property cannot be passed by ref in C#, so the forms settings are
						// first taken into a local.
						FormsSettings formsSettings = settings.FormsSettings;
						// The result is ignored, so a failed forms parse does not make this method
						// return false.
						parser.LoadFromXml(sendNode, packageId, packagePath, ref formsSettings);
					}
				}

				return true;
			} catch(Exception ex) {
				Diagnostics.WriteWarning("PresentationSettings threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
