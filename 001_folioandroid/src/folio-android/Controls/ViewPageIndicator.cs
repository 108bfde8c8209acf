using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace folio_android.Controls
{
	/// <summary>
	/// A row of dots, one per page, the current one filled (with "n/m" when DisplayText)
	/// </summary>
	public class ViewPageIndicator : View
	{
		int m_iPages;
		int m_iCurrentPage;

		public Color DotColor = Color.White;
		public bool DisplayText = true;
		public int CellSize = 11;

		public ViewPageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
		}

		public int Pages
		{
			get { return m_iPages; }
			set { m_iPages = value; Invalidate(); }
		}

		public int CurrentPage
		{
			get { return m_iCurrentPage; }
			set { m_iCurrentPage = value; Invalidate(); }
		}

		protected override void OnDraw(Canvas canvas)
		{
			base.OnDraw(canvas);

			float fCell = TypedValue.ApplyDimension(ComplexUnitType.Dip, CellSize, Resources.DisplayMetrics);
			float fLeft = (Width - m_iPages * fCell) / 2;
			float fY = Height / 2f;

			Paint paint = new Paint();
			paint.AntiAlias = true;
			paint.Color = DotColor;

			for (int i = 0; i < m_iPages; i++)
			{
				paint.Alpha = (i == m_iCurrentPage) ? 255 : 80;
				canvas.DrawCircle(fLeft + i * fCell + fCell / 2, fY, fCell / 3, paint);
			}

			if (DisplayText && m_iPages > 0)
			{
				paint.Alpha = 255;
				paint.TextSize = fCell;
				canvas.DrawText((m_iCurrentPage + 1) + "/" + m_iPages, fLeft + m_iPages * fCell + fCell / 2, fY + fCell / 3, paint);
			}
		}
	}
}
