/*
 * Uploads a local file, such as a log database, to the loyalty logging endpoint. LogActivity reads
 * its address from Factory.TLSLogRootURL at call time, not from ApiUrl, and blocks until the POST
 * finishes.
 */
using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Text;
using Cyvetix.Folio;
using Cymetra.Network;

namespace Norralor.Services
{
	public class LoggingService : ServiceClient
	{
		#region Constructors

		public LoggingService()
			: base( "", "" )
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

		#region Public Methods

		public bool LogActivity(string databasePath)
		{
			var url = Factory.TLSLogRootURL;
			bool success = false;
			
			try {
				var upload = new WebClient();
				upload.Headers.Add( "Content-Type", "application/zip" );
				
				var response = upload.UploadFile( url, "POST", databasePath );
				
				// Success only means the response text contains "200" somewhere. Any exception is
				// posted as an exception event, and the method then returns false.
				success = (Encoding.UTF8.GetString( response ).Contains("200"));
			} catch( Exception exc ) {
				Cyvetix.Folio.Logging.NewExceptionEvent( exc ).Post( false );
			}
			
			return success;
		}
		
		#endregion
	}
}
