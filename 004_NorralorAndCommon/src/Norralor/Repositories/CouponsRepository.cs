/*
 * Supplies coupon module items. LoadItems marks the start of parsing for the module and returns a
 * list holding one new Coupon, and GetDefaultItem supplies a fresh Coupon.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Coupons repository.
	/// </summary>
	public class CouponsRepository : ModuleItemRepository
	{
		#region Constructors
		
		#endregion
		#region ModuleItemRepository
		
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				var item = new Coupon();
				items.Add( item );
				
			}
			catch (Exception exc)
			{
				// On an exception the warning is logged, and the list returned holds whatever was
				// added before the failure.
				Diagnostics.WriteWarning( "'{0}' threw exception '{1}'", GetParsingName(), exc.Message );
			}
			
			return items;
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.Coupon();
		}
		
		#endregion
	}
}
