namespace MData
{
	/// <summary>
	/// A package as the package server lists it, or as it is installed locally
	/// </summary>
	public class PackageInfo
	{
		public string ID { get; set; }
		public string Version { get; set; }
		public string URL { get; set; }
	}
}
