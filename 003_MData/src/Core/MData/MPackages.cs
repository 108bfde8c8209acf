using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Net;
using Java.Util.Zip;
using Cymetra;
using System.Linq;
using Newtonsoft.Json;
using Android.Net;
using Android.Content;
using Android.Support.V4.App;
using Android.OS;
using System.Text.RegularExpressions;
using Android.Telephony;
using Android.Net.Wifi;

namespace MData
{
	/// <summary>
	/// The MPackages class handles downloading packages, installing packages, etc
	/// </summary>
	public partial class MPackages
	{
		private bool bIsStaging;
		private bool bUseAkamai;

		private MPConfig m_config;

		private Context m_context;
		private string sPackageServer = "http://apps.example";
		private string sMainPackageID = "samplepkg10001";

		public MPackages(object context = null)
		{
			// This runs before the config is read, so it checks the field's initial value and not
			// the server taken from the config.
			if ( !sPackageServer.StartsWith( "http://" ) && !sPackageServer.StartsWith( "https://" ) )
				throw new Exception( "The Package Server must start with http:// or https://" );

			if ( null == context )
				context = Android.App.Application.Context;

			m_config = new MPConfig( context );
		
			// update local variables based on what's in the config
			sPackageServer = m_config.Shell.Server;
			sMainPackageID = m_config.Shell.Id;

			var pref = m_config.Options[ "build-server" ];
			if( string.IsNullOrEmpty( pref ) )
				pref = "prod";

			// Any build-server value other than exactly "prod" selects staging. An empty or null
			// value means prod.
			if( !pref.Equals( "prod" ) )
				bIsStaging = true;

			m_context = (Context)context;
		}

		/// <summary>
		/// Gets or sets the package server we'll be using 
		/// </summary>
		public string PackageServer { get { return sPackageServer; } set { if ( !string.IsNullOrEmpty( value ) ) sPackageServer = value; } }

		/// <summary>
		/// Gets or sets the main package ID we'll be using
		/// </summary>
		public string MainPackageID
		{
			get { return sMainPackageID; }
			set
			{
				if ( !string.IsNullOrEmpty( value ) )
				{
					if ( value.IndexOf( "-" ) != -1 )
						sMainPackageID = value.Substring( 0, value.IndexOf( "-" ) );
					else
						sMainPackageID = value;
				}			
			}
		}

		/// <summary>
		/// Used for determining if the device has any available network connection
		/// </summary>
		/// <returns><c>true</c>, if network connection was hased, <c>false</c> otherwise.</returns>
		/// <param name="context">Context.</param>
		public static bool HasNetworkConnection(object context)
		{
			var connectivityManager = (ConnectivityManager)((Context)context).GetSystemService( Context.ConnectivityService );

			var activeConnection = connectivityManager.ActiveNetworkInfo;
			return ( ( activeConnection != null ) && activeConnection.IsConnected );
		}

		/// <summary>
		/// Determines if the device has wifi connection.
		/// </summary>
		/// <returns><c>true</c> if this instance has wifi connection the specified context; otherwise, <c>false</c>.</returns>
		/// <param name="context">Context.</param>
		public static bool HasWifiConnection(object context)
		{
			var connectivityManager = (ConnectivityManager)((Context)context).GetSystemService( Context.ConnectivityService );

			return connectivityManager.GetNetworkInfo( ConnectivityType.Wifi ).IsConnected;
		}

		/// <summary>
		/// Determines if a host is reachable.
		/// </summary>
		/// <returns><c>true</c> if this instance is host reachable the specified host; otherwise, <c>false</c>.</returns>
		/// <param name="sHost">Host name.</param>
		/// <param name="context">Context.</param>
		public static bool IsHostReachable(string sHost, object context = null )
		{
			// Apart from this emptiness check the host value is not used. The result reflects only
			// whether an active connection exists. A null context throws despite the default.
			if ( string.IsNullOrEmpty( sHost ) )
				return false;

			// first see if we have any connection options going
			var connectivityManager = (ConnectivityManager)((Context)context).GetSystemService( Context.ConnectivityService );

			var activeConnection = connectivityManager.ActiveNetworkInfo;
			if ( ( activeConnection != null ) && activeConnection.IsConnected )
				return true;

			return false;
		}

		/// <summary>
		/// Retreives the all packages info from server.
		/// </summary>
		/// <returns>The all packages info.</returns>
		public List<PackageInfo> GetRemoteAllPackagesInfo()
		{
			// With production defaults this produces
			// ".../TLSDataProxy.aspx?pkg=samplepkg10001&stg=false&na=false". Staging sets
			// stg=true.
			string s = sPackageServer + "/TLSDataProxy.aspx?pkg=" + sMainPackageID + "&stg=" + ( bIsStaging ? "true" : "false" ) + "&na=" +
				( bUseAkamai ? "true" : "false" );

			var webClient = new WebClient();
			string sOptions = null;
			try
			{
				sOptions = webClient.DownloadString( s );
			}
			catch (Exception exc)
			{
				MPackages.SaveLogData(m_context, true, "Exception: " + exc.Message + "\r\n" +
					((exc.InnerException != null) ? exc.InnerException.Message : "") +
					"\r\n" + exc.StackTrace);
				// Returns null when the server can't be reached, but an empty list when the body
				// is empty or unparseable. Callers treat null as "unable to locate packages".
				return null;
			}

			var packages = new List<PackageInfo>();
			if ( !string.IsNullOrEmpty( sOptions ) )
			{
				try
				{
					var r = JsonConvert.DeserializeObject<JPackages>( sOptions,
						        new PackageConverter() );

					foreach ( JPackageInfo pi in r.packages )
					{
						var p = new PackageInfo();
						p.ID = pi.title;
						p.Version = pi.version;
						p.URL = pi.url;
						packages.Add(p);
					}
				}
				catch (Exception exc)
				{
					MPackages.SaveLogData(m_context, true, "Exception: " + exc.Message + "\r\n" +
						((exc.InnerException != null) ? exc.InnerException.Message : "") +
						"\r\n" + exc.StackTrace);
				}
			}

			return packages;
		}

