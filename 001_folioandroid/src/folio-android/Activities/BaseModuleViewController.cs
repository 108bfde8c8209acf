/*
 * Gives module screens a shared activity base. On create, resume and focus it records itself as
 * the app's current activity and re-applies immersive full-screen flags on newer devices. Push
 * notifications from the application object are subscribed in OnStart and dropped in OnStop. They
 * are moved to the UI thread and shown one dialog at a time, guarded by a shared flag.
 * Package-change events are attached only between OnResume and OnPause, so subclasses overriding
 * Packages_UpdatesChanged get them only while in the foreground.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Cyvetix.Folio.Api;
using Cymetra;
using Norralor;
using AndroidApp = Android.App.Application;

using static Norralor.Globals;
using Cyvetix.Folio;
using folio_android.Controls;
using Exception = System.Exception;
using folio_android.GCM;
using Android.Support.V4.Widget;
using Android.Webkit;

namespace folio_android.Activities
{
	public class BaseModuleViewController : ModuleViewController
	{
		/// <summary>
		/// Set while a notification dialog is open and cleared in that dialog's callback, so a
		/// message arriving meanwhile is dropped rather than stacked on top.
		/// </summary>
		bool m_bDisplayingGCMMessage;

		public BaseModuleViewController() : base()
		{

		}

		public BaseModuleViewController(Module module) : base(module)
		{

		}

		protected override void OnCreate (Bundle savedInstanceState)
		{
			// Registered before base.OnCreate so anything the base does during creation already
			// sees this activity as current.
			App.Current = this;
			App.CurrentActivity = this;
			base.OnCreate (savedInstanceState);

			// Immersive sticky mode needs API 19; older versions keep their default window here.
			if ((int)Build.VERSION.SdkInt >= 19)
			{
                SystemUiFlags iFlags = SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation | SystemUiFlags.LayoutHideNavigation;

				// Equal real and usable heights (e.g. 1920 - 1920 = 0) mean no navigation bar is
				// taking screen space, so the layout is also allowed to extend fullscreen.
				if((((MyApp)this.Application).m_realMetrics.HeightPixels - ((MyApp)this.Application).m_metrics.HeightPixels) == 0)
				{
					iFlags = iFlags | SystemUiFlags.LayoutFullscreen;
				}
				this.Window.DecorView.SystemUiVisibility = iFlags;
			}
		}

		/// <summary>
		/// Android drops immersive flags when focus leaves, for example to a dialog or the
		/// keyboard, so they are re-applied each time focus returns; losing focus does nothing.
		/// </summary>
		public override void OnWindowFocusChanged(bool hasFocus)
		{
			base.OnWindowFocusChanged(hasFocus);

			if (!hasFocus)
				return;

			if ((int)Build.VERSION.SdkInt >= 19)
			{
                SystemUiFlags iFlags = SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation | SystemUiFlags.LayoutHideNavigation;

				if ((((MyApp)this.Application).m_realMetrics.HeightPixels - ((MyApp)this.Application).m_metrics.HeightPixels) == 0)
				{
					iFlags = iFlags | SystemUiFlags.LayoutFullscreen;
				}
				this.Window.DecorView.SystemUiVisibility = iFlags;
			}
		}

		/// <summary>
		/// Calls the base class's OnCreate directly, so this class's single-argument override does
		/// not also run; it repeats the immersive setup itself and falls back to a no-title
		/// fullscreen window below API 19.
		/// </summary>
		protected void OnCreate (Bundle savedInstanceState, int iLayout, string sTitleText, int iTitleImage, bool bPassworded, bool bLocationInTitle)
		{
			App.Current = this;
			App.CurrentActivity = this;
			base.OnCreate (savedInstanceState);

            if ((int)Build.VERSION.SdkInt >= 19)
			{
                SystemUiFlags iFlags = SystemUiFlags.ImmersiveSticky | SystemUiFlags.HideNavigation | SystemUiFlags.LayoutHideNavigation;

				if((((MyApp)this.Application).m_realMetrics.HeightPixels - ((MyApp)this.Application).m_metrics.HeightPixels) == 0)
				{
					iFlags = iFlags | SystemUiFlags.LayoutFullscreen;
				}
				this.Window.DecorView.SystemUiVisibility = iFlags;
			}
			else
			{
				// RequestWindowFeature must run before SetContentView below, or Android rejects
				// it.
				RequestWindowFeature(WindowFeatures.NoTitle);
				Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);		
			}

			SetContentView (iLayout);

			// ModuleTitle wins over the activity Title; with bLocationInTitle and a current
			// location titled "Downtown", "Menu" becomes "Menu - Downtown". A non-empty sTitleText
			// replaces all of this.
			string sTitle = ModuleTitle ?? Title;

			if(bLocationInTitle && Locations.Current != null && !string.IsNullOrEmpty(Locations.Current.Title))
			{
				sTitle += " - " + Locations.Current.Title;
			}

			if (string.IsNullOrEmpty (sTitleText))
				sTitleText = sTitle;

			// Every view is looked up and null-checked because the layouts passed in do not all
			// contain each part.
			if (FindViewById (Resource.Id.titleBar) != null) 
			{	
				FindViewById (Resource.Id.titleBar).SetBackgroundColor (Norralor.Resources.ColorCaption);

				if (FindViewById (Resource.Id.titlebartext) != null && !string.IsNullOrEmpty (sTitleText))
				{
					FindViewById<TextView> (Resource.Id.titlebartext).Text = sTitleText;
					FindViewById<TextView> (Resource.Id.titlebartext).Selected = true;
				}

				// Zero keeps the layout's own image; -1 removes the image view from its parent.
				if (iTitleImage != 0 && FindViewById (Resource.Id.titleBarImage) != null)
					FindViewById<ImageView> (Resource.Id.titleBarImage).SetImageResource (iTitleImage);
				
				if (iTitleImage == -1)
					((ViewGroup)FindViewById (Resource.Id.titleBarImage).Parent).RemoveView (FindViewById (Resource.Id.titleBarImage));
			}

			if (FindViewById (Resource.Id.bodySectionTop) != null) 
			{
				FindViewById (Resource.Id.bodySectionTop).SetBackgroundColor (Norralor.Resources.ColorSelectorBackground);
			}

			if (FindViewById (Resource.Id.bodySectionMain) != null) 
			{
				FindViewById (Resource.Id.bodySectionMain).SetBackgroundColor (Norralor.Resources.ColorBackground);
			}
		}

		/// <summary>
		/// Paired with OnPause: both the visibility flag and the package subscription are undone
		/// there, and keeping the += and -= balanced stops the handler running twice after repeated
		/// resumes.
		/// </summary>
		protected override void OnResume ()
		{
			App.Current = this;
			App.CurrentActivity = this;
			((MyApp)Android.App.Application.Context).ActivityVisible = true;
			AppManager.Events.PackagesChanged += Packages_UpdatesChanged;
			base.OnResume ();
		}

		protected override void OnPause ()
		{
			((MyApp)Android.App.Application.Context).ActivityVisible = false;
			AppManager.Events.PackagesChanged -= Packages_UpdatesChanged;
			base.OnPause ();
		}

		public override void OnLoadItems ()
		{

		}

		public override void OnUnloadItems ()
		{

		}

		public override void OnUpdateTitle ()
		{

		}

		//when a notification is received in the base class, we should handle it
		//specialized module type subclasses may oer ride default behavior, but aren't REQUIRED to do
		//when this subclass recieves the message through our data bus
		public void NotificationReceived(object sender, NotificationData nd)
		{
			// The event can arrive off the UI thread, so the work is posted there. A notification
			// carrying a WebIntent just launches that intent; otherwise it becomes a dialog.
			RunOnUiThread (() => 
				{
					if(nd.WebIntent != null)
					{
						StartActivity(nd.WebIntent);
						return;
					}

					DisplayNotification(nd.Message, nd.Module, nd.MessageID);
				});
		}

		/// <summary>
		/// With a module, a Yes/No confirm opens it through WidgetAndMenuCreator.StartModule on
		/// Yes; without one, a plain alert is shown. The title is the config option "app-name" with
		/// backslashes stripped, or empty when that option is missing.
		/// </summary>
		public void DisplayNotification(string sMessage, Module m, string sMessageID)
		{
			RunOnUiThread (() => 
				{
					if(m != null)
					{
						if(!m_bDisplayingGCMMessage)
						{
							m_bDisplayingGCMMessage = true;
							MessageBox.Confirm(AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), 
								sMessage + "\nTap Yes to check this out or No to stay here", 
								(bool bOK) => {m_bDisplayingGCMMessage = false; if(bOK){WidgetAndMenuCreator.StartModule(this, m);} });
						}
					}
					else
					{
						if(!m_bDisplayingGCMMessage)
						{
						m_bDisplayingGCMMessage = true;
						MessageBox.Alert(AppManager.Config.Options.GetAsString("app-name", "").Replace("\\", ""), 
							sMessage,
							(int bOK) => {m_bDisplayingGCMMessage = false;});
						}
					}
				});
		}

		public override void OnPushItem (object navContext, int itemIndex, bool animate)
		{
			
		}

		/// <summary>
		/// Subscribed on start and removed on stop, so only started activities react to
		/// notifications.
		/// </summary>
		protected override void OnStart ()
		{
			base.OnStart ();
			((MyApp)Android.App.Application.Context).NotificationReceived += NotificationReceived;
		}

		protected override void OnStop ()
		{
			base.OnStop ();
			((MyApp)Android.App.Application.Context).NotificationReceived -= NotificationReceived;
		}

		public virtual void Packages_UpdatesChanged (object sender, EventArgs e)
		{
			//this thing can be kicking off events all day. activities that use this should override this
			//and do the work attached to this within that activity
		}
	}
}
