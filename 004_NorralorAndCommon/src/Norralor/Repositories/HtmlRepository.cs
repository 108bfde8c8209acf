/*
 * Builds one HtmlModule for each <htmlmodule> that applies to the current location, using the
 * location filter of its base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// HTML repository: one item per &lt;htmlmodule title&gt; for the current location, holding its &lt;item&gt; files
	/// </summary>
	public class HtmlRepository : LocationItemsRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				foreach( var hnode in LocationNodes( module, "htmlmodule" ) )
				{
					var item = new HtmlModule();
					item.Title = LoadAttribute( hnode, "title", false, "" );
					// Each <item> text is trimmed and turned into a file value under the module's
					// own path.
					item.Items = TryParseItems( hnode, "item", false ).Select( p => MakeFileValue( module.Path, p.Value.Trim(), "", true ) ).ToList();
					// The first file doubles as the id, and a module with no items gets "".
					item.Id = item.Items.FirstOrDefault() ?? "";
					
					LoadOptions( hnode, ref item.Options );
					
					items.Add( item );
				}
			}
			catch (Exception exc)
			{
				// On an exception the modules parsed so far are still returned.
				Diagnostics.WriteWarning( "'{0}' threw exception '{1}'", GetParsingName(), exc.Message );
			}
			
			return items;
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.HtmlModule();
		}
	}
}
