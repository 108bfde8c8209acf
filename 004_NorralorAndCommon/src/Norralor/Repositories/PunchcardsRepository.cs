/*
 * Builds one Punchcard for each <card> in every <cards> node that LocationNodes yields for the
 * module. Each card gets its options, its <metadata><meta key> pairs, its id, a folder made from
 * the module path, the current location's DTOLocation (empty without a location) and a BusinessId.
 * A card is added only after all these steps, so an exception is logged as a warning, drops that
 * card and returns the cards read before it.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Punch cards repository: the &lt;card&gt;s of the module's &lt;cards&gt; for the current location
	/// </summary>
	public class PunchcardsRepository : LocationItemsRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				foreach( var cards in LocationNodes( module, "cards" ) )
				{
					// cards of one location are punched at that location, the others at the business
					bool bForLocation = !string.IsNullOrEmpty( LoadAttribute( cards, "location", false, "" ) );
					
					foreach( var cnode in TryParseItems( cards, "card", false ) )
					{
						var card = new Punchcard();
						
						LoadOptions( cnode, ref card.Options );
						foreach( var mnode in TryParseItems( cnode.Element( "metadata" ), "meta", false ) )
							card.Metadata.Set( LoadAttribute( mnode, "key", true, "" ), mnode.Value );
						
						card.Id = LoadAttribute( cnode, "id", true, "" );
						// Trailing slashes are cut from the made path, so "cards/gold/" becomes
						// "cards/gold".
						card.Folder = MakePathValue( module.Path, LoadAttribute( cnode, "folder", false, "" ), "", false ).TrimEnd( '/' );
						card.LocationId = ( Globals.Locations.Current == null ) ? "" : Globals.Locations.Current.DTOLocation;
						card.BusinessId = bForLocation ? "" : Globals.Shell.Options.GetAsString( "dto-business", "" );
						
						items.Add( card );
					}
				}
			}
			catch (Exception exc)
			{
				Diagnostics.WriteWarning( "'{0}' threw exception '{1}'", GetParsingName(), exc.Message );
			}
			
			return items;
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.Punchcard();
		}
	}
}
