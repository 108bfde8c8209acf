/*
 * Builds presentation packages for export and turns extracted packages back into stored
 * presentations. Export starts at CreatePackage. It fills a temp folder named after PackageId with
 * metadata, the icon and each item's files. It then writes presentationItems XML, one addendum
 * issue per module group and a main issue for slides, and hands the resulting mspec to Packager.
 * The temp folder is deleted afterwards, whether or not the build succeeds. Import is the static
 * UnpackagePackage, which reads content.xml from an already extracted package folder and recreates
 * the presentation and its items, rolling back if anything throws. PackageId and _includeFiles are
 * the per-instance state shared by all export steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Mspec;
using Cyvetix.Folio.Stores;
using Cymetra;
using Cymetra.And.Packaging;
using Cymetra.Assets;
using Cymetra.UI;
using Cymetra.Viewer;
using MData;

namespace Cyvetix.Folio.Presentations
{
    /// <summary>
    /// Export settings live on an instance, while the import helpers are static and need no
    /// instance.
    /// </summary>
    public class PresentationPackager
    {
        /// <summary>
        /// Describes one addendum issue built during export. The collected list is written as
        /// issueRef elements into the main presentation issue, so that issue can point at its
        /// addenda.
        /// </summary>
        private class Addendum
        {
            public string Id;
            public string Source;
            public string Title;
            public string Group;
        }

        private Presentation _presentation;
        /// <summary>
        /// When false, AddFile still records a file entry under presentationFiles but does not copy
        /// the file into the build folder. Custom slide files are copied either way.
        /// </summary>
        private bool _includeFiles;

        public string PackageId { get; private set; }
        /// <summary>
        /// Caller-supplied key/value pairs, set before CreatePackage runs. Each pair becomes an
        /// info element under presentationInfo in the mspec.
        /// </summary>
        public Dictionary<string, string> Info { get; private set; }

        /// <summary>
        /// Each get loads the file again; no image is cached between calls.
        /// </summary>
        public static Image DefaultIconLarge { get { return Image.FromFile("Images/Presentation/DefaultIconLarge.png"); } }
        public static Image DefaultIcon { get { return Image.FromFile("Images/Presentation/DefaultIcon.png"); } }

        /// <summary>
        /// Reverses the export side, which stores the icon as Base64 in ReleaseNotes. Malformed
        /// Base64 is swallowed. A decoded array of 500 bytes or fewer is treated as no icon, so the
        /// method falls back to DefaultIconLarge.
        /// </summary>
        public static Image ExtractIconFromPackage(PackageRef packageRef)
        {
            if (!String.IsNullOrEmpty(packageRef.ReleaseNotes))
            {
                byte[] icon = null;
                try
                {
                    icon = Convert.FromBase64String(packageRef.ReleaseNotes);
                }
                catch (Exception)
                {
                    // do nothing, just fall back on default
                }
                if (icon != null && icon.Length > 500)
                {
                    return Image.FromByteArray(icon);
                }
            }
            return DefaultIconLarge;
        }

        /// <summary>
        /// Expects the package to be already extracted to packageFolder/&lt;Id&gt;. If that folder
        /// is missing, nothing is imported and true is returned. Returns false when any item fails
        /// to resolve to an object with an Id, but such items are still stored. An exception during
        /// item import deletes the new presentation and its items before it is rethrown.
        /// </summary>
        public static bool UnpackagePackage(PackageRef packageRef, string packageServer, string packageFolder)
        {
            var ok = true;
            using (var packager = new Packager(packageServer, packageFolder))
            {
                var packagePath = Path.Combine(packager.PackageFolder, packageRef.Id);
                if (Directory.Exists(packagePath))
                {
                    // parse package for presentation xml
                    XDocument xml = null;
                    // content.xml must exist. File.OpenRead throws otherwise, and this happens
                    // before any presentation record is created.
                    using (var stream = File.OpenRead(Path.Combine(packagePath, "content.xml")))
                    {
                        xml = XDocument.Load(stream);
                    }
                    var presentations = new Stores.Presentations();
                    var items = new PresentationItems();
                    var pres = new Presentation();
                    //if you are the first author, it's not imported
                    if (AppManager.Users.CurrentUser.UserName.ToLower() == packageRef.Authors.ToLower())
                    {
                        //false indicates that you created it and you can edit it
                        pres.Imported = false;
                    }
                    else
                    {
                        //true means it's imported and you CANT edit it
                        pres.Imported = true;
                    }
                    // Maps package metadata back onto the presentation, mirroring the Metadata
                    // built in CreateAndPopulateBuildFolder: Description holds the title and
                    // Summary holds the description.
                    pres.Title = packageRef.Description;
                    pres.Description = packageRef.Summary;
                    // Tags were written as "presentation " plus the category, so ParseCategory
                    // strips that leading tag back out.
                    pres.Category = ParseCategory(packageRef.Tags);
                    pres.Username = packageRef.Authors;
                    // The icon is loaded through the main-thread dispatcher from the package's
                    // contents/icon.png, the file AddFileAsPNG wrote at export.
                    Cymetra.Threading.InvokeOnMainThread(() =>
                    {
                        pres.IconImage = Image.FromFile(Path.Combine(packagePath, "contents/icon.png"));
                    });
                    if (pres.Icon == null)
                    {
                        pres.IconImage = DefaultIconLarge;
                    }
                    // Stored before any item is read so that items can reference pres.ID. The
                    // catch block below deletes this record again if the import fails.
                    presentations.Add(pres);

                    // Counts the imported items. Zero means content.xml had no item elements, and
                    // the issue-page fallback below is tried instead.
                    var itemCounter = 0;
                    try
                    {
                        // Throws if the content or presentationItems element is missing. The catch
                        // then rolls the presentation back.
                        var data = xml.Element("content").Element("presentationItems");
                        foreach (var node in data.Elements("item"))
                        {
                            var item = new PresentationItem();
                            item.PresentationID = pres.ID;
                            item.ModuleType = GetNodeAttribute(node, "moduleType");
                            item.ModuleId = GetNodeAttribute(node, "moduleId");
                            item.PackageId = GetNodeAttribute(node, "packageId");
                            item.ModuleItemId = GetNodeAttribute(node, "moduleItemId");
                            item.ModuleItemKey = GetNodeAttribute(node, "moduleItemKey");
                            item.ModuleItemPosition = GetNodeAttribute(node, "moduleItemPosition");
                            item.Description = GetNodeAttribute(node, "description");
                            // Both values must parse. An absent attribute comes back as "", and
                            // Convert throws on that, which aborts and rolls back the whole
                            // import.
                            item.Order = Convert.ToInt32(GetNodeAttribute(node, "order"));
                            item.IsSlide = Convert.ToBoolean(GetNodeAttribute(node, "isSlide"));

                            // do not copy package files for custom slides, that only leads to confusion
                            // because the original slide's path and the new one collide.
                            if (item.ModuleId == "custom")
                            {
                                // The slide gets a brand-new local state. Its files come from
                                // contents/slides/<order>/, which matches the slides/<order>
                                // subfolder used at export. For order 2, that is
                                // contents/slides/2/spec.xml.
                                var state = CustomSlideState.NewState();
                                Directory.CreateDirectory(state.FolderPath);
                                var source = Path.Combine(packagePath, "contents/slides/{0}/{1}");
                                // spec.xml and generated.jpg are required here, because File.Copy
                                // throws if they are absent. bg.jpg is optional, matching the
                                // required flags passed to AddCustomSlideFile at export.
                                File.Copy(string.Format(source, item.Order, "spec.xml"), state.SpecPath);
                                File.Copy(string.Format(source, item.Order, "generated.jpg"), state.GeneratedImagePath);
                                if (File.Exists(string.Format(source, item.Order, "bg.jpg")))
                                {
                                    File.Copy(string.Format(source, item.Order, "bg.jpg"), state.BackgroundImagePath);
                                }
                                // The item is repointed at the new local state instead of the
                                // packaged one. PackageId carries the generated image path and
                                // ModuleItemId carries the new state Id.
                                item.PackageId = state.GeneratedImagePath;
                                item.ModuleItemId = state.Id;
                            }

                            // Resolved with the same flag the export uses. The result decides both
                            // the returned ok value and whether the object is prepared as a slide.
                            var obj = AppManager.Modules.ResolvePresentationItem(item, true);

                            if (obj == null || string.IsNullOrEmpty(obj.Id))
                            {
                                ok = false;
                            }

                            if (item.IsSlide && obj != null) // this will set isSlide (for graphical elements) and description (for all slides)
                            {
                                obj.PrepareAsSlide(item.ModuleItemPosition); // don't need to save or send to the server, it happens at delivery
                            }

                            // The order read from XML was only needed above to locate custom slide
                            // files. From here on, append order takes over.
                            item.Order = -1; // so it'll get added at the end
                            // Change events are held back while items are added. A single
                            // FirePresentationsChanged is raised after all items are stored.
                            items.AddWithoutNotification(item);
                            itemCounter++;
                        }

                        if (itemCounter == 0)
                        {
                            // maybe it's a pdf
                            var contentsDir = "";
                            // Handles content.xml that carries an issue element instead of items.
                            // Each page becomes a custom slide whose background and generated
                            // image are the page picture.
                            var e = xml.Element("content").Element("issue");
                            if (e != null)
                            {
                                // find the image
                                var image = e.Element("options");
                                if (image != null)
                                {
                                    // The imagesDir option gives the folder prefix for page refs.
                                    // If the option is absent, contentsDir stays empty.
                                    var option = image.Elements("option").Where(o => o.Attribute("key").Value == "imagesDir").FirstOrDefault();
                                    if (option != null)
                                    {
                                        contentsDir = option.Value;
                                    }
                                }

                                // import pages as pages
                                var pages = e.Element("pages");
                                if (pages != null)
                                {
                                    foreach (var page in pages.Elements("page"))
                                    {
                                        var refPath = page.Element("ref");
                                        if (refPath != null)
                                        {
                                            // Built by plain concatenation. With imagesDir
                                            // "/contents" and ref "p1.jpg", this gives packagePath
                                            // + "/contents/p1.jpg".
                                            var filePath = packagePath + contentsDir + "/" + refPath.Value;
                                            // Refs that resolve outside packagePath, for example
                                            // through ".." segments, are skipped rather than
                                            // loaded.
                                            if (!IsInsideFolder(packagePath, filePath))
                                            {
                                                continue;
                                            }
                                            // i didn't want to expose a way to create normal pdf slides, so this
                                            // is sort of a hack
                                            var state = CustomSlideState.NewState();
                                            // Zero text alpha and a clear text colour make only
                                            // the page image show. Save persists the state before
                                            // CustomSlide.FromState reads it.
                                            state.TextBackAlpha = 0;
                                            state.TextForeColor = Cymetra.UI.Color.Clear;
                                            state.BackgroundImage = Cymetra.UI.Image.FromFile(filePath);
                                            state.SetGeneratedImage(state.BackgroundImage);
                                            state.Save();
                                            var slide = CustomSlide.FromState(state);
                                            var pageItem = slide.AsPresentationItem();
                                            pageItem.PresentationID = pres.ID;
                                            pageItem.Order = -1;
                                            items.AddWithoutNotification(pageItem);
                                            itemCounter++;
                                        }
                                    }
                                }
                            }
                        }

                        // Raised once, and only when every item was stored without an exception.
                        AppManager.Events.FirePresentationsChanged();
                    }
                    catch (Exception)
                    {
                        // something happened, remove this presentation so that its not visible to the user
                        items.DeleteAllForPresentation(pres.ID);
                        presentations.Delete(pres);
                        // Rethrowing after the rollback gives the caller the original exception.
                        throw;
                    }
                    finally
                    {
                        // Both stores are disposed on every path, including after a rollback.
                        items.Dispose();
                        presentations.Dispose();
                    }
                }
            }

            return ok;
        }

        /// <summary>
        /// packageId names the temp build folder and prefixes every addendum id. includeFiles
        /// decides whether AddFile copies files into the build.
        /// </summary>
        public PresentationPackager(Presentation presentation, string packageId, bool includeFiles)
        {
            _presentation = presentation;
            _includeFiles = includeFiles;
            PackageId = packageId;
            Info = new Dictionary<string, string>();
        }
        
        /// <summary>
        /// Picks the next major version from packageServer and then builds with it. A current
        /// progress popup must exist, because its detail text is set at each step.
        /// </summary>
        public PresentationPackage CreatePackage(string packageServer)
        {
            AppManager.UI.GetCurrentProgressPopup().DetailText = "Checking for existing versions...";
            var version = GetNextPackageVersionNumber(packageServer, PackageId);
            return CreatePackage(version);
        }

        /// <summary>
        /// Builds the mspec in the temp folder and packs it into the special Package folder.
        /// Packing uses AppManager.Packages.PackageServerUrl, not a server passed to the other
        /// overload. The temp folder is deleted afterwards even if packing throws.
        /// </summary>
        public PresentationPackage CreatePackage(SemanticVersion version)
        {
            PresentationPackage package = null;

            // A version whose string form is empty is rejected in the same way as null.
            if (version == null || String.IsNullOrEmpty(version.ToString())) { throw new ArgumentNullException("version"); }
            try
            {
                AppManager.UI.GetCurrentProgressPopup().DetailText = "Building version " + version.ToString() + "...";
                var packageFile = CreateAndPopulateBuildFolder(version.ToString());
                var packagePath = Cymetra.FileSystem.Path.GetSpecialFolder(Cymetra.FileSystem.SpecialFolder.Package);
                AppManager.UI.GetCurrentProgressPopup().DetailText = "Packaging up files...";
                using (var packager = new Packager(AppManager.Packages.PackageServerUrl))
                {
                    package = PresentationPackage.FromPackageRef(packager.PackPackage(packageFile, packagePath));
                }
            }
            finally
            {
                CleanupBuildFolder();
            }

            return package;
        }

        // returns path to built xml file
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
        /// <summary>
        /// Runs in passes over the same ordered item list: copy files, write info, write item XML,
        /// write addendum issues, then write the main slide issue. Returns builder.MspecFile. A
        /// SlideException is rethrown without tracking. Any other exception is tracked with the
        /// presentation title and then rethrown.
        /// </summary>
        string CreateAndPopulateBuildFolder(string version)
        {
            try
            {
                // create temp folder
                var tempFolder = Path.Combine(Path.GetTempPath(), PackageId);
                // A leftover folder from an earlier build with the same PackageId is wiped first,
                // so stale files cannot end up in this package.
                if (Directory.Exists(tempFolder)) { Directory.Delete(tempFolder, true); }
                Directory.CreateDirectory(tempFolder);

                // Blank fields get placeholders. Tags prepends "presentation", which ParseCategory
                // removes on import. ReleaseNotes carries the Base64 icon that
                // ExtractIconFromPackage reads back.
                var metadata = new Metadata
                {
                    Id = PackageId,
                    Version = version,
                    Authors = String.IsNullOrEmpty(_presentation.Username) ? "anonymous" : _presentation.Username,
                    Description = String.IsNullOrEmpty(_presentation.Title) ? "No Title" : _presentation.Title,
                    Summary = String.IsNullOrEmpty(_presentation.Description) ? "" : _presentation.Description,
                    Tags = "presentation " + _presentation.Category,
                    ReleaseNotes = _presentation.Icon != null ? Convert.ToBase64String(_presentation.Icon) : ""
                };
                var builder = new Mspec.MetaBuilder(metadata, tempFolder);

                // add icon
                builder.AddFileAsPNG(_presentation.IconImage, "icon.png");

                // fetch items
                List<PresentationItem> items = null;
                using (var store = new PresentationItems())
                {
                    // Sorted by Order, so subfolder numbers, page ids and addendum ids all follow
                    // the presentation's sequence.
                    items = store.GetByPresentationId(_presentation.ID).OrderBy(i => i.Order).ToList();
                }

                // create proper structure within build folder
                builder.AddContent(new XElement("presentationFiles"));
                // Items that fail to resolve are skipped silently here and in every later pass
                // that resolves them again.
                foreach (var item in items)
                {
                    // add item to build folder
                    var presentationItem = AppManager.Modules.ResolvePresentationItem(item, true);
                    if (presentationItem != null)
                    {
                        var subfolder = GenerateSubfolderFromItem(item);

                        // Whole documents and whole issues, as opposed to slides, export every
                        // page. A slide taken from one of them falls to the final branch and
                        // exports only its own position.
                        if (!item.IsSlide && presentationItem.GetType() == typeof(Document))
                        {
                            var doc = presentationItem as Document;
                            if (doc != null)
                            {
                                // Pages are numbered from 1, so a 3-page document adds positions
                                // "1", "2" and "3".
                                for (var i=1; i <= doc.PageCount; i++){
                                    AddFile(presentationItem.GetImagePath(ImagePathType.Source, i.ToString()), subfolder, builder);
                                }
                            }
                        }
                        else if (!item.IsSlide && presentationItem.GetType() == typeof(Issue))
                        {
                            var issue = presentationItem as Issue;
                            if (issue != null)
                            {
                                foreach (var page in issue.Collection.Pages)
                                {
                                    AddFile(presentationItem.GetImagePath(ImagePathType.Source, page.Id), subfolder, builder);
                                }
                            }
                        }
                        else if (presentationItem.GetType() == typeof(CustomSlide))
                        {
                            // A missing state aborts the export with a user-facing message.
                            // Otherwise the generated image and spec are required and the
                            // background is optional.
                            var state = CustomSlideState.FromId(presentationItem.Id);
                            if (state == null) { throw new SlideException(String.Format("Slide '{0}' could not be loaded and will need to be re-created before sending this presentation.", presentationItem.Description)); }
                            AddCustomSlideFile(state.GeneratedImagePath, subfolder, builder, true);
                            AddCustomSlideFile(state.SpecPath, subfolder, builder, true);
                            AddCustomSlideFile(state.BackgroundImagePath, subfolder, builder, false);
                        }
                        else
                        {
                            // module item
                            AddFile(presentationItem.GetImagePath(Api.ImagePathType.Source, item.ModuleItemPosition), subfolder, builder);
                        }                        
                    }
                }

                // add presentation info section
                var presInfo = new XElement("presentationInfo");
                foreach (var kvp in Info)
                {
                    var info = new XElement("info");
                    info.Add(new XAttribute("key", kvp.Key));
                    info.Add(new XAttribute("value", kvp.Value));
                    presInfo.Add(info);
                }
                builder.AddContent(presInfo);

                // add presentation item xml to the mspec
                var presItems = new XElement("presentationItems");
                foreach (var item in items)
                {
                    var itemNode = new XElement("item");
                    itemNode.Add(new XAttribute("moduleType", item.ModuleType == null ? "" : item.ModuleType));
                    itemNode.Add(new XAttribute("moduleId", item.ModuleId == null ? "" : item.ModuleId));
                    itemNode.Add(new XAttribute("packageId", item.PackageId == null ? "" : item.PackageId));
                    itemNode.Add(new XAttribute("moduleItemId", item.ModuleItemId == null ? "" : item.ModuleItemId));
                    itemNode.Add(new XAttribute("moduleItemKey", item.ModuleItemKey == null ? "" : item.ModuleItemKey));
                    itemNode.Add(new XAttribute("moduleItemPosition", item.ModuleItemPosition == null ? "" : item.ModuleItemPosition));
                    itemNode.Add(new XAttribute("description", item.Description == null ? "" : item.Description));
                    itemNode.Add(new XAttribute("order", item.Order.ToString()));
                    itemNode.Add(new XAttribute("isSlide", item.IsSlide ? "true" : "false"));
                    presItems.Add(itemNode);
                }
                builder.AddContent(presItems);
                // add issue xml for each item type (helps with delivery)
                var addendum = new List<Addendum>();
                // Runs one pass per distinct module type among the non-slide items. Documents and
                // issues get one addendum per item, expanded to one entry per page. Any other type
                // gets a single addendum that holds all of its items.
                foreach (var type in items.Where(i => !i.IsSlide).DistinctBy(i => i.ModuleType))
                {
                    var mitems = items.Where(i => i.ModuleType == type.ModuleType && !i.IsSlide).ToList();
                    if (type.ModuleType == "documents")
                    {
                        foreach (var doc in mitems)
                        {
                            var pitem = AppManager.Modules.ResolvePresentationItem(doc, true);
                            if (pitem != null)
                            {
                                var dobj = pitem as Document;
                                if (dobj != null)
                                {
                                    var newitems = new List<PresentationItem>();
                                    for (var i = 1; i <= dobj.PageCount; i++)
                                    {
                                        var newitem = new PresentationItem
                                        {
                                            ModuleType = doc.ModuleType,
                                            ModuleId = doc.ModuleId,
                                            PackageId = doc.PackageId,
                                            ModuleItemId = doc.ModuleItemId,
                                            ModuleItemPosition = i.ToString(),
                                            Description = "Page " + i.ToString(),
                                            Order = doc.Order,
                                            IsSlide = false
                                        };
                                        newitems.Add(newitem);
                                    }
                                    // The id combines package, type and order: PackageId "p1",
                                    // type "documents" and order 4 give "p1_documents_4". Every
                                    // page keeps the document's Order, so all pages share one
                                    // subfolder.
                                    var addendumId = PackageId + "_" + doc.ModuleType + "_" + doc.Order.ToString();
                                    var addendumTitle = pitem.Description;
                                    var addend = new Addendum{
                                        Id = addendumId,
                                        Source = PackageId,
                                        Group = AppManager.Modules.FindNamePlural(type.ModuleType),
                                        Title = addendumTitle
                                    };
                                    addendum.Add(addend);
                                    AddIssueXMLFromItems(newitems, addendumId, addendumTitle, AppManager.Modules.FindName(type.ModuleType), "Addendum to: " + _presentation.Title, null, builder);
                                }
                            }
                        }
                    }
                    else if (type.ModuleType == "issues")
                    {
                        foreach (var iss in mitems)
                        {
                            var pitem = AppManager.Modules.ResolvePresentationItem(iss, true);
                            if (pitem != null)
                            {
                                var iobj = pitem as Issue;
                                if (iobj != null)
                                {
                                    var newitems = new List<PresentationItem>();
                                    foreach (var p in iobj.Collection.Pages)
                                    {
                                        var newitem = new PresentationItem
                                        {
                                            ModuleType = iss.ModuleType,
                                            ModuleId = iss.ModuleId,
                                            PackageId = iss.PackageId,
                                            ModuleItemId = iss.ModuleItemId,
                                            ModuleItemPosition = p.Id,
                                            Description = p.Title,
                                            Order = iss.Order,
                                            IsSlide = false
                                        };
                                        newitems.Add(newitem);
                                    }
                                    // Uses the same id scheme as documents. Page ids become
                                    // positions and page titles become descriptions.
                                    var addendumId = PackageId + "_" + iss.ModuleType + "_" + iss.Order.ToString();
                                    var addendumTitle = pitem.Description;
                                    var addend = new Addendum
                                    {
                                        Id = addendumId,
                                        Source = PackageId,
                                        Group = AppManager.Modules.FindNamePlural(type.ModuleType),
                                        Title = addendumTitle
                                    };
                                    addendum.Add(addend);
                                    AddIssueXMLFromItems(newitems, addendumId, addendumTitle, AppManager.Modules.FindName(type.ModuleType), "Addendum to: " + _presentation.Title, null, builder);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Has no order suffix, so there is exactly one addendum for each such
                        // module type.
                        var addendumId = PackageId + "_" + type.ModuleType;
                        var addendumTitle = AppManager.Modules.FindName(type.ModuleType);
                        var addend = new Addendum
                        {
                            Id = addendumId,
                            Source = PackageId,
                            Group = AppManager.Modules.FindNamePlural(type.ModuleType),
                            Title = addendumTitle
                        };
                        addendum.Add(addend);
                        AddIssueXMLFromItems(mitems, addendumId, addendumTitle, AppManager.Modules.FindName(type.ModuleType), "Addendum to: " + _presentation.Title, null, builder);
                    }
                }
                // items that are elements of other modules will be
                // added to a separate issue xml, if any exist
                var slideItems = items.Where(i => i.IsSlide).ToList();
                // The main issue uses PackageId itself as its id and receives the addendum list.
                // Because that list is non-null, the issue gets issueRef children and no
                // addendum="true" attribute.
                AddIssueXMLFromItems(slideItems, PackageId, _presentation.Title, "Presentation", _presentation.Description, addendum, builder);
                
                return builder.MspecFile;
            }
            catch (SlideException)
            {
                // do not log
                throw;
            }
            catch (Exception ex)
            {
                // Failures other than SlideException are reported to tracking with the title and
                // then rethrown.
                TrackingManager.TrackException(ex, "Failed packaging presentation: " + _presentation.Title);
                throw;
            }
        }

        /// <summary>
        /// An empty path means the item has no source file, and it aborts the export with a
        /// SlideException. The entry maps src, which is the subfolder plus the contents-relative
        /// path, to dest.
        /// </summary>
        private void AddFile(string filepath, string subfolder, MetaBuilder builder)
        {
            if (String.IsNullOrEmpty(filepath))
            {
                throw new SlideException("contains missing presentation items, please update your presentation content and try again");
            }

            if (_includeFiles)
            {
                builder.AddFile(filepath, subfolder);
            }

            // Relies on filepath starting with Packager.DefaultPackageFolder. The remainder is
            // kept as the destination path.
            var dest = filepath.Substring(Packager.DefaultPackageFolder.Length); // relative path
            var fileNode = new XElement("file");
            fileNode.Add(new XAttribute("src", System.IO.Path.Combine(subfolder, ExtractContentsPath(filepath))));
            fileNode.Add(new XAttribute("dest", dest));
            // Depends on the presentationFiles element that CreateAndPopulateBuildFolder added
            // before the first call.
            builder.Xml.Element("package").Element("content").Element("presentationFiles").Add(fileNode);
        }

        /// <summary>
        /// Returns the part after "/contents/" when present, otherwise just the file name.
        /// </summary>
        private string ExtractContentsPath(string filepath)
        {
            var src = new FileInfo(filepath).Name;

            // if it's on the sdcard we need to strip the file names out
            var sIdx = filepath.IndexOf("/contents/");
            if (sIdx >= 0)
            {
                // The 10 skips the length of "/contents/", so "/x/pkg/contents/slides/1/a.jpg"
                // yields "slides/1/a.jpg".
                src = filepath.Substring(sIdx + 10);
            }

            return src;
        }

        /// <summary>
        /// Unlike AddFile, this copies regardless of _includeFiles and writes no presentationFiles
        /// entry. A missing optional file is skipped without error.
        /// </summary>
        private void AddCustomSlideFile(string filepath, string subfolder, MetaBuilder builder, bool required)
        {
            if (String.IsNullOrEmpty(filepath) || !File.Exists(filepath))
            {
                if (required)
                {
                    throw new SlideException("contains missing presentation items, please update your presentation content and try again");
                }
                return;
            }
            builder.AddFile(filepath, subfolder);
        }

        void CleanupBuildFolder()
        {
            // Uses the same path computation as CreateAndPopulateBuildFolder, so both rely on
            // PackageId being unchanged between build and cleanup.
            var tempFolder = Path.Combine(Path.GetTempPath(), PackageId);
            if (Directory.Exists(tempFolder)) { Directory.Delete(tempFolder, true); }
        }

        /// <summary>
        /// Only the major part advances. A latest version of 3.2 becomes 4.0, and if no version is
        /// found the result is 1.0.
        /// </summary>
        SemanticVersion GetNextPackageVersionNumber(string packageServer, string packageId)
        {
            using (var packager = new Packager(packageServer))
            {
                var existing = packager.GetLatestVersion(packageId);
                if (existing == null)
                {
                    // first time, so this is our first release
                    return new SemanticVersion("1.0");
                }
                else
                {
                    return new SemanticVersion(String.Format("{0}.0", existing.Version.Major + 1));
                }
            }
        }

        string GenerateSubfolderFromItem(PresentationItem item)
        {
            // For example, a slide with order 3 gives slides/3, and a documents item with order 2
            // gives documents/2, using the platform separator.
            return Path.Combine(item.IsSlide ? "slides" : item.ModuleType, item.Order.ToString());
        }

        /// <summary>
        /// Builds one issue element from the template. It adds a page per resolvable item with its
        /// image ref and, for issue pages, asset references. It then appends a trailing assets
        /// block and fills in title, cover and metadata. An empty list adds nothing.
        /// </summary>
        void AddIssueXMLFromItems(List<PresentationItem> items, string issueId, string title, string type, string description, List<Addendum> addendum, MetaBuilder builder)
        {
            if (items.Count > 0) // no sense creating an empty 'Folio'
            {
                // data structures that'll be preliminarily computed before outputting the item XML
                var assets = new Dictionary<String, Asset>();

                // The template is parsed fresh on each call, so every issue starts from an
                // unmodified copy.
                var root = XElement.Parse(_issueTemplate);
                root.Add(new XAttribute("id", issueId));
                if (addendum != null)
                {
                    var a = root.Element("addendum");
                    foreach (var add in addendum)
                    {
                        var ad = new XElement("issueRef");
                        ad.Add(new XAttribute("src", add.Source));
                        ad.Add(new XAttribute("id", add.Id));
                        ad.Add(new XAttribute("group", add.Group));
                        var t = new XElement("title");
                        t.Value = add.Title;
                        ad.Add(t);
                        a.Add(ad);
                    }
                } else {
                    // Addendum issues themselves are marked with addendum="true" instead of
                    // carrying a list.
                    root.Add(new XAttribute("addendum", "true"));
                }
                var pages = root.Element("pages");
                // The first resolved item's image path becomes the issue's cover image.
                var cover = "";
                foreach (var item in items)
                {
                    // add as item within issue
                    var presentationItem = AppManager.Modules.ResolvePresentationItem(item, true);
                    if (presentationItem != null)
                    {
                        var subfolder = GenerateSubfolderFromItem(item);
                        var imgPath = presentationItem.GetImagePath(ImagePathType.Source, item.ModuleItemPosition);
                        var source = ExtractContentsPath(imgPath);
                        
                        var node = new XElement("page");
                        // The page id is the item's index in the list, so ids start at 0 and
                        // follow list order.
                        node.Add(new XAttribute("id", items.IndexOf(item).ToString()));
                        node.Add(new XAttribute("type", "image"));
                        var path = new XElement("ref");
                        // Uses the same subfolder plus contents-relative layout as AddFile's src,
                        // so each page points at the exported file.
                        path.Value = System.IO.Path.Combine(subfolder, source);
                        node.Add(path);
                        pages.Add(node);

                        if (presentationItem.GetType() == typeof (Issue))
                        {
                            var issue = presentationItem as Issue;
                            // add assets (add them at the end, for caching reasons)
                            var foundAssets = issue.Collection.Pages.Where(p => p.Id == item.ModuleItemPosition).First().Assets.ToList();
                            if (foundAssets.Count > 0){
                                var assetNode = new XElement("assets");
                                foreach (var foundAsset in foundAssets)
                                {
                                    if (foundAsset != null)
                                    {
                                        // The key appends the item's order, so the same asset on
                                        // pages of different items gets separate entries, while
                                        // repeats within one item share a single entry.
                                        var key = foundAsset.Id + "-" + item.Order.ToString();
                                        if (!assets.ContainsKey(key)) { assets.Add(key, foundAsset); }
                                        var asset = new XElement("asset");
                                        asset.Add(new XAttribute("assetId", key));
                                        assetNode.Add(asset);
                                    }
                                }
                                node.Add(assetNode);

                                var width = issue.Collection.GetOption("editorWidth", "");
                                if (!String.IsNullOrWhiteSpace(width)) {
                                    node.Add(new XAttribute("editorWidth", width));
                                }
                            }
                        }

                        if (String.IsNullOrEmpty(cover))
                        {
                            cover = System.IO.Path.Combine(subfolder, source);
                        }
                    }
                }

                // now add the assets to the bottom of the thing
                var addAssets = new XElement("assets");
                // counter numbers the asset folders assets/0, assets/1 and so on. It only advances
                // after an asset succeeds, so a dropped asset leaves no gap.
                var counter = 0;
                foreach (var asset in assets)
                {
                    var key = asset.Key;
                    var val = asset.Value;
                    try
                    {
                        // The asset serialises itself with its key and target folder, and its
                        // referenced files are then added through AddFile. Any exception,
                        // including AddFile's SlideException, drops only this asset.
                        var el = XElement.Parse(val.ToString(key, "assets/"+counter.ToString()));
                        addAssets.Add(el);
                        
                        // add source files for it
                        foreach (var fileref in val.GetFileReferences())
                        {
                            AddFile(fileref, "assets/" + counter.ToString(), builder);
                        }

                        counter++;
                    }
                    catch (Exception) { }
                }
                root.Add(addAssets);

                root.Element("title").Value = title;
                root.Element("image").Value = cover;
                // The template's meta elements are filled by key. The date uses the "y" year-month
                // pattern of the current culture.
                root.Element("metadata").Elements("meta").Where(e => e.Attribute("key").Value == "description").First().Value = description;
                root.Element("metadata").Elements("meta").Where(e => e.Attribute("key").Value == "volume").First().Value = type;
                root.Element("metadata").Elements("meta").Where(e => e.Attribute("key").Value == "date").First().Value = DateTime.Now.ToString("y");
                builder.AddContent(root);
            }
        }

        /// <summary>
        /// For example, "presentation Sales Demo" yields "Sales Demo " with a trailing space. Tags
        /// holding only "presentation" yield "None".
        /// </summary>
        private static string ParseCategory(string tags)
        {
            var cat = "";
            foreach (var tag in tags.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (tag != "presentation") { cat += tag + " "; } // pull out the "presentation" tag
            }
            if (String.IsNullOrEmpty(cat)) { cat = "None"; }
            return cat;
        }

        /// <summary>
        /// Both paths go through GetFullPath, and root ends in exactly one separator, so "/pkg"
        /// does not match "/pkg2/x". The comparison is ordinal and case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string baseFolder, string path)
        {
            var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Missing attributes read as empty strings, which the Convert calls in UnpackagePackage
        /// reject.
        /// </summary>
        private static string GetNodeAttribute(XElement node, string key)
        {
            if (node.Attribute(key) != null)
            {
                return node.Attribute(key).Value;
            }
            return "";
        }
    }
}
