/*
 * Replaces the Gallery fling so one swipe moves exactly one item: a positive x velocity steps back
 * one item, anything else steps forward one.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace folio_android.Controls
{
	/// <summary>
	/// A Gallery that moves one item per swipe
	/// </summary>
	public class OneScrollGallery : Gallery
	{
		public OneScrollGallery(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
		{
			int iPosition = SelectedItemPosition + (velocityX > 0 ? -1 : 1);

			// At either end the selection stays put; returning true reports the fling handled, so
			// the Gallery's own momentum scroll doesn't run.
			if (Adapter != null && iPosition >= 0 && iPosition < Adapter.Count)
				SetSelection(iPosition);

			return true;
		}
	}
}
