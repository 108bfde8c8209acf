/*
 * Turns a module's document entries into Document items, renders not-yet-rendered PDFs into page
 * images, and builds a pageable view of one document. LoadItems marks a document ripped when a
 * rendered folder, the pdf path with 'r' appended, resolves. ProcessItems renders only unripped
 * documents, one pool job per document writing a JPEG and thumbnail per page into that folder.
 * AsPages later builds the viewer pages from the Document's own image paths and attaches pin
 * choices that refer back to it by page number.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Web;
using System.Net.Http;


using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Document = Cyvetix.Folio.Models.Document;

using Cymetra.Viewer;
using Cymetra;
using Cymetra.Assets;

namespace Cyvetix.Folio.Repositories
{
	public class DocumentRepository : ModuleItemRepository
	{
		protected override bool ProcessItems (Module module, ref ProcessingStatus status)
		{
			status.WriteLogMessage ("Processing {0}...", module.Title);			
			
			// collect documents
			var docs = GetItems<Document> (module);
			foreach (var source in docs) 
			{
				if (source.IsRipped)
					continue;
				
				// A new pool is made for each document, so its progress events cover that
				// document's job alone.
				var pool = new ProcessingPool<Cyvetix.Folio.Models.Issue> (4);
				
				// convert document to pages
				var pdfDoc = new Cyvetix.Folio.Models.Issue ();
				pdfDoc.Collection = new Cymetra.Viewer.Collection (source.Id);
				pdfDoc.Collection.Options.Add ("pdfSourceDocument", source.FilePath);
				pdfDoc.Collection.PDFDocumentHelper = Cymetra.Services.Pdf.Document.FromFile (source.FilePath);
				
				if (pdfDoc.Collection.PDFDocumentHelper != null) 
				{
					for (int i = 1; i <= pdfDoc.Collection.PDFDocumentHelper.PageCount; i++) 
					{
						var page = new Cymetra.Viewer.Page ("pg" + i.ToString (), pdfDoc.Collection);
						page.Type = PageContentType.PDF;
						page.Definition = i.ToString ();
						var pdfBase = System.IO.Path.GetFileNameWithoutExtension (source.FilePath);
						// For report.pdf, page 2 is written as report.pdfr/report.pdf2.jpg with
						// thumbnail report.pdfr/report.pdf-thumb2.jpg, because the folder is the
						// full PDF path plus 'r' and the base name drops only the extension.
						page.SetSourceImagePathComponents (source.FilePath + "r",
						                                  source.FilePath + "r/" + pdfBase + ".pdf" + i.ToString () + ".jpg",
						                                  source.FilePath + "r/" + pdfBase + ".pdf-thumb" + i.ToString () + ".jpg");
						
						// The folder is created before any job runs, and it is the same folder
						// LoadItems probes to decide IsRipped.
						if (!System.IO.Directory.Exists (source.FilePath + "r"))
							System.IO.Directory.CreateDirectory (source.FilePath + "r");
						
						pdfDoc.Collection.Pages.Add (page);
					}
					
					string description = string.Format("Processing doc {0}", source.Description);
					// The job processes every page and then disposes the PDF helper and the Issue,
					// so pdfDoc must not be used after ProcessJobs.
					pool.AddJob(pdfDoc, description, delegate(Models.Issue obj) {
						foreach (var page in pdfDoc.Collection.Pages) {
							page.ProcessImages();
						}
						
						pdfDoc.Collection.PDFDocumentHelper.Dispose();
						pdfDoc.Dispose();						
					});
				}
				
				// status is a ref parameter, which an anonymous method cannot capture, so it is
				// copied to a local first.
				var currentStatus = status;
				pool.ProgressUpdate += delegate(object sender, ProgressUpdateEventArgs data) {
					currentStatus.WriteStatusChange(data.PercentComplete);					
				};
				
				pool.ProcessJobs();
				
				source.IsRipped = true;
			}

			return true;
		}
		
		public static Models.Issue AsPages (Models.Document document)
		{
			var pages = new Models.Issue ();
			pages.Collection = new Cymetra.Viewer.Collection (document.Id);
			pages.Collection.Title = document.Description;
			pages.Collection.Options.Add ("pdfSourceDocument", document.FilePath);
			pages.ModuleId = document.ModuleId;
			pages.Id = document.Id;
			pages.ModuleType = document.ModuleType;
			pages.PackageId = document.PackageId;
			pages.Key = document.Key;
			
			var pinContext = new PinItemContext ();
			pinContext.AddType (PinItemType.OneToSlides, "Current page");
			
			if (document.PageCount > 1)
				pinContext.AddType (PinItemType.AllToSlides, "All pages");

			pinContext.AddType (PinItemType.OneToGallery, "Entire document");
			// For the current-page type the resolver pins SelectedIndex plus one, so index 0 pins
			// page 1. The all-pages type pins 1 through PageCount, and the gallery type pins the
			// document with no page.
			pinContext.Resolver = delegate(PinItemType type, List<PinItem> items) {
				if (type == PinItemType.OneToSlides)
					items.Add (new PinItem(document, (pages.SelectedIndex + 1).ToString()));
				else if (type == PinItemType.AllToSlides) {
					for (int i=1; i <= document.PageCount; i++)
						items.Add (new PinItem(document, i.ToString ()));
				} else if (type == PinItemType.OneToGallery)
					items.Add (new PinItem (document));
			};
			pages.PinItemContext = pinContext;
			
			var pageCount = document.PageCount;
			for (var i = 1; i <= pageCount; i++)
			{
				var page = new Cymetra.Viewer.Page (i.ToString(), pages.Collection);
				page.Type = PageContentType.PDF;
				page.Title = "Page " + i.ToString();
				page.Data = document;
				page.Definition = i.ToString();
				
				String fullKey = i.ToString();
				String progKey = i.ToString();
				// The first two sources use the Full image path and the third the Progressive one,
				// each keyed by the page number.
				page.SetSourceImagePathComponents(document.GetImagePath (ImagePathType.Full, fullKey),
				                                  document.GetImagePath (ImagePathType.Full, fullKey),
				                                  document.GetImagePath (ImagePathType.Progressive, progKey));

				pages.Collection.Pages.Add (page);
			}
			
			return pages;
		}
		
		protected override ModuleItem GetDefaultItem (Module module)
		{
			return new Document ();
		}
		
		protected override List<ModuleItem> LoadItems (Module module)
		{
			var items = new List<ModuleItem> ();
			
			try {
				TrackParsingBegin (module);

				foreach (var dnode in TryParseItems(module.XmlNode.Element("documents"), "document")) {
					var item = new Document ();
					item.Group 			= LoadAttribute (dnode, "group", false,  "");
					item.Description 	= LoadAttribute (dnode, "name", false, "");
					item.FilePath 		= LoadAttribute (dnode, "pdf", true, "");

					if (!String.IsNullOrEmpty (item.FilePath)) {
						// Only the rendered folder (pdf path plus 'r') is looked up here. A
						// non-empty result means the pages already exist, and FilePath then holds
						// that folder rather than the PDF.
						item.FilePath 		= MakePathValue (module.Path, item.FilePath + "r", "", false);
		
						if (!string.IsNullOrEmpty(item.FilePath)) {
							item.IsRipped = true;
						} 
						else {
							// FilePath was overwritten by the empty lookup result, so the raw
							// attribute is read again and resolved as the PDF file itself.
							item.FilePath = LoadAttribute (dnode, "pdf", true, "");
							item.FilePath 		= MakeFileValue (module.Path, item.FilePath, "", true);
						}
						
						item.ThumbPath		= LoadAttribute (dnode, "thumb", false, "");
						item.ThumbPath 		= MakeFileValue (module.Path, item.ThumbPath, "", false);
					}
					
					item.Url			= LoadAttribute (dnode, "url", false, "");
					
					LoadOptions (dnode, ref item.Options);
					LoadCommands (dnode, module.Id, module.Path, item);		
							
					// The Id is the raw pdf attribute, not a resolved path, so it is the same
					// whether or not the rendered folder was found.
					item.Id = LoadAttribute (dnode, "pdf", true, "");
					item.Key 			= LoadAttribute (dnode, "key", false, "");
					item.ModuleId 		= module.Id;
					item.PackageId 		= module.PackageId;
					item.ModuleType 	= module.Type;
					
					GatherTagsForItem (dnode, item);
					
					items.Add (item);
				}	
				
			} catch (Exception ex) {
				Diagnostics.WriteWarning ("'{0}' threw exception '{1}'", GetParsingName (), ex.Message);
			}
			
			return items;
		}
	}
	

}
