/*
 * Reads the menus of the current location from its OMF XML file and builds Menu, MenuGroup and
 * MenuListing objects. The module's own XML is not consulted; the file comes from MenuFile, which
 * subclasses can override. Image URLs of listings that are local paths are resolved against the
 * menu file's folder. Without a current location or a file, and on any error, the result is empty.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Menus repository: the menus (OMF &lt;menus&gt;) of the current location's file
	/// </summary>
	public class MenusRepository : ModuleItemRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				// With no current location or no file the list stays empty.
				if( Globals.Locations.Current != null )
				{
					var file = MenuFile( Globals.Locations.Current );
					if( !string.IsNullOrEmpty( file ) )
						items = LoadMenus( file );
				}
			}
			catch (Exception exc)
			{
				Diagnostics.WriteWarning( "'{0}' threw exception '{1}'", GetParsingName(), exc.Message );
			}
			
			return items;
		}
		
		protected virtual string MenuFile( Location location )
		{
			return location.File;
		}
		
		protected List<ModuleItem> LoadMenus( string file )
		{
			var items = new List<ModuleItem>();
			// The document's root must be <omf>; any other root makes omf null, and the next line
			// then throws.
			var omf = XDocument.Load( file ).Element( "omf" );
			
			foreach( var mnode in TryParseItems( omf.Element( "menus" ), "menu", false ) )
			{
				var menu = new Menu();
				menu.Uid = LoadAttribute( mnode, "uid", false, "" );
				// The menu's id is its uid, and a menu with no uid gets "".
				menu.Id = menu.Uid;
				menu.Name = LoadAttribute( mnode, "name", false, "" );
				menu.Description = LoadChildValue( mnode, "menu_description", false, "" );
				menu.Groups = new List<MenuGroup>();
				
				foreach( var gnode in TryParseItems( mnode.Element( "menu_groups" ), "menu_group", false ) )
				{
					var group = new MenuGroup();
					group.Uid = LoadAttribute( gnode, "uid", false, "" );
					group.Name = LoadAttribute( gnode, "name", false, "" );
					group.Description = LoadChildValue( gnode, "menu_group_description", false, "" );
					group.Items = new List<MenuListing>();
					
					foreach( var inode in TryParseItems( gnode.Element( "menu_items" ), "menu_item", false ) )
					{
						var listing = new MenuListing();
						listing.Uid = LoadAttribute( inode, "uid", false, "" );
						listing.Name = LoadChildValue( inode, "menu_item_name", false, "" );
						listing.Description = LoadChildValue( inode, "menu_item_description", false, "" );
						listing.Price = LoadChildValue( inode, "menu_item_price", false, "" );
						// Each listing keeps its group's name and uid so that it can be shown or
						// found without the group.
						listing.Group = group.Name;
						listing.GroupUid = group.Uid;
						listing.Images = LoadImageUrls( inode, file );
						group.Items.Add( listing );
					}
					
					menu.Groups.Add( group );
				}
				
				items.Add( menu );
			}
			
			return items;
		}
		
		/// <summary>
		/// The &lt;image_url type="Thumbnail|Full" width height&gt; of an OMF item; a local url is relative to the item's file.
		/// </summary>
		public static List<ImageUrl> LoadImageUrls( XElement item, string file )
		{
			var images = new List<ImageUrl>();
			var urls = item.Element( "menu_item_image_urls" );
			
			if( urls != null )
			{
				foreach( var unode in urls.Elements( "image_url" ) )
				{
					var image = new ImageUrl();
					// Remote URLs are kept exactly as given.
					image.Url = unode.Value.Trim();
					if( image.IsLocal )
						image.Url = System.IO.Path.Combine( System.IO.Path.GetDirectoryName( file ), image.Url );
					
					ImageUrlType type;
					// Matched case-insensitively, so "thumbnail" is accepted; an unknown or
					// missing type leaves Type at its default.
					if( Enum.TryParse<ImageUrlType>( ( string )unode.Attribute( "type" ) ?? "", true, out type ) )
						image.Type = type;
					
					// An absent width or height attribute is passed on as null.
					image.Width = LocationsParser.ParseFloat( ( string )unode.Attribute( "width" ) );
					image.Height = LocationsParser.ParseFloat( ( string )unode.Attribute( "height" ) );
					images.Add( image );
				}
			}
			
			return images;
		}
		
		protected override ModuleItem GetDefaultItem( Cyvetix.Folio.Api.Module module )
		{
			return new Norralor.Models.Menu();
		}
	}
}
