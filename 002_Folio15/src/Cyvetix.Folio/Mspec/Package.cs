/*
 * Wraps a PackageRef as a disposable package file. FromPackageRef copies its fields, because the
 * private constructor blocks direct creation. Publish pushes the file at Path to a server, and
 * Dispose deletes that file unless the package is installed.
 */
using System;
using System.IO;
using Cymetra.And.Packaging;
namespace Cyvetix.Folio.Mspec
{
	public class Package : PackageRef, IDisposable
	{
		public static Package FromPackageRef(PackageRef packageRef)
		{
			return new Package
			{
				Id = packageRef.Id,
				Version = packageRef.Version,
				Authors = packageRef.Authors,
				Description = packageRef.Description,
				ReleaseNotes = packageRef.ReleaseNotes,
				Tags = packageRef.Tags,
				DatePublished = packageRef.DatePublished,
				TotalBytes = packageRef.TotalBytes,
				IsInstalled = packageRef.IsInstalled,
				Path = packageRef.Path,
			};
		}


		public void Publish(string packageServer, string apiKey)
		{
			using (var packager = new Packager(packageServer))
			{
				packager.PushPackage(Path, apiKey);
			}
		}

		Package()
		{
			
		}

		public void Dispose()
		{
			if (!IsInstalled && File.Exists(Path))
			{
				File.Delete(Path);
			}
		}
	}
}
