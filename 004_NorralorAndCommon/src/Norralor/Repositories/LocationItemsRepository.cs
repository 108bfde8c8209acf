using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;

namespace Norralor.Repositories
{
	/// <summary>
	/// Base of the repositories whose module holds its items in nodes (&lt;cards&gt;, &lt;images&gt;, &lt;list&gt;, ...)
	/// with a "location" attribute: a comma separated list of location ids, or empty for every location.
	/// </summary>
	public abstract class LocationItemsRepository : ModuleItemRepository
	{
		/// <summary>
		/// Returns the `name` children whose "location" list is empty or, after trimming, contains
		/// the current location Id. For example, " 3, 7" matches "7". With no current location,
		/// only nodes with an empty location or an empty entry in the list match.
		/// </summary>
		protected IEnumerable<XElement> LocationNodes( Module module, string name )
		{
			var current = ( Globals.Locations.Current == null ) ? "" : Globals.Locations.Current.Id;
			
			return module.XmlNode.Elements( name ).Where( e => {
				var locations = LoadAttribute( e, "location", false, "" );
				return string.IsNullOrEmpty( locations ) || locations.Split( ',' ).Select( l => l.Trim() ).Contains( current );
			} ).ToList();
		}
	}
}
