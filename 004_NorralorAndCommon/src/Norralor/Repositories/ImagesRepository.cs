using System;
using System.Collections.Generic;
using Cyvetix.Folio.Api;
using Norralor.Models;

namespace Norralor.Repositories
{
	/// <summary>
	/// Images repository: the &lt;image&gt;s of the module's &lt;images&gt; for the current location; an image's Id is its full size file
	/// </summary>
	public class ImagesRepository : LocationItemsRepository
	{
		protected override List<ModuleItem> LoadItems( Cyvetix.Folio.Api.Module module )
		{
			var items = new List<ModuleItem>();
			
			try
			{
				TrackParsingBegin( module );
				
				foreach( var images in LocationNodes( module, "images" ) )
				{
					foreach( var inode in TryParseItems( images, "image", false ) )
					{
						var item = new Image();
						// "full" is required. An image whose full file resolves empty is skipped,
						// so every kept image has a non-empty Id.
						item.Id = MakeFileValue( module.Path, LoadAttribute( inode, "full", true, "" ), "", false );
						if( string.IsNullOrEmpty( item.Id ) )
							continue;
						
						// The thumb file and the full file both go to ResolveThumbnail, even when
						// "thumb" is absent and its value is empty.
						item.ThumbPath = ResolveThumbnail( MakeFileValue( module.Path, LoadAttribute( inode, "thumb", false, "" ), "", false ), item.Id );
						item.Medium = MakeFileValue( module.Path, LoadAttribute( inode, "medium", false, "" ), "", false );
						item.Description = LoadAttribute( inode, "title", false, "" );
						item.Group = LoadAttribute( inode, "group", false, "" );
						item.YouTubeId = LoadAttribute( inode, "youtube", false, "" );
						// Width and height stay 0 when the attributes are absent.
						item.OriginalWidth = LoadAttribute<int>( inode, "width", false, 0 );
						item.OriginalHeight = LoadAttribute<int>( inode, "height", false, 0 );
						
						LoadOptions( inode, ref item.Options );
						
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
			return new Norralor.Models.Image();
		}
	}
}
