/*
 * Builds one centred TextView row per entry of Items. Entries starting with "~" become grey
 * captions without a click handler; the rest are blue and report their position and full text
 * through ItemClick.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace folio_android.Controls
{
	/// <summary>
	/// A pop-up list of choices; an item starting with '~' is its caption
	/// </summary>
	public class PopupMenuList : LinearLayout
	{
		Context m_context;
		/// <summary>
		/// Starts empty, so Items is never null before it is first set.
		/// </summary>
		string[] m_items = new string[0];

		// position and text of the chosen item
		public Action<int, string> ItemClick;

		public PopupMenuList(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			m_context = context;
			Orientation = Orientation.Vertical;
		}

		public string[] Items
		{
			get { return m_items; }
			set
			{
				m_items = value;
				// Setting Items replaces every row.
				RemoveAllViews();

				for (int i = 0; i < m_items.Length; i++)
				{
					// A per-iteration copy, so each click handler reports its own row and not the
					// final loop value.
					int iPosition = i;
					TextView tv = new TextView(m_context);
					tv.Gravity = GravityFlags.Center;
					tv.SetPadding(0, 16, 0, 16);

					if (m_items[i].StartsWith("~"))
					{
						tv.Text = m_items[i].Substring(1);
						tv.SetTextColor(Color.Gray);
					}
					else
					{
						tv.Text = m_items[i];
						tv.SetTextColor(Color.Blue);
						tv.Click += (s, e) =>
						{
							if (ItemClick != null)
								ItemClick(iPosition, m_items[iPosition]);
						};
					}
					AddView(tv);
				}
			}
		}
	}
}
