using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Graphics;
using Android.Widget;
using Cyvetix.Folio.Api;
using folio_android.Utility;

namespace folio_android.Controls
{
	/// <summary>
	/// A dashboard widget: what its module holds, shown inside the card WidgetAndMenuCreator made for it
	/// </summary>
	public class GenericModule : LinearLayout
	{
		protected Activity m_activity;

		public Module Module { get; private set; }

		public GenericModule(Activity context, Module m) : base(context)
		{
			m_activity = context;
			Module = m;
			Orientation = Orientation.Vertical;
		}

		protected TextView AddLine(string sText, bool bBold = false)
		{
			TextView tv = new TextView(m_activity);
			tv.Text = sText;
			tv.SetTextColor(Color.White);
			if (bBold)
				tv.SetTypeface(null, TypefaceStyle.Bold);
			AddView(tv);
			return tv;
		}

		protected void AddImage(string sFile)
		{
			ImageView iv = new ImageView(m_activity);
			iv.SetImageBitmap(BitmapFactory.DecodeFile(sFile));
			AddView(iv);
		}

		/// <summary>
		/// The module's dashboard image across the widget; false when it has none
		/// </summary>
		protected bool AddWidgetImage()
		{
			string sFile = ImageInfo.GetWidgetImage(Module);
			if (sFile != null)
				AddImage(sFile);
			return sFile != null;
		}

		/// <summary>
		/// A name and the names of its groups (menus, products, services)
		/// </summary>
		protected void AddGroups(string sName, IEnumerable<string> groups)
		{
			AddLine(sName, true);
			if (groups != null && groups.Any())
				AddLine(string.Join(", ", groups));
		}
	}
}
