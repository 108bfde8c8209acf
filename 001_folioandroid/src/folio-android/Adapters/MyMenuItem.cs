using Android.Graphics;
using Cyvetix.Folio.Api;

namespace folio_android.Adapters
{
	/// <summary>
	/// A row of the flyout menu: a header, a module, or one of Home/Notifications/Help/Settings
	/// </summary>
	public class MyMenuItem
	{
		public bool IsHeader;
		public bool IsModule;
		public string Title;
		public int ImageId;
		public Module module;
		public Bitmap bmp;
	}
}
