/*
 * Backs an Android list with the Menu items, copied from the given list into a fixed array, and
 * inflates one RightMenuItemView row per position showing the item's name. One checked position is
 * kept, and setting Checkmark stores it and calls NotifyDataSetChanged so the visible rows redraw
 * with checkGray shown only on the matching row.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Widget;
using Android.App;
using Android.Views;
using Java.Lang;
using Android.OS;
using Norralor.Models;

namespace folio_android.Activities
{
	public class MenuListAdapter : BaseAdapter<Menu>
	{
		private Activity m_context;
		private Menu[] m_menu;
		/// <summary>
		/// Defaults to 0, so the first row shows the check until Checkmark is set.
		/// </summary>
		private int m_iCheckIndex;

		public MenuListAdapter (Activity context, List<Menu> items)
		{
			m_context = context;
			// ToArray makes a new array, so later adds or removes on the caller's list do not
			// reach the adapter.
			m_menu = items.ToArray ();
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override Norralor.Models.Menu this[int position] {
			get {
				return m_menu[position];
			}
		}

		public override int Count {
			get {
				return m_menu.Length;
			}
		}

		public int Checkmark
		{
			get {
				return m_iCheckIndex;
			}
			set
			{
				m_iCheckIndex = value;
				NotifyDataSetChanged ();
			}
		}

		public override View GetView(int position, View convertView, ViewGroup parent) {
			View view = convertView; // re-use an existing view, if one is available
			if (view == null) 
				view = m_context.LayoutInflater.Inflate(Resource.Layout.RightMenuItemView, null);
			
			view.FindViewById<TextView> (Resource.Id.itemName).Text = m_menu[position].Name;
			view.FindViewById (Resource.Id.checkGray).Visibility = m_iCheckIndex == position ? ViewStates.Visible : ViewStates.Gone;
			return view;
		}
	}
}
