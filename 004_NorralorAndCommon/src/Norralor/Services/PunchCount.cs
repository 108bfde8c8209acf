using Android.Runtime;
using Newtonsoft.Json;

namespace Norralor.Services
{
	/// <summary>
	/// Punch count data for a single punch card.
	/// </summary>
	[Preserve( AllMembers = true )]
	public class PunchCount
	{
		/// <summary>
		/// Json.NET creates instances here, then fills each property through its public setter.
		/// </summary>
		[JsonConstructor]
		public PunchCount()
		{
		}

		public string PunchId
		{
			get;
			set;
		}

		public int NumPunches
		{
			get;
			set;
		}

		public int PunchableStatus
		{
			get;
			set;
		}
	}
}
