/*
 * Loads kiosk options and images from root into a caller-owned KioskSettings. Three image options,
 * when present, are replaced by file values built from the package path and their raw text with
 * MakeFileValue. Each image child gives a full path resolved the same way, plus its own options. A
 * null root returns true, and an exception is logged and returns false.
 */
using System;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Forms;

namespace Cyvetix.Folio.Parsers
{
	public class KioskSettingsParser : ParserBase
	{
		public bool LoadFromXml(XElement root, string packageId, string packagePath, ref KioskSettings settings)
		{
			try {
				if(root != null) {
					LoadOptions(root, ref settings.Options);

					if(settings.Options.Has("background-image-landscape")) {
						string path = settings.Options.GetAsString("background-image-landscape", "");
						settings.Options.SetAsFile("background-image-landscape", MakeFileValue(packagePath, path, "", false));
					}

					if(settings.Options.Has("overlay-image-landscape")) {
						string path = settings.Options.GetAsString("overlay-image-landscape", "");
						settings.Options.SetAsFile("overlay-image-landscape", MakeFileValue(packagePath, path, "", false));
					}

					if(settings.Options.Has("logo-image")) {
						string path = settings.Options.GetAsString("logo-image", "");
						settings.Options.SetAsFile("logo-image", MakeFileValue(packagePath, path, "", false));
					}

					foreach(XElement node in TryParseItems(root.Element("images"), "image")) {
						KioskImage image = new KioskImage();
						// The raw attribute text is read first and then overwritten by its
						// resolved file value.
						image.FullPath = LoadAttribute(node, "full", false, "");

						image.FullPath = MakeFileValue(packagePath, image.FullPath, "", false);
						LoadOptions(node, ref image.Options);

						settings.Images.Add(image);
					}
				}

				return true;
			} catch(Exception ex) {
				Diagnostics.WriteWarning("KioskSettings threw exception '{0}'", ex.Message);
			}

			return false;
		}
	}
}
