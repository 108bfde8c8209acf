/*
 * Static helpers that create fluent `LoggingEventWrapper` events through `Cymetra.Loggr.Events`,
 * pre-tagging the debug and trace variants. Callers chain further settings onto the returned event
 * and then call `Post`. The enrichment applied at posting time lives in
 * `LoggingEventWrapper.Post`. `FlushEvents` and `TrackUserAction` pass straight through to the
 * Loggr client and the user tracker.
 */
using System;
using Cymetra;
using Cymetra.Loggr;

namespace Cyvetix.Folio
{
    public static class Logging
    {
        static Logging()
        {
        }

        static void HandleReachabilityChanged(object sender, EventArgs e)
        {
            
        }

        public static void FlushEvents()
        {
            // A fresh `LogClient` is created on each call, so nothing is kept between flushes.
            new LogClient().FlushEvents();
        }

        public static LoggingEventWrapper NewEvent()
        {
            return Cymetra.Loggr.Events.Create<LoggingEventWrapper>();
        }

        public static LoggingEventWrapper NewExceptionEvent(Exception ex)
        {
            return Cymetra.Loggr.Events.CreateFromException<LoggingEventWrapper>(ex);
        }
        public static LoggingEventWrapper NewExceptionEvent(Exception ex, object variable)
        {
            return Cymetra.Loggr.Events.CreateFromException<LoggingEventWrapper>(ex, variable);
        }

        public static LoggingEventWrapper NewDebugEvent()
        {
            return Cymetra.Loggr.Events.Create<LoggingEventWrapper>().Tags("debug");
        }

        public static LoggingEventWrapper NewTraceEvent()
        {
            return Cymetra.Loggr.Events.Create<LoggingEventWrapper>().Tags("trace");
        }
        public static LoggingEventWrapper NewTraceEvent(object variable)
        {
            // Unlike the parameterless overload, the variable's contents form the event body here.
            return Cymetra.Loggr.Events.CreateFromVariable<LoggingEventWrapper>(variable).Tags("trace variable");
        }
        public static LoggingEventWrapper NewTraceEvent(object variable, int depth)
        {
            return Cymetra.Loggr.Events.CreateFromVariable<LoggingEventWrapper>(variable, depth).Tags("trace variable");
        }
        public static void TrackUserAction(string action)
        {
            // The identity comes from `GetUser`, which falls back to the email and then to
            // "unknown"; the email argument may still be null or empty.
            Users.TrackUser(LoggingEventWrapper.GetUser(), LoggingEventWrapper.GetUserEmail(), action);
        }
    }
}
