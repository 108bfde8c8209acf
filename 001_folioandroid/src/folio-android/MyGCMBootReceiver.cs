/*
 * Forwards only the boot-completed broadcast to MyIntentService, which takes a wake lock and
 * starts the service.
 */
using Android.App;
using Android.Content;

using System;

namespace folio_android
{
    [BroadcastReceiver]
    public class MyGCMBootReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != null && intent.Action == "android.intent.action.BOOT_COMPLETED")
                MyIntentService.RunIntentInService(context, intent);
        }
    }
}
