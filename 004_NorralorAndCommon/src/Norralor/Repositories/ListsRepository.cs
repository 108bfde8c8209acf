/*
 * Flattens the <item>s of every <list> that applies to the current location into a single list of
 * ListItems.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Lists repository: the &lt;item&gt;s (title, body) of the module's &lt;list&gt; for the current location
	/// </summary>
	public class ListsRepository : LocationItemsRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				foreach( var list in LocationNodes( module, "list" ) )
				{
					foreach( var inode in TryParseItems( list, "item", false ) )
					{
						var item = new ListItem();
						// Without an id attribute the id is the item's position across all lists,
						// so the third item overall gets "2".
						item.Id = LoadAttribute( inode, "id", false, items.Count.ToString() );
						// Title is required and body is optional.
						item.Title = LoadChildValue( inode, "title", true, "" );
						item.Body = LoadChildValue( inode, "body", false, "" );
						
						items.Add( item );
					}
				}
			}
			catch (Exception exc)
			{
				// On an exception the items parsed so far are still returned.
				Diagnostics.WriteWarning( "'{0}' threw exception '{1}'", GetParsingName(), exc.Message );
			}
			
			return items;
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.ListItem();
		}
	}
}
