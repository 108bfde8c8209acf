namespace MData
{
	/// <summary>
	/// A package that the main package's content.xml names under asyncDependencies
	/// </summary>
	public class AsyncDependency
	{
		public string ID { get; set; }
		public bool ClientDownload { get; set; }
	}
}
