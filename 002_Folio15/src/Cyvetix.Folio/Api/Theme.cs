using Cymetra;
using Cymetra.Assets;
using Cymetra.UI;

using Cyvetix.Folio.Parsers;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Background config.
    /// </summary>
    public class BackgroundConfig
    {
        /// <summary>
        /// Backing fields for the sized images. They are returned unchanged only when the matching
        /// path is empty.
        /// </summary>
        private Image _imagePortrait, _imageLandscape;

        /// <summary>
        /// Gets the image portrait.
        /// </summary>
        /// <value>The image portrait.</value>
        public Image ImagePortrait
        {
            get
            {
                // Each read with a path set loads the file again and fills it to the current
                // portrait device bounds, so every read costs a file load.
                if (!string.IsNullOrEmpty (ImagePortraitPath))
                {
                    _imagePortrait = Image.FromFile (ImagePortraitPath).Fill (Device.BoundsForOrientation (Orientation.Portrait).Size);
                }
                return _imagePortrait;
            }
        }

        /// <summary>
        /// Gets the image landscape.
        /// </summary>
        /// <value>The image landscape.</value>
        public Image ImageLandscape
        {
            get
            {
                // Each read with a path set loads the file again and fills it to the current
                // landscape device bounds. Without a path the last loaded image, or null, is
                // returned.
                if (!string.IsNullOrEmpty (ImageLandscapePath))
                {
                    _imageLandscape = Image.FromFile (ImageLandscapePath).Fill (Device.BoundsForOrientation (Orientation.Landscape).Size);
                }
                return _imageLandscape;
            }
        }

        /// <summary>
        /// The background color.
        /// </summary>
        public Color Color = Color.Clear;

        /// <summary>
        /// The background image path for landscape orientation.
        /// </summary>
        public string ImageLandscapePath = "";

        /// <summary>
        /// The background image path for portrait orientation.
        /// </summary>
        public string ImagePortraitPath = "";

        /// <summary>
        /// The alpha of the background
        /// </summary>
        public float Alpha = -1;

        /// <summary>
        /// Gets a value indicating whether this <see cref="Cyvetix.Folio.Api.BackgroundConfig"/> has a color.
        /// </summary>
        /// <value><c>true</c> if has color; otherwise, <c>false</c>.</value>
        public bool HasColor
        {
            get
            {
                // Clear is the "unset" marker, so a config whose color is explicitly Clear reports
                // no color.
                return Color != Color.Clear;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Cyvetix.Folio.Api.BackgroundConfig"/> has an alpha.
        /// </summary>
        /// <value><c>true</c> if has alpha; otherwise, <c>false</c>.</value>
        public bool HasAlpha
        {
            get
            {
                // -1 is the "unset" marker. Any other value, including 0, counts as an explicit
                // alpha.
                return Alpha != -1;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Cyvetix.Folio.Api.BackgroundConfig"/> has an portrait image.
        /// </summary>
        /// <value><c>true</c> if has an portrait image; otherwise, <c>false</c>.</value>
        public bool HasImagePortrait
        {
            get
            {
                // This uses the same emptiness test as the ImagePortrait getter, so it is true
                // exactly when that getter loads from file.
                return !string.IsNullOrEmpty (ImagePortraitPath);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="Cyvetix.Folio.Api.BackgroundConfig"/> has a landscape image.
        /// </summary>
        /// <value><c>true</c> if has a landscape image; otherwise, <c>false</c>.</value>
        public bool HasImageLandscape
        {
            get
            {
                // This uses the same emptiness test as the ImageLandscape getter, so it is true
                // exactly when that getter loads from file.
                return !string.IsNullOrEmpty (ImageLandscapePath);
            }
        }
    }

    /// <summary>
    /// Theme.
    /// </summary>
    public class Theme : ModuleItem
    {
        /// <summary>
        /// The background style.
        /// </summary>
        public BackgroundStyle BackgroundStyle;

        /// <summary>
        /// Title visible
        /// </summary>
        public bool TitleVisible = true;

        /// <summary>
        /// The accent color.
        /// </summary>
        public Color ColorAccent = Color.FromRGB(0, 0, 0);

        /// <summary>
        /// The color of text inside buttons.
        /// </summary>
        public Color ColorButtons = Color.Gray;

        /// <summary>
        /// The color of the catption overlay.
        /// </summary>
        public Color ColorCaption = Color.FromRGBA(0, 0, 0, 153);

        /// <summary>
        /// The background for all usages.
        /// </summary>
        public BackgroundConfig Background = new BackgroundConfig ();

        /// <summary>
        /// The overlay background used in viewer, media viewer and presenter
        /// </summary>
        public BackgroundConfig Overlay = new BackgroundConfig ();

        /// <summary>
        /// The background for full screen usages.
        /// </summary>
        public BackgroundConfig BackgroundFull = new BackgroundConfig ();

        /// <summary>
        /// The background for section pages.  
        /// </summary>
        public BackgroundConfig BackgroundSection = new BackgroundConfig ();

        /// <summary>
        /// The command bar color.
        /// </summary>
        public Color CommandBarColor = Color.FromRGB (0, 0, 0);

        /// <summary>
        /// The alpha of the command bar.
        /// </summary>
        public float CommandBarAlpha = 0.3f;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.Theme"/> class.
        /// </summary>
        public Theme ()
		{
			// Every theme starts with an empty, non-null Id.
			Id = "";
		}
    }
}
