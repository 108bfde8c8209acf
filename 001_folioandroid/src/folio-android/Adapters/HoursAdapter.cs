/*
 * Supplies one TextView row per operating time of the current location, falling back to the first
 * known location, or to no rows when there is none. GetInitialPos lets a screen open at today's
 * row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Android.Widget;
using Norralor.Models;

namespace folio_android.Adapters
{
	/// <summary>
	/// The opening hours of the current location, one day a row
	/// </summary>
	public class HoursAdapter : BaseAdapter<InfoOperatingTime>
	{
		Activity m_context;
		List<InfoOperatingTime> m_items;

		public HoursAdapter(Activity context)
		{
			m_context = context;

			// With no current location the first location is used; with no locations at all the
			// list stays empty.
			Location location = Norralor.Globals.Locations.Current ?? Norralor.Globals.Locations.All.FirstOrDefault();
			// Missing operating times give an empty list, so Count is 0 instead of failing.
			m_items = (location != null && location.Info.OperatingTimes != null) ? location.Info.OperatingTimes : new List<InfoOperatingTime>();
		}

		/// <summary>
		/// The row of today
		/// </summary>
		public int GetInitialPos()
		{
			// DayOfWeek counts Sunday as 0, so adding 1 gives Sunday 1 to Saturday 7; a Wednesday
			// (3) looks for WeekDay 4.
			int iToday = (int)DateTime.Now.DayOfWeek + 1;
			int iPos = m_items.FindIndex(t => t.WeekDay == iToday);
			// When no row matches today, the first row is used.
			return iPos < 0 ? 0 : iPos;
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override InfoOperatingTime this[int position]
		{
			get { return m_items[position]; }
		}

		public override int Count
		{
			get { return m_items.Count; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// A recycled TextView is reused; anything else gets a new one.
			TextView view = convertView as TextView ?? new TextView(m_context);
			view.Text = m_items[position].WeekDayName + "  " + m_items[position].TimeForDisplay;
			return view;
		}
	}
}
