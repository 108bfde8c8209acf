using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using Cymetra.Network;
using Newtonsoft.Json;

namespace Norralor.Services
{
	public class NotificationService : ServiceClient
	{
		#region Constructors

		public NotificationService()
			: base( "", "" )
		{
		}

		/// <summary>
		/// Initializes a new instance of the NotificationService class.
		/// </summary>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		public NotificationService( string username, string password )
			: base( username, password )
		{
		}
		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the url of the rest service for building back-end server URLs.
		/// </summary>
		public string ApiUrl
		{
			get;
			set;
		}
		
		public string AppVersionID
		{
			get;
			set;
		}
		#endregion

		#region ServiceClient

		/// <summary>
		/// A 401 is the only failure left unhandled, so whatever the base class does for it still
		/// runs. Time-outs, 404s and every other code are marked handled.
		/// </summary>
		protected override void OnFailure( int statusCode, string message, RequestContext state, ref bool handled )
		{
			if( statusCode == 1 )
			{
				// This is a time-out, just call it handled so that the custom callback is called.
				handled = true;
			}
			else if( statusCode == 404 )
			{
				// This is file doesn't exist scenario, handled this as it's not important.
				handled = true;
			}
			else if( statusCode != 401 )
			{
				if( RequestManager != null )
				{
					// Without a RequestManager no message is shown, but the failure is still
					// marked handled.
					RequestManager.ShowNetworkError( "Error reading data from server, please try your action again." );
					
				}
				handled = true;
			}
		}
		#endregion

		#region Public Methods
		

		/// <summary>
		/// Register a device to get push notifications
		/// </summary>
		/// <param name="deviceID">Device token</param>
		/// <param name="callback">Callback.</param>
		public void RegisterDevice( string deviceID, Action<bool> callback )
		{
			var svcMarket = "4"; // Google
			// ApiUrl must be the bare endpoint with no query string, because the parameters are
			// appended after "?".
			var url = string.Format( "{0}?svm={1}&verID={2}&appMsgID={3}", ApiUrl, svcMarket, AppVersionID, deviceID );
			
			if( RequestManager != null )
				RequestManager.StatusText = "Registering device id...";
				
			AsyncRequest( url, r => {
				// Only the request's success is reported; the response body is not read.
				callback( r.Succeeded );
			} );
		}
		
		/// <summary>
		/// Gets the notifications sent to this device
		/// </summary>
		/// <param name="deviceID">Device id</param>
		/// <param name="callback">Callback with the notifications, or null and the error.</param>
		public void GetNotifications( string deviceID, Action<List<NotificationMessage>, string> callback )
		{
			// The root here is Factory.NotificationRootURL, not ApiUrl. A null or empty deviceID
			// becomes "nil" so the path keeps its segments, e.g. ".../notifications/nil".
			var url = string.Format( "{0}/vanity/1.0/{1}/notifications/{2}", Factory.NotificationRootURL, AppVersionID, string.IsNullOrEmpty( deviceID ) ? "nil" : deviceID );
			
			if( RequestManager != null )
				RequestManager.StatusText = "Getting notifications...";
				
			AsyncRequest( url, r => {
				if( r.Succeeded )
				{
					try {
						// A body that fails to parse is reported like a failed request: a null
						// list with the parse error's message.
						callback( JsonConvert.DeserializeObject<List<NotificationMessage>>( r.ResponseText ), null );
					} catch( Exception exc ) {
						callback( null, exc.Message );
					}
				}
				else
					callback( null, r.Exception != null ? r.Exception.Message : "" );
			} );
		}
		
		/// <summary>
		/// Marks a notification as read on this device
		/// </summary>
		public void AcknowledgeNotification( string deviceID, string notificationID, Action<bool> callback )
		{
			// As in GetNotifications, a missing deviceID becomes "nil". notificationID goes in
			// unchanged as the last segment.
			var url = string.Format( "{0}/vanity/1.0/{1}/notifications/{2}/{3}", Factory.NotificationRootURL, AppVersionID, string.IsNullOrEmpty( deviceID ) ? "nil" : deviceID, notificationID );
			
			AsyncRequest( url, new NameValueCollection(), r => {
				callback( r.Succeeded );
			} );
		}
		
		#endregion
	}
}
