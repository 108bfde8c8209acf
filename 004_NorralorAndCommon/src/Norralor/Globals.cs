/*
 * Holds the app-wide state (config, device id, locations, dashboard, GPS and notifications) in
 * static fields that the rest of the app reads. Init must be called first. It builds the config,
 * lets the caller adjust it, hooks LoadContent into each shell load, and then starts the
 * application load asynchronously. LoadContent refills Locations and Dashboard from the shell
 * package's content.xml. GetNotifications and HandleUpdates can run at any time after Init and
 * report back through callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Cymetra;
using Cyvetix.Folio;
using Cyvetix.Folio.Models;
using Norralor.Models;
using Norralor.Services;

namespace Norralor
{
	public static class Globals
	{
		public static Config m_config;

		public static string DeviceID;
		public static string ContentPath;
		public static bool IsInitialized { get; set; }

		public static Locations Locations = new Locations();
		public static DashboardSettings Dashboard = new DashboardSettings();
		public static LLocation GPSLocation;

		public static List<NotificationMessage> Notifications;
		public static Action<int> NotificationIconUpdate;

		public static Cyvetix.Folio.Api.Shell Shell
		{
			get { return AppManager.Content.Shell; }
		}

		public static void Init(string deviceId, Context context, Action<Config> configure, Action<bool> complete, Action<int, int, string> progress)
		{
			DeviceID = deviceId;

			m_config = Config.FromApp();

			// The caller's changes are applied before AppManager sees the config.
			if (configure != null)
				configure(m_config);

			// locations and dashboard are read with every load of the shell, before its themes and module items
			m_config.OnLoadShell = (shell) => LoadContent();

			AppManager.ConfigureApplication(m_config);

			// GPS is created but not started here; StartUpdates must be called separately.
			GPSLocation = new LLocation(context);

			AppManager.LoadApplication(context, (loaded) =>
			{
				// Set before the caller's callback runs, so code inside complete already sees
				// IsInitialized as true.
				IsInitialized = true;

				if (complete != null)
					complete(loaded);
			}, progress);
		}

		private static void LoadContent()
		{
			// Read inside the using block, because the package context is disposed once parsing
			// ends.
			using (var package = new PackageContext(m_config.ShellPackageKey))
			{
				// May be null when content.xml has no <content> root; the parsers then produce
				// empty results.
				var root = package.ContentXml.Element("content");

				ContentPath = package.Path;

				new LocationsParser().LoadFromXml(root, package.Id, package.Path, ref Locations);
				new DashboardParser().LoadFromXml(root == null ? null : root.Element("dashboard"), package.Id, package.Path, ref Dashboard);
			}
		}

		/// <summary>
		/// Checks the package server now and installs what changed; the package manager fires PackagesChanged after
		/// an install, and checks again every "UpdateDelay" minutes itself.
		/// </summary>
		public static void HandleUpdates()
		{
			// Runs the check off the UI thread and passes no completion callback.
			Threading.InvokeOnWorkerThread(() => AppManager.Packages.CheckForUpdates(), null);
		}

		public static void GetNotifications()
		{
			Factory.CreateNotificationService().GetNotifications(DeviceID, (items, sError) =>
			{
				// A failed call (items null) keeps the previous list, so the badge still shows the
				// last known count.
				if (items != null)
					Notifications = items;

				// The badge count is the number of notifications not yet acknowledged.
				if (Notifications != null && NotificationIconUpdate != null)
					NotificationIconUpdate(Notifications.Count(n => !n.DateAcknowledged.HasValue));
			});
		}
	}
}
