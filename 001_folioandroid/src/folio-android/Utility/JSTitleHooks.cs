using System.Linq;
using Android.App;
using Android.Webkit;
using Cyvetix.Folio;
using Java.Interop;
using folio_android.Controls;

namespace folio_android.Utility
{
	/// <summary>
	/// What the dashboard's title page ("jshooks") can ask of the app
	/// </summary>
	public class JSTitleHooks : Java.Lang.Object
	{
		Activity m_activity;

		public JSTitleHooks(Activity activity)
		{
			m_activity = activity;
		}

		/// <summary>
		/// Opens a module by its id or type
		/// </summary>
		[JavascriptInterface]
		[Export("startModule")]
		public void StartModule(string sModule)
		{
			var m = AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Id.Equals(sModule)) ?? AppManager.Content.Shell.Modules.FirstOrDefault(p => p.Type.Equals(sModule));
			m_activity.RunOnUiThread(() => WidgetAndMenuCreator.StartModule(m_activity, m));
		}
	}
}
