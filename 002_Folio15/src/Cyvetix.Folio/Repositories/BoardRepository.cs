/*
 * Reads the board entries of a module's XML into Board items for the shared module-item loading.
 * Each board element under boards gives one item whose file path is resolved against the module
 * path. An exception part way logs a warning and returns the boards read so far.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Web;
using System.Net.Http;


using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cymetra;
using Cymetra.SQLite;
using System.IO;

namespace Cyvetix.Folio.Repositories
{
	public class BoardRepository : ModuleItemRepository
	{
		protected override ModuleItem GetDefaultItem (Module module)
		{
			return new Board ();
		}
		
		protected override List<ModuleItem> LoadItems (Module module)
		{
			var items = new List<ModuleItem> ();
			
			try {
				TrackParsingBegin (module);
				
				foreach (var bnode in TryParseItems(module.XmlNode.Element("boards"), "board")) {
					var item = new Board ();
					item.FilePath 		= LoadAttribute (bnode, "file", true, "");
					item.FilePath 		= MakeFileValue (module.Path, item.FilePath, "", true);
					item.IsHtml 		= LoadAttributeAsBool (bnode, "ishtml", false, false);
					
					LoadOptions (bnode, ref item.Options);
					
					// The Id is the resolved file path, so two boards naming the same file share
					// an Id.
					item.Id = item.FilePath;			
					item.Key 			= LoadAttribute (bnode, "key", false, "");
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
