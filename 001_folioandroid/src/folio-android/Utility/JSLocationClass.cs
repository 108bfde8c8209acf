using System.Linq;
using Android.App;
using Android.Webkit;
using Android.Widget;
using Java.Interop;
using Newtonsoft.Json;

namespace folio_android.Utility
{
	/// <summary>
	/// What map.html asks the app for: the locations to pin, and the one the user picks
	/// </summary>
	public class JSLocationClass : Java.Lang.Object
	{
		Activity m_activity;
		TextView m_title;

		// index in Globals.Locations.All of the location shown (-1: the current one)
		public int Ordinal { get; private set; }

		public JSLocationClass(Activity activity, TextView titleView, int ordinal)
		{
			m_activity = activity;
			m_title = titleView;
			Ordinal = ordinal;
		}

		[JavascriptInterface]
		[Export("getLocations")]
		public string GetLocations()
		{
			var all = Norralor.Globals.Locations.All.ToList();
			int iSelected = Ordinal >= 0 ? Ordinal : all.IndexOf(Norralor.Globals.Locations.Current);

			return JsonConvert.SerializeObject(all.Select((l, i) => new { ordinal = i, title = l.Title, lat = l.Lat, lng = l.Lng, selected = (i == iSelected) }));
		}

		[JavascriptInterface]
		[Export("selectLocation")]
		public void SelectLocation(int ordinal)
		{
			Ordinal = ordinal;
			m_activity.RunOnUiThread(() =>
			{
				if (m_title != null)
					m_title.Text = Norralor.Globals.Locations.All[ordinal].Title;
			});
		}
	}
}
