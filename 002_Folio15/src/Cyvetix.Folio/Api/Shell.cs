using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Cymetra;
using Cymetra.Assets;
using Cymetra.UI;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Hashed list for easy access to elements by key
    /// </summary>
    public class HashedList <DataT> : List <DataT>
    {
        /// <summary>
        /// Delegate
        /// </summary>
        /// <value>The callback get key.</value>
        private Func <DataT, string> _callbackGetKey;

        /// <summary>
        /// Store for key index.
        /// </summary>
        private Dictionary <string, DataT> _map;

        /// <summary>
        /// The key callback runs only when an item is added. Changing an item's key afterwards is
        /// not reflected in the map. A null key makes the dictionary throw.
        /// </summary>
        public HashedList(Func <DataT, string> callbackGetKey)
        {
            _callbackGetKey = callbackGetKey;
            _map = new Dictionary <string, DataT> ();
        }

        /// <summary>
        /// Add the specified item.
        /// </summary>
        /// <param name="item">Item.</param>
        public void Add(DataT item)
        {
            // For duplicate keys the first item keeps the map entry, but every item, duplicates
            // included, still goes into the list. Find therefore returns the earliest item for a
            // key.
            var key = _callbackGetKey (item);

            if(!_map.ContainsKey(key))
            {
                _map.Add (key, item);
            }

            // This Add hides List.Add rather than overriding it. Adds made through a List
            // reference, AddRange or Insert skip the map. Remove and Clear leave stale entries, so
            // the map and the list fall out of step.
            base.Add (item);
        }

        /// <summary>
        /// Find the specified key.
        /// </summary>
        /// <returns>The data item.</returns>
        /// <param name="key">Key.</param>
        public DataT Find(string key)
        {
            // An unknown key returns default(DataT), which is null for reference types. A null key
            // throws from ContainsKey.
            if (_map.ContainsKey (key))
            {
                return _map [key];
            }

            return default(DataT);
        }
    }

    /// <summary>
    /// Shell.
    /// </summary>
    public class Shell : ModuleItem
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.Shell"/> class.
        /// </summary>
        public Shell()
        {
            this.Title = "";
            this.SubTitle = "";
            this.Identifier = "Unknown";
            this.Name = "FOLIO Sales System";
            this.Description = "Sales portfolio and content management system by Cyvetix";
            this.IconImage = null;
            this.WelcomeText = "";

            // Each collection is keyed by the item's Id, so Id must be set before the item is
            // added.
            this.Sections = new HashedList <Section> (item => item.Id);
            this.Modules = new HashedList <Module> (item => item.Id);
            this.TagSets = new HashedList <TagSet> (item => item.Id);
            this.Assets = new HashedList<Asset>(item => item.Id);
            this.Themes = new List <Theme> ();
            this.CurrentTheme = new Theme ();

            this.PresentationSettings = new PresentationSettings ();
            this.UserSettings = new UserSettings ();
            this.KioskSettings = new KioskSettings ();

            this.HasBasket = false;
        }

        /// <summary>
        /// Gets or sets the path.
        /// </summary>
        /// <value>The path.</value>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets the content xml.
        /// </summary>
        /// <value>The content xml.</value>
        public XElement ContentXml { get; set; }

        /// <summary>
        /// Gets the sections.
        /// </summary>
        /// <value>The sections.</value>
        public HashedList <Section> Sections { get; private set; }

        /// <summary>
        /// Gets the modules.
        /// </summary>
        /// <value>The modules.</value>
        public HashedList<Module> Modules { get; private set; }

        /// <summary>
        /// Gets the tag sets.
        /// </summary>
        /// <value>The tag sets.</value>
        public HashedList<TagSet> TagSets { get; private set; }

        /// <summary>
        /// Gets the assets.
        /// </summary>
        /// <value>The assets.</value>
        public HashedList<Asset> Assets { get; private set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the sub title.
        /// </summary>
        /// <value>The sub title.</value>
        public string SubTitle { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Identifier { get; set; }

        /// <summary>
        /// Gets or sets the icon image.
        /// </summary>
        /// <value>The image.</value>
        public Image IconImage { get; set; }

        public string WelcomeTextDateEntered { get; set; }

        /// <summary>
        /// Gets or sets the welcome text.
        /// </summary>
        /// <value>The welcome text.</value>
        public string WelcomeText { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Cyvetix.Folio.Api.Shell"/> has a basket.
        /// </summary>
        /// <value><c>true</c> if has basket; otherwise, <c>false</c>.</value>
        public bool HasBasket { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="Cyvetix.Folio.Api.Shell"/> has a status bar.
        /// </summary>
        /// <value><c>true</c> if has status bar; otherwise, <c>false</c>.</value>
        public bool HasStatusBar
        {
            get      
			{
				// The value is not kept on the Shell. It is read from and written to Settings
				// under "Shell-HasStatusBar", and it is true until something stores false.
				return Settings.GetBool ("Shell-HasStatusBar", true);
			}
            set
            {
                Settings.SetBool ("Shell-HasStatusBar", value);
            }
        }

        /// <summary>
        /// Gets the presentation settings.
        /// </summary>
        /// <value>The presentation settings.</value>
		public PresentationSettings PresentationSettings
		{
			get; 
			private set;
		}

        /// <summary>
        /// Gets the user settings.
        /// </summary>
        /// <value>The user settings.</value>
        public UserSettings UserSettings
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets the kiosk settings.
        /// </summary>
        /// <value>The kiosk settings.</value>
        public KioskSettings KioskSettings
        {
            get; 
            private set;
        }

        /// <summary>
        /// Gets the available themes.
        /// </summary>
        /// <value>The available themes.</value>
        public List <Theme> Themes { get; private set; }

        /// <summary>
        /// Gets or sets the current theme.
        /// </summary>
        /// <value>The current theme.</value>
        public Theme CurrentTheme { get; set; }

        /// <summary>
        /// Gets the section.
        /// </summary>
        /// <returns>The section.</returns>
        /// <param name="id">Identifier.</param>
        public Section GetSection(string id)
        {
            // This is a linear scan of the list that returns the first match. With duplicate Ids
            // it agrees with Sections.Find only while items are added through HashedList.Add.
            return Sections.Where (s => s.Id == id).FirstOrDefault ();
        }

        /// <summary>
        /// Gets the module.
        /// </summary>
        /// <returns>The module.</returns>
        /// <param name="id">Identifier.</param>
        public Module GetModule(string id)
        {
            // This searches the modules inside each section, in section order, not the shell-level
            // Modules list. A module that appears only in Modules is not found, and null is
            // returned.
            foreach (var section in Sections)
            {
                foreach (var module in section.Modules)
                {
                    if (module.Id == id)
                    {
                        return module;
                    }
                }
            }
            return null;
        }
    }
}
