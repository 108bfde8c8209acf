/*
 * Extends the platform package manager with a processing pass that runs after installs and reports
 * combined progress. `Init` applies stored settings over the config, hands the result to the base
 * manager and starts background update checks. `ProcessAll` opens a `PackageContext` per installed
 * package and gathers unprocessed modules and issue processors. It runs each of them, passing a
 * `ProcessingStatus` whose calls come back into `WriteStatusChange`, which combines `_stages` and
 * `_currentStage` into one percentage. Changes to the installed packages drop the cached contexts
 * and raise the app-level event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Common;
using Cyvetix.Folio.Controllers;
using Cyvetix.Folio.Models;
using Cyvetix.Ios;

namespace Cyvetix.Folio
{
    /// <summary>
    /// Handed to each process item so the item can report progress and log messages without holding
    /// the `PackageManager` itself.
    /// </summary>
    public class ProcessingStatus
    {
        PackageManager _packageManager;
        internal ProcessingStatus(PackageManager packageManager)
        {
            _packageManager = packageManager;
        }
        public void WriteStatusChange(int percentComplete)
        {
            _packageManager.WriteStatusChange(percentComplete);
        }
        public void WriteLogMessage(string format, params object[] args)
        {
            _packageManager.WriteLogMessage(format, args);
        }
    }

    public class PackageManager : Cyvetix.Ios.PackageManager
    {
        private int _stages;
        /// <summary>
        /// `_currentStage` is the index of the item being processed, distinct from the base
        /// `CurrentStage` property.
        /// </summary>
        private int _currentStage;
        private List<PackageContext> _packageContexts;

        public PackageManager()
            : base()
        {
            InstallStages = 3;
        }

        public void Init()
        {
            Cymetra.Tracing.Trace("Shell key: " + AppManager.Config.ShellPackageKey);
            Cymetra.Tracing.Trace("Shell server: " + AppManager.Config.ShellPackageServer);

            foreach (var r in AppManager.Config.PreinstalledPackages)
            {
                // "found" checks whether the asset root listing contains the package path; the
                // root is listed again for every package.
                Cymetra.Tracing.Trace("Preinstalled package: id={0}, version={1}, path={2}, found={3}", r.Id, r.Version, r.Path, Cymetra.App.Current.Assets.List("").Contains(r.Path));
            }
            
            // The stored server URL overrides the config only when it is non-empty.
            if (!string.IsNullOrEmpty(Cymetra.Settings.GetString("PackageServerUrl", "")))
            {
                AppManager.Config.ShellPackageServer = Cymetra.Settings.GetString("PackageServerUrl", "");
                Cymetra.Tracing.Trace("Shell server override: " + AppManager.Config.ShellPackageServer);
            }
            // Defaulting to the current config value keeps that value when the setting is absent.
            AppManager.Config.ShellRequiresWifi = Cymetra.Settings.GetBool("RequireWifi", AppManager.Config.ShellRequiresWifi);
            Cymetra.Tracing.Trace("Requires Wifi: " + AppManager.Config.ShellRequiresWifi.ToString());

            this.PackageServerUrl = AppManager.Config.ShellPackageServer;
            this.WifiOnly = AppManager.Config.ShellRequiresWifi;
            this.AllowPrereleasePackages = Cymetra.Settings.GetBool("PackagePreRelease", false);
            Cymetra.Tracing.Trace("In Debug Mode: " + AllowPrereleasePackages.ToString());

            // The reset flag is cleared after use, so a requested reset happens once.
            if (Cymetra.Settings.GetBool("ResetPackages", false))
            {
                AppManager.Packages.Reset();
                Cymetra.Settings.SetBool("ResetPackages", false);
            }
            this.StartBackgroundUpdateChecks();
        }

        public IEnumerable<PackageContext> PackageContexts
        {
            get
            {
                // Built lazily from the installed packages and reused until `OnPackagesChanged`
                // clears it.
                if (_packageContexts == null)
                {
                    _packageContexts = new List<PackageContext>();
                    _packageContexts.AddRange(this.Installed.Select(ip => new PackageContext(ip.Id)));
                }
                return _packageContexts;
            }
        }

        protected override void OnPackagesChanged()
        {
            base.OnPackagesChanged();

            // Cached contexts are disposed before being dropped; the next access rebuilds them.
            if (_packageContexts != null)
            {
                foreach (var pc in _packageContexts) { pc.Dispose(); }
                _packageContexts.Clear();
            }
            _packageContexts = null;
            // The app-level event is raised through the main thread.
            Cymetra.Threading.InvokeOnMainThread(() =>
            {
                AppManager.Events.FirePackagesChanged();
            });
        }

        public bool Reprocess(bool reset)
        {
            // The result of `ProcessAll` is returned after `PackagesHaveChanged` runs, whether or
            // not processing succeeded.
            bool result = ProcessAll(reset);
            this.PackagesHaveChanged();
            return result;
        }
        private bool ProcessAll(bool reset)
        {
            bool success = true;
            CurrentStage++;
            base.WriteStatusChange("Processing", 0);
            
            // Declared outside the try so that contexts opened before an exception are still
            // disposed.
            List<PackageContext> contexts = new List<PackageContext>();
            try
            {
                List<ProcessItem> processItems = new List<ProcessItem>();

                foreach (var packageKey in this.Installed.Select(i => i.Id))
                {
                    var context = new PackageContext(packageKey);
                    contexts.Add(context);
                    {
                    
                        foreach (var module in context.Modules)
                        {
                            // With `reset`, markers are cleared first, so every module counts as
                            // unprocessed.
                            if (reset) { module.ResetProcessedMarker(); }
                            if (!module.IsProcessed)
                                processItems.Add(module);
                        }
                        foreach (var issueFile in context.Issues)
                        {
                            IssueProcessor issueProcessor = new IssueProcessor(context, issueFile);
                            if (reset) { issueProcessor.ResetProcessedMarker(); }
                            if (!issueProcessor.IsProcessed)
                                processItems.Add(issueProcessor);
                        }
                    }
                }

                // The item count becomes the divisor that `WriteStatusChange` uses to scale each
                // item's progress.
                _stages = processItems.Count;

                if (_stages > 0)
                {
                    base.WriteLogMessage("Processing {0} items...", _stages);

                    _currentStage = 0;
                    ProcessingStatus status = new ProcessingStatus(this);
                    foreach (ProcessItem processItem in processItems)
                    {
                        // A failing item marks the pass unsuccessful but does not stop the
                        // remaining items.
                        if (!processItem.Process(ref status))
                            success = false;

                        _currentStage++;
                    }

                }
                else
                {
                    this.WriteLogMessage("All processing up-to-date...");
                    success = true;
                }

            }
            catch (Exception ex)
            {
                base.WriteLogMessage("Processing error: '{0}'", ex.Message);
                success = false;
            }
            // Runs after both success and exceptions, so every opened context is disposed.
            foreach (var context in contexts) { context.Dispose(); }

            base.WriteStatusChange("Processing", 100);

            return success;
        }

        protected override void OnPostInstall(string key, Cymetra.And.Packaging.SemanticVersion version)
        {
            base.OnPostInstall(key, version);
            // Processing runs after every install; its result is not used here.
            ProcessAll(false);
        }

        public void WriteStatusChange(int percentComplete)
        {
            // For example, with 4 items, item index 1 reporting 50%: 50/4 = 12.5 plus 1*100/4 = 25
            // gives 37.5, floored to 37.
            int newPercentage = (int)Math.Floor((float)percentComplete / this._stages + (this._currentStage * 100f / this._stages));
            base.WriteStatusChange("Processing", newPercentage);
        }

        protected override void OnPackageActionFailed(string action, Exception ex)
        {
            // The warning event carries the whole current message log, one entry per line.
            Logging.NewEvent()
                .Text("Packager: " + action)
                .Tags("warning packager")
                .Data(String.Join("\r\n", this.CurrentMessageLog.ToArray()))
                .Post();

            // The exception is tracked separately, and only when one was supplied.
            if (ex != null)
                TrackingManager.TrackException(ex, action);
        }
    }
}
