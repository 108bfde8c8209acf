/*
 * Static lookups between module types and menu icons, and between modules and the dashboard
 * widgets in a container. Widget lookups walk the container's direct children, look inside each
 * for a widget_host view, and take its first child when it is a GenericModule. Id and type lookups
 * run over AppManager.Content.Shell.Modules.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Views;
using Android.Widget;
using Cyvetix.Folio;
using folio_android.Controls;

namespace folio_android.Utility
{
	public static class ModuleHelper
	{
		/// <summary>
		/// Keys are module type strings; several types share an icon, and a type that isn't listed
		/// has no icon.
		/// </summary>
		static Dictionary<string, int> s_icons = new Dictionary<string, int>
		{
			{ "va-menu", Resource.Drawable.ic_action_view_as_list },
			{ "va-events", Resource.Drawable.ic_action_event },
			{ "va-locations", Resource.Drawable.ic_action_location_found },
			{ "va-specials", Resource.Drawable.ic_action_price_tag },
			{ "va-coupons", Resource.Drawable.ic_action_coupon },
			{ "va-punchcards", Resource.Drawable.ic_action_cards },
			{ "va-images", Resource.Drawable.ic_action_picture },
			{ "va-lists", Resource.Drawable.ic_action_view_as_list },
			{ "va-html", Resource.Drawable.ic_action_web_community },
			{ "va-url", Resource.Drawable.ic_action_web_site },
			{ "va-products", Resource.Drawable.ic_action_coupon },
			{ "va-services", Resource.Drawable.ic_action_coupon }
		};

		/// <summary>
		/// The menu icon of a module type (as in the flyout menu), -1 for none
		/// </summary>
		public static int GetIconIDForModule(string sType)
		{
			int iIcon;
			// Returns -1 for unknown types, so callers must check before using the value as a
			// drawable; sType must not be null, since a Dictionary lookup throws on a null key.
			return s_icons.TryGetValue(sType, out iIcon) ? iIcon : -1;
		}

		/// <summary>
		/// The dashboard widgets of a module type (the cards WidgetAndMenuCreator added to the container)
		/// </summary>
		public static List<GenericModule> FindLayoutModulesByType(LinearLayout container, string sType)
		{
			// Type matching is exact and case-sensitive, so every widget of that type is returned
			// in container order.
			return GetLayoutModules(container).Where(gm => gm.Module.Type.Equals(sType)).ToList();
		}

		public static GenericModule FindLayoutModuleByID(LinearLayout container, string sId)
		{
			// Returns the first widget with that module id, or null.
			return GetLayoutModules(container).FirstOrDefault(gm => gm.Module.Id.Equals(sId));
		}

		public static List<string> GetModuleIDByType(string sType)
		{
			// Ids come in shell order and may be empty when no module has the type.
			return AppManager.Content.Shell.Modules.Where(m => m.Type.Equals(sType)).Select(m => m.Id).ToList();
		}

		static IEnumerable<GenericModule> GetLayoutModules(LinearLayout container)
		{
			// Only the container's direct children are scanned, with at most one widget taken from
			// each.
			for (int i = 0; i < container.ChildCount; i++)
			{
				LinearLayout host = container.GetChildAt(i).FindViewById<LinearLayout>(Resource.Id.widget_host);
				// Cards with no host, an empty host or another kind of first child are skipped.
				if (host != null && host.ChildCount > 0 && host.GetChildAt(0) is GenericModule)
					yield return (GenericModule)host.GetChildAt(0);
			}
		}
	}
}
