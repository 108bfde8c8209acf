/*
 * Reads a module's image entries into GalleryImage items and presents them as a viewer collection
 * of image pages. LoadItems keeps only entries whose full image resolves. AsPages makes one page
 * per typed item, attaches the module's hotspot assets and then the image's own, and sets up pin
 * choices. ProcessItems runs image processing for every page AsPages builds through one pool.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Web;
using System.Net.Http;
using System.IO;

using Cymetra;


using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cymetra.Viewer;

namespace Cyvetix.Folio.Repositories
{
	public class GalleryImageRepository : ModuleItemRepository
	{
		public static Models.Issue AsPages (Module module)
		{
			var pages = new Models.Issue ();
			pages.Collection = new Cymetra.Viewer.Collection (module.Id);
			pages.Collection.Title = module.Title;
			pages.Collection.Path = module.Path;
			pages.ModuleId = module.Id;
			pages.Id = "UNKNOWN-ID";
			pages.ModuleType = module.Type;
			pages.PackageId = module.PackageId;
			pages.Key = "UNKNOWN-KEY";
			
			var pinContext = new PinItemContext ();
			pinContext.AddType (PinItemType.OneToSlides, "Current image");

			// The all-images slide choice is offered only when the module holds more than one
			// image.
			if (module.GetTypedItems<GalleryImage> ().Count > 1)
				pinContext.AddType (PinItemType.AllToSlides, "All images");
				
			pinContext.AddType (PinItemType.OneToGallery, "Current image");
			pinContext.AddType (PinItemType.AllToGallery, "All images");
			
			// Both single pin types pin the module's current image, and both all types pin every
			// image in list order.
			pinContext.Resolver = delegate(PinItemType type, List<PinItem> pinItems) {
				if (type == PinItemType.OneToSlides || type == PinItemType.OneToGallery)
					pinItems.Add(new PinItem(module.GetCurrentTypedItem<GalleryImage>()));
				else if (type == PinItemType.AllToSlides || type == PinItemType.AllToGallery) {
					for (int i=0; i < module.GetTypedItems<GalleryImage>().Count; i++)
						pinItems.Add (new PinItem(module.GetTypedItems<GalleryImage>()[i]));
				}
			};
			pages.PinItemContext = pinContext;
			
			var items = module.GetTypedItems<GalleryImage>();
			var index = 0;
			
			foreach (var item in items)
			{
				// Pages are numbered from 0 here, so the third image gets id and Definition "2".
				var page = new Cymetra.Viewer.Page (index.ToString(), pages.Collection);
				page.Type = Cymetra.Assets.PageContentType.Image;
				page.Title = item.Description;
				page.Data = item;
				page.Definition = index.ToString();

				page.UseProgressiveLoading = true;
				page.SetSourceImagePathComponents(item.GetImagePath(ImagePathType.Full),
				                                  item.GetImagePath(ImagePathType.Full),
				                                  item.GetImagePath(ImagePathType.Progressive));
				
				pages.Collection.Pages.Add (page);
				
				// Each page gets the assets of all module-level hotspots, then those of the
				// image's own hotspots. A hotspot whose asset Find returns null adds nothing.
				foreach (var hotspot in module.Hotspots)
				{
					var asset = AppManager.Content.Shell.Assets.Find(hotspot.AssetId);
					if (asset != null)
						page.Assets.Add(asset);
				}
				
				foreach (var hotspot in item.Hotspots)
				{
					var asset = AppManager.Content.Shell.Assets.Find(hotspot.AssetId);
					if (asset != null)
						page.Assets.Add(asset);
				}
				
				index++;
			}
			
			return pages;
		}

		protected override bool ProcessItems (Module module, ref ProcessingStatus status)
		{
			status.WriteLogMessage ("Processing {0}...", module.Title);	
			
			// There is one pool for the whole module with a job per page, so progress spans all
			// images.
			var pool = new ProcessingPool<Cymetra.Viewer.Page> (4);
			
			// convert images to pages
			var pdfDoc = GalleryImageRepository.AsPages(module);
			
			foreach (var page in pdfDoc.Collection.Pages)
			{
				pool.AddJob (page, delegate(Page obj) {
					obj.ProcessImages();
				});
			}
			
			// ref parameters cannot be captured by anonymous methods, so status is copied to a
			// local for the progress handler.
			var currentStatus = status;
			pool.ProgressUpdate += delegate(object sender, ProgressUpdateEventArgs data) {
				currentStatus.WriteStatusChange(data.PercentComplete);					
			};
			
			pool.ProcessJobs();
			
			return true;
		}
		
		protected override ModuleItem GetDefaultItem (Module module)
		{
			return new GalleryImage ();
		}
		
		protected override List<ModuleItem> LoadItems (Module module)
		{
			var items = new List<ModuleItem> ();
			
			try {
				TrackParsingBegin (module);
				
				foreach (var inode in TryParseItems(module.XmlNode.Element("images"), "image")) {
					var item = new GalleryImage ();
					item.ImagePath 		= LoadAttribute (inode, "full", true, "");
					item.ImagePath 		= MakeFileValue (module.Path, item.ImagePath, "", true);
					
					// Entries whose full image does not resolve to a non-empty path are dropped
					// entirely.
					if (!string.IsNullOrEmpty (item.ImagePath)) {
						item.Description 	= LoadAttribute (inode, "name", false,  "");
						// The name attribute wins; title is read only when name is missing or
						// empty.
						if (string.IsNullOrEmpty(item.Description))
							item.Description 	= LoadAttribute (inode, "title", false, "");
						
						item.ThumbPath		= LoadAttribute (inode, "thumb", false, "");
						item.ThumbPath 		= MakeFileValue (module.Path, item.ThumbPath, "", false);
						item.ThumbPath      = ResolveThumbnail(item.ThumbPath, item.ImagePath);
						
						item.Group 			= LoadAttribute (inode, "group", false,  "");
						
						LoadOptions (inode, ref item.Options);
						LoadCommands (inode, module.Id, module.Path, item);		
						
						// The Id is the file name alone, so two images with the same name in
						// different folders share an Id.
						item.Id = Path.GetFileName (item.ImagePath);
						item.Key 			= LoadAttribute (inode, "key", false, "");
						item.ModuleId 		= module.Id;
						item.PackageId 		= module.PackageId;
						item.ModuleType 	= module.Type;
						
						GatherTagsForItem (inode, item);
						
						items.Add (item);
					}
				}	
				
			} catch (Exception ex) {
				Diagnostics.WriteWarning ("'{0}' threw exception '{1}'", GetParsingName (), ex.Message);
			}
			
			return items;
		}
	}
	

}
