using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

using Cymetra.UI;
using Cymetra.Assets;

using Cyvetix.Folio.Parsers;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module item repository.
    /// </summary>
    public abstract class ModuleItemRepository : ParserBase
    {
        #region Private properties

        /// <summary>
        /// Set by TrackParsingBegin and used only to shorten paths in missing-thumbnail warnings.
        /// </summary>
        Module _currentModule = null;

        #endregion

        #region Availability to derived classes

        /// <summary>
        /// Load the module items.
        /// </summary>
        /// <returns>The items.</returns>
        /// <param name="module">Module that provides module items.</param>
        protected abstract List<ModuleItem> LoadItems (Module module);

        /// <summary>
        /// Gets the default item.
        /// </summary>
        /// <returns>The default item.</returns>
        /// <param name="module">The module to inspect for a defaultItem</param>
        protected abstract ModuleItem GetDefaultItem (Module module);

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the typesafe items.
        /// </summary>
        /// <returns>The items.</returns>
        /// <param name="module">Module.</param>
        /// <typeparam name="ClassT">The 1st type parameter.</typeparam>
        public List<ClassT> GetItems <ClassT> (Module module) where ClassT: ModuleItem
        {
            // Items that are not ClassT become null entries instead of being dropped, so the list
            // keeps the same count and order.
            return GetItems (module).Select (item => item as ClassT).ToList ();
        }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <returns> The items.</returns>
        /// <param name="module">
        /// Module.
        /// </param>
        public List<ModuleItem> GetItems (Module module)
        {
            if (module == null)
            {
                throw new Exception ("Module reference is invalid, could not get module items");
            }
            // This is an exact type check, so a subclass of PresentationModule goes to LoadItems,
            // not LoadAsPresentation.
            if (module.GetType () == typeof (PresentationModule))
            {
                return LoadAsPresentation (module as PresentationModule);
            }
            return LoadItems (module);
        }

        /// <summary>
        /// Load the module as a presentation when requested.
        /// </summary>
        /// <returns>The as presentation.</returns>
        /// <param name="module">
        /// Module.
        /// </param>
        public List<ModuleItem> LoadAsPresentation (PresentationModule module)
        {
            var results = new List<ModuleItem> ();				

            // Slides are gathered across module types by the IsSlide flag; other presentation
            // items are matched on the module's own type.
            if (module.Type == "slides")
            {
                using (var store = new PresentationItems ())
                {
                    var clientItems = store.GetByPresentationIdComposable (module.Presentation.ID).Where (i => i.IsSlide).OrderBy (i => i.Order);

                    // When the fix-up reports a change, the query is run again so the loop sees
                    // the corrected orders.
                    if (store.FixupOrdersForPresentationItemsByType (clientItems, "slides"))
                        clientItems = store.GetByPresentationIdComposable (module.Presentation.ID).Where (i => i.IsSlide).OrderBy (i => i.Order);

                    foreach (var presItem in clientItems)
                    {
                        var result = AppManager.Modules.ResolvePresentationItem (presItem, true);

                        // Slides whose item no longer resolves are skipped, so the result can be
                        // shorter than the stored rows.
                        if (result != null)
                        {
                            results.Add (new PresentationModuleItem (result, presItem.ModuleItemPosition, presItem.Order));
                        }
                    }
                }
            }
            else
            {
                using (var store = new PresentationItems ())
                {
                    var presentationItems = store.GetByPresentationIdComposable (module.Presentation.ID).Where (i => !i.IsSlide && i.ModuleType == module.Type).OrderBy (i => i.Order);

                    if (store.FixupOrdersForPresentationItemsByType (presentationItems, module.Type))
                        presentationItems = store.GetByPresentationIdComposable (module.Presentation.ID).Where (i => !i.IsSlide && i.ModuleType == module.Type).OrderBy (i => i.Order);

                    foreach (var presItem in presentationItems)
                    {
                        results.Add (AppManager.Modules.ResolvePresentationItem (presItem, true));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Gets the default item.
        /// </summary>
        /// <returns>The default item.</returns>
        public ModuleItem GetDefaultItem ()
        {
            // Passes a null module, so overrides of GetDefaultItem must accept null.
            return GetDefaultItem (null);
        }

        #endregion

        #region Non-free utility Implementations

        /// <summary>
        /// Processes items for the module
        /// </summary>
        /// <returns><c>true</c>, if items was processed, <c>false</c> otherwise.</returns>
        /// <param name="module">Module.</param>
        /// <param name="status">Status.</param>
        protected virtual bool ProcessItems(Module module, ref ProcessingStatus status)
        {
            // The base has nothing to process and reports 100 straight away.
            status.WriteStatusChange (100);
            return true;
        }

        /// <summary>
        /// Preps the module for required steps in the background
        /// </summary>
        /// <returns><c>true</c>, if process was successful, <c>false</c> otherwise.</returns>
        /// <param name="module">Module.</param>
        /// <param name="status">Status.</param>
        public bool Process(Module module, ref ProcessingStatus status)
        {						
            return ProcessItems (module, ref status);
        }

        /// <summary>
        /// Determines whether a ModuleItem Type supports background processing
        /// </summary>
        /// <returns><c>true</c> if this instance supports background processing the specified classType; otherwise, <c>false</c>.</returns>
        /// <param name="classType">Class type.</param>
        public static bool SupportsProcessing(Type classType)
        {
            // No item type is reported as supporting background processing here, whatever
            // classType is passed.
            return false;
        }

        #endregion

        #region Used by Subclasses

        /// <summary>
        /// Gathers the tags for item.
        /// </summary>
        /// <param name="itemNode">Item node.</param>
        /// <param name="item">Item.</param>
        public void GatherTagsForItem(XElement itemNode, ModuleItem item)
        {
            if (itemNode != null && item != null)
            {
                var tagNodes = TryParseItems(itemNode, "tags", false);
                foreach (var tagNode in tagNodes)
                {
                    var tagSetName = LoadAttribute(tagNode, "set", true, "");
                    var tagList = tagNode.Value;
                    if (!string.IsNullOrEmpty(tagList))
                    {
                        // Example: "Red, blue,,red" gives "red" and "blue"; TagsList.Add
                        // lower-cases each tag and drops the repeat.
                        var tags = tagList.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < tags.Length; i++)
                        {
                            item.Tags.Add(tagSetName, tags[i].Trim());
                        }
                    }
                }
            }
        }
				
		/// <summary>
		/// Loads the commands of a module item
		/// </summary>
		/// <param name="itemNode">Item node.</param>
		/// <param name="Id">Identifier.</param>
		/// <param name="Path">Path.</param>
		/// <param name="item">Item.</param>
		protected void LoadCommands (XElement itemNode, string Id, string Path, ModuleItem item)
		{
			// Parsed commands are appended, so calling this twice for one item adds its buttons
			// and hotspots twice.
			var btParser 			= new CommandButtonParser ();
			List<CommandButton> 	lstButtons = new List<CommandButton> ();
			btParser.LoadFromXml (itemNode, Id, Path, true, ref lstButtons);
			item.Buttons.AddRange (lstButtons);
			
			var hsParser 			= new CommandHotspotParser ();
			List<CommandHotspot> 	lstHotspots = new List<CommandHotspot> ();
			hsParser.LoadFromXml (itemNode, Id, Path, true, ref lstHotspots);
			item.Hotspots.AddRange (lstHotspots);
		}

        protected string ResolveThumbnail(string thumb, string full, bool required = false)
        {
            var thumbPath = thumb;

            // Lookup order: the given thumb if it exists on disk, then a "thumbs" folder beside
            // the full image, then the full image itself.
            if (string.IsNullOrEmpty(thumbPath) || !System.IO.File.Exists(thumbPath))
            {
                var index = full.LastIndexOf('/');
                if (index >= 0)
                {
                    // Example: "pkg/img/a.jpg" becomes "pkg/img/thumbs/a.jpg"; a path without '/'
                    // leaves thumbPath as it was.
                    thumbPath = full.Substring(0, index) + "/thumbs" + full.Substring(index);
                }

                if (string.IsNullOrEmpty(thumbPath) || !System.IO.File.Exists(thumbPath))
                {
                    if (required)
                    {
                        var path = "";
                        if(_currentModule != null)
                        {
                            path = _currentModule.Path;
                        }
                        // The tracked module's path is cut out to keep the warning short; with no
                        // module tracked the full path is shown.
                        Diagnostics.WriteWarning("Missing thumbnail for '{0}'", string.IsNullOrEmpty(path) ? full : full.Replace(path, ""));
                    }
                    // full is dereferenced above before any check, so it must not be null.
                    thumbPath = full;
                }
            }
            return thumbPath;
        }

        #endregion

        #region Overrides

        protected void TrackParsingBegin (Module module)
        {
            // Stored before tracing so a later ResolveThumbnail warning can name paths relative to
            // this module.
            _currentModule = module;
            TrackParsingBegin("Module " + _currentModule.Section + "/" + _currentModule.Id);
        }

        #endregion
    }
}
