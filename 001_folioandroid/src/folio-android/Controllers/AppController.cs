/*
 * Registers the app's module types with the shared AppManager. Each module key maps to a
 * definition whose factory lambda builds the matching Android activity for a given module. URL
 * navigation does nothing here, and no current view is reported.
 */
using System;
using Cyvetix.Folio;

namespace folio_android
{
	class AppController : global::Cyvetix.Folio.Controllers.AppController
	{
		/// <summary>
		/// The lambdas are not run here; each is stored with its definition and gets the module
		/// instance only when the definition invokes it.
		/// </summary>
		public override void OnLoadModuleDefinitions ()
		{
			AppManager.Modules.Add ("va-menu", new Norralor.Modules.MenusDefinition ((module) => {
				return new folio_android.Activities.MenusActivity (module);
			}));
			AppManager.Modules.Add ("va-events", new Norralor.Modules.EventsDefinition ((module) => {
				return new folio_android.Activities.EventsActivity (module);
			}));
			AppManager.Modules.Add ("va-locations", new Norralor.Modules.LocationsDefinition ((module) => {
				// Unlike the other factories, the locations activity is built with an extra false
				// argument.
				return new folio_android.Activities.LocationsActivity (module, false);
			}));
			AppManager.Modules.Add ("va-coupons", new Norralor.Modules.CouponsDefinition ((module) => {
				return new folio_android.Activities.CouponsActivity (module);
			}));
			AppManager.Modules.Add ("va-specials", new Norralor.Modules.SpecialsDefinition ((module) => {
				return new folio_android.Activities.SpecialsActivity (module);
			}));
			AppManager.Modules.Add ("va-punchcards", new Norralor.Modules.PunchcardsDefinition ((module) => {
				return new folio_android.Activities.PunchcardsActivity (module);
			}));
			AppManager.Modules.Add ("va-images", new Norralor.Modules.ImagesDefinition ((module) => {
				return new folio_android.Activities.ImagesActivity (module);
			}));
			AppManager.Modules.Add ("va-lists", new Norralor.Modules.ListsDefinition ((module) => {
				return new folio_android.Activities.ListActivity (module);
			}));
			AppManager.Modules.Add ("va-html", new Norralor.Modules.HtmlDefinition ((module) => {
				return new folio_android.Activities.HtmlActivity (module);
			}));
			AppManager.Modules.Add ("va-url", new Norralor.Modules.UrlDefinition ((module) => {
				return new folio_android.Activities.UrlActivity (module);
			}));
			AppManager.Modules.Add ("va-products", new Norralor.Modules.ProductsDefinition ((module) => {
				return new folio_android.Activities.ProductsActivity (module);
			}));
			AppManager.Modules.Add ("va-services", new Norralor.Modules.ServicesDefinition ((module) => {
				return new folio_android.Activities.ServicesActivity (module);
			}));
        }

		/// <summary>
		/// Left empty, so URL navigation requests routed to this controller have no effect.
		/// </summary>
		public override void OnNavigate (Uri url)
		{
		}

		/// <summary>
		/// Always null, so callers asking this controller for its current view get nothing.
		/// </summary>
		public override object CurrentView {
			get {
				return null;
			}
		}
	}
}
