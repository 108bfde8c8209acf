using System;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Specials repository: the specials of the current location, menus (OMF) in the location's "specials-file"
	/// </summary>
	public class SpecialsRepository : MenusRepository
	{
		/// <summary>
		/// Reads the same OMF menus from the location's "specials-file". An empty name yields no
		/// menus.
		/// </summary>
		protected override string MenuFile( Location location )
		{
			return location.Options.GetAsFile( "specials-file", "" );
		}
	}
}
