/*
 * A base activity that registers itself as the current Cymetra app and activity, forces
 * full-screen immersive mode, colours the shared caption and background views, and turns push
 * notifications into dialogs or module launches. Notification handling is wired to the MyApp
 * NotificationReceived event between OnStart and OnStop. Package-change handling is wired to
 * AppManager.Events.PackagesChanged between OnResume and OnPause, through a virtual hook that
 * subclasses override. The m_bDisplayingGCMMessage flag is shared across notification calls so
 * that at most one dialog is open at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.App;
using Cymetra;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using folio_android.GCM;
using folio_android.Controls;

namespace folio_android.Activities
{
    public class BaseActivity : Activity
    {
        /// <summary>
        /// True while a notification dialog is on screen and cleared in that dialog's callback.
        /// While it is true and the main activity is active, further notifications are dropped, not
        /// queued.
        /// </summary>
        private bool m_bDisplayingGCMMessage = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Cymetra.App.Current = this;
            Cymetra.App.CurrentActivity = this;

            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Overload that subclasses call in place of the plain OnCreate. Window features and flags
        /// are set before SetContentView because Android requires RequestWindowFeature to precede
        /// the content. For iTitleImage, 0 keeps the layout's logo, -1 removes the logo view, and
        /// any other value is used as an image resource.
        /// </summary>
        protected void OnCreate(Bundle savedInstanceState, int iLayout, string sTitleText,
            int iTitleImage, bool bPassworded)
        {
            Cymetra.App.Current = this;
            Cymetra.App.CurrentActivity = this;

            base.OnCreate(savedInstanceState);

            // SDK 19 and later get sticky immersive flags, which hide both the status and
            // navigation bars. Older versions fall back to a no-title window with the full-screen
            // window flag.
            if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
            {
                View decorView = Window.DecorView;
                Android.Views.SystemUiFlags f = Android.Views.SystemUiFlags.HideNavigation |
                Android.Views.SystemUiFlags.ImmersiveSticky |
                Android.Views.SystemUiFlags.Fullscreen;
                // LayoutHideNavigation is added only when the real and usable heights held by
                // MyApp are equal, that is, when their difference is exactly 0.
                if ((Application as MyApp).m_realMetrics.HeightPixels - (Application as MyApp).m_metrics.HeightPixels == 0)
                    f |= Android.Views.SystemUiFlags.LayoutHideNavigation;
                decorView.SystemUiVisibility = f;
            }
            else
            {
                RequestWindowFeature(WindowFeatures.NoTitle);
                Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen, Android.Views.WindowManagerFlags.Fullscreen);
            }

            SetContentView(iLayout);

            if (FindViewById(Resource.Id.captionBar) != null)
            {
                FindViewById(Resource.Id.captionBar).SetBackgroundColor(Norralor.Resources.ColorCaption);

                if ((FindViewById(Resource.Id.captionText) != null) && (!string.IsNullOrEmpty(sTitleText)))
                {
                    FindViewById<TextView>(Resource.Id.captionText).Text = sTitleText;
                    FindViewById<TextView>(Resource.Id.captionText).Selected = true;
                }

                if ((iTitleImage != 0) && (FindViewById(Resource.Id.appLogo) != null))
                {
                    FindViewById<ImageView>(Resource.Id.appLogo).SetImageResource(iTitleImage);
                }

                //If the image to display is -1, we will remove the image view from the captionBar
                if (iTitleImage == -1)
                {
                    // The logo's parent is taken as a ViewGroup and the logo is removed from it,
                    // so the caption text can use the freed space.
                    ViewGroup v = (ViewGroup)FindViewById(Resource.Id.appLogo).Parent;
                    v.RemoveView(FindViewById(Resource.Id.appLogo));
                }
            }

            
            if (FindViewById(Resource.Id.docActions) != null)
            {
                FindViewById(Resource.Id.docActions).SetBackgroundColor(Norralor.Resources.ColorSelectorBackground);
            }

            if (FindViewById(Resource.Id.layoutBackground) != null)
            {
                FindViewById(Resource.Id.layoutBackground).SetBackgroundColor(Norralor.Resources.ColorBackground);
            }
        }

        /// <summary>
        /// Reapplies the same flags as the SDK 19 path of OnCreate each time the window regains
        /// focus. This brings full-screen mode back after dialogs or other windows have taken
        /// focus.
        /// </summary>
        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
            {
                if ((int)Android.OS.Build.VERSION.SdkInt >= 19)
                {
                    View decorView = Window.DecorView;

                    Android.Views.SystemUiFlags f = Android.Views.SystemUiFlags.HideNavigation |
                        Android.Views.SystemUiFlags.ImmersiveSticky |
                        Android.Views.SystemUiFlags.Fullscreen;

                    if ((Application as MyApp).m_realMetrics.HeightPixels - (Application as MyApp).m_metrics.HeightPixels == 0)
                        f |= Android.Views.SystemUiFlags.LayoutHideNavigation;

                    decorView.SystemUiVisibility = f;
                }
            }
        }

        /// <summary>
        /// Handler attached to MyApp.NotificationReceived in OnStart. It posts the work to the UI
        /// thread because the event may be raised from another thread.
        /// </summary>
        public void NotificationReceived(object sender, GCM.NotificationData nd)
        {
            RunOnUiThread(() =>
            {
                DisplayNotification(nd.Message, nd.Module, nd.MessageID);
            });
        }

        /// <summary>
        /// When a module is given and the main activity is active, a Yes/No dialog opens the module
        /// on Yes; when the main activity is not active, the module starts at once with no prompt.
        /// With no module, a plain alert appears only while the main activity is active; otherwise
        /// nothing is shown. The dialog title is the "app-name" option with its backslashes
        /// removed.
        /// </summary>
        public void DisplayNotification(string sMessage, Module m, string sMessageID)
        {
            RunOnUiThread(() =>
            {
                if (m != null)
                {
                    if ((Android.App.Application.Context as MyApp).m_MainIsActive)
                    {
                        if (!m_bDisplayingGCMMessage)
                        {
                            m_bDisplayingGCMMessage = true;
                            MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), sMessage + "\nTap Yes to check this out or No to stay here",
                                (bOK) =>
                                {
                                    m_bDisplayingGCMMessage = false;
                                    if (bOK)
                                        WidgetAndMenuCreator.StartModule(this, m);
                                });
                        }
                    }
                    else
                        WidgetAndMenuCreator.StartModule(this, m);
                }
                else
                {
                    if ((Android.App.Application.Context as MyApp).m_MainIsActive)
                    {
                        if (!m_bDisplayingGCMMessage)
                        {
                            m_bDisplayingGCMMessage = true;
                            MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), sMessage, (bOK) =>
                                {
                                    m_bDisplayingGCMMessage = false;
                                });
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Subscribing here and unsubscribing in OnStop keeps the handler attached only while the
        /// activity is started and stops the same activity from being added twice.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            (Application.Context as MyApp).NotificationReceived += NotificationReceived;
        }

        protected override void OnStop()
        {
            base.OnStop();
            (Application.Context as MyApp).NotificationReceived -= NotificationReceived;
        }

        /// <summary>
        /// Empty by default. Subclasses override it to react when AppManager reports changed
        /// packages.
        /// </summary>
        public virtual void Packages_UpdatesChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The current app and activity are set before base.OnResume, so code that runs during
        /// resume already sees this activity as current.
        /// </summary>
        protected override void OnResume()
        {
            Cymetra.App.Current = this;
            Cymetra.App.CurrentActivity = this;
            (Android.App.Application.Context as MyApp).ActivityVisible = true;

            AppManager.Events.PackagesChanged += Packages_UpdatesChanged;

            if (MyIntentService.IsBadgeSupported(this))
            {
                // Resets the launcher badge count to 0 whenever any activity built on this class
                // resumes.
                MyIntentService.SetBadge(this, 0);
            }

            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
            (Android.App.Application.Context as MyApp).ActivityVisible = false;
            AppManager.Events.PackagesChanged -= Packages_UpdatesChanged;
        }

        /// <summary>
        /// Finds the module whose Id equals the "module-id" intent extra and returns its items cast
        /// with "as". Items that are not of type ItemT become null entries instead of being
        /// filtered out, so the list length always matches the module's item count.
        /// </summary>
        public List<ItemT> GetModuleData<ItemT>() where ItemT : class
        {
            var sModuleID = Intent.GetStringExtra("module-id");
            Module m = AppManager.Content.Shell.Modules.Where(o => o.Id.Equals(sModuleID)).FirstOrDefault<Module>();

            List<ModuleItem> il = new List<ModuleItem>();
            foreach (ModuleItem i in m.Items)
                il.Add(i);

            return il.Select(i => i as ItemT).ToList();
        }
    }
}
