/*
 * Works out the next package version from the package server and manages a temporary build folder
 * for each package. The folder is named after the metadata id. It is cleared and recreated when an
 * instance is constructed and deleted again on dispose. Failures in either step are tracked and
 * rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Cymetra;
using Cymetra.And.Packaging;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Mspec;
using MData;

namespace Cyvetix.Folio.Sessions
{
    public class PackageBuilder : Disposable
    {
        /// <summary>
        /// Runs on the thread pool. No published version yields "1.0"; otherwise the result is the
        /// next major version, so a latest 2.3 gives "3.0".
        /// </summary>
        public static Task<SemanticVersion> GetNextVersion(string packageServer, string packageId)
        {
            return Task.Run<SemanticVersion>(() =>
            {
                using (var packager = new Packager(packageServer))
                {
                    SemanticVersion version = packager.GetLatestVersion(packageId);
                    if (version == null)
                        return new SemanticVersion("1.0");
                    else
                        return new SemanticVersion(string.Format("{0}.0", version.Version.Major + 1));
                }
            });
        }

        // Instance

        public string _buildFolderPath;
		private Metadata _meta;
		private MetaBuilder _builder;

        /// <summary>
        /// meta.Id must be set before construction, because it names the build folder.
        /// </summary>
        public PackageBuilder(Metadata meta,  bool includeFiles)
        {
            _meta = meta;
            InitBuildFolder();
        }

        protected override void Dispose(bool disposing)
        {
            // The folder is removed only on an explicit Dispose, not from a finalizer.
            if (disposing)
                CleanupBuildFolder();

            base.Dispose(disposing);
        }

        private void InitBuildFolder()
        {
            try
            {
                _buildFolderPath = Path.Combine(Path.GetTempPath(), _meta.Id);
                // Any folder left from an earlier build with the same id is removed first, so each
                // instance starts with an empty folder.
                if (Directory.Exists(_buildFolderPath))
                    Directory.Delete(_buildFolderPath, true);
                Directory.CreateDirectory(_buildFolderPath);

                _builder = new MetaBuilder(_meta, _buildFolderPath);
            }
            catch (Exception ex)
            {
                TrackingManager.TrackException(ex, "Failed in PackageBuilder.InitBuildFolder: " + _meta.Id + " " + _meta.Version);
                throw;
            }
        }

        private void CleanupBuildFolder()
        {
            try
            {
                if (Directory.Exists(_buildFolderPath))
                    Directory.Delete(_buildFolderPath, true);
            }
            catch (Exception ex)
            {
                TrackingManager.TrackException(ex, "Failed in PackageBuilder.CleanupBuildFolder: " + _meta.Id + " " + _meta.Version);
                throw;
            }
        }
    }
}
