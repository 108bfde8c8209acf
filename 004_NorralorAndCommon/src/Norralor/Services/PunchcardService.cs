using System;
using System.Collections.Specialized;
using Cymetra.Network;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.IO;

namespace Norralor.Services
{
	public class PunchcardService : ServiceClient
	{
		#region Constructors

		public PunchcardService()
			: base( "", "" )
		{
		}

		/// <summary>
		/// Initializes a new instance of the PunchcardService class.
		/// </summary>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		public PunchcardService( string username, string password )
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

		#endregion

		#region ServiceClient

		/// <summary>
		/// This is the same mapping as NotificationService. Only a 401 stays unhandled, and other
		/// failures show the network error when a RequestManager exists.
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
					RequestManager.ShowNetworkError( "Error reading data from server, please try your action again." );
					
				}
				handled = true;
			}
		}
		#endregion

		#region Public Methods
		
		/// <summary>
		/// Gets the filename of the punch count cache
		/// </summary>
		
		public string GetCacheFilename()
		{
			// There is one file in the personal folder, shared by every email address and punch
			// id.
			return Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ), "pccache.json" );
		}
		
		/// <summary>
		/// Converts a NameValueCollection into a query string.
		/// </summary>
		/// <param name="nvc"></param>
		/// <returns></returns>
		private string ToQueryString ( NameValueCollection nvc  ) {
			// Correct any of the values that are empty strings.
			for( int i=0; i<nvc.Keys.Count; i++ )
			{
				if( nvc.GetValues(i) == null )
				{
					nvc.Set( nvc.Keys[i], "" );
				}
			}
			
			// Continue on to put everything together into a query string.
         var array = ( 
         from key in nvc.AllKeys 
         from value in nvc.GetValues(key) 
         select string.Format( "{0}={1}", Cymetra.Network.WebUtility.UrlEncode(key??""), Cymetra.Network.WebUtility.UrlEncode(value??"") ) 
         ).ToArray(); 
			
         return string.Join("&", array); 
     } 
		
		public void GetPunchCounts( string emailAddress, string[] punchIds, Action<List<PunchCount>, string> callback )
		{
			// An empty array returns an empty list without reading the cache or the network. A
			// null array throws here, before the try, so the callback is not called.
			if( punchIds.Length == 0 )
			{
				callback.Invoke( new List<PunchCount>(), null );
				return;
			}
			
			try {
				var filename = GetCacheFilename();
				
				// Check the local cache first
				if( File.Exists( filename ) )
				{
					// Any existing cache file answers the call whatever email or punch ids are
					// asked for. SetPunch, ResetPunch, InvalidatePunch and ClearCache delete it so
					// the next call goes to the server.
					var counts = JsonConvert.DeserializeObject<List<PunchCount>>( File.ReadAllText( filename ) );
					callback.Invoke( counts, null );
					return;
				}

				var deviceID = Globals.DeviceID;
					
				var url = string.Format( "{0}/punch/getpunchcount", ApiUrl );
				if( RequestManager != null )
					RequestManager.StatusText = "Getting punch count...";
					
				var data = new NameValueCollection();
				data.Add( "email", emailAddress );
				data.Add( "gid", deviceID );
				foreach( var punchId in punchIds )
				{
					data.Add( "punchId", punchId );
				}
				
				var client = new WebClient();
				
				client.Headers.Add( "Content-Type", "application/x-www-form-urlencoded" );
				
				// This call is synchronous, so it blocks the calling thread, and the callback runs
				// on that thread before GetPunchCounts returns.
				var result = client.UploadValues( url, "POST", data );
				
				// A body of "null" gives a null list with a null error.
				var punchCounts = JsonConvert.DeserializeObject<List<PunchCount>>( Encoding.UTF8.GetString( result ) );
				callback.Invoke( punchCounts, null );
			} catch ( Exception exc ) {
				// Every failure, including a non-success status, which makes UploadValues throw,
				// yields an empty list plus the message, never null.
				callback.Invoke( new List<PunchCount>(), exc.Message );
			}
		}
		
		/// <summary>
		/// Delete the local cache filename
		/// </summary>
		public void ClearCache()
		{
			var filename = GetCacheFilename();
			if( File.Exists( filename ) )
				File.Delete( filename );
		}
		
		/// <summary>
		/// Attempts to set a punch with the PIN code
		/// </summary>
		public void SetPunch( string emailAddress, string businessId, string locationId, string punchId, string title, int total, string pin, Action<SetPunchResponse, string> callback )
		{
			// Delete the local cache filename
			var filename = GetCacheFilename();
			// The cache is dropped before the request and whatever its result, so the next count
			// comes from the server.
			if( File.Exists( filename ) )
				File.Delete( filename );
			
			// Create the machine ID.
			var machineId = Globals.DeviceID;
			
			// Call the web service to save the member's punchcard in the database.
			var url = string.Format( "{0}/punch/setpunchwpin", ApiUrl );
			
			// Update Android's status bar to show the work being done.
			if( RequestManager != null )
				RequestManager.StatusText = "Sending punch...";
				
			var data = new NameValueCollection();
			data.Add( "email", emailAddress );
			// businessId wins when both are given. locationId is sent only when businessId is null
			// or empty.
			if (string.IsNullOrEmpty(businessId))
				data.Add( "businessLocationId", locationId );
			else
				data.Add( "businessId", businessId );
			data.Add( "punchId", punchId );
			data.Add( "pin", pin );
			data.Add( "title", title );
			// This is sent as a decimal string, e.g. 10 becomes "10".
			data.Add( "maxPunches", total.ToString() );
			data.Add( "gid", machineId );
			
			AsyncRequest( url, data, r => {
					if( r.Succeeded )
					{
						SetPunchResponse response = JsonConvert.DeserializeObject<SetPunchResponse>( r.ResponseText );
						callback( response, null );
					}
					else
						callback( new SetPunchResponse(){ SetPunchResponseId = 99 }, r.Exception.Message );
				} );
		}
		
		/// <summary>
		/// Reset a punch card to empty after being at full punches. Only works if the punch card is full with punches.
		/// </summary>
		public void ResetPunch( string emailAddress, string punchId, string pin, Action<int, string> callback )
		{
			// Delete the local cache filename
			var filename = GetCacheFilename();
			if( File.Exists( filename ) )
				File.Delete( filename );
			
			// Create the machine ID.
			var machineId = Globals.DeviceID;
			
			// Call the web service to save the member's punchcard in the database.
			var url = string.Format( "{0}/punch/resetpunchwpin", ApiUrl );
			
			// Update Android's status bar to show the work being done.
			if( RequestManager != null )
				RequestManager.StatusText = "Sending punch...";
				
			var data = new NameValueCollection();
			data.Add( "email", emailAddress );
			data.Add( "punchId", punchId );
			data.Add( "pin", pin );
			data.Add( "gid", machineId );
			
			AsyncRequest( url, data, r => {
					if( r.Succeeded )
					{
						// 99 stays when the body is not a JSON integer, and the error is then
						// null, so callers see 99 with no message.
						var response = 99;
						try {
							response = JsonConvert.DeserializeObject<int>( r.ResponseText );
						} catch( Exception ) {
							
						}
						callback( response, null );
					}
					else
						callback( 99, r.Exception.Message );
				} );
		}
		
		/// <summary>
		/// Mark a punch card as invalidated so that is can never be redeemed.
		/// </summary>
		public void InvalidatePunch( string emailAddress, string punchId, string pin, Action<int, string> callback )
		{
			// Delete the local cache filename
			var filename = GetCacheFilename();
			if( File.Exists( filename ) )
				File.Delete( filename );
			
			// Create the machine ID.
			var machineId = Globals.DeviceID;
			
			// Call the web service to save the member's punchcard in the database.
			var url = string.Format( "{0}/punch/invalidatepunch", ApiUrl );
			
			// Update Android's status bar to show the work being done.
			if( RequestManager != null )
				RequestManager.StatusText = "Sending punch...";
				
			// The body is built by hand, each value URL-encoded separately, instead of going
			// through AsyncRequest.
			var data = "email=" + Cymetra.Network.WebUtility.UrlEncode( emailAddress ) + "&gid=" + Cymetra.Network.WebUtility.UrlEncode( machineId ) + "&punchId=" + Cymetra.Network.WebUtility.UrlEncode( punchId ) + "&pin=" + Cymetra.Network.WebUtility.UrlEncode( pin );
			
			// This request is synchronous, so the callback runs on the calling thread before
			// InvalidatePunch returns.
			try {
				WebRequest request = WebRequest.Create(url);
				request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
				byte[] buffer = Encoding.ASCII.GetBytes(data);
                // ContentLength has to be set before GetRequestStream. Setting it after the
                // request has started throws.
                request.ContentLength = buffer.Length;
				var dataStream = request.GetRequestStream();
                dataStream.Write(buffer, 0, buffer.Length);
                dataStream.Close();
				// A non-success status throws a WebException here, which ends in 99 with its
				// message.
				var response = request.GetResponse().GetResponseStream();
				StreamReader sr = new StreamReader(response);
				var strRes = sr.ReadToEnd();
				sr.Close();

				var res = 0;
				// The body must be plain integer text: "3" gives 3, while a quoted "\"3\"" or any
				// other text gives 99 with a null error.
				if( int.TryParse(strRes, out res ) )
					callback( res, null );
				else
					callback( 99, null );
			} catch(Exception exc) {
				callback( 99, exc.Message );
			}
			
		}
		
		/// <summary>
		/// Mark a punch card as invalidated so that is can never be redeemed.
		/// </summary>
		public void OldInvalidatePunch( string emailAddress, string punchId, string pin, Action<int> callback )
		{
			// Delete the local cache filename
			var filename = GetCacheFilename();
			if( File.Exists( filename ) )
				File.Delete( filename );
			
			// Create the machine ID.
			var machineId = Globals.DeviceID;
			
			// Call the web service to save the member's punchcard in the database.
			var url = string.Format( "{0}/punch/invalidatepunch", ApiUrl );
			
			// Update Android's status bar to show the work being done.
			if( RequestManager != null )
				RequestManager.StatusText = "Sending punch...";
				
			var data = new NameValueCollection();
			data.Add( "email", emailAddress );
			data.Add( "punchId", punchId );
			data.Add( "pin", pin );
			data.Add( "gid", machineId );
			
			// The same endpoint is called through AsyncRequest here. Every failure collapses to 99
			// with no message.
			AsyncRequest( url, data, r => {
					if( r.Succeeded )
					{
						var response = 99;
						try {
							response = JsonConvert.DeserializeObject<int>( r.ResponseText );
						} catch( Exception ) {
							
						}
						callback( response );
					}
					else
						callback( 99 );
				} );
		}
		#endregion
	}
}
