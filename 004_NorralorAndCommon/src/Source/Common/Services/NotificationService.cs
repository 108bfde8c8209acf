using System;
using Cymetra.Network;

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
			var url = string.Format( "{0}?svm={1}&verID={2}&appMsgID={3}", ApiUrl, svcMarket, AppVersionID, deviceID );
			
			if( RequestManager != null )
				RequestManager.StatusText = "Registering device id...";
				
			AsyncRequest( url, r => {
				callback( r.Succeeded );
			} );
		}
		
		#endregion
	}
}
