/*
 * Lists every location loaded from the shell package into Globals.Locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Locations repository: the locations of the shell package (Globals.Locations)
	/// </summary>
	public class LocationsRepository : ModuleItemRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			TrackParsingBegin( module );
			
			// No per-location filtering happens here; the list is empty until LoadContent has run.
			return Globals.Locations.All.Cast<ModuleItem>().ToList();
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.Location();
		}
	}
}
