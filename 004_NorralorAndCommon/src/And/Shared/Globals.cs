using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Cymetra;
using Cyvetix.Folio;
using Cyvetix.Folio.Models;
using MData;
using Norralor.Models;
using Norralor.Services;

namespace Norralor
{
	public static class Globals
	{
		private static Context _context;
		private static Cymetra.Timer _updateTimer;
		private static bool _bCheckingForUpdates = false;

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
			_context = context;

			m_config = Config.FromApp();

			if (configure != null)
				configure(m_config);

			// locations and dashboard are read with every load of the shell, before its themes and module items
			m_config.OnLoadShell = (shell) => LoadContent();

			AppManager.ConfigureApplication(m_config);

			GPSLocation = new LLocation(context);

			AppManager.LoadApplication(context, (loaded) =>
			{
				IsInitialized = true;

				if (complete != null)
					complete(loaded);
			}, progress);
		}

		private static void LoadContent()
		{
			using (var package = new PackageContext(m_config.ShellPackageKey))
			{
				var root = package.ContentXml.Element("content");

				ContentPath = package.Path;

				new LocationsParser().LoadFromXml(root, package.Id, package.Path, ref Locations);
				new DashboardParser().LoadFromXml(root == null ? null : root.Element("dashboard"), package.Id, package.Path, ref Dashboard);
			}
		}

		/// <summary>
		/// Installs the package updates found on the package server, then checks again every "UpdateDelay" minutes.
		/// </summary>
		public static void HandleUpdates()
		{
			if (_bCheckingForUpdates)
				return;

			_bCheckingForUpdates = true;

			if (_updateTimer != null)
				_updateTimer.Dispose();

			bool bUpdated = false;

			Threading.InvokeOnWorkerThread(() =>
			{
				try
				{
					var mp = new MPackages(_context);

					mp.UpdatePackagesByPackageList(mp.CheckForPackageUpdates(), () =>
					{
						bUpdated = true;
						Settings.SetString("LastUpdateDate", DateTime.Now.ToString());
					});
				}
				catch (Exception x)
				{
					MPackages.SaveLogData(_context, true, "Exception checking for updates: " + x.Message);
				}
			}, () =>
			{
				_bCheckingForUpdates = false;

				if (bUpdated)
					AppManager.Events.FirePackagesChanged();

				_updateTimer = new Cymetra.Timer(Settings.GetInt("UpdateDelay", 5) * 60, HandleUpdates);
			});
		}

		public static void GetNotifications()
		{
			Factory.CreateNotificationService().GetNotifications(DeviceID, (items, sError) =>
			{
				if (items != null)
					Notifications = items;

				if (Notifications != null && NotificationIconUpdate != null)
					NotificationIconUpdate(Notifications.Count(n => !n.DateAcknowledged.HasValue));
			});
		}
	}
}
