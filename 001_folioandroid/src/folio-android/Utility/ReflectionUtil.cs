using Android.Views;

namespace folio_android.Utility
{
	public static class ReflectionUtil
	{
		/// <summary>
		/// Draws the view in software (web views with transparent backgrounds)
		/// </summary>
		public static void SetSoftwareLayer(this View view)
		{
			view.SetLayerType(LayerType.Software, null);
		}
	}
}