		/// <summary>
		/// Get a list of locally installed packages
		/// </summary>
		/// <returns>The local all packages info.</returns>
		public List<PackageInfo> GetLocalAllPackagesInfo()
		{
			var packages = new List<PackageInfo>();

			// To get a path to for the application to store it's own files, call getFilesDir()
			string s = Path.Combine( m_context.ApplicationContext.FilesDir.AbsolutePath, "packages" );
			if ( !Directory.Exists( s ) )
				return packages;
			
			var pkgFolders = Directory.GetDirectories( s );
			foreach ( string pkgFolder in pkgFolders )
			{
				// Only the first "*.1.xml" file in each folder is read. Folders without one,
				// including a leftover "temp", are not listed.
				var pkgFiles = Directory.GetFiles( pkgFolder, "*.1.xml" );
				if ( ( pkgFiles != null ) && (pkgFiles.Length > 0 ) )
				{
					var pi = new PackageInfo();

					var doc = new XmlDocument();
					// Load sits outside the try, so a malformed XML file throws to the caller and
					// the rest of the folders are not listed.
					doc.Load( pkgFiles[ 0 ] );

					try
					{
						// If either node is missing, the exception is swallowed and the package is
						// still added, with ID or Version left null.
						pi.ID = doc.SelectSingleNode( "/metadata/id" ).InnerText;
						pi.Version = doc.SelectSingleNode( "/metadata/version" ).InnerText;
					}
					catch ( Exception )
					{
					}
					packages.Add( pi );
				}
			}

			return packages;
		}

		/// <summary>
		/// Retrieves a list of locally installed packages  A static version of GetLocalAllPackagesInfo()
		/// </summary>
		/// <returns>The installed packages.</returns>
		/// <param name="context">Context.</param>
		public static List<PackageInfo> GetInstalledPackages(object context)
		{
			var packages = new List<PackageInfo>();

			// To get a path to for the application to store it's own files, call getFilesDir()
			string s = Path.Combine( ((Context)context).ApplicationContext.FilesDir.AbsolutePath, "packages" );
			if ( !Directory.Exists( s ) )
				return packages;

			var pkgFolders = Directory.GetDirectories( s );
			foreach ( string pkgFolder in pkgFolders )
			{
				var pkgFiles = Directory.GetFiles( pkgFolder, "*.1.xml" );
				if ( ( pkgFiles != null ) && ( pkgFiles.Length > 0 ) )
				{
					var pi = new PackageInfo();

					var doc = new XmlDocument();
					doc.Load( pkgFiles[ 0 ] );

					try
					{
						pi.ID = doc.SelectSingleNode( "/metadata/id" ).InnerText;
						pi.Version = doc.SelectSingleNode( "/metadata/version" ).InnerText;
					} 
					catch ( Exception exc )
					{
						MPackages.SaveLogData( (Context)context, true, "Exception: " + exc.Message + "\r\n" +
							( ( exc.InnerException != null ) ? exc.InnerException.Message : "" ) +
							"\r\n" + exc.StackTrace );
					}
					packages.Add( pi );
				}
			}

			return packages;
		}

		/// <summary>
		/// Downloads and installs a package
		/// </summary>
		/// <returns><c>true</c>, if package was installed, <c>false</c> otherwise.</returns>
		/// <param name="pi">Package to install</param>
		public bool InstallPackage( PackageInfo pi )
		{
			bool bSuccess = false;

			// get a temporary spot where we can unzip and test for good data downloaded
			var sAppDir = m_context.ApplicationContext.FilesDir.AbsolutePath;
			// Every install unpacks into the shared "packages/temp" folder, which is removed at
			// the end. Running two installs at once would mix their files there.
			var sPackageDir = Path.Combine( sAppDir, "packages", pi.ID );
			var sTemporaryPath = Path.Combine( sAppDir, "packages", "temp" );

			Utils.DebugOut( "MData.MPackages.InstallPackage() - Temp path: " + sTemporaryPath );
			try
			{
				// verify the package directory exists 
				Utils.DebugOut( "MData.MPackages.InstallPackage() - Checking package folder" );
				if ( !Directory.Exists( sPackageDir ) )
				{
					Utils.DebugOut( "MData.MPackages.InstallPackage() - Package folder doesn't exist, creating" );
					Directory.CreateDirectory( sPackageDir );
				}

				// download the file
				Utils.DebugOut( "MData.MPackages.InstallPackage() - Downloading package " + pi.URL );
				var sDownloadedFilename = DownloadPackage( pi, sPackageDir );
				if ( null != sDownloadedFilename )
				{
					// unzip the package to a temporary place
					Utils.DebugOut( "MData.MPackages.InstallPackage() - Unzipping downloaded packages to " + sDownloadedFilename );
					// The return value is set only by this step. Exceptions from later steps are
					// logged by the outer catch and leave it unchanged.
					bSuccess = DecompressPackage( sDownloadedFilename, sTemporaryPath );

					// rename the zip file to the mpkg
					if ( File.Exists( sDownloadedFilename.Replace( ".zip", ".mpkg" ) ) )
					{
						Utils.DebugOut( "MData.MPackages.InstallPackage() - Deleteing existing MPKG file" );
						File.Delete( sDownloadedFilename.Replace( ".zip", ".mpkg") );
					}

					Utils.DebugOut( "MData.MPackages.InstallPackage() - Renaming zip to mpkg" );
					// File.Move throws when the target exists, which is why an old .mpkg is
					// deleted first. The archive stays in the package folder under the .mpkg name.
					File.Move( sDownloadedFilename, sDownloadedFilename.Replace( ".zip", ".mpkg" ) );

					// rename the mspec file to the mpkg.1.xml
					var sSpecFile = Path.Combine( sTemporaryPath, pi.ID + ".mspec" );
					// The ".mpkg.1.xml" name matches the "*.1.xml" pattern that the local package
					// listings search for. Without this rename, the package would not show up as
					// installed.
					var sDestFile = Path.Combine( sTemporaryPath, pi.ID + ".mpkg.1.xml" );
					try
					{
						Utils.DebugOut( "MData.MPackages.InstallPackage() - Renaming mspec to xml" );
						File.Move( sSpecFile, sDestFile );

						// load the file
						Utils.DebugOut( "MData.MPackages.InstallPackage() - Starting xml cleaning process" );
						var sData = File.ReadAllText( sDestFile );

						// find the beginning and end of the data
						int iBeginning = sData.IndexOf( "<metadata>" );
						if ( iBeginning != -1 )
						{
							int iEnd = sData.IndexOf( "</metadata>" );
							if ( iEnd > iBeginning )
							{
								// The extra 11 is the length of "</metadata>", so the closing tag
								// is kept. With "<metadata>" at index 5 and "</metadata>" at index
								// 40, the length is 46 and the text kept runs from 5 through 50.
								// Anything before or after the element is dropped.
								sData = sData.Substring( iBeginning, ( iEnd - iBeginning + 11 ) );

								Utils.DebugOut( "MData.MPackages.InstallPackage() - Writing clean xml back" );
								File.WriteAllText( sDestFile, sData );
							}
						}
					}
					catch (Exception exc)
					{
						MPackages.SaveLogData(m_context, true, "Exception: " + exc.Message + "\r\n" +
							((exc.InnerException != null) ? exc.InnerException.Message : "") +
							"\r\n" + exc.StackTrace);
					}
					// copy the temporary directory to the package folder
					Utils.DebugOut( "MData.MPackages.InstallPackage() - Moving new package data to existing folder" );
					// DirectoryCopy moves rather than copies, so temp is left with at most empty
					// folders. It overwrites same-named files in the package folder and keeps
					// files that the new version no longer ships.
					DirectoryCopy( sTemporaryPath, sPackageDir, true );

					// if this is a new data package, we've found that now we need to copy all the contents into
					// the main data package, since other data packages may depend on newly added content, which
					// is now missing
					if ( pi.ID != sMainPackageID + "-v2" )
					{
						var sMainContentDir = Path.Combine( sAppDir, "packages", sMainPackageID + "-v2", "contents" );
						var sNewDataContentDir = Path.Combine( sPackageDir, "contents" );

						DirectoryCopy( sNewDataContentDir, sMainContentDir, true );
						// The non-recursive delete relies on DirectoryCopy having emptied the
						// folder. If the package has no "contents" folder, DirectoryCopy throws
						// and the outer catch handles it.
						Directory.Delete( sNewDataContentDir );
					}

					// delete the temporary directory
					Utils.DebugOut( "MData.MPackages.InstallPackage() - Deleting temp folder" );
					if ( Directory.Exists( sTemporaryPath ) )
						RecursiveDeleteDirectory( sTemporaryPath );
				}
			}
			catch (Exception exc)
			{
				MPackages.SaveLogData(m_context, true, "Exception: " + exc.Message + "\r\n" +
					((exc.InnerException != null) ? exc.InnerException.Message : "") +
					"\r\n" + exc.StackTrace);
			}
			return bSuccess;
		}

