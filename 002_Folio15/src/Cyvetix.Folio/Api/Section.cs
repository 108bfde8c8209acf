using System.Collections.Generic;
using Cymetra.UI;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Section.
    /// </summary>
    public class Section : ModuleItem
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.Section"/> class.
        /// </summary>
        public Section()
        {
            // Defaults are empty titles, no modules, and basket, tabs and caption all enabled.
            // ImagePath is not assigned and stays null. Order starts at 0.
            Title = "";
            SubTitle = "";
            Modules = new List<Module> ();
            Background = new BackgroundConfig ();
            EnableBasket = true;
            EnableTabs = true;
            EnableCaption = true;
        }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public int Order { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the sub title.
        /// </summary>
        /// <value>The sub title.</value>
        public string SubTitle
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the image path.
        /// </summary>
        /// <value>The image path.</value>
        public string ImagePath
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the background.
        /// </summary>
        /// <value>The background.</value>
        public BackgroundConfig Background
		{
			// Background and Modules have private setters. Callers change the instances created in
			// the constructor rather than replace them.
			get; 
			private set;
		}

        /// <summary>
        /// Gets or sets the shopping cart button.
        /// </summary>
        /// <value>The shopping cart button.</value>
        public bool EnableBasket { get; set; }

        /// <summary>
        /// Sets whether the tabbar should be enabled for section
        /// </summary>
        /// <value><c>true</c> if the tabbar is enabled.</value>
        public bool EnableTabs { get; set; }

        /// <summary>
        /// Sets whether the caption should be enabled for section
        /// </summary>
        /// <value><c>true</c> if the caption is enabled.</value>
        public bool EnableCaption { get; set; }

		/// <summary>
        /// Gets or sets the modules.
        /// </summary>
        /// <value>The modules.</value>
        public List<Module> Modules { get; private set; }
	}
}
