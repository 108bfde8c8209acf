using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Cyvetix.ContentParsers;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Parsers;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module: a &lt;module id type section title menutitle order&gt; of a package's content.xml, whose items
    /// are read by the item repository of its module definition.
    /// </summary>
    public class Module : ProcessItem
    {
        bool _itemsParsed;

        /// <summary>
        /// The options of the module.
        /// </summary>
        public OptionsList Options = new OptionsList ();

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.Module"/> class.
        /// </summary>
        /// <param name="content">The package content.</param>
        /// <param name="package">The package.</param>
        /// <param name="moduleId">Module identifier.</param>
        public Module (XDocument content, PackageContext package, string moduleId)
        {
            Id = moduleId;
            Type = "";
            Title = "";
            MenuTitle = "";
            Section = "";
            // Modules with no order attribute or option sort at 500.
            Order = 500;
            Items = new List<ModuleItem> ();
            Hotspots = new List<CommandHotspot> ();

            if (package != null)
            {
                Path = package.Path;
                PackageId = package.Id;
            }

            if (content != null && content.Element ("content") != null)
            {
                // The first module element whose id matches is used; if none matches, every
                // property keeps its default.
                XmlNode = content.Element ("content").Elements ("module").Where (m => LoadAttribute (m, "id") == moduleId).FirstOrDefault ();
            }

            if (XmlNode != null)
            {
                Type = LoadAttribute (XmlNode, "type", false, "");
                Section = LoadAttribute (XmlNode, "section", false, "");
                Title = LoadAttribute (XmlNode, "title", false, "");
                MenuTitle = LoadAttribute (XmlNode, "menutitle", false, "");
                Order = LoadAttributeAsInt (XmlNode, "order", false, 500);

                LoadOptions (XmlNode, ref Options);

                // Translate options to properties
                Title = Options.GetAsString ("title", Title);
                MenuTitle = Options.GetAsString ("menu-title", MenuTitle);
                Order = Options.GetAsInt ("order", Order);

                var hotspots = new List<CommandHotspot> ();
                // Hotspots are replaced only when the module element exists; otherwise the empty
                // list stays.
                new CommandHotspotParser ().LoadFromXml (XmlNode, PackageId, Path, true, ref hotspots);
                Hotspots = hotspots;
            }
        }

        public string Type { get; set; }

        public string Title { get; set; }

        public string MenuTitle { get; private set; }

        /// <summary>
        /// Gets the identifier of the section that shows the module.
        /// </summary>
        public string Section { get; private set; }

        public int Order { get; private set; }

        public string PackageId { get; private set; }

        /// <summary>
        /// Gets the &lt;module&gt; element.
        /// </summary>
        public XElement XmlNode { get; private set; }

        public List<ModuleItem> Items { get; set; }

        /// <summary>
        /// Gets the index of the current item.
        /// </summary>
        public int CurrentIndex { get; private set; }

        /// <summary>
        /// Gets whether the items are filtered by tags.
        /// </summary>
        public bool IsFiltered { get; private set; }

        public IEnumerable<CommandHotspot> Hotspots { get; private set; }

        /// <summary>
        /// Parses the items of the module with the item repository of its module definition.
        /// </summary>
        public void ParseItems ()
        {
            var definition = AppManager.Modules.Find (Type);

            // An unknown type yields an empty item list rather than null.
            Items = (definition != null) ? definition.LoadItemRepository ().GetItems (this) : new List<ModuleItem> ();
            // Marked parsed even when the type is unknown, so a later GetTypedItems does not parse
            // again.
            _itemsParsed = true;
        }

        /// <summary>
        /// Gets the items of the given type, parsing them first if they were never parsed.
        /// </summary>
        /// <returns>The typed items.</returns>
        /// <typeparam name="T">The item type.</typeparam>
        public List<T> GetTypedItems<T> () where T : ModuleItem
        {
            if (!_itemsParsed)
            {
                ParseItems ();
            }
            // A new list is returned on each call, so changing it leaves Items alone.
            return Items.OfType<T> ().ToList ();
        }

        /// <summary>
        /// Gets the current item as the given type.
        /// </summary>
        /// <returns>The current item, or null.</returns>
        /// <typeparam name="T">The item type.</typeparam>
        public T GetCurrentTypedItem<T> () where T : ModuleItem
        {
            // Items are not parsed here, so before the first parse this returns null.
            var items = Items;
            return (CurrentIndex >= 0 && CurrentIndex < items.Count) ? items [CurrentIndex] as T : null;
        }

        protected override bool SupportsProcessing
        {
            get
            {
                var definition = AppManager.Modules.Find (Type);
                // Processing is supported only when the default item of the definition's
                // repository is of a type that supports it.
                return definition != null && ModuleItemRepository.SupportsProcessing (definition.LoadItemRepository ().GetDefaultItem ().GetType ());
            }
        }

        protected override bool HandleProcessing (ref ProcessingStatus status)
        {
            var definition = AppManager.Modules.Find (Type);
            // A module whose type has no definition counts as processed.
            return definition == null || definition.LoadItemRepository ().Process (this, ref status);
        }

        public override void Dispose ()
        {
            // Items are disposed and the list emptied before the base class is disposed.
            foreach (var item in Items)
            {
                item.Dispose ();
            }
            Items.Clear ();

            base.Dispose ();
        }
    }
}