		/// <summary>
		/// Installs a package from a local file
		/// </summary>
		/// <returns><c>true</c>, if package from file was installed, <c>false</c> otherwise.</returns>
		/// <param name="sID">The package ID.</param>
		/// <param name="sFilename">The filename of the package to install.</param>
		public bool InstallPackageFromFile(string sID, string sFilename)
		{
			bool success = false;

			if (string.IsNullOrEmpty(sFilename) || !File.Exists(sFilename))
				return false;

			// create the folder the package will go in
			string s = Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, "packages", sID);
			if (!Directory.Exists(s))
				Directory.CreateDirectory(s);

			// decompress the file we just downloaded to the new location
			success = DecompressPackage(sFilename, s);

			// rename the spec file info something that we can manage
			var sSrc = Path.Combine(s, sID + ".mspec");
			var sDest = Path.Combine(s, sID + ".mpkg.1.xml");
			var sRezipTarget = Path.Combine(s, Path.GetFileName(sFilename));

			// reset the filenames to the .mpkg file
			try
			{
				File.Move(sSrc, sDest);
				// File.Copy without overwrite throws if a file with this name is already in the
				// folder. The catch logs it, and the XML trimming below is then skipped.
				File.Copy(sFilename, sRezipTarget);

				// load the file
				var sData = File.ReadAllText(sDest);

				// find the beginning and end of the data
				int iBeginning = sData.IndexOf("<metadata>");
				if (iBeginning != -1)
				{
					int iEnd = sData.IndexOf("</metadata>");
					if (iEnd > iBeginning)
					{
						// Same trim as in InstallPackage. The added 11 is the length of
						// "</metadata>", so the kept text ends with the closing tag.
						sData = sData.Substring(iBeginning, (iEnd - iBeginning + 11));

						File.WriteAllText(sDest, sData);
					}
				}
			}
			catch (Exception exc)
			{
				MPackages.SaveLogData(m_context, true, "Exception: " + exc.Message + "\r\n" +
					((exc.InnerException != null) ? exc.InnerException.Message : "") +
					"\r\n" + exc.StackTrace);
			}
			// get rid of the temporary filename we downloaded to
			File.Delete(sFilename);

			// if this is a new data package, we've found that now we need to copy all the contents into
			// the main data package, since other data packages may depend on newly added content, which
			// is now missing
			if (sID != sMainPackageID + "-v2")
			{
				var sMainContentDir = Path.Combine(m_context.ApplicationContext.FilesDir.AbsolutePath, "packages", sMainPackageID + "-v2", "contents");
				var sNewDataContentDir = Path.Combine(s, "contents");

				DirectoryCopy(sNewDataContentDir, sMainContentDir, true);
				// There is no try around this merge. A package lacking a "contents" folder throws
				// from DirectoryCopy straight to the caller.
				Directory.Delete(sNewDataContentDir);
			}

			return success;
		}

		/// <summary>
		/// Downloads a package
		/// </summary>
		/// <returns>Local filename the package was downloaded to</returns>
		/// <param name="pi">Package to download.</param>
		/// <param name="sPackagePath">Path to download to.</param>
		public string DownloadPackage( PackageInfo pi, string sPackagePath )
		{
			// decide where we're going to save the file
			string sLocalFilename = Path.Combine( sPackagePath, pi.ID + ".zip" );

			// download the file
			var wc = new WebClient();
			try
			{
				wc.DownloadFile( new System.Uri( pi.URL ), sLocalFilename );
			}
			catch (Exception exc)
			{
				MPackages.SaveLogData(m_context, true, "Exception: " + exc.Message + "\r\n" +
					((exc.InnerException != null) ? exc.InnerException.Message : "") +
					"\r\n" + exc.StackTrace);
				sLocalFilename = null;
			}
			return sLocalFilename;
		}

