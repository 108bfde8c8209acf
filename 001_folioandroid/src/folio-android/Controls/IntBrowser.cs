using Android.App;
using Android.Content;
using folio_android.Activities;

namespace folio_android.Controls
{
	/// <summary>
	/// The in-app browser: a page opened from a link shows in WebsiteViewerActivity
	/// </summary>
	public static class IntBrowser
	{
		public static void CreateInternalBrowser(Activity activity, string url)
		{
			activity.StartActivity(CreateIntent(activity, url));
		}

		public static Intent CreateIntent(Context context, string url)
		{
			Intent intent = new Intent(context, typeof(WebsiteViewerActivity));
			intent.PutExtra("url", url);
			return intent;
		}
	}
}
