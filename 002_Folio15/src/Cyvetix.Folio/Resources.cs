/*
 * Holds app-wide fonts and text colors in static fields that UI code reads after setup.
 * Resources.Init runs the color and font initializers in turn. The font fields are filled by
 * separate style variants that each assign the same eight fields with different faces; only InitV5
 * is public.
 */
namespace Cyvetix.Folio {
	public static class Resources {
		/// <summary>
		/// The Colors fields keep their default values until this runs.
		/// </summary>
		public static void Init() {
			Colors.Init();
			Fonts.Init();
		}
	}

	public static class Fonts {
		public static Cymetra.UI.Font Text;
		public static Cymetra.UI.Font TextBig;
		public static Cymetra.UI.Font MenuText;
		public static Cymetra.UI.Font LabelText;
		public static Cymetra.UI.Font ValueText;
		public static Cymetra.UI.Font Title;
		public static Cymetra.UI.Font Header;

		public static Cymetra.UI.Font Meta;


		public static void Init() {
		}

		/// <summary>
		/// Assigns all eight font fields at fixed sizes (15, 17, 16, 14, 15, 18 and 54 for the
		/// named faces, 11 for the system Meta font); calling it again replaces earlier fonts.
		/// </summary>
		public static void InitV5() {
			Text = Cymetra.UI.Font.FromName("HelveticaNeue-Light", 15);
			TextBig = Cymetra.UI.Font.FromName("HelveticaNeue-Light", 17);
			MenuText = Cymetra.UI.Font.FromName("HelveticaNeue-Medium", 16);
			LabelText = Cymetra.UI.Font.FromName("HelveticaNeue-CondensedBold", 14);
			ValueText = Cymetra.UI.Font.FromName("HelveticaNeue-Light", 15);
			Title = Cymetra.UI.Font.FromName("HelveticaNeue-CondensedBold", 18);
			Header = Cymetra.UI.Font.FromName("HelveticaNeue-CondensedBold", 54);

			Meta = Cymetra.UI.Font.SystemFontOfSize(11);
		}

		/// <summary>
		/// Uses the same sizes and fields as InitV5 and changes only the faces, so readers see no
		/// layout difference in size.
		/// </summary>
		private static void InitV4() {
			Text = Cymetra.UI.Font.FromName("AppleGothic", 15);
			TextBig = Cymetra.UI.Font.FromName("AppleGothic", 17);
			MenuText = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 16);
			LabelText = Cymetra.UI.Font.FromName("Thonburi-Bold", 14);
			ValueText = Cymetra.UI.Font.FromName("HelveticaNeue", 15);
			Title = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 18);
			Header = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 54);

			Meta = Cymetra.UI.Font.SystemFontOfSize(11);
		}

		private static void InitV3() {
			Text = Cymetra.UI.Font.FromName("HelveticaNeue", 15);
			TextBig = Cymetra.UI.Font.FromName("HelveticaNeue", 17);
			MenuText = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 16);
			LabelText = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 14);
			ValueText = Cymetra.UI.Font.FromName("HelveticaNeue", 15);
			Title = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 18);
			Header = Cymetra.UI.Font.FromName("HelveticaNeue-Bold", 54);

			Meta = Cymetra.UI.Font.SystemFontOfSize(11);
		}
	}

	public static class Colors {
		public static Cymetra.UI.Color TextSelected;
		public static Cymetra.UI.Color TextDark;
		public static Cymetra.UI.Color TextDarkest;
		public static Cymetra.UI.Color TextLight;
		public static Cymetra.UI.Color TextLightest;

		public static void Init() {
			// TextSelected and TextLightest hold the same white value but are separate fields, so
			// either can change without the other.
			TextSelected = Cymetra.UI.Color.FromRGB(255, 255, 255);

			TextDark = Cymetra.UI.Color.FromRGB(50, 50, 50);
			TextDarkest = Cymetra.UI.Color.FromRGB(0, 0, 0);
			TextLight = Cymetra.UI.Color.FromRGB(150, 150, 150);
			TextLightest = Cymetra.UI.Color.FromRGB(255, 255, 255);
		}
	}
}
