/*
 * Central hub for application-wide events. Most Fire methods marshal the raise onto the main
 * thread, but FirePackagesChanged and FireContentLoadingUpdate raise synchronously on the caller's
 * thread. Change events pass this as the sender and null arguments.
 */
using Cymetra;
using System;

namespace Cyvetix.Folio
{
    /// <summary>
    /// Handle global events for the application.
    /// </summary>
    public class EventManager
    {
        public event EventHandler PresentationsChanged;
        public event EventHandler PackagesChanged;
        public event EventHandler ThemesChanged;
        public event ProgressUpdateHandler ContentLoadingUpdate;
        public event EventHandler KioskModeChanged;
        public event EventHandler SessionModeChanged;
        public event EventHandler SessionsChanged;
        public event EventHandler ModuleItemsChanged;

        /// <summary>
        /// The handler list is read inside the dispatched action, so handlers added before that
        /// action runs are also called.
        /// </summary>
        public void FirePresentationsChanged()
        {
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                if (PresentationsChanged != null)
                    PresentationsChanged(this, null);
            });
        }
        public void FireSessionsChanged()
        {
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                if (SessionsChanged != null)
                    SessionsChanged(this, null);
            });
        }
        /// <summary>
        /// Raised synchronously, so HelpManager's cache reset and then ContentManager's reload both
        /// finish before this returns.
        /// </summary>
        public void FirePackagesChanged()
        {
            if (PackagesChanged != null)
                PackagesChanged(this, null);
        }
        public void FireThemesChanged()
        {
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                if (ThemesChanged != null)
                    ThemesChanged(this, null);
            });
        }
        public void FireKioskModeChanged()
        {
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                if (KioskModeChanged != null)
                    KioskModeChanged(this, null);
            });
        }
        public void FireSessionModeChanged()
        {
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                if (SessionModeChanged != null)
                    SessionModeChanged(this, null);
            });
        }
        /// <summary>
        /// Each update first calls Threading.Sleep(10) and traces the status. It then raises the
        /// event synchronously with the given status and percentComplete.
        /// </summary>
        public void FireContentLoadingUpdate(string status, int percentComplete)
        {
            Cymetra.Threading.Sleep(10);
            Tracing.Trace(status); // expose in Trace console

            if (ContentLoadingUpdate != null)
                ContentLoadingUpdate(this, new ProgressUpdateEventArgs(percentComplete, status));
        }

        /// <summary>
        /// Raised by ContentManager.ReloadModuleItems after the modules have been re-parsed.
        /// </summary>
        public void FireModuleItemsChanged()
        {
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                if (ModuleItemsChanged != null)
                    ModuleItemsChanged(this, null);
            });
        }
    }
}
