/*
 * Builds a presentation package: AddPresentation collects presentations, and Build turns them into
 * one mspec in a temporary staging folder, which Packager then packs. For each presentation,
 * AddPresentationToBuild resolves its stored items to modules, lists or copies their image files,
 * and writes one item element per presentation item under package/content/processing. It then
 * writes one addendum issue per non-slide module type, or per document or issue, and finally a
 * main issue of slides that refers to those addendums. ProcessingInfo and IssueMeta must be filled
 * before Build, because every build step reads them. The staging folder is deleted whether packing
 * succeeds or fails.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;

using Cymetra;
using Cymetra.And.Packaging;

using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;
using Cyvetix.ContentParsers;

namespace Cyvetix.Folio.Mspec
{
	public class PackageBuilder
	{
		#region Private fields...

		/// <summary>
		/// Filled by AddPresentation and read in insertion order by AddAllItemsToBuild; nothing
		/// here clears it, so presentations added before one Build are still present in a second
		/// Build on the same instance.
		/// </summary>
		List<Presentation> _presentations;

		// The issue template is for the XML element that represents
		// an addendum that is made for some item in a presentation.
		const string _issueTemplate = @"<issue>
											<title></title>
											<image></image>
											<options>
												<option key=""editorWidth"">1024</option>
												<option key=""imagesDir"">/contents</option>
												<option key=""thumbsDir"">/contents</option>
											</options>
											<metadata>
												<meta key=""date""></meta>
												<meta key=""volume""></meta>
												<meta key=""description""></meta>
											</metadata>
											<addendum />
											<articles />
											<pages />
											<sections>
												<section id=""content"">
													<title>Content</title>
												</section>
											</sections>
										</issue>";
		#endregion

		#region Public properties...

		/// <summary>
		/// Each key and value becomes an info element under the processing element of the mspec;
		/// values are read back as strings, with "" used when a key has no value.
		/// </summary>
		public OptionsList ProcessingInfo { get; private set; }
		/// <summary>
		/// Starting metadata for every issue element written, addendum and main issues alike: each
		/// build step wraps it in a new OptionsList and then sets title, description, volume and
		/// date on top.
		/// </summary>
		public OptionsList IssueMeta { get; private set; }

		#endregion

		#region Ctor...

		public PackageBuilder()
		{
			_presentations = new List<Presentation>();

			ProcessingInfo = new OptionsList();
			IssueMeta = new OptionsList();
		}

		#endregion

		#region Public methods...

        // Just used for getting the next version while
        // showing the build dialog/page...
		public static Task<SemanticVersion> GetNextVersion(string packageServer, string packageId)
		{
			// Runs on a worker thread, so the package server is not queried on the caller's
			// thread; the result is a major-only version string.
			return Task.Run(() =>
			{
                using (Packager pkgr = new Packager(packageServer))
                {
                    // Example: if the latest version on the server is 1.3, the result is "2.0"; if
                    // the package has never been built, it is "1.0".
                    SemanticVersion latest = pkgr.GetLatestVersion(packageId);
                    if (latest == null)
                    {
                        return new SemanticVersion("1.0");
                    }
                    else
                    {
                        // Here, for now, we're going to bump the *major* version, rather
                        // than the minor, so that the version number is more appropriate
                        // at show time. Ex: 1, 2, 3, 4.x are the show numbers, where 1.1,
                        // 1.2, 1.3 are the individual builds...
                        return new SemanticVersion(string.Format("{0}.0", latest.Version.Major + 1));
                    }
                }
			});
		}

		/// <summary>
		/// Steps are: create the staging folder, write the mspec and gather files, pack the mspec,
		/// then delete the folder in finally. Returns the package reference made from what
		/// PackPackage returns; a missing Version or Id throws before any work is done.
		/// </summary>
		public Package Build(Metadata meta, bool includeFiles)
		{
            Package packageRef = null;

			// General approach:
			//  Create a staging folder
			//  Build the MSPEC for the presentation
			//  Process all source files if needed
			//  Pack it up to final built package
			if (meta.Version == null || string.IsNullOrEmpty(meta.Version))
			{
				throw new ArgumentNullException("meta.Version");
			}

            // Done outside the try block, so if folder creation fails there is no finally cleanup;
            // InitBuildFolder tracks its own failures.
            string buildFolder = InitBuildFolder(meta);

            try
            {
                AppManager.UI.GetCurrentProgressPopup().DetailText = "Building version " + meta.Version + "...";
                // Returns the path of the mspec file, which is what PackPackage below receives.
                string mspec = AddAllItemsToBuild(meta, buildFolder, includeFiles);

                string netSharedAppData = Cymetra.FileSystem.Path.GetSpecialFolder(Cymetra.FileSystem.SpecialFolder.PublicApplicationData);

                AppManager.UI.GetCurrentProgressPopup().DetailText = "Packaging up files...";

                using (Packager pkgr = new Packager(AppManager.Packages.PackageServerUrl))
                {
                    packageRef = Package.FromPackageRef(pkgr.PackPackage(mspec, netSharedAppData));
                }
            }
            catch (ContentException)
            {
                // Content errors carry a message about missing presentation items and are rethrown
                // without being tracked; every other exception is tracked with the Id and Version
                // and then rethrown.
                throw;
            }
            catch (Exception ex)
            {
                TrackingManager.TrackException(ex, "Failed in PackageBuilder.Build: " + meta.Id + " " + meta.Version);
                throw;
            }
			finally {
				// If deleting the folder throws, that exception leaves Build in place of any
				// exception already on its way out.
				CleanupBuildFolder(buildFolder);
			}

            return packageRef;
		}

		public void AddPresentation(Presentation presentation)
		{
			_presentations.Add(presentation);
		}

		#endregion
		#region Private methods...

		/// <summary>
		/// The staging folder is the system temp folder plus meta.Id, so two builds with the same
		/// Id use the same folder. The Id check is inside the try, so a missing Id is tracked
		/// before it is rethrown.
		/// </summary>
		private string InitBuildFolder(Metadata meta)
		{
			try
			{
				if (meta.Id == null || string.IsNullOrEmpty(meta.Id))
				{
					throw new ArgumentNullException("meta.Id");
				}

				string buildFolder = Path.Combine(Path.GetTempPath(), meta.Id);
				if (Directory.Exists(buildFolder))
				{
					// Removes whatever an earlier build of the same Id left behind, so this build
					// starts from an empty folder.
					Directory.Delete(buildFolder, true);
				}
				Directory.CreateDirectory(buildFolder);
				return buildFolder;
			}
			catch (Exception ex)
			{
                TrackingManager.TrackException(ex, "Failed in PackageBuilder.InitBuildFolder: " + meta.Id + " " + meta.Version);
				throw;
			}
		}

		/// <summary>
		/// Missing folders are ignored; delete failures are tracked and rethrown to Build.
		/// </summary>
		private void CleanupBuildFolder(string buildFolder)
		{
			try
			{
				if (Directory.Exists(buildFolder))
				{
					Directory.Delete(buildFolder, true);
				}
			}
			catch (Exception ex)
			{
                TrackingManager.TrackException(ex, "Failed in PackageBuilder.CleanupBuildFolder: " + buildFolder);
				throw;
			}
		}

		/// <summary>
		/// Writes the processing element and its info children, adds empty items and files
		/// containers, then appends each presentation in the order it was added.
		/// </summary>
		private string AddAllItemsToBuild(Metadata meta, string buildFolder, bool includeFiles)
		{
			// MAIN CONTENT XML:
			MetaBuilder builder = new MetaBuilder(meta, buildFolder);
            
			XElement procInfo = new XElement("processing");
			procInfo.Add(new XAttribute("type", "session"));
			// Later steps find the items and files containers through builder.Xml at
			// package/content/processing, so these element names must match those lookups.
			builder.AddContent(procInfo);

            foreach (string key in ProcessingInfo.Keys)
            {
                XElement info = new XElement("info");
                info.Add(new XAttribute("key", key));
                info.Add(new XAttribute("value", ProcessingInfo.GetAsString(key, "")));
                procInfo.Add(info);
            }

			procInfo.Add(new XElement("items"));
			procInfo.Add(new XElement("files"));

			foreach (Presentation presentation in _presentations)
			{
				AddPresentationToBuild(builder, presentation, includeFiles);
			}

			return builder.MspecFile;
		}

		/// <summary>
		/// Works in three passes over the same list of items, sorted by Order: gather image files,
		/// write one item element each, then write the addendum issues and the main slide issue.
		/// Example: presentation ID 7 gives the issue id "presentation-7".
		/// </summary>
		private void AddPresentationToBuild(MetaBuilder builder, Presentation presentation, bool includeFiles)
		{
			// This ID is for the package that holds the items in this presentation. But
			// the presentation itself isn't actually a package, so this is a special ID...
			var presentationId = String.Format("presentation-{0}", presentation.ID);

			List<PresentationItem> presentationItems = null;

			using (PresentationItems store = new PresentationItems())
			{
				// Sort these in ascending order by the Order property...
				presentationItems = store.GetByPresentationId(presentation.ID).OrderBy(i => i.Order).ToList();
			}

            // Create the mspec file(s) and any other needed.
            // Presentation item addendum are handled by their owner packages,
            // so there needs to be a way to gather all presentation items into
            // one package and built, as well as all the addendum packages individually
            // built...
            
            // Figure out what files need to come along with the modules...
			foreach (PresentationItem item in presentationItems)
			{
				// Items that resolve to no module are skipped for files and pages here, but they
				// still get an item element in the second pass.
				ModuleItem module = AppManager.Modules.ResolvePresentationItem(item, true);
				if (module != null)
				{
                    string subfolder = GenerateSubfolderFromItem(item);

                    // Exact type comparison, so only items whose module is exactly Document or
                    // Issue and are not slides get per-page files; slide items of those types fall
                    // through to the single-image branch below.
                    if (item.IsSlide == false && module.GetType() == typeof(Document))
                    {
                        // Document module
                        // Copy all document pages here...
                        Document d = module as Document;
                        if (d != null)
                        {
                            // Document pages are addressed by 1-based number strings, so a 3-page
                            // document adds the source images for "1", "2" and "3".
                            for (int i = 1; i <= d.PageCount; i++)
                            {
                                AddFile(module.GetImagePath(ImagePathType.Source, i.ToString()), subfolder, includeFiles, builder);
                            }
                        }

                    }
                    else if (item.IsSlide == false && module.GetType() == typeof(Issue))
                    {
                        // Issue module
                        // Copy published pages here...
                        Issue issue = module as Issue;
                        if (issue != null)
                        {
                            // include only published pages...
                            foreach(Cymetra.Viewer.Page page in issue.Collection.Pages)
                            {
                                AddFile(module.GetImagePath(ImagePathType.Source, page.Id), subfolder, includeFiles, builder);
                            }
                        }
                    }
                    else if (module.GetType() == typeof(CustomSlide))
                    {
                        // This branch does not test IsSlide. The generated image and spec must
                        // exist on disk or a ContentException stops the build; the background
                        // image is optional and skipped when absent.
                        CustomSlideState state = CustomSlideState.FromId(module.Id);
    
                        if (state == null)
                        {
                            throw new ContentException(string.Format("Slide '{0}' could not be loaded and will need to be re-created before sending this presentation.", module.Description));
                        }

                        AddCustomSlideFile(state.GeneratedImagePath, subfolder, builder, true);
                        AddCustomSlideFile(state.SpecPath, subfolder, builder, true);
                        AddCustomSlideFile(state.BackgroundImagePath, subfolder, builder, false);
                    }
                    else
                    {
                        // This is an optimized way to cover all types of modules that
                        // do not handle subpages, because their page position SHOULD be
                        // based off of the presentation item...
                        AddFile(module.GetImagePath(ImagePathType.Source, item.ModuleItemPosition), subfolder, includeFiles, builder);
                    }
				}
			}

			// The items container created in AddAllItemsToBuild; every presentation item, resolved
			// or not, gets one child here.
			XElement itemsContainer = builder.Xml.
				Element("package").
				Element("content").
				Element("processing").
				Element("items");

            // Run through all the items in the presentation and include
            // all of them as items in the main package...
			foreach (var presItem in presentationItems)
			{
				XElement itemElement = new XElement("item");
				itemElement.Add(new XAttribute("issueId", presentationId));
				// Null string properties are written as empty attributes, because a null attribute
				// value would fail.
				itemElement.Add(new XAttribute("moduleType", presItem.ModuleType != null ? presItem.ModuleType : ""));
				itemElement.Add(new XAttribute("moduleId", presItem.ModuleId != null ? presItem.ModuleId : ""));
				itemElement.Add(new XAttribute("packageId", presItem.PackageId != null ? presItem.PackageId : ""));
				itemElement.Add(new XAttribute("moduleItemId", presItem.ModuleItemId != null ? presItem.ModuleItemId : ""));
				itemElement.Add(new XAttribute("moduleItemKey", presItem.ModuleItemKey != null ? presItem.ModuleItemKey : ""));
                itemElement.Add(new XAttribute("moduleItemPosition", presItem.ModuleItemPosition != null ? presItem.ModuleItemPosition : ""));
                itemElement.Add(new XAttribute("description", presItem.Description != null ? presItem.Description : ""));
				itemElement.Add(new XAttribute("order", presItem.Order.ToString()));
				itemElement.Add(new XAttribute("isSlide", presItem.IsSlide ? "true" : "false"));
				
				itemsContainer.Add(itemElement);
			}


			// HANDLE ITEM ADDENDUM USING ISSUE FILE INFO...

            List<Addendum> addendum = new List<Addendum>();

            // One pass per distinct ModuleType among non-slide items, taking the first item of
            // each type; subItems then collects all non-slide items of that type in Order
            // sequence.
            foreach (var item in presentationItems.Where(i => !i.IsSlide).DistinctBy(i => i.ModuleType))
            {
                var subItems = presentationItems.Where(i => i.ModuleType == item.ModuleType && !i.IsSlide).ToList();

                if (item.ModuleType == "documents")
                {
                    // It's a document item, get each page as its own presentation item
                    // and default add them all to pages and content in package...
                    foreach (var document in subItems)
                    {
                        // Each document becomes its own addendum issue with one page item per
                        // document page. The page items share the document's Order, so all of them
                        // map to the same subfolder.
                        var d = AppManager.Modules.ResolvePresentationItem(document, true) as Document;
                        if (d != null)
                        {
                            List<PresentationItem> pageItems = new List<PresentationItem>();
                            for (int i = 1; i <= d.PageCount; i++)
                            {
                                PresentationItem pageItem = new PresentationItem()
                                {
                                    PresentationID = document.PresentationID,
                                    ModuleType = document.ModuleType,
                                    ModuleId = document.ModuleId,
                                    PackageId = document.PackageId,
                                    ModuleItemId = document.ModuleItemId,
                                    ModuleItemPosition = i.ToString(),
                                    Description = "Page " + i.ToString(),
                                    Order = document.Order,
                                    IsSlide = false
                                };
                                pageItems.Add(pageItem);
                            }

                            // Example: presentation 7, module type "documents", Order 3 gives the
                            // id "presentation-7-documents-3".
                            var id = presentationId + "-" + document.ModuleType + "-" + document.Order.ToString();
                            var title = d.Description;

                            var a = new Addendum()
                            {
                                Id = id,
                                Source = presentationId,
                                Group = AppManager.Modules.FindNamePlural(item.ModuleType),
                                Title = title
                            };
                            addendum.Add(a);

                            var m = new OptionsList(IssueMeta);
                            m.Set("title", title);
                            m.Set("description", AppManager.Modules.FindName(item.ModuleType));
                            m.Set("volume", "Addendum to: " + presentation.Title);
                            // The "y" format gives the current culture's year-month pattern for
                            // the current time.
                            m.Set("date", DateTime.Now.ToString("y"));

                            // No addendum list is passed, so this issue is marked with
                            // addendum="true" and has no issueRef children.
                            AddIssueXMLFromItems(pageItems, id, m, null, builder);
                        }
                    }
                }
                else if (item.ModuleType == "issues")
                {
                    // It's an issue item, get each page as its own presentation item
                    // and default add them all to pages and content in package...
                    foreach (var issue in subItems)
                    {
                        // Same shape as the document branch, but the issue's pages are addressed
                        // by their page Id and titled with the page Title rather than numbered.
                        var mi = AppManager.Modules.ResolvePresentationItem(issue, true);
                        if (mi != null)
                        {
                            Issue i = mi as Issue;
                            if (i != null)
                            {
                                List<PresentationItem> pageItems = new List<PresentationItem>();
                                foreach (var page in i.Collection.Pages)
                                {
                                    PresentationItem pageItem = new PresentationItem()
                                    {
                                        PresentationID = issue.PresentationID,
                                        ModuleType = issue.ModuleType,
                                        ModuleId = issue.ModuleId,
                                        PackageId = issue.PackageId,
                                        ModuleItemId = issue.ModuleItemId,
                                        ModuleItemPosition = page.Id,
                                        Description = page.Title,
                                        Order = issue.Order,
                                        IsSlide = false
                                    };
                                    pageItems.Add(pageItem);
                                }

                                var id = presentationId + "-" + issue.ModuleType + "-" + issue.Order.ToString();
                                var title = mi.Description;

                                var a = new Addendum()
                                {
                                    Id = id,
                                    Source = presentationId,
                                    Group = AppManager.Modules.FindNamePlural(item.ModuleType),
                                    Title = title
                                };
                                addendum.Add(a);

                                var m = new OptionsList(IssueMeta);
                                m.Set("title", title);
                                m.Set("description", AppManager.Modules.FindName(item.ModuleType));
                                m.Set("volume", "Addendum to: " + presentation.Title);
                                m.Set("date", DateTime.Now.ToString("y"));

                                AddIssueXMLFromItems(pageItems, id, m, null, builder);
                            }
                        }
                    }
                }
                else
                {
                    // It's a custom slide... Construct each addendum as its own package...
                    var id = presentationId + "-" + item.ModuleType;
                    // Every item of this module type goes into one addendum issue with id
                    // "presentation-7-<type>" for presentation 7, so the title is the module
                    // type's name rather than an item description.
                    var title = AppManager.Modules.FindName(item.ModuleType);

                    var a = new Addendum()
                    {
                        Id = id,
                        Source = presentationId,
                        Group = AppManager.Modules.FindNamePlural(item.ModuleType),
                        Title = title
                    };
                    addendum.Add(a);

                    var m = new OptionsList(IssueMeta);
                    m.Set("title", title);
                    m.Set("description", AppManager.Modules.FindName(item.ModuleType));
                    m.Set("volume", "Addendum to: " + presentation.Title);
                    m.Set("date", DateTime.Now.ToString("y"));

                    // Written before the main issue, so the addendum list is complete when the
                    // slide issue refers to it.
                    AddIssueXMLFromItems(subItems, id, m, null, builder);
                }
            }

            // HANDLE PRESENTATION METADATA...

            // Set various presentation/session metadata...
            string type = "folio-presentation";
            string volume = "Presentation";
            // Types not listed keep "folio-presentation" and "Presentation"; SessionOther changes
            // only the type and keeps the volume "Presentation".
            switch (presentation.Type)
            {
                case PresentationSpecialType.SessionFavorites:
                    type = "folio-session-favorites";
                    volume = "Favorites";
                    break;

                case PresentationSpecialType.SessionOther:
                    type = "folio-session-other";
                    break;

                case PresentationSpecialType.SessionIntro:
                    type = "folio-session-intro";
                    volume = "Intro";
                    break;
            }

            var issueMeta = new OptionsList(IssueMeta);
            issueMeta.Set("title", presentation.Title);
            issueMeta.Set("description", presentation.Description);
            issueMeta.Set("volume", volume);
            issueMeta.Set("date", DateTime.Now.ToString("y"));
            issueMeta.Set("folio-presentation-type", type);

            var slides = presentationItems.Where(i => i.IsSlide).ToList();
            // Only slide items make up the main issue. If there are none, AddIssueXMLFromItems
            // writes nothing, and the issueRef entries for the addendum issues gathered above are
            // not written anywhere.
            AddIssueXMLFromItems(slides, presentationId, issueMeta, addendum, builder);
        }

		/// <summary>
		/// Records one file element whether or not the file is copied, so the processing files list
		/// is the same when includeFiles is false. An empty path throws even when no copy is
		/// wanted.
		/// </summary>
		private void AddFile(string filepath, string subfolder, bool includeFiles, MetaBuilder builder)
		{
            if (String.IsNullOrEmpty(filepath))
            {
                throw new ContentException("contains missing presentation items, please update your presentation content and try again");
            }

			if (includeFiles)
			{
				builder.AddFile(filepath, subfolder);
			}

			// Assumes the path begins with Packager.DefaultPackageFolder; dest is the rest of the
			// path after that prefix, while src is the subfolder plus the bare file name, matching
			// where builder.AddFile places the copy.
			string filepathParsed = filepath.Substring(Packager.DefaultPackageFolder.Length);
			XElement fileElement = new XElement("file");
			fileElement.Add(new XAttribute("src", System.IO.Path.Combine(subfolder, new FileInfo(filepath).Name)));
			fileElement.Add(new XAttribute("dest", filepathParsed));

			// This is the files section that we put file details into so that Electrum knows how to order the files...
			XElement files = builder.Xml.
				Element("package").
				Element("content").
				Element("processing").
				Element("files");
			// The files container made in AddAllItemsToBuild; entries keep the order in which
			// AddFile is called.
			files.Add(fileElement);
		}

        /// <summary>
        /// Copies the file no matter what includeFiles is, and adds no file element to the
        /// processing list. A missing or empty path throws only when required is true.
        /// </summary>
        private void AddCustomSlideFile(string filepath, string subfolder, MetaBuilder builder, bool required)
        {
            if (String.IsNullOrEmpty(filepath) || File.Exists(filepath) == false)
            {
                if (required)
                {
                    throw new ContentException("contains missing presentation items, please update your presentation content and try again");
                }
                else return;
            }

                builder.AddFile(filepath, subfolder);
        }

        // This is used to create a unique folder within an addendum package for
        // files that are being applied to the presentation...
        // NOTE: This subfolder is stripped out in Electrum for presentation items so that the
        // paths all resolve appropriately within their source module.
        private string GenerateSubfolderFromItem(PresentationItem item)
        {
            string t = item.IsSlide ? "slides" : item.ModuleType;
            // Example: PresentationID 7, a non-slide "documents" item with Order 3 gives
            // "7/documents/3" (using the platform separator); a slide with Order 3 gives
            // "7/slides/3".
            return Path.Combine(Path.Combine(item.PresentationID.ToString(), t), item.Order.ToString());
        }

        /// <summary>
        /// Writes one issue element built from the template, or nothing when items is empty. A
        /// non-null addendum list adds issueRef children; a null list marks the issue as an
        /// addendum instead.
        /// </summary>
        private void AddIssueXMLFromItems(List<PresentationItem> items, string issueId, 
                OptionsList issueMeta, List<Addendum> addendum, MetaBuilder builder)
        {
	        if (items.Count > 0)
	        {
				// Parsed anew for each call, so each issue gets its own element tree to fill in.
				XElement issue = XElement.Parse(_issueTemplate);
				issue.Add(new XAttribute("id", issueId));

                // We have to add all of the addendum items in the format: <issueRef src="{chapter-path}" id="{chapter-id}">
                // The source is the presentation id, the id is the presentation id + the mspec file name...
                if (addendum != null)
                {
                    var node = issue.Element("addendum");
                    foreach (var item in addendum)
                    {
                        var i = new XElement("issueRef");
                        i.Add(new XAttribute("src", item.Source));
                        i.Add(new XAttribute("id", item.Id));
                        i.Add(new XAttribute("group", item.Group));
                        var t = new XElement("title");
                        t.Value = item.Title;
                        i.Add(t);
                        node.Add(i);
                    }
                }
                else
                {
                    // Only addendum issues are marked this way; the main slide issue carries the
                    // issueRef list instead.
                    issue.Add(new XAttribute("addendum", "true"));
                }

				XElement pages = issue.Element("pages");
				string image = "";

				foreach (var item in items)
				{
					// Pages whose module can't be resolved are left out, and the cover image stays
					// the first page that does resolve.
					ModuleItem module = AppManager.Modules.ResolvePresentationItem(item, true);
					if (module != null)
					{
                        string subfolder = GenerateSubfolderFromItem(item);
                        string filename = new FileInfo(module.GetImagePath(ImagePathType.Source, item.ModuleItemPosition)).Name;
						XElement page = new XElement("page");
						// The page id is the item's index in items, not a count of pages written,
						// so an unresolved item leaves a gap in the numbering.
						page.Add(new XAttribute("id", items.IndexOf(item).ToString()));
						page.Add(new XAttribute("type", "image"));
						XElement reference = new XElement("ref");
						reference.Value = System.IO.Path.Combine(subfolder, filename);
						page.Add(reference);
						pages.Add(page);

						if (string.IsNullOrEmpty(image))
						{
							// The first resolved page becomes the issue's cover image; if none
							// resolve, the image element stays empty.
							image = System.IO.Path.Combine(subfolder, filename);
						}
					}
				}

				XElement node1 = issue.Element("title");
				node1.Value = issueMeta.GetAsString("title", "");

				node1 = issue.Element("image");
				node1.Value = image; 

				// Fills in the matching meta elements already in the template, such as date,
				// volume and description, and appends new meta elements for other keys, such as
				// title and any keys carried over from IssueMeta.
				foreach (string key in issueMeta.Keys)
				{
					node1 = issue.Element("metadata").
						Elements("meta").
						Where(e => e.Attribute("key").Value == key).
						FirstOrDefault();
					if (node1 == null)
					{
						node1 = new XElement("meta");
						node1.Add(new XAttribute("key", key));
						issue.Element("metadata").Add(node1);
					}
					node1.Value = issueMeta.GetAsString(key, "");
				}

				builder.AddContent(issue);
			}
        }

		/// <summary>
		/// Holds what an issueRef needs: the addendum issue's id, the source presentation id, a
		/// group from the module type's plural name, and a title. It is gathered while addendum
		/// issues are written and read when the main issue is written.
		/// </summary>
		private class Addendum
		{
			public string Id;
			public string Source;
			public string Title;
            public string Group;
		}

		/// <summary>
		/// Splits on spaces, drops the tag "presentation", and joins the rest with a trailing
		/// space. Example: "presentation sales demo" gives "sales demo "; a string of only
		/// "presentation" or only blanks gives "None".
		/// </summary>
		static string ParseCategory(string tags)
		{
			string categories = "";
			string[] cats = tags.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string cat in cats)
			{
				if (cat != "presentation")
				{
					categories = categories + cat + " ";
				}
			}
			if (string.IsNullOrEmpty(categories))
				categories = "None";
			return categories;
		}

		/// <summary>
		/// Returns the attribute's value, or "" when the node has no attribute with that key.
		/// </summary>
		static string GetNodeAttribute(XElement node, string key)
		{
			if (node.Attribute(key) != null)
				return node.Attribute(key).Value;
			return "";
		}

		/// <summary>
		/// Private to the builder; Build rethrows it without tracking, so its message, about
		/// missing presentation items or a slide that must be re-created, reaches the caller
		/// unchanged.
		/// </summary>
		class ContentException : System.Exception {
			public ContentException(string message) : base(message)
			{
			}
		}
		#endregion
	}
}
