using Cymetra.Assets;
using Cymetra.UI;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Modified ViewSettings class for Android
    /// </summary>
    public class ViewSettings
    {
        /// <summary>
        /// Gets or sets the background image landscape.
        /// </summary>
        /// <value>The background image landscape.</value>
        public Image BackgroundImageLandscape
	    {
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the background image portrait.
        /// </summary>
        /// <value>The background image portrait.</value>
        public Image BackgroundImagePortrait
	    {
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the color of the background.
        /// </summary>
        /// <value>The color of the background.</value>
        public Color BackgroundColor
	    {
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the background alpha.
        /// </summary>
        /// <value>The background alpha.</value>
        public float BackgroundAlpha
	    {
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the content alpha.
        /// </summary>
        /// <value>The content alpha.</value>
        public float ContentAlpha
	    {
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public Image Icon
	    {
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the sub title.
        /// </summary>
        /// <value>The sub title.</value>
        internal string SubTitle
	    {
	        // Title and SubTitle are internal, so only code in this assembly can read or set them.
	        // Every other member is public.
	        get;set;
	    }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        internal string Title
	    {
	        get;set;
	    }
        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.ViewSettings"/> class.
        /// </summary>
        public ViewSettings ()
		{
		}
	}
}
