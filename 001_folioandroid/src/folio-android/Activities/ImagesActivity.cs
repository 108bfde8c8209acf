/*
 * Lists the module's pictures and videos with group headers and thumbnails. Tapping a picture
 * shows it full size in an overlay panel, and tapping a video opens it on YouTube. The panel is
 * hidden on load, by a tap on the panel, and by back, which closes it before it would leave the
 * activity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Cyvetix.Folio.Api;
using Norralor;
using Norralor.Models;
using folio_android.Adapters;

namespace folio_android.Activities
{
	[Activity (Label="Images", ScreenOrientation=Android.Content.PM.ScreenOrientation.Portrait, Theme="@style/Theme.Splash")]
	public class ImagesActivity : BaseModuleViewController
	{
		RowAdapter<Image> m_adapter;

		public ImagesActivity() : base()
		{
		}

		public ImagesActivity(Module module) : base(module)
		{
		}

		protected override void OnCreate (Bundle bundle)
		{
			OnCreate (bundle, Resource.Layout.Images, null, Resource.Drawable.Photos, false, false);

			FindViewById (Resource.Id.titleBar).Click += delegate 
			{
				Finish();
			};

			FindViewById<ListView> (Resource.Id.lvImages).ItemClick += (sender, e) => ShowImage (m_adapter[e.Position]);

			FindViewById (Resource.Id.pnlImages).Click += delegate 
			{
				FindViewById (Resource.Id.pnlImages).Visibility = ViewStates.Gone;
			};

			Norralor.Logging.LogAction (LoggingActionEnum.ImagesView, "");
		}

		public override void OnLoadItems ()
		{
			var images = Module.GetTypedItems<Image> ();

			m_adapter = new RowAdapter<Image> (this, Resource.Layout.ImageItemLayout, images, (view, image, position) => {
				view.FindViewById<TextView> (Resource.Id.tvListHeader).Text = image.Group;
				// The header shows on the first row of each run of equal group names and never for
				// an empty group. For example, groups "", "A", "A", "B" show headers on rows 1 and
				// 3.
				view.FindViewById (Resource.Id.tvListHeader).Visibility = !string.IsNullOrEmpty (image.Group) && (position == 0 || images[position - 1].Group != image.Group) ? ViewStates.Visible : ViewStates.Gone;
				view.FindViewById<TextView> (Resource.Id.tvTitle).Text = image.Description;
				// The overlay marks the rows that play a video when tapped.
				view.FindViewById (Resource.Id.ivVideoOverlay).Visibility = string.IsNullOrEmpty (image.YouTubeId) ? ViewStates.Gone : ViewStates.Visible;
				// Rows load from ThumbPath, while the full-size view in ShowImage loads from the
				// image's Id.
				Listing.SetImage (view.FindViewById<ImageView> (Resource.Id.ivImage), image.ThumbPath);
			});

			FindViewById<ListView> (Resource.Id.lvImages).Adapter = m_adapter;
			FindViewById (Resource.Id.tvNoItems).Visibility = images.Count == 0 ? ViewStates.Visible : ViewStates.Gone;
			FindViewById (Resource.Id.pnlImages).Visibility = ViewStates.Gone;
		}

		//a video is played outside the app; a picture is shown full size over the list
		void ShowImage(Image image)
		{
			if (!string.IsNullOrEmpty (image.YouTubeId))
			{
				// The id is appended to the watch URL and handed to whichever app handles
				// ACTION_VIEW for it.
				StartActivity (new Intent (Intent.ActionView, Android.Net.Uri.Parse ("https://www.youtube.com/watch?v=" + image.YouTubeId)));
				return;
			}

			Listing.SetImage (FindViewById<ImageView> (Resource.Id.ivFullSizeImage), image.Id);
			FindViewById<TextView> (Resource.Id.tvDescription).Text = image.Description;
			FindViewById (Resource.Id.pnlImages).Visibility = ViewStates.Visible;
		}

		public override void OnBackPressed ()
		{
			// An open picture panel takes the back press for itself.
			if (FindViewById (Resource.Id.pnlImages).Visibility == ViewStates.Visible)
			{
				FindViewById (Resource.Id.pnlImages).Visibility = ViewStates.Gone;
				return;
			}

			base.OnBackPressed ();
		}
	}
}
