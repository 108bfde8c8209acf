using System;
using Android.Runtime;
using Newtonsoft.Json;

namespace Norralor.Services
{
	/// <summary>
	/// A notification sent to the app's users; Url is a "folio://modules/..." link or a web address.
	/// </summary>
	[Preserve( AllMembers = true )]
	public class NotificationMessage
	{
		/// <summary>
		/// Json.NET creates the object through this constructor and then fills each public setter.
		/// Preserve keeps these members from being linked away.
		/// </summary>
		[JsonConstructor]
		public NotificationMessage()
		{
		}

		public string Id { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public string Url { get; set; }
		public DateTime DateSent { get; set; }
		public DateTime? DateAcknowledged { get; set; }
	}
}