		/// <summary>
		/// Decompresses a package to a location on disk
		/// </summary>
		/// <returns><c>true</c>, if package was decompressed, <c>false</c> otherwise.</returns>
		/// <param name="sFilename">Filename on storage of file to decompress.</param>
		/// <param name="sOutputPath">Where to decompress file</param>
		public bool DecompressPackage( string sFilename, string sOutputPath )
		{
			var success = true;

			Utils.DebugOut( "Unzipping " + sFilename + " to " + sOutputPath );

			// Opening the archive as a ZipFile first means an unreadable archive throws here,
			// before anything is written to the output folder. The size value is not used.
			using ( var zip = new ZipFile( sFilename ) )
			{
				var size = zip.Size();
			}

			Stream inputStream = System.IO.File.OpenRead( sFilename );

			var zipInputStream = new Java.Util.Zip.ZipInputStream( inputStream );

			ZipEntry zipEntry = null;
			while ( ( zipEntry = zipInputStream.NextEntry ) != null )
			{
				// skip any entry that would land outside the output folder
				if ( !Path.GetFullPath( Path.Combine( sOutputPath, zipEntry.Name ) ).StartsWith( Path.GetFullPath( sOutputPath ) + Path.DirectorySeparatorChar ) )
					continue;

				if ( zipEntry.IsDirectory )
				{
					Directory.CreateDirectory( Path.Combine( sOutputPath, zipEntry.Name ) );

				}
				else
				{
					var sTargetFilename = zipEntry.Name;

					Utils.DebugOut( "Extracting " + sTargetFilename );
					// Only %20 and %40 are decoded. Other percent escapes stay literally in the
					// file name.
					if ( ( -1 != sTargetFilename.IndexOf( "%20" ) ) || ( -1 != sTargetFilename.IndexOf( "%40" ) ) )
					{
						sTargetFilename = zipEntry.Name.Replace( "%20", " " ).Replace( "%40", "@" );
						Utils.DebugOut( "Found %20 or %40, filename now " + sTargetFilename );
					}

					// This is a substring match anywhere in the entry path. Names such as
					// "_rels/.rels" and "[Content_Types].xml" are never written, and neither is
					// any other file whose path merely contains ".rel".
					if ( !sTargetFilename.Contains( ".rel" ) && !sTargetFilename.Contains( "[Content" ) )
					{
						var sTargetPath = Path.Combine( sOutputPath, sTargetFilename );

						var sFile = Path.GetFileName( sTargetPath );
						var sFolder = Path.GetDirectoryName( sTargetPath );
						if ( !Directory.Exists( sFolder ) )
							Directory.CreateDirectory( sFolder );

						byte[] buffer = new byte[ 8192 ];

						var destinationFile = new Java.IO.FileOutputStream( sTargetPath );
						int len = 0;
						// Read returns -1 at the end of the current entry, not the end of the
						// archive. NextEntry then moves on to the following entry.
						while ( ( len = zipInputStream.Read( buffer, 0, 8192 ) ) != -1 )
						{
							destinationFile.Write( buffer, 0, len );
						}
						destinationFile.Flush();
						destinationFile.Close();
					}
				}
			}

			zipInputStream.Close();
			inputStream.Close();
			// Never returns false. Any failure in this method surfaces as an exception to the
			// caller.
			return success;
		}

		/// <summary>
		/// Deletes a directory and the files in it
		/// </summary>
		/// <param name="sPath">Path to delete.</param>
		public void RecursiveDeleteDirectory( string sPath )
		{
			if ( Directory.Exists( sPath ) )
			{
				// get files in this directory
				var sFiles = Directory.GetFiles( sPath );
				foreach ( string s in sFiles )
					File.Delete( s );

				var sSubDirectories = Directory.GetDirectories( sPath );
				foreach ( string s in sSubDirectories )
					RecursiveDeleteDirectory( s );

				// delete the actual directory
				Directory.Delete( sPath );
			}
		}

		public List<AsyncDependency> GetAsyncDependencies( string sBaseID )
		{
			string contentMetaFile = Path.Combine( Path.Combine( m_context.ApplicationContext.FilesDir.AbsolutePath, "packages", sBaseID ), "content.xml" );
			if ( !File.Exists( contentMetaFile ) )
				return null;

			var dependencies = new List<AsyncDependency>();

			// load the file into an xml document
			var xmlDoc = new XmlDocument();
			try
			{
				// preprocess the file to remove some really nasty characters
				var myFileString = File.ReadAllText( contentMetaFile );
				if ( !string.IsNullOrEmpty( myFileString ) )
				{
					// Every non-ASCII character is removed before parsing. Accented letters in
					// text values disappear rather than being kept.
					xmlDoc.LoadXml( Regex.Replace( myFileString, @"[^\u0000-\u007F]", string.Empty ) );

					var asyncSection = xmlDoc.SelectSingleNode( "/content/asyncDependencies" );
					if ( null != asyncSection )
					{
						var asyncNodes = asyncSection.SelectNodes( "asyncDependency" );
						foreach ( XmlNode node in asyncNodes )
						{
							// A node without an "id" attribute throws here. The catch below then
							// ends parsing and returns the dependencies collected so far.
							var id = node.Attributes[ "id" ].Value;
							// A missing clientDownload attribute means false. The value is
							// compared to "true" ignoring case.
							var clientDownload = ( null == node.Attributes[ "clientDownload" ] ) ? "false" : node.Attributes[ "clientDownload" ].Value;

							if ( !string.IsNullOrEmpty( id ) && !string.IsNullOrEmpty( clientDownload ) )
							{
								var ad = new AsyncDependency();
								ad.ID = id;
								ad.ClientDownload = ( clientDownload.ToLower().Equals( "true" ) ) ? true : false;
								dependencies.Add( ad );
							}
						}

					}
				}
			}
			catch (Exception)
			{
			}

			return dependencies;
		}

