/*
 * Builds Theme items from the theme elements under a "themes" child, copying each theme's options
 * into typed properties and four background configs. A theme whose id attribute cannot be read is
 * skipped; any other exception ends parsing, and the themes collected so far are returned.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Cymetra.UI;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Parsers
{
	public class ThemeParser : ParserBase
	{
		public List<Theme> LoadThemesFromXml(XElement root, string packageId, string packagePath)
		{
			List<Theme> themes = new List<Theme>();

			try {
				foreach(XElement node in TryParseItems(root.Element("themes"), "theme")) {
					Theme theme = new Theme();

					try {
						// The id is required: when LoadAttribute throws, the catch below skips
						// just this theme.
						theme.Id = LoadAttribute(node, "id", true, "");
					} catch(Exception) {
						Diagnostics.WriteWarning("Theme without id skipped");
						continue;
					}

					theme.Description = LoadAttribute(node, "title", false, "");
					theme.PackageId = packageId;
					// Themes belong to no module, so the module fields are left empty.
					theme.ModuleId = "";
					theme.ModuleType = "";

					LoadOptions(node, ref theme.Options);

					// Translate options to properties
					OptionsList options = theme.Options;
					BackgroundStyle style;
					// The style is parsed case-insensitively; an unknown or missing value keeps
					// the theme's default style.
					if(Enum.TryParse(options.GetAsString("background-style", ""), true, out style)) {
						theme.BackgroundStyle = style;
					}
					// Each option's default is the property's current value, so absent keys leave
					// the Theme defaults unchanged.
					theme.TitleVisible = options.GetAsBool("title-visible", theme.TitleVisible);
					theme.ColorAccent = options.GetAsColor("accent-color", theme.ColorAccent);
					theme.ColorButtons = options.GetAsColor("buttons-color", theme.ColorButtons);
					theme.ColorCaption = options.GetAsColor("caption-color", theme.ColorCaption);
					theme.CommandBarColor = options.GetAsColor("commandbar-color", theme.CommandBarColor);
					theme.CommandBarAlpha = options.GetAsFloat("commandbar-alpha", theme.CommandBarAlpha);

					// The four configs are filled in place under their own option prefixes, for
					// example "overlay-color" and "overlay-image-portrait".
					LoadBackground(options, "background", packagePath, theme.Background);
					LoadBackground(options, "overlay", packagePath, theme.Overlay);
					LoadBackground(options, "background-full", packagePath, theme.BackgroundFull);
					LoadBackground(options, "background-section", packagePath, theme.BackgroundSection);

					themes.Add(theme);
				}
			} catch(Exception ex) {
				Diagnostics.WriteWarning("Theme parser threw exception '{0}'", ex.Message);
			}

			return themes;
		}

		// Reads <prefix>-color, -alpha, -image-landscape and -image-portrait
		void LoadBackground(OptionsList options, string prefix, string packagePath, BackgroundConfig background)
		{
			background.Color = options.GetAsColor(prefix + "-color", background.Color);
			background.Alpha = options.GetAsFloat(prefix + "-alpha", background.Alpha);
			// Image paths go through MakeFileValue together with the package path; an absent
			// option passes an empty string.
			background.ImageLandscapePath = MakeFileValue(packagePath, options.GetAsString(prefix + "-image-landscape", ""), "", false);
			background.ImagePortraitPath = MakeFileValue(packagePath, options.GetAsString(prefix + "-image-portrait", ""), "", false);
		}
	}
}
