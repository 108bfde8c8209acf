/*
 * Makes one UrlModule for each <urlmodule> node that LocationNodes yields for the module. The url
 * attribute becomes both Url and Id, and the browser attribute becomes BrowserType, with
 * "internal" passed as its default. A failure is logged as a warning, and the items read so far
 * are returned.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// URL repository: one item per &lt;urlmodule url browser="internal|external"&gt; for the current location
	/// </summary>
	public class UrlRepository : LocationItemsRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				foreach( var unode in LocationNodes( module, "urlmodule" ) )
				{
					var item = new UrlModule();
					item.Url = LoadAttribute( unode, "url", true, "" );
					item.BrowserType = LoadAttribute( unode, "browser", false, "internal" );
					item.Id = item.Url;
					
					items.Add( item );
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
			return new Norralor.Models.UrlModule();
		}
	}
}