		public static void DirectoryCopy( string sourceDirName, string destDirName, bool copySubDirs )
		{
			// Get the subdirectories for the specified directory.
			DirectoryInfo dir = new DirectoryInfo( sourceDirName );
			// This is called before the Exists check, so a missing source throws from here rather
			// than with the message below. Callers that merge a package without a "contents"
			// folder get that exception.
			DirectoryInfo[] dirs = dir.GetDirectories();

			if ( !dir.Exists )
			{
				throw new DirectoryNotFoundException(
					"Source directory does not exist or could not be found: "
					+ sourceDirName );
			}

			// If the destination directory doesn't exist, create it.
			if ( !Directory.Exists( destDirName ) )
			{
				Directory.CreateDirectory( destDirName );
			}

			// Get the files in the directory and copy them to the new location.
			FileInfo[] files = dir.GetFiles();
			foreach ( FileInfo file in files )
			{
				string temppath = Path.Combine( destDirName, file.Name );
				// Each file is copied with overwrite and then the source is deleted, which amounts
				// to a merging move. Files already in the destination that have no counterpart in
				// the source are left in place.
				file.CopyTo( temppath, true );
				file.Delete();
			}

			// If copying subdirectories, copy them and their contents to new location.
			if ( copySubDirs )
			{
				foreach ( DirectoryInfo subdir in dirs )
				{
					string temppath = Path.Combine( destDirName, subdir.Name );
					DirectoryCopy( subdir.FullName, temppath, copySubDirs );
					// The non-recursive delete succeeds only because the recursive call above has
					// already moved out every file and subfolder.
					Directory.Delete( subdir.FullName );
				}
			}
		}

		/// <summary>
		/// Ensures the packages are installed, and installs them if not. Will work for installing the main package and all depending packages,
		/// based on the bIgnoreDependenciesAndInstallAll to true, or just installing the main package, based on that flag set to false
		/// </summary>
		/// <returns><c>true</c> if packages were able to be installed, or were already installed, <c>false</c> otherwise.</returns>
		/// <param name="bIgnoreDependenciesAndInstallAll">If set to <c>true</c>, install all packages.</param>
		/// <param name="bIgnoreIsInstalling">If set to <c>true</c>, return false if we're already installing a package (ensures no multiple background installs a the same time</param>
		public bool EnsurePackagesAreInstalled( bool bIgnoreDependenciesAndInstallAll, bool bIgnoreIsInstalling, Action<string, int, int> updateCallback = null )
		{
			bool bSuccess = false;
			// The "IsInstalling" setting is the guard against overlapping installs. When
			// bIgnoreIsInstalling is true, the caller owns the flag, and this method neither
			// checks nor clears it.
			if ( !bIgnoreIsInstalling )
			{
				if ( Settings.GetBool( "IsInstalling", false ) )
					return false;

				Settings.SetBool( "IsInstalling", true );
			}
			// get the list of local packages.  If there are none, then we need to download at least the main package
			var localPackages = GetLocalAllPackagesInfo();
			if ( localPackages.Count == 0 )
			{
				if ( null != updateCallback )
					updateCallback( "Installing data packages", 0, 0 );

				// if we've preinstalled any packages via the config file, then let's just install those
				// otherwise we'll fetch packages from the server
				if ( ( null != m_config.PreinstalledPackages ) && ( m_config.PreinstalledPackages.Count > 0 ) )
				{
					bSuccess = true;
					for ( int i = 0; i < m_config.PreinstalledPackages.Count; i++ )
					{
						if ( null != updateCallback )
							updateCallback( "Installing " + GetPackageNameFromID( m_config.PreinstalledPackages[ i ].Id ), i, m_config.PreinstalledPackages.Count - 1 );

						var sFilename = CopyFileFromAssetsToPath( m_config.PreinstalledPackages[ i ].Path, m_context.ApplicationContext.FilesDir.AbsolutePath, m_context );
						// An entry whose asset file is missing yields null and is skipped without
						// failing the run.
						if ( null != sFilename )
						{
							if ( !InstallPackageFromFile( m_config.PreinstalledPackages[ i ].Id, sFilename ) )
							{
								bSuccess = false;
								break;
							}
						}
					}

					if ( !bIgnoreIsInstalling )
						Settings.SetBool( "IsInstalling", false );

					return bSuccess;
				}

				// there are no local packages installed, so we need to install the main package, or if the host is unreacahble, abort
				string sHost = sPackageServer.Substring( sPackageServer.IndexOf( "://" ) + 3 );
				if ( false == IsHostReachable( sHost, m_context ) )
				{
					MPackages.SaveLogData( m_context, true, "Host " + sHost + " is not reachable at this time" );

					if ( !bIgnoreIsInstalling )
						Settings.SetBool( "IsInstalling", false );

					return false;
				}
					
				// fetch all the remote packages and assume that the main package will be the one that has the -v2 ID at the end
				var remotePackages = GetRemoteAllPackagesInfo();
				if ( ( null != remotePackages ) && ( remotePackages.Count > 0 ) )
				{
					// The main package is the first remote entry whose ID ends in "-v2".
					var mainPackage = remotePackages.FirstOrDefault( o => o.ID.EndsWith( "-v2" ) );
					if ( null != mainPackage )
					{
						if ( null != updateCallback )
							updateCallback( "Installing main package", 0, 0 );

						if ( InstallPackage( mainPackage ) )
						{
							// if we have to install everything, do so... this would be the case for a new install
							if ( bIgnoreDependenciesAndInstallAll )
							{
								// get the total number of packages to install
								var totalFetchablePackages = remotePackages.Where( o => ( !o.ID.EndsWith( "-live" ) && !o.ID.EndsWith( "-v2" ) && ( o.ID.IndexOf( '-' ) != -1 ) ) ).Count();
								int counter = 1;
								foreach ( PackageInfo pi in remotePackages )
								{
									// skip the main package and -live packages, but do anything else
									if ( !pi.ID.EndsWith( "-live" ) && !pi.ID.EndsWith( "-v2" ) && ( pi.ID.IndexOf( '-' ) != -1 ) )
									{
										if ( null != updateCallback )
											updateCallback( "Installing " + GetPackageNameFromID( pi.ID ), counter, totalFetchablePackages );

										if ( InstallPackage( pi ) )
											counter++;
									}
								}
								// The counter starts at 1 and goes up once per successful install,
								// so success means every fetchable package installed. With 5
								// fetchable and all installed, counter is 6 > 5. With none
								// fetchable, 1 > 0 is also true.
								bSuccess = ( counter > totalFetchablePackages );
							}
							else
							{
								// now find out what packages we should install so we can start pulling them...
								// we'll need to parse the content.xml file inside the package for the asyncDependencies  node
								var asyncDependencies = GetAsyncDependencies( mainPackage.ID );
								// If content.xml is missing, the list is null and bSuccess stays
								// false, even though the main package installed.
								var dependencyList = ( null != asyncDependencies ) ? asyncDependencies.Where( o => o.ClientDownload ).ToList() : null;
								if ( null != dependencyList )
								{
									if ( dependencyList.Count > 0 )
									{
										// install the packages, in the right order, until we have them all installed..
										var totalPackages = dependencyList.Count;
										var installedPackages = 0;
										foreach ( AsyncDependency dependency in dependencyList )
										{
											if ( null != updateCallback )
												updateCallback( "Installing " + GetPackageNameFromID( dependency.ID ), installedPackages, totalPackages );

											var pi = remotePackages.FirstOrDefault( q => q.ID.Equals( dependency.ID ) );
											if ( null != pi )
											{
												if ( InstallPackage( pi ) )
													installedPackages++;
											}
										}

										if ( installedPackages == totalPackages )
											bSuccess = true;
									}
									else
										bSuccess = true;
								}
							}
						}
					}
				}
				else
				{
					if ( null != updateCallback )
						updateCallback( "Unable to locate data packages!", -1, -1 );

					if ( !bIgnoreIsInstalling )
						Settings.SetBool( "IsInstalling", false );

					return false;
				}
			}
			else
			{
				// if there is no main package, something is seriously wrong, and we should delete the packages directory and
				// and start over
				var mainPackage = localPackages.FirstOrDefault( o => o.ID.EndsWith( "-v2" ) );
				if ( null == mainPackage )
				{
					// delete eveything, and call this method with the param to ignore dependencies and just install all packaes
					// delete the packages directory, and create a new one so we have a clean slate
					var sPackagesPath = Path.Combine( m_context.ApplicationContext.FilesDir.AbsolutePath, "packages" );

					Directory.Delete( sPackagesPath, true );
					Directory.CreateDirectory( sPackagesPath );

					// Passing true skips the guard, since this call already holds the flag. With
					// the packages folder now empty, the recursive call takes the fresh-install
					// branch.
					bSuccess = EnsurePackagesAreInstalled( bIgnoreDependenciesAndInstallAll, true, updateCallback );

					if ( !bIgnoreIsInstalling )
						Settings.SetBool( "IsInstalling", false );

					return bSuccess;
				}

				// we have packages installed, so we listed to see if ALL packages are installed, or just the dependent ones - load the dependencies
				var dependencyList = ( GetAsyncDependencies( mainPackage.ID ) ?? new List<AsyncDependency>() ).Where( o => o.ClientDownload ).ToList();
				// This expects exactly one local folder per client-download dependency plus the
				// main package. With 3 dependencies, anything other than 4 local packages, more or
				// fewer, triggers the sync below.
				if ( dependencyList.Count + 1 != localPackages.Count )
				{
					// find out if we have all packages installed
					// depending on WHICH packages we're missing, we could pull from the server or use the ones in the assets folder
					string sHost = sPackageServer.Substring( sPackageServer.IndexOf( "://" ) + 3 );
					if ( false == IsHostReachable( sHost, m_context ) )
					{
						MPackages.SaveLogData( m_context, true, "Host " + sHost + " is not reachable at this time" );

						if ( !bIgnoreIsInstalling )
							Settings.SetBool( "IsInstalling", false );

						return false;
					}
						
					var remotePackages = GetRemoteAllPackagesInfo();
					if ( null != remotePackages )
					{
						bSuccess = true;
						foreach ( AsyncDependency dependency in dependencyList )
						{
							var localPackage = localPackages.FirstOrDefault( q => q.ID.Equals( dependency.ID ) );
							if ( null == localPackage )
							{
								if ( null != updateCallback )
									updateCallback( "Installing " + GetPackageNameFromID( dependency.ID ), 0, 0 );

								// install!
								var remotePackage = remotePackages.FirstOrDefault( r => r.ID.Equals( dependency.ID ) );
								if ( null != remotePackage )
								{
									if ( !InstallPackage( remotePackage ) )
									{
										bSuccess = false;
										break;
									}
								}
							}
						}
					}
				}
				else
					bSuccess = true;
			}

			if ( !bIgnoreIsInstalling )
				Settings.SetBool( "IsInstalling", false );
			
			return bSuccess;
		}

