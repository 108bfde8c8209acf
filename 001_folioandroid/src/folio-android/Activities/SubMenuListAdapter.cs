/*
 * Lists one Menu's groups behind an extra leading "All" row, so position 0 is synthetic and
 * position n maps to Groups[n - 1]. Rows reuse the RightMenuItemView layout, and setting Checkmark
 * redraws the list with the gray check shown only at the chosen position.
 */
using Android.Widget;
using Android.App;
using Android.Views;
using Java.Lang;
using Android.OS;
using Norralor.Models;

namespace folio_android.Activities
{
	public class SubMenuListAdapter : BaseAdapter<MenuGroup>
	{
		private Activity m_context;
		private Menu m_menu;
		private int m_iCheckIndex;

		public SubMenuListAdapter (Activity context, Menu menu)
		{
			m_context = context;
			m_menu = menu;
		}

		public override long GetItemId (int position)
		{
			return position;
		}

		public override MenuGroup this[int position] {
			get {
				// The All row returns null; with 3 groups Count is 4, and position 3 yields
				// Groups[2].
				return position == 0 ? null : m_menu.Groups [position - 1];
			}
		}

		public override int Count {
			get {
				return m_menu.Groups.Count + 1;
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

			// Row 0 gets the fixed "All" label and every other row the name of the group one index
			// lower.
			if (position == 0) {
				view.FindViewById<TextView> (Resource.Id.itemName).Text = "All";
			}

			else {
				view.FindViewById<TextView> (Resource.Id.itemName).Text = m_menu.Groups [position - 1].Name;
			}

			view.FindViewById (Resource.Id.checkGray).Visibility = m_iCheckIndex == position ? ViewStates.Visible : ViewStates.Gone;

			return view;
		}
	}
}
