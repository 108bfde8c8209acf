using Android.Runtime;
using Newtonsoft.Json;

namespace Norralor.Services
{
	/// <summary>
	/// Answer of the punch service to a punch: 0 or 1 when the punch was set, 5 for a wrong PIN, 99 when the service could not be reached.
	/// </summary>
	[Preserve( AllMembers = true )]
	public class SetPunchResponse
	{
		[JsonConstructor]
		public SetPunchResponse()
		{
		}

		/// <summary>
		/// PunchcardService.SetPunch sets this to 99 itself when the request fails; otherwise the
		/// value comes from the response JSON.
		/// </summary>
		public int SetPunchResponseId
		{
			get;
			set;
		}
	}
}