		public string GetPackageNameFromID( string sID )
		{
			// The first matching suffix wins. Unrecognised IDs fall back to "New Data", and a null
			// ID throws.
			if ( sID.EndsWith( "-base-img" ) )
				return "Base Images";

			if ( sID.EndsWith( "-gallery" ) )
				return "Gallery";

			if ( sID.EndsWith( "-html" ) )
				return "HTML Files";

			if ( sID.EndsWith( "-menu" ) )
				return "Menus";

			if ( sID.EndsWith( "-products" ) )
				return "Products";

			if ( sID.EndsWith( "-punchcards" ) )
				return "Punchcards";

			if ( sID.EndsWith( "-services" ) )
				return "Services";

			if ( sID.EndsWith( "-specials" ) )
				return "Specials";

			return "New Data";
		}
		/// <summary>
		/// Checks to see if there are packages that need to be updated
		/// </summary>
		/// <returns>List of packages that need updating</returns>
		public List<PackageInfo> CheckForPackageUpdates()
		{
			// While an install is running, this returns an empty list, which looks the same as "no
			// updates".
			if ( Settings.GetBool( "IsInstalling", false ) )
				return new List<PackageInfo>();

			Settings.SetBool( "IsInstalling", true );

			var updateablePackages = new List<PackageInfo>();

			Utils.DebugOut( "CheckForPackageUpdates() called" );
			var localPackages = GetLocalAllPackagesInfo();
			if ( null != localPackages )
			{
				Utils.DebugOut( "There are " + localPackages.Count + " packages available" );

				var remotePackages = GetRemoteAllPackagesInfo();
				if ( null != remotePackages )
				{
					Utils.DebugOut( "There are " + remotePackages.Count + " packages installed" );

					foreach ( PackageInfo localPackage in localPackages )
					{
						var remotePackage = remotePackages.FirstOrDefault( o => o.ID.Equals( localPackage.ID ) );
						// Any difference in version text counts as an update, including an older
						// version on the server.
						if ( ( null != remotePackage ) && ( !remotePackage.Version.Equals( localPackage.Version ) ) )
						{
							Utils.DebugOut( "Adding " + remotePackage.ID + " to install list" );
							updateablePackages.Add( remotePackage );
						}
					}
				}
			}

			Settings.SetBool( "IsInstalling", false );

			return updateablePackages;
		}

