using System.Linq;
using Cymetra;

#if __ANDROID__
using MData;
#endif

using Cyvetix.Folio.Models;
using System.Collections.Generic;
using Cymetra.And.Packaging;
using System;

namespace Cyvetix.Folio.Controllers
{
    public abstract class StartupController
    {
        public bool IsLoaded { get; private set; }

        // Init
        public StartupController()
        {
            IsLoaded = false;
        }

        // State
        public void Load(object context, Action<bool> callback, Action<int, int, string> UICallback)
        {
            if (IsLoaded)
            {
                // nothing new was loaded, it's a no op
                if (callback != null)
                    callback(false);
                OnEndLoad();
                return;
            }

            OnBeginLoad();

            // load main shell offline and online
            LoadShellPackage(context, (bool success) => {

                if (!success)
                {
                    OnTrackerCleanup();

                    Logging.NewEvent().Text("Error loading base package").Tags("error").Post();
                    OnError("Error Loading Base Package", "The base package could not be loaded. This is most likely caused because your device doesn't have an internet connection.\n\nVerify your internet connection and restart.", true);
                    return;
                }

                LoadAppContent((bool loaded) => {

                    OnTrackerCleanup();

                    if (callback != null)
                        callback(loaded);

                    OnEndLoad();

                    FinalInit();

                }); // content

            }, UICallback); // shell

            // return, do not call OnEndLoad here as the processing is currently happening asynchronously
        }


        // Event Notifications

        protected virtual void OnBeginLoad()
        {

        }

        protected virtual void OnEndLoad()
        {

        }

        protected virtual void OnBeginLoadShell()
        {

        }

        protected virtual void OnEndLoadShell()
        {

        }

        protected virtual void OnBeginUpdateShell()
        {

        }

        protected virtual void OnEndUpdateShell()
        {

        }

        protected virtual void OnBeginLoadContent()
        {

        }

        protected virtual void OnEndLoadContent()
        {

        }

        protected virtual void OnTrackerCleanup()
        {

        }

        protected virtual void OnError(string title, string description, bool fatal)
        {

        }


        // Procedures

        private void LoadAppContent(Action<bool> callback)
        {
            Threading.InvokeOnWorkerThread(() =>
            {
                OnBeginLoadContent();

                AppManager.Content.Load();
            }, () =>
            {
                IsLoaded = true;
                if (callback != null)
                    callback(true);
                OnEndLoadContent();
            });
        }

        private void LoadShellPackage(object context, Action<bool> callback, Action<int, int, string> UICallback)
        {
            bool result = true;

			Threading.InvokeOnWorkerThread(() =>
            {
                if (string.IsNullOrEmpty(AppManager.Config.ShellPackageKey))
                    return;

                try
                {
                    ShellInstaller installer = new ShellInstaller();

                    bool needsInstall = false;

                    if (!installer.IsInstalled)
                    {
                        Tracing.Trace("Shell package is not installed");
                        needsInstall = true;
                    }
                    else if (AppManager.Config.ShellAutoUpdate)
                    {
                        OnBeginLoadShell();

                        if (installer.CheckForUpdates())
                        {
                            Tracing.Trace("Shell package has updates");
                            needsInstall = true;
                        }
                    }

                    if (needsInstall)
                    {
                        OnBeginUpdateShell();

						result = installer.InstallOrUpdate(context, UICallback);

                        if (!result)
                        {
                            Tracing.Trace("Cannot Get Updates", "Update server is not available or cannot be reached.");
                        }

                        OnEndUpdateShell();
                    }
                    else
                    {
                        Tracing.Trace("Shell package is current ({0}), skipping install/update", installer.InstalledVersion);
                    }
                }
                catch (System.Exception ex)
                {
                    result = false;
                    Tracing.TraceException(ex, "processing during splash screen");
                }

                OnEndLoadShell();

            }, () =>
            {
                if (callback != null)
                    callback(result);
            });
        }

        private void FinalInit()
        {
            AppManager.Users.Initialize(() =>
            {
                if (AppManager.Content.Shell.Sections.Count == 0 && AppManager.Help.HasHelpPopup)
                    AppManager.Help.ShowHelpPopup();
            });
        }

