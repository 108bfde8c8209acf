// Stand-in for the maker's servers (package server, punch-card service, log/schedule/notification services):
// a small HTTP/1.1 server on 127.0.0.1 that also answers proxy-form requests (HTTP_PROXY=http://127.0.0.1:<port>),
// so the http hosts named in the app's code reach it. Each reply is computed from the package folder and the request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace Server
{
	public class Request
	{
		public string Method, Host, Path, Query;
		public Dictionary<string, string> Headers = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );
		public byte[] Body = new byte[0];
		public NameValueCollection QueryValues { get { return HttpUtility.ParseQueryString( Query ?? "" ); } }
		public NameValueCollection Form { get { return HttpUtility.ParseQueryString( Encoding.UTF8.GetString( Body ) ); } }
		public string[] Segments { get { return Path.Trim( '/' ).Split( '/' ); } }
	}

	public class Response
	{
		public int Status = 200;
		public string ContentType = "text/plain; charset=utf-8";
		public byte[] Body = new byte[0];

		public Response( int status, string contentType, byte[] body ) { Status = status; ContentType = contentType; Body = body; }
		public Response( int status, string contentType, string body ) : this( status, contentType, Encoding.UTF8.GetBytes( body ) ) { }
		public static Response Text( int status, string text ) { return new Response( status, "text/plain; charset=utf-8", text ); }
		public static Response Json( object o ) { return new Response( 200, "application/json; charset=utf-8", System.Text.Json.JsonSerializer.Serialize( o ) ); }
	}

	public static class Program
	{
		public static int Main( string[] args )
		{
			int port = 5080;
			string dir = Path.Combine( AppContext.BaseDirectory, "packages" );
			for ( int i = 0; i + 1 < args.Length; i++ )
			{
				if ( args[ i ] == "--port" ) port = int.Parse( args[ ++i ] );
				else if ( args[ i ] == "--packages" ) dir = Path.GetFullPath( args[ ++i ] );
			}

			var services = new Services( new Folder( dir ) );
			var listener = new TcpListener( IPAddress.Loopback, port );
			listener.Start();
			Console.WriteLine( "Server stand-in listening on http://127.0.0.1:" + port + "/ (packages: " + dir + ")" );
			while ( true )
			{
				var client = listener.AcceptTcpClient();
				Task.Run( () => Serve( client, services ) );
			}
		}

		static void Serve( TcpClient client, Services services )
		{
			using ( client )
			using ( var stream = client.GetStream() )
			{
				try
				{
					var req = Read( stream );
					if ( req == null )
						return;
					Response res;
					try
					{
						res = services.Handle( req );
					}
					catch ( Exception exc )
					{
						res = Response.Text( 500, "Server error: " + exc.Message );
					}
					Console.Error.WriteLine( req.Method + " http://" + req.Host + req.Path + ( string.IsNullOrEmpty( req.Query ) ? "" : "?" + req.Query ) + " -> " + res.Status );
					var head = "HTTP/1.1 " + res.Status + " " + ( (HttpStatusCode)res.Status ) + "\r\nContent-Type: " + res.ContentType +
						"\r\nContent-Length: " + res.Body.Length + "\r\nConnection: close\r\n\r\n";
					var bytes = Encoding.ASCII.GetBytes( head );
					stream.Write( bytes, 0, bytes.Length );
					if ( req.Method != "HEAD" )
						stream.Write( res.Body, 0, res.Body.Length );
					stream.Flush();
				}
				catch ( Exception )
				{
				}
			}
		}

		// reads one request: origin form ("GET /path HTTP/1.1") or proxy form ("GET http://host/path HTTP/1.1")
		static Request Read( Stream stream )
		{
			var line = ReadLine( stream );
			if ( string.IsNullOrEmpty( line ) )
				return null;
			var parts = line.Split( ' ' );
			var req = new Request { Method = parts[ 0 ].ToUpperInvariant() };
			string h;
			while ( !string.IsNullOrEmpty( h = ReadLine( stream ) ) )
			{
				int i = h.IndexOf( ':' );
				if ( i > 0 )
					req.Headers[ h.Substring( 0, i ).Trim() ] = h.Substring( i + 1 ).Trim();
			}

			var target = parts.Length > 1 ? parts[ 1 ] : "/";
			if ( target.StartsWith( "http://", StringComparison.OrdinalIgnoreCase ) || target.StartsWith( "https://", StringComparison.OrdinalIgnoreCase ) )
			{
				var uri = new Uri( target );
				req.Host = uri.Authority;
				target = uri.PathAndQuery;
			}
			else
				req.Host = req.Headers.TryGetValue( "Host", out h ) ? h : "127.0.0.1";
			int q = target.IndexOf( '?' );
			req.Path = Uri.UnescapeDataString( q < 0 ? target : target.Substring( 0, q ) );
			req.Query = q < 0 ? "" : target.Substring( q + 1 );

			if ( req.Headers.TryGetValue( "Expect", out h ) && h.Equals( "100-continue", StringComparison.OrdinalIgnoreCase ) )
			{
				var cont = Encoding.ASCII.GetBytes( "HTTP/1.1 100 Continue\r\n\r\n" );
				stream.Write( cont, 0, cont.Length );
			}

			var body = new MemoryStream();
			if ( req.Headers.TryGetValue( "Content-Length", out h ) )
				Copy( stream, body, long.Parse( h ) );
			else if ( req.Headers.TryGetValue( "Transfer-Encoding", out h ) && h.Contains( "chunked" ) )
			{
				long size;
				while ( ( size = Convert.ToInt64( ReadLine( stream ).Split( ';' )[ 0 ].Trim(), 16 ) ) > 0 )
				{
					Copy( stream, body, size );
					ReadLine( stream );
				}
				while ( !string.IsNullOrEmpty( ReadLine( stream ) ) ) { }
			}
			req.Body = body.ToArray();
			return req;
		}

		static string ReadLine( Stream stream )
		{
			var sb = new StringBuilder();
			int b;
			while ( ( b = stream.ReadByte() ) != -1 && b != '\n' )
			{
				if ( b != '\r' )
					sb.Append( (char)b );
			}
			return ( b == -1 && sb.Length == 0 ) ? null : sb.ToString();
		}

		static void Copy( Stream from, Stream to, long count )
		{
			var buffer = new byte[ 8192 ];
			int n;
			while ( count > 0 && ( n = from.Read( buffer, 0, (int)Math.Min( buffer.Length, count ) ) ) > 0 )
			{
				to.Write( buffer, 0, n );
				count -= n;
			}
		}
	}
}
