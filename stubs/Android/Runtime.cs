// Stand-in for Mono.Android's Android.Runtime: the designer hook that Resource.Designer.cs calls.
namespace Android.Runtime
{
	public static class ResourceIdManager
	{
		public static void UpdateIdValues()
		{
		}
	}
}
