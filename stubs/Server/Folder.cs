// Stand-in for the maker's servers (package server, punch-card service, log/schedule/notification services):
// the folder of package sources they compute from. One sub-folder per package, named by its id, holding
// <id>.mspec (<package><metadata><id/><version/>...</metadata></package>), and the package files (content.xml, contents/...).
// merchant.xml beside the packages holds what only the merchant's servers know (the punch-card PIN, notifications sent).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Server
{
	public class Package
	{
		public string Id, Version, Dir;
	}

	public class Folder
	{
		public string Root;

		public Folder( string root ) { Root = root; }

		public List<Package> Packages()
		{
			var list = new List<Package>();
			foreach ( var dir in Directory.GetDirectories( Root ).OrderBy( d => d, StringComparer.Ordinal ) )
			{
				var spec = Path.Combine( dir, Path.GetFileName( dir ) + ".mspec" );
				if ( !File.Exists( spec ) )
					continue;
				var meta = XDocument.Load( spec ).Root.Element( "metadata" );
				list.Add( new Package { Id = (string)meta.Element( "id" ), Version = (string)meta.Element( "version" ), Dir = dir } );
			}
			return list;
		}

		// the package zipped OPC/NuGet style: its files (names escaped as %20/%40), [Content_Types].xml and _rels/.rels
		public byte[] Zip( Package p )
		{
			var ms = new MemoryStream();
			using ( var zip = new ZipArchive( ms, ZipArchiveMode.Create, true ) )
			{
				var files = Directory.GetFiles( p.Dir, "*", SearchOption.AllDirectories ).OrderBy( f => f, StringComparer.Ordinal ).ToList();
				foreach ( var file in files )
				{
					var name = Path.GetRelativePath( p.Dir, file ).Replace( '\\', '/' ).Replace( " ", "%20" ).Replace( "@", "%40" );
					using ( var s = zip.CreateEntry( name ).Open() )
					using ( var f = File.OpenRead( file ) )
						f.CopyTo( s );
				}
				var types = new XElement( XName.Get( "Types", "http://schemas.openxmlformats.org/package/2006/content-types" ),
					files.Select( f => Path.GetExtension( f ).TrimStart( '.' ).ToLowerInvariant() ).Where( e => e.Length > 0 ).Distinct().Select( e =>
						new XElement( XName.Get( "Default", "http://schemas.openxmlformats.org/package/2006/content-types" ),
							new XAttribute( "Extension", e ), new XAttribute( "ContentType", "application/octet" ) ) ) );
				using ( var w = new StreamWriter( zip.CreateEntry( "[Content_Types].xml" ).Open() ) )
					w.Write( types.ToString() );
				using ( var w = new StreamWriter( zip.CreateEntry( "_rels/.rels" ).Open() ) )
					w.Write( "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Type=\"http://schemas.microsoft.com/packaging/2010/07/manifest\" Target=\"/" + p.Id + ".mspec\" Id=\"R1\" /></Relationships>" );
			}
			return ms.ToArray();
		}

		// a file of the package set by its path inside a package ("contents/..."): data packages' contents join the shell's
		public string FindFile( string rel )
		{
			rel = rel.TrimStart( '/' );
			if ( rel.Split( '/' ).Contains( ".." ) )
				return null;
			return Directory.GetDirectories( Root ).Select( d => Path.Combine( d, rel ) ).FirstOrDefault( File.Exists );
		}

		public IEnumerable<XElement> Contents()
		{
			return Packages().Select( p => Path.Combine( p.Dir, "content.xml" ) ).Where( File.Exists ).Select( f => XDocument.Load( f ).Root );
		}

		public static string Option( XElement e, string key )
		{
			var o = e.Element( "options" )?.Elements( "option" ).FirstOrDefault( x => (string)x.Attribute( "key" ) == key );
			return o?.Value;
		}

		// the location whose dto-location option is the business-location id the app sent
		public XElement Location( string dtoLocation )
		{
			return Contents().SelectMany( c => c.Descendants( "location" ) ).FirstOrDefault( l => Option( l, "dto-location" ) == dtoLocation );
		}

		// the file a location names in an option (events-file, coupons-file), loaded
		public XElement LocationFile( string dtoLocation, string option )
		{
			var l = Location( dtoLocation );
			var path = l == null ? null : Option( l, option );
			var file = string.IsNullOrEmpty( path ) ? null : FindFile( path );
			return file == null ? null : XDocument.Load( file ).Root;
		}

		// a punch card as the packages define it (an element with that id inside a <cards> list)
		public XElement Card( string id )
		{
			return Contents().SelectMany( c => c.Descendants( "cards" ).Elements() )
				.FirstOrDefault( e => string.Equals( (string)e.Attribute( "id" ), id, StringComparison.OrdinalIgnoreCase ) );
		}

		public XElement Merchant()
		{
			var file = Path.Combine( Root, "merchant.xml" );
			return File.Exists( file ) ? XDocument.Load( file ).Root : new XElement( "merchant" );
		}
	}
}
