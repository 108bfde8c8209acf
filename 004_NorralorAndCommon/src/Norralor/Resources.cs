using Cymetra.UI;

namespace Norralor
{
	/// <summary>
	/// The theme colours of the app, set by the shell controller when the theme changes.
	/// </summary>
	public static class Resources
	{
		/// <summary>
		/// Defaults until a theme sets them: dark gray text colours, a white background, and fully
		/// transparent overlays (alpha 0).
		/// </summary>
		public static Color ColorCaption = Color.DarkGray;
		public static Color ColorSelectorBackground = Color.DarkGray;
		public static Color ColorMenuTitle = Color.DarkGray;
		public static Color ColorStatus = Color.DarkGray;
		public static Color ColorBackground = Color.FromRGB(255, 255, 255);
		public static Color ColorHomeOverlay = Color.FromRGBA(0f, 0f, 0f, 0f);
		public static Color ColorWidgetBackground = Color.FromRGBA(0f, 0f, 0f, 0f);
	}
}
