/*
 * Reads hotspot definitions from an XML element into CommandHotspot objects and appends them to
 * the caller's list. It follows the button parser: asCommands switches the source element from
 * "hotspots" to "commands", changes the flag passed for id and asset, and routes each result
 * through CommandHotspot.FromReference. A null root or an exception returns false, and only the
 * exception is logged.
 */
using System;
using Cyvetix.Folio.Api;
using System.Xml.Linq;
using System.Collections.Generic;

namespace Cyvetix.Folio.Parsers
{
	public class CommandHotspotParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, bool asCommands, ref List<CommandHotspot> hotspots)
		{
			try {
				if(root != null) {
					XElement node = null;

					if(!asCommands) {
						node = root.Element("hotspots");
					} else {
						node = root.Element("commands");
					}

					foreach(XElement button in TryParseItems(node, "hotspot")) {
						CommandHotspot htsp = new CommandHotspot();

						htsp.Id = LoadAttribute(button, "id", !asCommands, "");
						htsp.Title = LoadAttribute(button, "title", false, "");
						htsp.AssetId = LoadAttribute(button, "asset", !asCommands, "");
						htsp.Ref = LoadAttribute(button, "ref", false, "");
						htsp.Base = LoadAttribute(button, "base", false, "");
						// Hotspots read no icon, so only RefPath is given the package path.
						htsp.RefPath = packagePath;

						if(asCommands) {
							htsp = CommandHotspot.FromReference(htsp);
						}

						hotspots.Add(htsp);
					}

					return true;
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("CommandHotspot parser threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
