/*
 * Parses section elements into Section items, either for a module through LoadItems or for any
 * root and package through LoadFromXml. Both entry points start parse tracking and then share
 * ParseXml. Attribute values are read first and then overridden by options of the same meaning,
 * theme options fill the background, and image paths are resolved against the package path. A
 * section is dropped when reading its id, resolving its image or validating its title and image
 * throws.
 */
using Cyvetix.Folio.Api;
using Cymetra.UI;
using Cymetra.Validation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Cyvetix.Folio.Repositories
{
	public class SectionRepository : ModuleItemRepository
	{
		protected override ModuleItem GetDefaultItem(Module module)
		{
			return new Section();
		}

		protected override List<ModuleItem> LoadItems(Module module)
		{
			TrackParsingBegin(module);

			// Select recasts each Section as ModuleItem, because a List<Section> cannot be
			// returned as a List<ModuleItem>.
			return ParseXml(module.XmlNode.Element("sections"), module.PackageId, module.Path).Select<Section, ModuleItem>((Section i) => { return i; }).ToList();
		}

		public List<Section> LoadFromXml(XElement root, string packageId, string packagePath)
		{
			TrackParsingBegin(String.Format("Section {0}", packageId));

			return ParseXml(root, packageId, packagePath);
		}

		protected List<Section> ParseXml(XElement root, string packageId, string packagePath)
		{
			List<Section> items = new List<Section>();

			try {
				foreach(XElement node in TryParseItems(root, "section")) {
					Section section = new Section();

					// An exception from the id read skips only this section, whereas an exception
					// outside these inner try blocks ends the whole loop.
					try {
						section.Id = LoadAttribute(node, "id", true, "");
					} catch(Exception) {
						continue;
					}

					section.Title = LoadAttribute(node, "title", false, "");
					section.SubTitle = LoadAttribute(node, "subtitle", false, "");
					section.Order = LoadAttributeAsInt(node, "order", false, 500);
					section.ImagePath = LoadAttribute(node, "full", false, "");
					section.ThumbPath = LoadAttribute(node, "thumb", false, "");

					LoadCommands(node, packageId, packagePath, section);
					LoadOptions(node, ref section.Options);

					// Translate options to properties
					section.Title = section.Options.GetAsString("title", section.Title);
					section.SubTitle = section.Options.GetAsString("subtitle", section.SubTitle);
					section.Order = section.Options.GetAsInt("order", section.Order);
					section.ImagePath = section.Options.GetAsString("image", section.ImagePath);

					// Translate theme options
					section.Background.Alpha = section.Options.GetAsFloat("background-alpha", section.Background.Alpha);
					// Unlike alpha, which keeps its current value as the fallback, the color falls
					// back to Color.Clear.
					section.Background.Color = section.Options.GetAsColor("background-color", Color.Clear);
					section.Background.ImageLandscapePath = MakeFileValue(packagePath, section.Options.GetAsString("background-image-landscape", ""), "", false);
					section.Background.ImagePortraitPath = MakeFileValue(packagePath, section.Options.GetAsString("background-image-portrait", ""), "", false);

					// Normalize and validate
					try {
						// The image is resolved with true as the last argument and the thumbnail
						// with false; an exception here drops the section.
						section.ImagePath = MakeFileValue(packagePath, section.ImagePath, "", true);
					} catch(Exception) {
						continue;
					}

					section.ThumbPath = MakeFileValue(packagePath, section.ThumbPath, "", false);

					// The image option is rewritten with the resolved path, so later readers of
					// the options see the same value.
					section.Options.SetAsFile("image", section.ImagePath);

					// Sections parsed here carry only the package id, even when they are loaded
					// through a module.
					section.ModuleId = "";
					section.PackageId = packageId;
					section.ModuleType = "";

					// Skip sections with missing information
					try {
						Input.ValidateStringNullOrNotEmpty(section.Title, "title is required");
						Input.ValidateStringNullOrNotEmpty(section.ImagePath, "image (full) is required");
					} catch(Exception) {
						continue;
					}

					items.Add(section);
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return items;
		}
	}
}
