/*
 * LoadItems turns every page of every issue under a module's issues element into a Slide. Each
 * Slide carries the page's full image path and the id of its issue's collection. AsPages works the
 * other way: it wraps a list of presentation items into one Issue whose collection has a page and
 * a group for each item, plus a pin context. Each page copies assets either from the matching page
 * of an original Issue or from the assets named by the original item's hotspots.
 */
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cymetra;
using Cymetra.Assets;
using Cymetra.Viewer;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Cyvetix.Folio.Repositories
{
	public class SlideRepository : ModuleItemRepository
	{
		protected override ModuleItem GetDefaultItem(Module module)
		{
			return new Slide();
		}

		protected override List<ModuleItem> LoadItems(Module module)
		{
			List<ModuleItem> items = new List<ModuleItem>();

			try {
				TrackParsingBegin(module);

				foreach(XElement node in TryParseItems(module.XmlNode.Element("issues"), "issue")) {
					string id = LoadAttribute(node, "id", true, "");

					IssueParser parser = new IssueParser();
					Collection coll = parser.ParseIssue(id, module.Path, node);

					foreach(Page page in coll.Pages) {
						Slide item = new Slide();
						item.ImagePath = page.GetImagePath(PageImageType.Full);
						// All slides from one issue share the collection id as their Id.
						item.Id = coll.Id;
						item.ModuleId = module.Id;
						item.PackageId = module.PackageId;
						item.ModuleType = module.Type;

						items.Add(item);
					}
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("'{0}' threw exception '{1}'", GetParsingName(), ex.Message);
			}

			return items;
		}

		public static Issue AsPages(List<PresentationModuleItem> slides, string title)
		{
			Issue pages = new Issue();

			// A title of "Q3" gives a collection id of "slides-Q3".
			pages.Collection = new Collection(String.Format("slides-{0}", title));
			pages.Collection.Title = title;

			PinItemContext c = new PinItemContext();
			c.AddType(PinItemType.OneToSlides, "Current slide");
			// A single slide offers only "Current slide".
			if(slides.Count > 1) {
				c.AddType(PinItemType.AllToSlides, "All slides");
			}
			c.Resolver = delegate (PinItemType type, List<PinItem> items) {
				if(type == PinItemType.OneToSlides) {
					// The resolver captures the slides list and the Issue, so it uses
					// SelectedIndex and the list contents as they are when it runs.
					items.Add(new PinItem(slides[pages.SelectedIndex]));
				} else if(type == PinItemType.AllToSlides) {
					for(int i = 0; i < slides.Count; i++) {
						items.Add(new PinItem(slides[i], slides[i].Position));
					}
				}
			};

			pages.PinItemContext = c;

			Cymetra.Viewer.Section section = new Cymetra.Viewer.Section("s1");
			section.Title = "All Pages";

			// pos is the zero-based page id and human is the one-based label; the third item gets
			// id "2" and definition "3".
			int pos = 0;
			foreach(PresentationModuleItem item in slides) {
				string human = (pos + 1).ToString();

				SlidePage page = new SlidePage(pos.ToString(), pages.Collection, item);
				page.Title = item.Description;
				page.Type = PageContentType.Picture;
				page.Definition = human;
				page.SetSourceImagePathComponents(item.GetImagePath(ImagePathType.Full, human), item.GetImagePath(ImagePathType.Full, human), item.GetImagePath(ImagePathType.Progressive, human));

				pages.Collection.Pages.Add(page);

				// This is an exact type comparison, so a subclass of Issue takes the hotspot
				// branch instead.
				if(item.OriginalItem.GetType() == typeof(Cyvetix.Folio.Models.Issue)) {
					Cyvetix.Folio.Models.Issue issue = item.OriginalItem as Cyvetix.Folio.Models.Issue;
					// Copy assets
					page.EditorWidth = Convert.ToInt32(issue.Collection.GetOption("editorWidth", issue.Collection.GetOption("pageWidth", "0")));
					// First() throws when no page's Id equals the item's Position.
					foreach(Asset asset in issue.Collection.Pages.Where((Page p) => { return p.Id == item.Position; }).First().Assets) {
						if(asset != null) {
							page.Assets.Add(asset);
						}
					}
				} else {
					foreach(CommandHotspot hotspot in item.OriginalItem.Hotspots) {
						// Hotspots whose AssetId finds no asset in the shell are skipped.
						Asset asset = AppManager.Content.Shell.Assets.Find(hotspot.AssetId);
						if(asset != null) {
							page.Assets.Add(asset);
						}
					}
				}

				// Each page gets its own group, with an empty section name and the progressive
				// image as its thumbnail.
				Group group = new Group();
				group.Section = "";
				group.Title = page.Title;
				group.Thumbnail = item.GetImagePath(Folio.Api.ImagePathType.Progressive, human);
				group.Pages.Add(page);

				pages.Collection.Groups.Add(group);

				pos++;
			}

			return pages;
		}
	}
}
