// Stand-in for the Android support library (Android.Support.V4.App/.View, V7.Widget), Google Play's GCM (Android.Gms.Gcm), Google Analytics (Com.Google.Analytics.Tracking.Android), the ZXing.Mobile camera scanner, Android.Media, Xamarin.Android, and the designer-link Resource classes of those libraries.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidHost;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.App
{
	public class NotificationCompat : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			readonly Notification.Builder b;

			public Builder(Context context)
			{
				b = new Notification.Builder(context);
			}

			public virtual Builder SetAutoCancel(bool autoCancel) { b.SetAutoCancel(autoCancel); return this; }
			public virtual Builder SetContentIntent(PendingIntent intent) { b.SetContentIntent(intent); return this; }
			public virtual Builder SetContentTitle(string title) { b.SetContentTitle(title); return this; }
			public virtual Builder SetContentText(string text) { b.SetContentText(text); return this; }
			public virtual Builder SetSmallIcon(int icon) { b.SetSmallIcon(icon); return this; }
			public virtual Builder SetWhen(long when) { b.SetWhen(when); return this; }
			public virtual Notification Build() { return b.Build(); }
		}
	}

	// The pending intent clears the task and starts the last intent added (no parent activities are declared).
	public sealed class TaskStackBuilder : Java.Lang.Object
	{
		Intent next;

		public static TaskStackBuilder Create(Context context)
		{
			return new TaskStackBuilder();
		}

		public TaskStackBuilder AddParentStack(Java.Lang.Class sourceActivityClass)
		{
			return this;
		}

		public TaskStackBuilder AddNextIntent(Intent nextIntent)
		{
			next = nextIntent;
			return this;
		}

		public PendingIntent GetPendingIntent(int requestCode, int flags)
		{
			return PendingIntent.Get(false, requestCode, next, (PendingIntentFlags)flags, true);
		}
	}

	public sealed class NotificationManagerCompat : Java.Lang.Object
	{
		public static NotificationManagerCompat From(Context context)
		{
			return new NotificationManagerCompat();
		}

		public bool AreNotificationsEnabled()
		{
			return Host.NotificationsEnabled;
		}
	}

	public class Fragment : Java.Lang.Object
	{
	}

	public abstract class FragmentManager : Java.Lang.Object
	{
	}

	public abstract class FragmentTransaction : Java.Lang.Object
	{
	}
}

namespace Android.Support.V4.View
{
	public class ViewPager : Android.Views.ViewGroup
	{
		public ViewPager(Context context) : base(context) { }
	}
}

namespace Android.Support.V7.Widget
{
	public class CardView : Android.Widget.FrameLayout
	{
		public CardView(Context context) : base(context) { }
	}
}

namespace Android.Gms.Gcm
{
	// Registration through Google Play: hands out the device's registration id.
	public class GoogleCloudMessaging : Java.Lang.Object
	{
		public const string InstanceIdScope = "GCM";

		public static GoogleCloudMessaging GetInstance(Context context)
		{
			return new GoogleCloudMessaging();
		}

		public virtual string Register(params string[] senderIds)
		{
			return Host.GcmRegistrationId;
		}
	}
}

namespace Com.Google.Analytics.Tracking.Android
{
	public class GoogleAnalytics : Java.Lang.Object
	{
		public static GoogleAnalytics GetInstance(Context context)
		{
			return new GoogleAnalytics();
		}

		public virtual Tracker GetTracker(string trackingId)
		{
			return new Tracker();
		}
	}

	public class Tracker : Java.Lang.Object
	{
	}
}

namespace Xamarin.Android
{
	public static class Dummy_XamarinAndroid
	{
	}
}

namespace Android.Media
{
	public class MediaPlayer : Java.Lang.Object
	{
	}
}

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions
	{
		public List<ZXing.BarcodeFormat> PossibleFormats { get; set; }
		public bool? AutoRotate { get; set; }
	}

	// The camera scanner: Scan waits until the device scans a code (or cancels).
	public class MobileBarcodeScanner
	{
		public static void Initialize(Application app) { }
		public static void Uninitialize(Application app) { }

		public bool UseCustomOverlay { get; set; }
		public View CustomOverlay { get; set; }

		public void ToggleTorch() { }

		public void Cancel()
		{
			Host.Scanned(null);
		}

		public Task<ZXing.Result> Scan(MobileBarcodeScanningOptions options)
		{
			return Host.StartScan();
		}
	}

	public class Resource
	{
		public class Id
		{
			public static int contentFrame;
		}

		public class Layout
		{
			public static int zxingscanneractivitylayout;
			public static int zxingscannerfragmentlayout;
		}
	}
}

namespace com.refractored.components.stickylistheaders
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}

namespace SQLite.Net.Platform.XamarinAndroidN
{
	public class Resource
	{
		public class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}
