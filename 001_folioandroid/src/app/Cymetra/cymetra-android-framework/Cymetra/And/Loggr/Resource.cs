/*
 * Declares integer resource slots, ApplicationName and Hello, under Resource.String.
 */
namespace Cymetra.And.Loggr
{
	public partial class Resource
	{
		public partial class String
		{
			public static int ApplicationName;
			public static int Hello;
		}
	}
}