		/// <summary>
		/// Updates a the set of packages passed in
		/// </summary>
		/// <param name="updateablePackages">A list of packages to update.</param>
		public bool UpdatePackagesByPackageList( List<PackageInfo> updateablePackages, Action updateProc )
		{
			Utils.DebugOut( "MData.MPackages:UpdatePackagesByPackageList() called" );
			if ( ( null != updateablePackages ) && ( updateablePackages.Count > 0 ) )
			{
				Utils.DebugOut( "MData.MPackages:UpdatePackagesByPackageList() - There are " + updateablePackages.Count + " packages to update" );

				// install the main package if it's in the list of updates
				var mainPackage = updateablePackages.FirstOrDefault( o => o.ID.EndsWith( "-v2" ) );
				// The main package goes first, so later packages merge their contents into the
				// refreshed main "contents" folder.
				if ( null != mainPackage )
				{
					Utils.DebugOut( "MData.MPackages:UpdatePackagesByPackageList() - Installing main package first" );
					InstallPackage( mainPackage );
				}

				// install the rest of the packages
				foreach ( PackageInfo pi in updateablePackages )
				{
					if ( !pi.ID.EndsWith( "-v2" ) )
					{
						Android.Util.Log.Debug( "Vanity", "MData.MPackages:UpdatePackagesByPackageList() - Installing " + pi.ID );
						InstallPackage( pi );
					}
				}

				Utils.DebugOut( "MData.MPackages:UpdatePackagesByPackageList() - calling updateProc" );

				if ( null != updateProc )
					updateProc();
			}

			// Always true, whatever the individual installs returned.
			return true;
		}

		/// <summary>
		/// Moves preinstalled package from assets folder to the provides destination path
		/// </summary>
		/// <returns>The name of the file that was installed, null if no file found</returns>
		/// <param name="sFile">The file to move</param>
		/// <param name="sPath">Path to move to.</param>
		/// <param name="context">Context.</param>
		public string CopyFileFromAssetsToPath(string sFile, string sPath, Context context)
		{
			// if it doesn't exist in the assets directory, then return right away
			if ( !context.Assets.List( "" ).Contains( sFile ) )
				return null;

			// make sure the target directory exists
			if ( !Directory.Exists( sPath ) )
				Directory.CreateDirectory( sPath );

			// assign the local filastem to the target directory and the filename
			var sLocalFilestem = Path.Combine( sPath, sFile );

			// copy/write the file from assets out to the target directory
			using ( Stream fileStream = context.Assets.Open( sFile ) )
			{
				// File.Create overwrites any existing file at this path.
				using ( var targetStream = System.IO.File.Create( sLocalFilestem ) )
				{
					fileStream.CopyTo( targetStream );
					targetStream.Close();
				}
				fileStream.Close();
			}

			// return the path to the local stile
			return sLocalFilestem;
		}

		/// <summary>
		/// Calculates the correct path to install packages to given context
		/// </summary>
		/// <value>The path to install packages to.</value>
		/// <param name="context">Context.</param>
		public static string PackageInstallPath( object context )
		{
			return Path.Combine( ( (Context)context).ApplicationContext.FilesDir.AbsolutePath, "packages" );
		}

