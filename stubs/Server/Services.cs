// Stand-in for the maker's servers (package server, punch-card service, log/schedule/notification services):
// the calls the app's code makes, each answered from the package folder and what the app sent; state is kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Server
{
	public class Services
	{
		class Card { public int Punches, Status = 1; }

		Folder m_folder;
		Dictionary<string, Card> m_cards = new Dictionary<string, Card>();								// email|punchId
		Dictionary<string, string> m_devices = new Dictionary<string, string>();						// push id -> app version id
		Dictionary<string, DateTime> m_acknowledged = new Dictionary<string, DateTime>();				// device|notification id
		List<string> m_logs = new List<string>();

		public Services( Folder folder ) { m_folder = folder; }

		public Response Handle( Request req )
		{
			lock ( this )
			{
				var path = req.Path.ToLowerInvariant();
				var seg = req.Segments;
				if ( path.EndsWith( "/tlsdataproxy.aspx" ) )
					return PackageList( req );
				if ( path.StartsWith( "/api/v2/package/" ) && seg.Length == 5 )
					return Download( seg[ 3 ], seg[ 4 ] );
				if ( path.Contains( "/punch/" ) )
					return Punch( seg[ seg.Length - 1 ].ToLowerInvariant(), req.Form );
				if ( path.EndsWith( "/logactivity" ) )
					return LogUpload( req );
				if ( path.Contains( "/dirnot/" ) )
					return DirectLog( After( seg, "dirnot" ) );
				if ( path.Contains( "/sched/" ) )
					return Schedule( After( seg, "sched" ) );
				if ( path.Contains( "/couponcarousel/" ) )
					return Coupons( req, After( seg, "couponCarousel" ) );
				if ( path.Contains( "/notifications/" ) )
					return Notifications( req.Method, After( seg, "notifications" ) );
				if ( path.StartsWith( "/contents/" ) )
					return Static( req.Path );
				if ( path == "/" && req.QueryValues[ "svm" ] != null )
					return RegisterDevice( req.QueryValues[ "svm" ], req.QueryValues[ "verID" ], req.QueryValues[ "appMsgID" ] );
				return Response.Text( 404, "No such call: " + req.Path );
			}
		}

		static string[] After( string[] seg, string name )
		{
			int i = Array.FindIndex( seg, s => s.Equals( name, StringComparison.OrdinalIgnoreCase ) );
			return seg.Skip( i + 1 ).ToArray();
		}

		// Package list, GET {server}/TLSDataProxy.aspx?pkg={main id}&stg={true|false}&na={true|false}, read by
		// MPackages.GetRemoteAllPackagesInfo through JsonConvert.DeserializeObject<JPackages>(body, new PackageConverter()):
		//   {"packages":[{"title":"<package id>","version":"<version>","url":"http://<host asked>/api/v2/package/<id>/<version>"}, ...]}
		// one entry per package folder whose id is pkg or starts with "pkg-", the shell package <pkg>-v2 first; versions with a pre-release tag ("1.1.0-beta")
		// only when stg=true. The url names the host the app asked, so a proxied request stays on the proxy.
		Response PackageList( Request req )
		{
			var q = req.QueryValues;
			var pkg = q[ "pkg" ] ?? "";
			bool staging = string.Equals( q[ "stg" ], "true", StringComparison.OrdinalIgnoreCase );
			var list = m_folder.Packages()
				.Where( p => ( p.Id == pkg || p.Id.StartsWith( pkg + "-" ) ) && ( staging || !p.Version.Contains( '-' ) ) )
				.OrderBy( p => p.Id != pkg + "-v2" )
				.Select( p => new { title = p.Id, version = p.Version, url = "http://" + req.Host + "/api/v2/package/" + p.Id + "/" + p.Version } );
			return Response.Json( new { packages = list } );
		}

		Response Download( string id, string version )
		{
			var p = m_folder.Packages().FirstOrDefault( o => o.Id.Equals( id, StringComparison.OrdinalIgnoreCase ) && o.Version == version );
			if ( p == null )
				return Response.Text( 404, "No package " + id + " " + version );
			return new Response( 200, "application/zip", m_folder.Zip( p ) );
		}

		// Punch cards, POST {api}/punch/{getpunchcount|setpunchwpin|resetpunchwpin|invalidatepunch} (form fields).
		// PunchableStatus: 1 open, 2 full (redeemable), 3 closed (redeemed for good or invalidated).
		// Result codes: 1 done, 2 not allowed in the card's state, 5 incorrect PIN.
		Response Punch( string call, System.Collections.Specialized.NameValueCollection f )
		{
			var email = ( f[ "email" ] ?? "" ).Trim().ToLowerInvariant();
			if ( email.IndexOf( '@' ) < 1 )
				return Response.Text( 400, "Email address is not present or not valid" );

			if ( call == "getpunchcount" )
			{
				var ids = ( f[ "punchId" ] ?? "" ).Split( ',', StringSplitOptions.RemoveEmptyEntries );
				return Response.Json( ids.Select( id => { var c = CardOf( email, id ); return new { PunchId = id, NumPunches = c.Punches, PunchableStatus = c.Status }; } ) );
			}

			var punchId = f[ "punchId" ] ?? "";
			var card = CardOf( email, punchId );
			int result = 1;
			if ( f[ "pin" ] != (string)m_folder.Merchant().Element( "pin" ) )
				result = 5;
			else if ( call == "setpunchwpin" )
			{
				int max;
				if ( !int.TryParse( f[ "maxPunches" ], out max ) || max < 1 )
					max = int.Parse( Folder.Option( m_folder.Card( punchId ) ?? new XElement( "card" ), "holes" ) ?? "1" );
				if ( card.Status != 1 )
					result = 2;
				else if ( ++card.Punches >= max )
					card.Status = 2;
			}
			else if ( call == "resetpunchwpin" )
			{
				if ( card.Status != 2 )
					result = 2;
				else
				{
					card.Punches = 0;
					var def = m_folder.Card( punchId );
					card.Status = ( def != null && Folder.Option( def, "reusable" ) == "true" ) ? 1 : 3;
				}
			}
			else if ( call == "invalidatepunch" )
				card.Status = 3;
			else
				return Response.Text( 404, "No such punch call: " + call );

			if ( call == "setpunchwpin" )
				return Response.Json( new { SetPunchResponseId = result } );
			return Response.Text( 200, result.ToString() );
		}

		Card CardOf( string email, string punchId )
		{
			var key = email + "|" + punchId.ToLowerInvariant();
			Card c;
			if ( !m_cards.TryGetValue( key, out c ) )
				m_cards[ key ] = c = new Card();
			return c;
		}

		// Log upload, POST http://{stagingadmin|admin}.punchserver.example/vanity/1.0/{appverid}/logactivity:
		// the zipped dtoLogging.db as multipart/form-data (or a bare zip); the app counts the upload done when the reply holds "200"
		Response LogUpload( Request req )
		{
			var body = req.Body;
			var name = "upload";
			string type;
			if ( req.Headers.TryGetValue( "Content-Type", out type ) && type.StartsWith( "multipart/", StringComparison.OrdinalIgnoreCase ) )
			{
				var boundary = Encoding.ASCII.GetBytes( "--" + type.Substring( type.IndexOf( "boundary=" ) + 9 ).Trim( '"' ) );
				int start = IndexOf( body, boundary, 0 );
				int head = IndexOf( body, Encoding.ASCII.GetBytes( "\r\n\r\n" ), start ) + 4;
				int end = IndexOf( body, boundary, head ) - 2;
				if ( start < 0 || head < 4 || end < head )
					return Response.Text( 400, "No file in the upload" );
				var headers = Encoding.UTF8.GetString( body, start, head - start );
				int fn = headers.IndexOf( "filename=\"" );
				if ( fn >= 0 )
					name = headers.Substring( fn + 10, headers.IndexOf( '"', fn + 10 ) - fn - 10 );
				body = body.Skip( head ).Take( end - head ).ToArray();
			}
			try
			{
				using ( var zip = new ZipArchive( new MemoryStream( body ) ) )
				{
					var entries = string.Join( ", ", zip.Entries.Select( e => e.FullName + " (" + e.Length + " bytes)" ) );
					m_logs.Add( name + ": " + entries );
					return Response.Text( 200, "200 OK: " + name + " received, " + body.Length + " bytes: " + entries + "; uploads so far: " + m_logs.Count );
				}
			}
			catch ( InvalidDataException )
			{
				return Response.Text( 400, "The upload is not a zip file" );
			}
		}

		static int IndexOf( byte[] data, byte[] what, int from )
		{
			for ( int i = Math.Max( from, 0 ); i <= data.Length - what.Length; i++ )
			{
				int j = 0;
				while ( j < what.Length && data[ i + j ] == what[ j ] )
					j++;
				if ( j == what.Length )
					return i;
			}
			return -1;
		}

		// Direct log, POST http://{stagingadmin|admin}.punchserver.example/vanity/1.0/{appverid}/dirnot/
		//   {device id|nil}/{push token|nil}/{dto-business}/{dto-location}/{email|nil}/4/{shell package version} (empty body)
		Response DirectLog( string[] a )
		{
			if ( a.Length < 7 )
				return Response.Text( 400, "Incomplete direct log" );
			var l = m_folder.Location( a[ 3 ] );
			var line = "device " + a[ 0 ] + ", token " + a[ 1 ] + ", business " + a[ 2 ] + ", location " + a[ 3 ] +
				( l == null ? " (unknown)" : " (" + (string)l.Element( "title" ) + ")" ) + ", email " + a[ 4 ] + ", market " + a[ 5 ] + ", data version " + a[ 6 ];
			m_logs.Add( "dirnot: " + line );
			return Response.Text( 200, "Logged " + line );
		}

		// Schedule, GET http://{stagingservices|services}.punchserver.example/vanity/1.0/sched/{appverid}/{device id|nil}/{token|nil}/
		//   {dto-business}/{dto-location}/{email|nil}/{SchedID}: the events of that location's events-file, as Main.CheckForScheduledItems reads them
		Response Schedule( string[] a )
		{
			if ( a.Length < 7 )
				return Response.Text( 400, "Incomplete schedule request" );
			var events = m_folder.LocationFile( a[ 4 ], "events-file" );
			var items = ( events == null ? new List<XElement>() : events.Elements( "event" ).ToList() ).Select( ( e, i ) => new
			{
				ID = i + 1,
				Title = (string)e.Element( "title" ),
				Message = (string)e.Element( "description" ) ?? "",
				ScheduledDate = DateTime.Parse( (string)e.Element( "when" ), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal )
			} );
			return Response.Json( new { items = items } );
		}

		// Coupon carousel page, GET {dto root}/couponCarousel/{dto-location}?bgcolor=&email=&did=&tok=: that location's coupons-file as HTML
		Response Coupons( Request req, string[] a )
		{
			var q = req.QueryValues;
			var l = a.Length > 0 ? m_folder.Location( a[ 0 ] ) : null;
			if ( l == null )
				return Response.Text( 404, "No such location" );
			var coupons = m_folder.LocationFile( a[ 0 ], "coupons-file" );
			var bg = q[ "bgcolor" ] ?? "";
			var html = new StringBuilder();
			html.Append( "<html><head><meta name=\"viewport\" content=\"width=device-width\"/><title>Coupons - " + WebUtility.HtmlEncode( (string)l.Element( "title" ) ) + "</title></head>" );
			html.Append( "<body style=\"background-color:" + ( bg.StartsWith( "#" ) || bg.Length == 0 ? bg : "#" + bg ) + "\"><div class=\"carousel\">" );
			int n = 0;
			foreach ( var c in coupons == null ? Enumerable.Empty<XElement>() : coupons.Elements( "coupon" ) )
			{
				n++;
				html.Append( "<div class=\"coupon\" id=\"" + WebUtility.HtmlEncode( (string)c.Attribute( "id" ) ) + "\">" );
				if ( !string.IsNullOrEmpty( (string)c.Element( "image" ) ) )
					html.Append( "<img src=\"/" + WebUtility.HtmlEncode( ( (string)c.Element( "image" ) ).TrimStart( '/' ) ) + "\"/>" );
				html.Append( "<h2>" + WebUtility.HtmlEncode( (string)c.Element( "title" ) ) + "</h2><p>" + WebUtility.HtmlEncode( (string)c.Element( "description" ) ) + "</p>" );
				if ( c.Element( "expires" ) != null )
					html.Append( "<p class=\"expires\">Expires " + WebUtility.HtmlEncode( (string)c.Element( "expires" ) ) + "</p>" );
				html.Append( "</div>" );
			}
			if ( n == 0 )
				html.Append( "<p>There are no coupons at this location right now.</p>" );
			html.Append( "</div><p class=\"for\">" + n + " coupon(s) for " + WebUtility.HtmlEncode( q[ "email" ] ?? "" ) + "</p></body></html>" );
			return new Response( 200, "text/html; charset=utf-8", html.ToString() );
		}

		Response Static( string path )
		{
			var file = m_folder.FindFile( path );
			if ( file == null )
				return Response.Text( 404, "No file " + path );
			var ext = Path.GetExtension( file ).ToLowerInvariant();
			var type = ext == ".png" ? "image/png" : ext == ".jpg" ? "image/jpeg" : ext == ".html" ? "text/html" : ext == ".xml" ? "text/xml" : "application/octet-stream";
			return new Response( 200, type, File.ReadAllBytes( file ) );
		}

		// Device registration, GET {https://dev|www.menuhost.example}?svm=4&verID={appverid}&appMsgID={push id}
		Response RegisterDevice( string market, string verID, string appMsgID )
		{
			if ( string.IsNullOrEmpty( appMsgID ) )
				return Response.Text( 400, "No device id" );
			m_devices[ appMsgID ] = verID;
			return Response.Json( new { Registered = appMsgID, Market = market, VersionID = verID, Devices = m_devices.Count } );
		}

		// Notifications the merchant sent (merchant.xml), per device: GET {api}/notifications/{device id} lists them,
		// POST {api}/notifications/{device id}/{notification id} acknowledges one
		Response Notifications( string method, string[] a )
		{
			if ( a.Length == 0 )
				return Response.Text( 400, "No device id" );
			var device = a[ 0 ];
			var all = m_folder.Merchant().Descendants( "notification" ).ToList();
			if ( a.Length > 1 )
			{
				if ( method != "POST" )
					return Response.Text( 405, "Acknowledge with POST" );
				if ( !all.Any( n => (string)n.Attribute( "id" ) == a[ 1 ] ) )
					return Response.Text( 404, "No notification " + a[ 1 ] );
				var key = device + "|" + a[ 1 ];
				if ( !m_acknowledged.ContainsKey( key ) )
					m_acknowledged[ key ] = DateTime.UtcNow;
				all = all.Where( n => (string)n.Attribute( "id" ) == a[ 1 ] ).ToList();
			}
			var list = all.Select( n =>
			{
				DateTime ack;
				bool seen = m_acknowledged.TryGetValue( device + "|" + (string)n.Attribute( "id" ), out ack );
				return new
				{
					Id = (string)n.Attribute( "id" ),
					Title = (string)n.Element( "title" ),
					Message = (string)n.Element( "message" ),
					Url = (string)n.Attribute( "url" ) ?? "",
					DateSent = DateTime.Parse( (string)n.Attribute( "sent" ), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal ),
					DateAcknowledged = seen ? ack : (DateTime?)null
				};
			} ).ToList();
			return a.Length > 1 ? Response.Json( list[ 0 ] ) : Response.Json( list );
		}
	}
}
