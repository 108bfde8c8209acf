/*
 * Reads a module's page entries into HtmlPage items, resolving the html file, root folder and
 * optional thumbnail against the module path. The resolved html path also becomes the item's Id.
 * An exception part way logs a warning and returns the pages already read.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web;
using System.Net.Http;

using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Repositories
{
	public class HtmlRepository : ModuleItemRepository
	{
		protected override ModuleItem GetDefaultItem (Module module)
		{
			return new HtmlPage ();
		}
		
		protected override List<ModuleItem> LoadItems (Module module)
		{
			var items = new List<ModuleItem> ();
			
			try {
				TrackParsingBegin (module);
				
				foreach (var pnode in TryParseItems(module.XmlNode.Element("pages"), "page")) {
					var item = new HtmlPage ();
					item.Description 	= LoadAttribute (pnode, "title", false, "");
					item.HtmlPath 		= LoadAttribute (pnode, "html", true, "");
					item.HtmlPath 		= MakeFileValue (module.Path, item.HtmlPath, "", true);
					item.RootPath 		= LoadAttribute (pnode, "root", true, "");
					item.RootPath 		= MakePathValue (module.Path, item.RootPath, "", true);
					item.ThumbPath 		= LoadAttribute (pnode, "thumb", false, "");
					item.ThumbPath 		= MakeFileValue (module.Path, item.ThumbPath, "", false);
					
					// ensure root path has proper hierarchical format
					if (item.RootPath.Length > 0 && item.RootPath.Substring (item.RootPath.Length - 1) != "/")
						item.RootPath += "/";
					
					item.Id = item.HtmlPath;
					item.Key 			= LoadAttribute (pnode, "key", false, "");
					item.ModuleId 		= module.Id;
					item.PackageId 		= module.PackageId;
					item.ModuleType 	= module.Type;
					
					items.Add (item);
				}	
				
			} catch (Exception ex) {
				Diagnostics.WriteWarning ("'{0}' threw exception '{1}'", GetParsingName (), ex.Message);
			}
			
			return items;
		}
	}
	

}
