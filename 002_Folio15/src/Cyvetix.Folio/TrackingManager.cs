/*
 * Sets up the optional Loggr logging from Config at startup, and forwards exceptions and user
 * actions only when both LogKey and ApiKey are set. The Flurry key is only reported through
 * tracing. Each method rereads the keys from AppManager.Config instead of caching whether logging
 * is enabled, so Init does not decide the later checks.
 */
using System;
using Cymetra;
using Cymetra.Loggr;

namespace Cyvetix.Folio
{   
    public class TrackingManager
    {
        public TrackingManager()
        {
        }

        public static void Init()
        {                        
            // Only whether each key is set is written to the trace, never the key itself.
            Tracing.Write("Flurry AppKey: " + (string.IsNullOrEmpty(AppManager.Config.Flurry.AppKey) ? "not set" : "set"));
            Tracing.Write("Loggr LogKey: " + (string.IsNullOrEmpty(AppManager.Config.Loggr.LogKey) ? "not set" : "set"));

            bool hasLoggr = (!string.IsNullOrEmpty(AppManager.Config.Loggr.LogKey) && !string.IsNullOrEmpty(AppManager.Config.Loggr.ApiKey));
            if (hasLoggr)
            {
                // The keys are assigned before FlushEvents, so any flush runs with the configured
                // keys.
                Cymetra.Loggr.Config.EnableDisconnected = true;
                Cymetra.Loggr.Config.LogKey = AppManager.Config.Loggr.LogKey;
                Cymetra.Loggr.Config.ApiKey = AppManager.Config.Loggr.ApiKey;
                Logging.FlushEvents();                
                Tracing.Write("Loggr initialized");
            }
            
            bool hasFlurry = !string.IsNullOrEmpty(AppManager.Config.Flurry.AppKey);
            if (hasFlurry)
            {
                // A Flurry key only produces this trace line; nothing else here uses it.
                Tracing.Trace("Flurry initialized");                
            }
        }

        //Trace exception when there's no error message to display with the exception
        public static void TrackException(Exception ex)
        {
            // An empty message means the event is posted without any Text.
            TrackException(ex, "");
        }

        //Trace exception if error message does exist
        public static void TrackException(Exception ex, string message)
        {
            var hasLoggr = (!string.IsNullOrEmpty(AppManager.Config.Loggr.LogKey) && !string.IsNullOrEmpty(AppManager.Config.Loggr.ApiKey));
            if (hasLoggr) 
            {
                if (!string.IsNullOrEmpty(message))
                {
                    // The message is attached with Text only when it is non-empty.
                    Logging.NewExceptionEvent(ex).Text(message).Post(false);
                }
                else
                {
                    Logging.NewExceptionEvent(ex).Post(false);
                }                              
            }
        }

        //Trace user action
        public static void TrackUserAction(string action)
        {
            // A null or empty action is dropped before the keys are checked.
            if (string.IsNullOrEmpty(action)) { return; }
            
            var hasLoggr = (!string.IsNullOrEmpty(AppManager.Config.Loggr.LogKey) && !string.IsNullOrEmpty(AppManager.Config.Loggr.ApiKey));
            if (hasLoggr) 
            {   
                Logging.TrackUserAction(action);
            }
        }
    }
}
