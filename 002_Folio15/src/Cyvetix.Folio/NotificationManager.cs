/*
 * `Init` logs the configured push AppKey and subscribes to push notifications only when that key
 * is non-empty.
 */
using System;
using Cymetra;
using Cymetra.Loggr;

namespace Cyvetix.Folio
{
    public class NotificationManager
    {
        public NotificationManager()
        {
            
        }

        public static void Init()
        {
            Tracing.Trace("Urban Airship AppKey: " + AppManager.Config.UrbanAirship.AppKey);

            if (!string.IsNullOrEmpty(AppManager.Config.UrbanAirship.AppKey))
            {
                PushNotifications.Subscribe();
            }
        }
    }
}
