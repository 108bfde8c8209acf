using System;
using Android.Content;
using Android.Util;
using Android.Widget;

namespace folio_android.Controls
{
	/// <summary>
	/// A ScrollView that tells when it scrolls (the dashboard fades its title by it)
	/// </summary>
	public class OBScrollView : ScrollView
	{
		public Action<OBScrollView, int, int, int, int> ScrollListener { get; set; }

		public event EventHandler ScrollEvent;

		public OBScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		protected override void OnScrollChanged(int l, int t, int oldl, int oldt)
		{
			base.OnScrollChanged(l, t, oldl, oldt);

			if (ScrollListener != null)
				ScrollListener(this, l, t, oldl, oldt);

			if (ScrollEvent != null)
				ScrollEvent(this, EventArgs.Empty);
		}
	}
}
