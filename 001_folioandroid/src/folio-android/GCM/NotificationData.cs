using System;
using Android.Content;
using Cyvetix.Folio.Api;

namespace folio_android.GCM
{
	/// <summary>
	/// A push message as the screens show it (MyApp.NotificationReceived)
	/// </summary>
	public class NotificationData : EventArgs
	{
		public string Message;
		public string MessageID;

		// the module the message points at, or null
		public Module Module;

		// the page the message points at (the in-app browser), or null
		public Intent WebIntent;
	}
}
