/*
 * Builds the back-end addresses the app calls and hands out service clients preset with them. Each
 * address is put together from configuration options, stored settings and app globals such as the
 * device id, push token, locations and the signed-in user's email. Most members read
 * AppManager.Config.Options without a null check, so configuration must be loaded first.
 * "build-server" chooses staging or production for the loyalty hosts, and "app-build" does the
 * same for the menu hosts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;
using System.Web;
using Android.Content;
using Android.Text;
using Cymetra;
using Cymetra.Network;
using Newtonsoft.Json;
using Cyvetix.Folio;
using Cyvetix.Folio.Api;
using Cymetra.Loggr;
using Newtonsoft.Json.Linq;

using Norralor.Models;

namespace Norralor.Services
{
	/// <summary>
	/// This class is used to create service instances that are properly configured for building back-end server URLs.
	/// </summary>
	public static class Factory
	{
		/// <summary>
		/// Creates a new instance of the PunchcardService class configured with the server url.
		/// </summary>
		public static PunchcardService CreatePunchcardService()
		{
			// When the "dataoverride" option is set, it replaces the normal root for punch
			// requests.
			var service = new PunchcardService();
			if (!string.IsNullOrEmpty( AppManager.Config.Options.GetAsString( "dataoverride", "" ) ))
				service.ApiUrl = DataOverrideUrl;
			else
				service.ApiUrl = DTORootUrl;
			
			return service;
		}

		public static NotificationService CreateNotificationService()
		{
			var service = new NotificationService();
			// NotificationService gets only the host here, and RegisterDevice appends just a query
			// string to it.
			service.ApiUrl = DTONotificationUrl;
			service.AppVersionID = DTOAppVersionID;
			return service;
		}

		public static LoggingService CreateLoggingService()
		{
			var service = new LoggingService();
			service.ApiUrl = DTORootUrl;
			return service;
		}

		public static string CreateCouponsUrl()
		{
			var backgroundColor = Norralor.Resources.ColorBackground.ToHex();
			// Reads Globals.Locations.Current without a null check, so a current location must be
			// chosen before calling.
			var dtoLocationID = Globals.Locations.Current.DTOLocation;
			var email = UserManager.UserEmail;
			var deviceID = Globals.DeviceID;
			var deviceToken = Settings.GetString( "DeviceToken", "" );
			var url = string.Format( "{0}/couponCarousel/{1}?bgcolor={2}&email={3}", DTORootUrl, dtoLocationID, backgroundColor, email );
			// The device id and push token are appended only when present, so an empty token
			// leaves the URL ending at the email value.
			if( !string.IsNullOrEmpty( deviceID ) )
			{
				url = url + "&did=" + deviceID;
			}
			if( !string.IsNullOrEmpty( deviceToken ) )
			{
				url = url + "&tok=" + deviceToken;
			}
			
			return url;
		}

		/// <summary>
		/// Gets the loyalty root URL used to access the services.
		/// </summary>
		public static string TLSRootURL
		{
			get
			{
				string url = null;
				
				// The result stays null when configuration has not been loaded, and callers test
				// for an empty result.
				if( AppManager.Config != null && AppManager.Config.Options != null )
				{
					var build = AppManager.Config.Options.GetAsString( "build-server", "" );
					if( string.IsNullOrEmpty( build ) )
						build = "dev";
						
					// The comparison is exact and case-sensitive: an empty option means staging,
					// while any other value, "Dev" included, selects the production host over
					// https.
					if( build.Equals( "dev" ) )
						url = "http://stagingadmin.punchserver.example";
					else
						url = "https://admin.punchserver.example";
				}
				
				return url;
			}
		}
		
		/// <summary>
		/// Gets the loyalty root URL for the services.
		/// </summary>
		public static string TLSServicesURL
		{
			get
			{
				string url = null;
				
				if( AppManager.Config != null && AppManager.Config.Options != null )
				{
					var build = AppManager.Config.Options.GetAsString( "build-server", "" );
					if( string.IsNullOrEmpty( build ) )
						build = "dev";
						
					if( build.Equals( "dev" ) )
						url = "http://stagingservices.punchserver.example";
					else
						url = "https://services.punchserver.example";
				}
				
				return url;
			}
		}
		
		/// <summary>
		/// Gets the loyalty root URL for the logging DB.
		/// </summary>
		public static string TLSLogRootURL
		{
			get
			{
				// The raw "dto-appverid" value is used here, so "0" stays "0", unlike
				// DTOAppVersionID.
				var appverID = AppManager.Config.Options.GetAsString( "dto-appverid", "" );
				
				var build = AppManager.Config.Options.GetAsString( "build-server", "" );
				if( string.IsNullOrEmpty( build ) )
					build = "dev";

				return ( build.Equals( "dev" ) ? "http://stagingadmin" : "https://admin" ) + ".punchserver.example/vanity/1.0/" + appverID + "/logactivity";
			}

		}

		/// <summary>
		/// Builds the direct-notification logging URL, or returns null when TLSRootURL is empty.
		/// The path segments after "dirnot" are the device id, the escaped push token, the business
		/// id, the location, the escaped email, the fixed value 4 and the data-file version. A
		/// missing device id, token or email becomes "nil". AppManager.Users.CurrentUser must be
		/// set.
		/// </summary>
		public static string TLSDirectLogURL(Context context)
		{
			var serverURL = Factory.TLSRootURL;
			if( !string.IsNullOrEmpty( serverURL ) )
			{
				var appVerID = AppManager.Config.Options.GetAsString( "dto-appverid", "" );
				var businessID = Globals.Shell.Options.GetAsString( "dto-business", "0" );
				
				// Get the version of the current file for this version number
				string resultURL = null;
				// When the packages folder is missing, GetDataFileVersions returns null, and that
				// is replaced here by an empty list.
				var versions = GetDataFileVersions( context ) ?? new List<KeyValuePair<string, string>>();
				// When no key ends in "-v2", Find returns a default pair whose Value is null, and
				// that becomes "nil". Otherwise only the text before the first space is kept, so
				// "7 (timestamp)" gives "7".
				var version = versions.Find( p => { return p.Key.EndsWith( "-v2" ); } );
				string[] aryVersion = (version.Value ?? "nil").Split(new char[] { ' ' });

				// The location comes from the current location, or else from the first known one.
				// With no locations at all, the segment is 0.
				if (Globals.Locations.All != null && Globals.Locations.All.Count > 0) {
					resultURL = serverURL + "/vanity/1.0/" + appVerID + "/dirnot/" + (string.IsNullOrEmpty(Globals.DeviceID) ? "nil" : Globals.DeviceID) + "/" +
						(string.IsNullOrEmpty(PushNotifications.CurrentDeviceToken) ? "nil" : Uri.EscapeDataString(PushNotifications.CurrentDeviceToken)) +
									"/" + businessID + "/" + (Globals.Locations.Current == null ? Globals.Locations.All[0].DTOLocation : Globals.Locations.Current.DTOLocation) + "/" +
									(!AppManager.Users.CurrentUser.HasValue("email") ? "nil" : Uri.EscapeDataString(AppManager.Users.CurrentUser.GetValue("email"))) +
									"/4/" + aryVersion[0];
				} else {
					resultURL = serverURL + "/vanity/1.0/" + appVerID + "/dirnot/" + (string.IsNullOrEmpty(Globals.DeviceID) ? "nil" : Globals.DeviceID) + "/" +
						(string.IsNullOrEmpty(PushNotifications.CurrentDeviceToken) ? "nil" : Uri.EscapeDataString(PushNotifications.CurrentDeviceToken)) +
						"/" + businessID + "/0" + "/" +
									(!AppManager.Users.CurrentUser.HasValue("email") ? "nil" : Uri.EscapeDataString(AppManager.Users.CurrentUser.GetValue("email"))) +
									"/4/" + aryVersion[0];

				}
				
				return resultURL;
			}

			return null;
		}

		/// <summary>
		/// Collects version strings of data files stored under the Personal folder's "packages"
		/// directory. It returns null when that directory is absent and an empty list when nothing
		/// matches.
		/// </summary>
		public static List<KeyValuePair<string, string>> GetDataFileVersions(Context context)
		{
			var list = new List<KeyValuePair<string, string>>();
			
			string localPackagesPath = Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ), "packages" );
			if( !Directory.Exists( localPackagesPath ) )
				return null;
				
			// Get the loc file version
			var locFiles = Directory.GetFiles(localPackagesPath, "locations.*.xml" );
			if( locFiles != null && locFiles.Length > 0 )
			{
				// Only a name with exactly three dot-separated parts counts, so "locations.42.xml"
				// records "42" while "locations.4.2.xml" is skipped.
				var parts = Path.GetFileName( locFiles[0] ).Split( new char[]{ '.' } );
				if( parts.Length == 3 )
				{
					list.Add( new KeyValuePair<string, string>( "location", parts[1] ) );
				}
			}
			
			// Now the x.mpkg.1.xml files... locally (don't check for updates)
			var folders = Directory.GetDirectories( localPackagesPath );
			if( folders != null && folders.Length > 0 )
			{
				foreach( var folder in folders )
				{
					var partslash = folder.LastIndexOf('/');
					var partfolder = folder.Substring(partslash+1);
					
					if( !string.IsNullOrEmpty( partfolder ) )
					{
						var files = Directory.GetFiles( folder, "*.mpkg.1.xml" );
						if( files != null && files.Length > 0 )
						{
							var lastWriteTime = File.GetLastWriteTime( files[0] );
							
							var fileData = File.ReadAllText( files[0] );
							if( !string.IsNullOrEmpty( fileData ) )
							{
								int nVerIndex = fileData.IndexOf( "<version>", StringComparison.CurrentCulture );
								if( nVerIndex != -1 )
								{
									nVerIndex += 9; // length of <version>
									// The version is found by plain string search, not XML
									// parsing. The end tag must come after the start, so an empty
									// <version></version> adds nothing.
									int nVerEndIndex = fileData.IndexOf( "</version>", nVerIndex, StringComparison.CurrentCulture );
									if( nVerEndIndex > nVerIndex )
									{
										var strVersion = fileData.Substring( nVerIndex, nVerEndIndex - nVerIndex );
										// The file's last write time is appended as month/day/year
										// hour:minute with a two-digit minute. For example,
										// version "5" written at 9:05 becomes "5 (month/day/year
										// 9:05)".
										strVersion = strVersion + " (" + lastWriteTime.Month + "/" + lastWriteTime.Day + "/" + lastWriteTime.Year + " " +
											lastWriteTime.Hour + ":" + lastWriteTime.Minute.ToString("00") + ")";
										list.Add( new KeyValuePair<string, string>( partfolder, strVersion ));
									}
								}
							}
						}
					}
				}
			}
			
			return list;
		}

		/// <summary>
		/// Gets the loyalty URL for schedule info.
		/// </summary>
		public static string TLSScheduleURL
		{
			get
			{
				// Builds the schedule URL on the services host, or null when TLSServicesURL is
				// empty. The segments are the version id, the device id, the escaped token, the
				// business id, the location and the escaped email, each missing one becoming
				// "nil", then the stored "SchedID" (0 if never stored). The location falls back
				// from the current one to the first known one, then to "0".
				var serverURL = Factory.TLSServicesURL;
				if( !string.IsNullOrEmpty( serverURL ) )
				{
						var schedID = Settings.GetInt("SchedID", 0);
						var appVerID = AppManager.Config.Options.GetAsString( "dto-appverid", "" );
                        var businessID = Globals.Shell.Options.GetAsString( "dto-business", "0" );
						return serverURL + "/vanity/1.0/sched/" +  appVerID + "/" + (string.IsNullOrEmpty( Globals.DeviceID ) ? "nil" : Globals.DeviceID) + "/" +
                            (string.IsNullOrEmpty( PushNotifications.CurrentDeviceToken ) ? "nil" : Uri.EscapeDataString(PushNotifications.CurrentDeviceToken)) +
									"/" + businessID + "/" + (Globals.Locations.Current != null ? Globals.Locations.Current.DTOLocation : (Globals.Locations.All != null && Globals.Locations.All.Count > 0) ? Globals.Locations.All[0].DTOLocation : "0") + "/" +
									(!AppManager.Users.CurrentUser.HasValue("email") ? "nil" : Uri.EscapeDataString(AppManager.Users.CurrentUser.GetValue("email"))) +
									"/" + schedID.ToString();
				}
				
				return null;
			}
		}
		
		/// <summary>
		/// Gets the loyalty root URL for notification services.
		/// </summary>
		public static string NotificationRootURL
		{
			get
			{
				// Makes the same staging/production choice as TLSRootURL but without null checks,
				// so it never returns null yet needs loaded configuration.
				string build = AppManager.Config.Options.GetAsString( "build-server", "" );
				if( string.IsNullOrEmpty( build ) )
					build = "dev";
					
				string url;
				if( build.Equals( "dev" ) )
					url = "http://stagingadmin.punchserver.example";
				else
					url = "https://admin.punchserver.example";
				
				return url;
			}
		}

		/// <summary>
		/// Gets the dto root URL.
		/// </summary>
		public static string DTORootUrl
		{
			get
			{
				// An explicit "dto-root" shell option wins. Otherwise "app-build" picks the host,
				// and an empty value means dev.
				var dtorooturl = Globals.Shell.Options.GetAsString( "dto-root", "" );
				if( string.IsNullOrEmpty( dtorooturl ) )
				{
					var build = AppManager.Config.Options.GetAsString( "app-build", "");
					if( !string.IsNullOrEmpty( build ) )
					{
						if( build.Equals("dev"))
							dtorooturl = "https://dev.menuhost.example/vanity/1.0/";
						else
							dtorooturl = "https://www.menuhost.example/vanity/1.0";
					}
					else
					{
						dtorooturl = "https://dev.menuhost.example/vanity/1.0/";
					}
				}
				// Trimming the trailing slash lets both root forms end the same way: with
				// app-build "prod" and version id "0", the result is the www host's /vanity/1.0/1.
				if( dtorooturl.EndsWith( "/" ) )
					dtorooturl = dtorooturl.Substring( 0, dtorooturl.Length - 1 );
				
				return string.Format( "{0}/{1}", dtorooturl, DTOAppVersionID );
			}
		}
		
		/// <summary>
		/// Gets the data override URL.
		/// </summary>
		public static string DataOverrideUrl
		{
			get
			{
				return AppManager.Config.Options.GetAsString( "dataoverride", "" ) + "/vanity/1.0/" + DTOAppVersionID;
			}
		}
		
		private static string DTOAppVersionID
		{
			get
			{
				var appID = AppManager.Config.Options.GetAsString( "dto-appverid", "" );
				// A version id of "0" is sent as "1", and an empty option stays empty.
				if( appID == "0" )
					appID = "1";
				return appID;
			}
		}
		
		private static string DTONotificationUrl
		{
			get
			{
				var dtorooturl = "";
				var build = AppManager.Config.Options.GetAsString( "app-build", "" );
				
				// An empty "app-build" selects the www host here, whereas DTORootUrl treats an
				// empty value as dev.
				if( build.Equals( "dev" ) )
					dtorooturl = "https://dev.menuhost.example";
				else
						dtorooturl = "https://www.menuhost.example";
				
				return dtorooturl;
				
			}
		}
	}
}
