using System;
using System.IO;

namespace Cymetra.FileSystem
{
	public enum SpecialFolder
	{
		Package,
		PublicApplicationData
	}

	public static class Path
	{
		/// <summary>
		/// The folder, created if missing: Package = the installed packages, PublicApplicationData = the shared app data.
		/// </summary>
		public static string GetSpecialFolder(SpecialFolder folder)
		{
			var path = folder == SpecialFolder.Package
				? Cymetra.And.Packaging.Packager.DefaultPackageFolder
				: System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "shared");
			Directory.CreateDirectory(path);
			return path;
		}
	}
}
