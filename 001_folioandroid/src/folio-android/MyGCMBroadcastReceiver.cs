/*
 * Hands every received broadcast, unfiltered, to MyIntentService, which takes a wake lock and
 * dispatches on the intent action.
 */
using Android.App;
using Android.Content;


namespace folio_android
{
    [BroadcastReceiver]
    public class MyGCMBroadcastReceiver : BroadcastReceiver
    {
        const string TAG = "PushHandlerBroadcastReceiver";

        public override void OnReceive(Context context, Intent intent)
        {
            MyIntentService.RunIntentInService(context, intent);
        }
    }
}