        // Supporting classes

        public class ShellInstaller
        {
            public ShellInstaller()
            {
            }

            public bool IsInstalled
            {
                get
                {
                    using (PackageContext ctx = new PackageContext(AppManager.Config.ShellPackageKey))
                        return ctx.IsInstalled;
                }
            }

            public bool CheckForUpdates()
            {
                _updatePending = null;

                return IsUpdatePending(AppManager.Config.ShellAutoUpdateCheckServer);
            }

            private bool? _updatePending = null;

            public bool IsUpdatePending(bool allowCheckOnServer)
            {
                if (!_updatePending.HasValue)
                {
                    if (!IsServerAvailable(false))
                    {
                        _updatePending = false;
                    }
                    else if (allowCheckOnServer)
                    {
                        _updatePending = AppManager.Packages.CheckForUpdate(AppManager.Config.ShellPackageKey);
                    }
                    else
                    {
                        _updatePending = AppManager.Packages.HasUpdate(AppManager.Config.ShellPackageKey);
                    }
                }
                return _updatePending.Value;
            }


			public bool InstallOrUpdate(object context, Action<int, int, string> UICallback)
			{
				MData.MPackages mp = new MData.MPackages(context);

                // downloads the necessary package
                if (!IsInstalled)
                {
	                mp.EnsurePackagesAreInstalled(true, false, (sStatus, iCurrent, iTotal) =>
	                {
						if (UICallback != null)
						{
							UICallback(iTotal, iCurrent, sStatus);
						}
					}); // true to install required
                }
                else
                {
                    List<MData.PackageInfo> lOutdatedPackages = mp.CheckForPackageUpdates();
                    if (lOutdatedPackages != null && (lOutdatedPackages.Count() > 0))
					{
                        int i_count = 0;

                        foreach (MData.PackageInfo p in lOutdatedPackages)
						{
                            if (UICallback != null)
                            {
                                UICallback(lOutdatedPackages.Count(), i_count, p.ID);
                            }
                            Utils.DebugOut("InstallOrUpdate: installing package " + p.ID);
                            mp.InstallPackage(p);
                            i_count++;
						}
					}

				}
				return IsInstalled;
			}

            // Public Properties

            public bool IgnoreUpdates
            {
                get { return _ingoreUpdate; }
                set
                {
                    _ingoreUpdate = value;
                    Tracing.Trace("Ignoring shell updates: " + (value ? "true" : "false"));
                }
            }
            private bool _ingoreUpdate = false;

			public string InstalledVersion
			{
				get
				{
					if (IsInstalled)
					{
                        PackageRef pr = AppManager.Packages.Installed.Where(p => p.Id == AppManager.Config.ShellPackageKey).FirstOrDefault<PackageRef>();
                        if (pr != null)
                        {
                            return pr.Version.ToString();
                        }
					}
					return "0.0";
				}
			}

            // Public Methods

            public bool IsServerAvailable(bool showAlerts)
            {
                return IsServerAvailable(showAlerts, AppManager.Config.ShellRequiresWifi);
            }

            public bool IsServerAvailable(bool showAlerts, bool requireWifi)
            {
                // check wifi and internet connectivity
                
                if (requireWifi && (Cymetra.Network.Reachability.LocalWifiConnectionStatus() == Cymetra.Network.NetworkStatus.NotReachable))
                {
                    if (showAlerts)
						MessageBox.Alert("Wifi Only", "You must have a WiFi connection to download content. This can be disabled in settings.");

                    return false;
                }

                if ((Cymetra.Network.Reachability.InternetConnectionStatus() == Cymetra.Network.NetworkStatus.NotReachable) || (!AppManager.Packages.IsPackageServerAvailable()))
                {
                    if (showAlerts)
                        MessageBox.Alert("Content Server Unreachable", "A connection cannot be made to the content server right now. Please try again or contact an administrator.");
                    return false;
                }

                return true;
            }

        }
    }
}
