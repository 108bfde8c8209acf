/*
 * Defines the numbered kinds of user activity that can be logged: None sits at -1, the main
 * actions run from 0 to 15, and alias names reuse those numbers.
 */
namespace Norralor
{
    public enum LoggingActionEnum
    {
        /// <summary>
        /// None is -1, so default(LoggingActionEnum) is OptIn (0), not None.
        /// </summary>
        None = -1,

        OptIn = 0,
        SessionStart = 1,
        MenuView = 2,
        SpecialsView = 3,
        EventsView = 4,
        LocationsView = 5,
        CouponsView = 6,
        PunchcardsView = 7,
        ImagesView = 8,
        NotificationView = 9,
        Install = 10,
        UrlView = 11,
        HtmlView = 12,
        OrderListView = 13,
        ProductsView = 14,
        ServicesView = 15,

        // the same actions under the names the app's screens and the logging database use
        AppOptIn = OptIn,
        AppSessionStart = SessionStart,
        ModuleMenuView = MenuView,
        ModuleSpecialsView = SpecialsView,
        ModuleEventsView = EventsView,
        ModuleLocationsView = LocationsView,
        LocationsViewed = LocationsView,
        ModuleCouponsView = CouponsView,
        CouponView = CouponsView,
        ModulePunchcardView = PunchcardsView,
        /// <summary>
        /// An alias has the same value as its target, so MainView equals PunchcardsView, and
        /// ToString on such a value may give either name.
        /// </summary>
        MainView = PunchcardsView,
        ModuleImageView = ImagesView,
        AppInstall = Install,
        ModuleUrlView = UrlView,
        ClickModuleUrl = UrlView,
        URLClick = UrlView,
        VIEWURL = UrlView,
        ModuleHtmlView = HtmlView,
        HtmlScreenVisit = HtmlView,
        VIEWPAGE = HtmlView,
        ModuleOrderListView = OrderListView,
        ModuleProductView = ProductsView,
        ModuleServiceView = ServicesView
    }
}
