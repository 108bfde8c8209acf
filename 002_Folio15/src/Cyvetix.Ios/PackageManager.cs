/*
 * Tracks the installed packages and drives update and install work through MData.MPackages,
 * building a fresh installer for each call from PackageServerUrl. Background checks run on a timer
 * that is re-created after each tick, and a tick skips its check when no permitted network is up.
 * The results of server checks go into _pendingUpdates, which HasUpdate reads, and every action is
 * written to an in-memory message log guarded by a lock. Subclasses hook in through OnPostInstall,
 * OnPackagesChanged and OnPackageActionFailed, which the install paths call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Cymetra;
using Cymetra.And.Packaging;
using MData;

namespace Cyvetix.Ios
{
    /// <summary>
    /// The installed packages (as MData.MPackages installs them into the package folder), the update checks
    /// against the package server and the log of what the package manager did.
    /// </summary>
    public class PackageManager
    {
        public enum PackageType
        {
            Resources
        }

        /// <summary>
        /// Locked on itself by both the writer and the reader.
        /// </summary>
        private List<string> _messageLog = new List<string>();
        /// <summary>
        /// Ids of packages the last server check reported as updatable; CheckForUpdate replaces it,
        /// and both Reset and the update-install callback empty it.
        /// </summary>
        private List<string> _pendingUpdates = new List<string>();
        private Timer _updateTimer;

        public PackageManager()
        {
        }

        /// <summary>
        /// Together with CurrentStage, this only feeds the "stage X of Y" text of
        /// WriteStatusChange.
        /// </summary>
        public int InstallStages { get; set; }

        public int CurrentStage { get; set; }

        public string PackageServerUrl { get; set; }

        public bool WifiOnly { get; set; }

        public bool AllowPrereleasePackages { get; set; }

        private static Android.Content.Context AppContext
        {
            get { return Android.App.Application.Context; }
        }

        public IEnumerable<PackageRef> Installed
        {
            get
            {
                // Packages without an ID are dropped, and ToList returns a snapshot instead of a
                // lazy query that would call MPackages again on every enumeration.
                return MPackages.GetInstalledPackages(AppContext)
                    .Where(p => p.ID != null)
                    .Select(p => new PackageRef() { Id = p.ID, Version = new SemanticVersion(p.Version) })
                    .ToList();
            }
        }

        public IEnumerable<string> CurrentMessageLog
        {
            // Returns a copy taken under the lock, so callers can enumerate it while other threads
            // keep appending.
            get { lock (_messageLog) return _messageLog.ToList(); }
        }

        public void WriteLogMessage(string format, params object[] args)
        {
            var message = string.Format(format, args);
            Tracing.Trace(message);
            lock (_messageLog) _messageLog.Add(message);
        }

        public void WriteStatusChange(string stage, int percentComplete)
        {
            // For example, stage "Downloading" with CurrentStage 2, InstallStages 3 and 40 percent
            // logs "Downloading (stage 2 of 3): 40%".
            WriteLogMessage("{0} (stage {1} of {2}): {3}%", stage, CurrentStage, InstallStages, percentComplete);
        }

        /// <summary>
        /// Removes every installed package
        /// </summary>
        public void Reset()
        {
            // Deletes the whole install folder recursively, then clears the pending ids because
            // they refer to packages that are no longer present.
            var path = MPackages.PackageInstallPath(AppContext);
            if (System.IO.Directory.Exists(path))
                System.IO.Directory.Delete(path, true);

            _pendingUpdates.Clear();
            WriteLogMessage("All packages removed");
        }

        /// <summary>
        /// Checks for and installs updates every "UpdateDelay" minutes (setting, default 5), while a permitted network is up
        /// </summary>
        public void StartBackgroundUpdateChecks()
        {
            // Any earlier timer is disposed before a new one replaces it, so the field holds one
            // timer at a time.
            if (_updateTimer != null)
                _updateTimer.Dispose();

            // UpdateDelay is in minutes and is multiplied by 60; the default of 5 gives 300.
            _updateTimer = new Timer(Settings.GetInt("UpdateDelay", 5) * 60, HandleUpdateTimer);
        }

        private void HandleUpdateTimer()
        {
            // The check runs only when a network is up, and when WifiOnly is set only on Wi-Fi;
            // otherwise the tick is skipped, but the timer is still re-armed below.
            if (MPackages.HasNetworkConnection(AppContext) && (!WifiOnly || MPackages.HasWifiConnection(AppContext)))
                CheckForUpdates();

            // Re-arming with a new timer after every tick keeps the checks repeating.
            StartBackgroundUpdateChecks();
        }

        /// <summary>
        /// Installs every package that has a new version on the server
        /// </summary>
        /// <returns>The number of packages updated</returns>
        public int CheckForUpdates()
        {
            // The list starts empty, so a failure before the server answers returns 0.
            var updates = new List<PackageInfo>();
            try
            {
                var mp = NewInstaller();
                updates = mp.CheckForPackageUpdates();
                if (updates.Count > 0)
                {
                    WriteLogMessage("Installing {0} package update(s)", updates.Count);
                    // The callback does the post-install work: it records the update time, clears
                    // the pending ids, calls OnPostInstall for each package with its parsed
                    // version, and raises the packages-changed hook.
                    mp.UpdatePackagesByPackageList(updates, () =>
                    {
                        Settings.SetString("LastUpdateDate", DateTime.Now.ToString());
                        _pendingUpdates.Clear();

                        foreach (var p in updates)
                            OnPostInstall(p.ID, new SemanticVersion(p.Version));

                        PackagesHaveChanged();
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and handed to OnPackageActionFailed instead of propagating
                // to the caller.
                WriteLogMessage("Update failed: {0}", ex.Message);
                OnPackageActionFailed("Update", ex);
            }
            return updates.Count;
        }

        /// <summary>
        /// Asks the server whether the package has a new version
        /// </summary>
        public bool CheckForUpdate(string key)
        {
            // Each call asks the server about all packages and replaces the pending list, so
            // afterwards HasUpdate reflects every package, not only this key.
            _pendingUpdates = NewInstaller().CheckForPackageUpdates().Select(p => p.ID).ToList();
            return HasUpdate(key);
        }

        /// <summary>
        /// Whether the last check on the server found a new version of the package
        /// </summary>
        public bool HasUpdate(string key)
        {
            // Answers from the cached list only; the list stays empty until CheckForUpdate has
            // run.
            return _pendingUpdates.Contains(key);
        }

        public bool IsPackageServerAvailable()
        {
            try
            {
                // A HEAD request asks for the response headers only, so no resource body is
                // downloaded.
                var request = WebRequest.Create(PackageServerUrl);
                request.Method = "HEAD";
                using (request.GetResponse())
                    return true;
            }
            catch (WebException ex)
            {
                // the server answered, if only with an error
                return ex.Response != null;
            }
            catch (Exception)
            {
                // Any other failure, such as a malformed URL or no network, counts as unavailable.
                return false;
            }
        }

        /// <summary>
        /// Whether the package comes in parts: the packages its content.xml names as async dependencies
        /// </summary>
        public bool IsMultiPartPackage(string key)
        {
            // A null answer and an empty list both mean the package has a single part.
            var parts = NewInstaller().GetAsyncDependencies(key);
            return parts != null && parts.Count > 0;
        }

        public bool IsPackageTypeInstalled(string key, PackageType type)
        {
            var installed = MPackages.GetInstalledPackages(AppContext);
            // Null dependencies are treated as an empty list, and All on an empty list is true, so
            // a package without parts reports as installed.
            return (NewInstaller().GetAsyncDependencies(key) ?? new List<AsyncDependency>()).All(d => installed.Any(p => p.ID == d.ID));
        }

        /// <summary>
        /// Downloads and installs the parts of the package that are not installed yet
        /// </summary>
        public void InstallMultiPartPackage(string key, PackageType type)
        {
            var mp = NewInstaller();
            var installed = MPackages.GetInstalledPackages(AppContext);
            // The server's full package list supplies the download info for each part; null means
            // the server could not be reached.
            var remote = mp.GetRemoteAllPackagesInfo();
            if (remote == null)
            {
                WriteLogMessage("Package server unreachable, cannot install the parts of {0}", key);
                return;
            }

            // Only parts whose ID is not already installed are attempted.
            foreach (var part in (mp.GetAsyncDependencies(key) ?? new List<AsyncDependency>()).Where(d => !installed.Any(p => p.ID == d.ID)))
            {
                var pi = remote.FirstOrDefault(p => p.ID == part.ID);
                // Parts missing from the server list, or ones that fail to install, are skipped
                // without logging; OnPostInstall runs only for the ones that succeed.
                if (pi != null && mp.InstallPackage(pi))
                {
                    WriteLogMessage("Installed {0} {1}", pi.ID, pi.Version);
                    OnPostInstall(pi.ID, new SemanticVersion(pi.Version));
                }
            }
            // Raised even when no part was installed.
            PackagesHaveChanged();
        }

        public void PackagesHaveChanged()
        {
            OnPackagesChanged();
        }

        protected virtual void OnPackagesChanged()
        {
        }

        protected virtual void OnPostInstall(string key, SemanticVersion version)
        {
        }

        protected virtual void OnPackageActionFailed(string action, Exception ex)
        {
        }

        private MPackages NewInstaller()
        {
            // A new installer per call picks up the current PackageServerUrl.
            var mp = new MPackages(AppContext);
            mp.PackageServer = PackageServerUrl;
            return mp;
        }
    }
}
