using Android.App;
using Android.Views;
using Android.Webkit;

namespace folio_android.Controls
{
	/// <summary>
	/// The see-through top of the dashboard list: the title page lies behind it, and its touches
	/// go to the title page, moved by how far the list has scrolled (YPos)
	/// </summary>
	public class CView : View
	{
		WebView m_webView;

		public int YPos { get; set; }

		public CView(Activity context, WebView webView) : base(context)
		{
			m_webView = webView;

			Touch += (s, e) =>
			{
				e.Handled = Enabled;
				if (Enabled)
				{
					e.Event.OffsetLocation(0, -YPos);
					m_webView.DispatchTouchEvent(e.Event);
				}
			};
		}
	}
}
