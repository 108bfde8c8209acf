/*
 * Turns the OMF file named by the current location's "services-file" option into Service items.
 * Each <menu> under <omf><menus> becomes a Service, each <menu_group> in its <menu_groups> becomes
 * a ServiceGroup, and each <menu_item> in that group's <menu_items> becomes a ServiceListing. The
 * code follows the same walk as the products reader, only with service types. No current location,
 * or no such option, yields an empty list. A failure is logged as a warning, and the services
 * completed before it are kept.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Services repository: the services of the current location, groups and listings in the OMF menu form in the location's "services-file"
	/// </summary>
	public class ServicesRepository : ModuleItemRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				if( ( Globals.Locations.Current != null ) && Globals.Locations.Current.Options.HasFile( "services-file" ) )
				{
					var file = Globals.Locations.Current.Options.GetAsFile( "services-file", "" );
					// A root element other than <omf> makes Element return null, so the following
					// line throws; the catch below then turns this into a warning and an empty
					// result.
					var omf = XDocument.Load( file ).Element( "omf" );
					
					foreach( var mnode in TryParseItems( omf.Element( "menus" ), "menu", false ) )
					{
						var item = new Service();
						item.Uid = LoadAttribute( mnode, "uid", false, "" );
						// Id is set to the uid attribute, so two menus with the same uid get the
						// same Id.
						item.Id = item.Uid;
						item.Name = LoadAttribute( mnode, "name", false, "" );
						item.Description = LoadChildValue( mnode, "menu_description", false, "" );
						item.Groups = new List<ServiceGroup>();
						
						foreach( var gnode in TryParseItems( mnode.Element( "menu_groups" ), "menu_group", false ) )
						{
							var group = new ServiceGroup();
							group.Uid = LoadAttribute( gnode, "uid", false, "" );
							group.Name = LoadAttribute( gnode, "name", false, "" );
							group.Description = LoadChildValue( gnode, "menu_group_description", false, "" );
							group.Items = new List<ServiceListing>();
							
							foreach( var inode in TryParseItems( gnode.Element( "menu_items" ), "menu_item", false ) )
							{
								var listing = new ServiceListing();
								listing.Uid = LoadAttribute( inode, "uid", false, "" );
								listing.Name = LoadChildValue( inode, "menu_item_name", false, "" );
								listing.Description = LoadChildValue( inode, "menu_item_description", false, "" );
								listing.Price = LoadChildValue( inode, "menu_item_price", false, "" );
								// The group's name and uid are copied onto every listing; a
								// listing keeps no link to its ServiceGroup.
								listing.Group = group.Name;
								listing.GroupUid = group.Uid;
								// Image URLs are read from the item node, with the services file
								// path passed along.
								listing.Images = MenusRepository.LoadImageUrls( inode, file );
								group.Items.Add( listing );
							}
							
							item.Groups.Add( group );
						}
						
						items.Add( item );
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
			return new Norralor.Models.Service();
		}
	}
}
