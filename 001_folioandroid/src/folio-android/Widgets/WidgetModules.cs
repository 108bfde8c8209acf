using System.Linq;
using Android.App;
using Android.Webkit;
using Cyvetix.Folio.Api;
using folio_android.Controls;
using Norralor.Models;

namespace folio_android.Widgets
{
	/// <summary>
	/// va-lists: the titles of the list
	/// </summary>
	public class ListModule : GenericModule
	{
		public ListModule(Activity context, Module m) : base(context, m)
		{
			// At most four titles are shown.
			foreach (ListItem item in m.GetTypedItems<ListItem>().Take(4))
				AddLine(item.Title);
		}
	}

	/// <summary>
	/// va-html: the module's image, or its first page
	/// </summary>
	public class HtmlWidgetModule : GenericModule
	{
		public HtmlWidgetModule(Activity context, Module m) : base(context, m)
		{
			HtmlModule page = m.GetTypedItems<HtmlModule>().FirstOrDefault();
			// The image takes precedence; the page's Id is loaded as a local file path.
			if (!AddWidgetImage() && page != null && !string.IsNullOrEmpty(page.Id))
			{
				WebView wv = new WebView(context);
				wv.LoadUrl("file://" + page.Id);
				AddView(wv);
			}
		}
	}

	/// <summary>
	/// va-url: the module's image, or the address it opens
	/// </summary>
	public class UrlWidgetModule : GenericModule
	{
		public UrlWidgetModule(Activity context, Module m) : base(context, m)
		{
			UrlModule url = m.GetTypedItems<UrlModule>().FirstOrDefault();
			// The image takes precedence; otherwise the address is shown as text.
			if (!AddWidgetImage() && url != null)
				AddLine(url.Url);
		}
	}
}
