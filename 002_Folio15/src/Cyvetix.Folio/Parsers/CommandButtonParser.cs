/*
 * Reads button definitions from an XML element into CommandButton objects and appends them to the
 * caller's list. The asCommands flag picks the "commands" child instead of "buttons", passes false
 * instead of true as the third LoadAttribute argument for id and asset, and sends each result
 * through CommandButton.FromReference. A null root returns false without logging, and an exception
 * is logged as a warning and also returns false.
 */
using System;
using Cyvetix.Folio.Api;
using System.Xml.Linq;
using System.Collections.Generic;

namespace Cyvetix.Folio.Parsers
{
	public class CommandButtonParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, bool asCommands, ref List<CommandButton> buttons)
		{
			try {
				if(root != null) {
					XElement node = null;

					if(!asCommands) {
						node = root.Element("buttons");
					} else {
						node = root.Element("commands");
					}

					foreach(XElement button in TryParseItems(node, "button")) {
						CommandButton btn = new CommandButton();

						btn.Id = LoadAttribute(button, "id", !asCommands, "");
						btn.Title = LoadAttribute(button, "title", false, "");
						btn.AssetId = LoadAttribute(button, "asset", !asCommands, "");
						btn.Icon = LoadAttribute(button, "icon", false, "");
						btn.Ref = LoadAttribute(button, "ref", false, "");
						btn.Base = LoadAttribute(button, "base", false, "");
						// Align is lower-cased, so align="Right" is stored as "right".
						btn.Align = LoadAttribute(button, "align", false, "").ToLower();
						// One chained assignment gives both RefPath and IconPath the package path.
						btn.RefPath = btn.IconPath = packagePath;
						btn.InKiosk = LoadAttribute<bool>(button, "inkiosk", false, false);

						if(asCommands) {
							btn = CommandButton.FromReference(btn);
						}

						// Buttons added before an exception stay in the list even though the
						// method then returns false.
						buttons.Add(btn);
					}

					return true;
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("CommandButton parser threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
