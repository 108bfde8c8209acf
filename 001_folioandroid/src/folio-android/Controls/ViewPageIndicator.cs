/*
 * Draws one cell per page and an optional "current/total" text. Each set of Pages or CurrentPage
 * rebuilds all cells, so changes to DotColor, DisplayText or CellSize show only at the next
 * rebuild.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace folio_android.Controls
{
	/// <summary>
	/// A row of dots, one per page, the current one full (with "n/m" when DisplayText)
	/// </summary>
	public class ViewPageIndicator : LinearLayout
	{
		Context m_context;
		int m_iPages;
		int m_iCurrentPage;

		public Color DotColor = Color.White;
		public bool DisplayText = true;
		public int CellSize = 11;

		public ViewPageIndicator(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_context = context;
		}

		public int Pages
		{
			get { return m_iPages; }
			set { m_iPages = value; ShowPages(); }
		}

		public int CurrentPage
		{
			get { return m_iCurrentPage; }
			set { m_iCurrentPage = value; ShowPages(); }
		}

		void ShowPages()
		{
			RemoveAllViews();

			for (int i = 0; i < m_iPages; i++)
				AddCell(i == m_iCurrentPage ? "\u25CF" : "\u25CB");

			// With zero pages nothing is drawn; a CurrentPage outside the range marks no dot but
			// its text still shows, such as "6/3".
			if (DisplayText && m_iPages > 0)
				AddCell((m_iCurrentPage + 1) + "/" + m_iPages);
		}

		void AddCell(string sText)
		{
			TextView tv = new TextView(m_context);
			tv.Text = sText;
			tv.Gravity = GravityFlags.Center;
			tv.SetTextColor(DotColor);
			// The size is in density-independent pixels, so cells look the same size on any screen
			// density.
			tv.SetTextSize(ComplexUnitType.Dip, CellSize);
			AddView(tv);
		}
	}
}