		public static void SaveLogData( Context context, bool bException, string sData )
		{
			var sCurrentTime = DateTime.Now;
			sCurrentTime = sCurrentTime.ToUniversalTime();
			sCurrentTime = sCurrentTime.Add( TimeZone.CurrentTimeZone.GetUtcOffset( DateTime.Now ) );
			var sFileData = sCurrentTime.ToString() + " UTC\r\n\r\n";

			sFileData += "Device: " + Android.OS.Build.Manufacturer + "  " + Android.OS.Build.Model + "\r\n";
			sFileData += "Software Version: " + Android.OS.Build.VERSION.Sdk + "\r\n";

			// network info
			List<string> networkData = new List<string>();
			foreach (var networkInterface in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
			{
				if (networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Unknown &&
				    networkInterface.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback &&
				    networkInterface.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Unknown)
				{
					var sNetinfo = "  " + networkInterface.NetworkInterfaceType + ": " + networkInterface.OperationalStatus + "\r\n";
					foreach (var addrInfo in networkInterface.GetIPProperties().UnicastAddresses)
					{
						sNetinfo += "    " + addrInfo.Address.ToString() + "\r\n";
						networkData.Add(sNetinfo);
					}
				}
			}

			sFileData += "\r\nNetwork Info:\r\n";
			if (networkData.Count > 0)
			{
				sFileData += string.Join(" ", networkData);
			}

			// more network info
			var cm = context.GetSystemService(Context.ConnectivityService) as ConnectivityManager;
			if (cm.ActiveNetworkInfo != null)
			{
				var state = cm.ActiveNetworkInfo.GetState();
				sFileData += "Active network: " + cm.ActiveNetworkInfo.Type + ", state: " + state.Name() + "\r\n";
			}
			else
				sFileData += "There is no active network info\r\n";

			// memory info
			var freeMemory = Java.Lang.Runtime.GetRuntime().FreeMemory();
			sFileData += "Available memory: " + freeMemory + "\r\n";

			// device ID
			var deviceID = Android.Provider.Settings.Secure.GetString(context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
			sFileData += "Device ID: " + deviceID + "\r\n";

			// notification info
			if (!NotificationManagerCompat.From(context).AreNotificationsEnabled())
				sFileData += "Notifications are NOT enabled\r\n";
			else
			{
				sFileData += "Notifications are enabled\r\n";
				// The device token is written only to the debug log, never to exceptions.txt.
				if ((!bException) && !string.IsNullOrEmpty(Cymetra.Settings.GetString("DeviceToken", "")))
					sFileData += "Token: " + Cymetra.Settings.GetString("DeviceToken", "") + "\r\n";
			}
			var carrierName = ((TelephonyManager)context.GetSystemService(Context.TelephonyService)).SimOperatorName;
			sFileData += "Carrier: " + ((!string.IsNullOrEmpty(carrierName)) ? carrierName : "") + "\r\n";

			// ping location info
			if (!bException)
			{
				var iGoogleCounter = Cymetra.Settings.GetInt("GoogleCounter", 0);
				iGoogleCounter++;
				// The persisted counter triggers the speed test on every fourth non-exception log
				// call, or whenever sData is "Speed test". Calls 1–3 store 1–3, and call 4 runs
				// the test and stores 0.
				if (iGoogleCounter == 4 || sData.Equals("Speed test") )
				{
					iGoogleCounter = 0;
					var wc = new WebClient();
					try
					{
						var startTime = DateTime.Now;
						var sResults = wc.DownloadString("https://www.google.com");
						var endTime = DateTime.Now;
						sFileData += "It took " + (int)(endTime - startTime).TotalMilliseconds + " mS to download " + sResults.Length + " bytes of data from google.com\r\n";

						startTime = DateTime.Now;
						sResults = wc.DownloadString("http://packages.example/api/v2/Packages()?$filter=substringof(%27samplepkg20002%27,Id)%20and%20IsLatestVersion");
						endTime = DateTime.Now;
						sFileData += "It took " + (int)(endTime - startTime).TotalMilliseconds + " mS to download " + sResults.Length + " bytes of data from packages.example\r\n";

						startTime = DateTime.Now;
						sResults = wc.DownloadString("http://cdn-packages.example/api/v2/Packages()?$filter=substringof(%27samplepkg20002%27,Id)%20and%20IsLatestVersion");
						endTime = DateTime.Now;
						sFileData += "\r\nIt took " + (int)(endTime - startTime).TotalMilliseconds + " mS to download " + sResults.Length + " bytes of data from cdn-packages.example\r\n";
					}
					catch (Exception exc)
					{
						sFileData += "Exception trying to reach google.com: " + exc.Message + "\r\n";
					}
				}

				Cymetra.Settings.SetInt("GoogleCounter", iGoogleCounter);
			}

			// get current local version numbers so we can see during the beta when users update or download data if they successfully updated
			var dataFileVersions = MPackages.GetDataFileVersions(context);
			if( ( null != dataFileVersions ) && ( dataFileVersions.Count > 0 ) )
			{
				foreach( var pair in dataFileVersions )
				{
					sFileData += pair.Key + ": " + pair.Value + "\r\n";
				}
			}
			else
				sFileData += "No data versions were found\r\n";

			// package data
			sFileData += "Debug data: \r\n" + sData;
			sFileData += "\r\n========================================\r\n";

			// write to the file
			var sDebugFile = Path.Combine( System.Environment.GetFolderPath( System.Environment.SpecialFolder.Personal ), bException ? "exceptions.txt" : "debuglog.txt" );
			if ( File.Exists( sDebugFile ) )
			{
				var sExistingFileData = File.ReadAllText( sDebugFile );
                // Once the log passes 500 * 1024 = 512,000 characters, the text up to just past
                // the first separator is cut off before appending. This keeps the file from
                // growing without limit.
                if ( ( null != sExistingFileData ) && ( sExistingFileData.Length > ( 500 * 1024 ) ) )
				{
					var iPos = sExistingFileData.IndexOf( "==========", StringComparison.Ordinal );
					sExistingFileData = sExistingFileData.Substring( iPos + 50 );
					File.WriteAllText( sDebugFile, sExistingFileData );
				}
			}

			File.AppendAllText( sDebugFile, sFileData );
		}

		public static List<KeyValuePair<string, string>> GetDataFileVersions(Context context)
		{
			var versions = new List<KeyValuePair<string, string>>();

			var sPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "packages");
			// Null here means there is no packages folder. An empty list means the folder exists
			// but no versions could be read.
			if (!Directory.Exists(sPath))
				return null;

			// get location info
			var sLocations = Directory.GetFiles(sPath, "locations.*.xml");
			if ((null != sLocations) && (sLocations.Length > 0))
			{
				// Only names that split into exactly three parts are used. "locations.42.xml"
				// gives "42", and names with extra dots are ignored.
				var split = Path.GetFileName(sLocations[0]).Split('.');
				if (split.Length == 3)
					versions.Add(new KeyValuePair<string, string>("location", split[1]));
			}

			var sPackageDirs = Directory.GetDirectories(sPath);
			if ((null != sPackageDirs) && ( sPackageDirs.Length > 0))
			{
				foreach (string sPackageDir in sPackageDirs)
				{
					// The package name is the last '/'-separated segment of the folder path.
					var sPackageName = sPackageDir.Substring(sPackageDir.LastIndexOf('/') + 1);
					if (!string.IsNullOrEmpty(sPackageName))
					{
						// get version number
						var sVersionFiles = Directory.GetFiles(sPackageDir, "*.mpkg.1.xml");

						if ((null != sVersionFiles) && (sVersionFiles.Length > 0))
						{
							var fileInfo = File.GetLastWriteTime(sVersionFiles[0]);

							var sVersionFileData = File.ReadAllText(sVersionFiles[0]);
							if (!string.IsNullOrEmpty(sVersionFileData))
							{
								var iPos = sVersionFileData.IndexOf("<version>", StringComparison.Ordinal);
								if (iPos != -1)
								{
									iPos += 9; // length of <version>
									var iEndPos = sVersionFileData.IndexOf("</version>", iPos, StringComparison.Ordinal);
									if (iEndPos > iPos)
									{
										var sVersion = sVersionFileData.Substring(iPos, iEndPos - iPos);
										// Adds the file's last write time as month/day/year
										// hour:minute. The minute is zero-padded; the hour and
										// date parts are not.
										sVersion += " (" + fileInfo.Month + "/" + fileInfo.Day + "/" + fileInfo.Year + " " + fileInfo.Hour + ":" + fileInfo.Minute.ToString("00") + ")";
										versions.Add(new KeyValuePair<string, string>(sPackageName, sVersion));
									}
								}
							}
						}
					}
				}
			}

			return versions;
		}

		private partial class PackageConverter : JsonConverter
		{
			/// <summary>
			/// Only JPackages is claimed. With CanWrite false, the serializer uses this converter
			/// only for reading.
			/// </summary>
			public override bool CanConvert(Type objectType)
			{
				return (objectType == typeof(JPackages));
			}

			public override bool CanWrite
			{
				get { return false; }
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				// Not reached through the serializer, since CanWrite is false.
				throw new NotSupportedException();
			}
		}
	}
}
