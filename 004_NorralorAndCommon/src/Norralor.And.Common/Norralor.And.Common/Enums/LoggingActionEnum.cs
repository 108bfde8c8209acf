namespace Norralor
{
    public enum LoggingActionEnum
    {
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
        ServicesView = 15
    }
}
