/*
 * Turns each link child of a module's links element into a Link item. Each item takes its Id from
 * the url and has its thumbnail resolved against the module path with MakeFileValue. An exception
 * ends the loop, logs a warning and returns the links read so far.
 */
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Repositories;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Cyvetix.Folio.Repositories
{
	public class LinksRepository : ModuleItemRepository
	{
		public LinksRepository() { }

		protected override ModuleItem GetDefaultItem(Module module)
		{
			return new Link();
		}

		protected override List<ModuleItem> LoadItems(Module module)
		{
			List<ModuleItem> items = new List<ModuleItem>();

			try {
				TrackParsingBegin(module);

				foreach(XElement node in TryParseItems(module.XmlNode.Element("links"), "link")) {
					Link link = new Link();

					link.Title = LoadAttribute(node, "title", false, "");
					link.Description = LoadAttribute(node, "description", false, "");
					link.Url = LoadAttribute(node, "url", true, "");
					link.ThumbPath = LoadAttribute(node, "thumb", false, "");
					// The thumbnail is passed with true as the last argument, while every image
					// path in the kiosk parser passes false.
					link.ThumbPath = MakeFileValue(module.Path, link.ThumbPath, "", true);

					// Two links with the same url therefore get the same Id.
					link.Id = link.Url;
					link.Key = LoadAttribute(node, "key", false, "");

					link.ModuleId = module.Id;
					link.PackageId = module.PackageId;
					link.ModuleType = module.Type;

					items.Add(link);
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return items;
		}
	}
}
