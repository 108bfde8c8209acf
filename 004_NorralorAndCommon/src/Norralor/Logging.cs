/*
 * Records user actions as rows in a local SQLite database that starts as a copy of a bundled
 * asset. Every five minutes at most, the database is compressed into a zip beside it and deleted,
 * so the next action starts a fresh copy. A self-rescheduling timer uploads the zip through the
 * logging service and deletes it only on success. The action ids and platform id are cached in
 * static fields, and _platformID of 0 means they must be reloaded for the current database file.
 */
using Android.Content;
using Cymetra;
using Cymetra.SQLite;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using Cymetra.Loggr;

using Cyvetix.Folio;

using Android.Content.PM;
using Norralor.Services;
using Android.Util;

namespace Norralor
{
	public static class Logging
	{
		/// <summary>
		/// Indexed by the integer value of LoggingActionEnum and filled by EnsureLocalDb; any slot
		/// it does not set stays 0.
		/// </summary>
		private static int[] _actionIDs = new int[20];
		/// <summary>
		/// Zero means the id lookups have not yet run against the current database file;
		/// EnsureLocalDb resets it whenever it creates a new file.
		/// </summary>
		private static int _platformID = 0;
		/// <summary>
		/// Minimum spacing between zips: 5 minutes, compared as more than 300 seconds.
		/// </summary>
		private static int _submitTimeoutInMinutes = 5;
		private static DateTime _lastSubmitTime;
		private static Cymetra.Timer _submitTimer;

		/// <summary>
		/// Pairs action names with numbers. The ids written into rows are instead read by name from
		/// tblLoggingAction in the database.
		/// </summary>
		public static List<KeyValuePair<string, int>> LogDefinitions = new List<KeyValuePair<string, int>>()
		{
			new KeyValuePair<string, int>("TLSAppOptIn", 138 ), 
			new KeyValuePair<string, int>("TLSCardOptIn", 140 ), 
			new KeyValuePair<string, int>("TLSCardOptOut", 141 ), 
			new KeyValuePair<string, int>("TLSModuleMenuView", 142 ), 
			new KeyValuePair<string, int>("TLSModuleSpecialsView", 143 ), 
			new KeyValuePair<string, int>("TLSModuleEventsView", 144 ), 
			new KeyValuePair<string, int>("TLSModuleLocationsView", 145 ), 
			new KeyValuePair<string, int>("TLSModuleCouponsView", 146 ), 
			new KeyValuePair<string, int>("TLSModulePunchcardsView", 147 ), 
			new KeyValuePair<string, int>("TLSModuleImagesView", 148 ), 
			new KeyValuePair<string, int>("TLSAppSessionStart", 149 ), 
			new KeyValuePair<string, int>("TLSAppNotificationView", 150 ), 
			new KeyValuePair<string, int>("TLSAppInstall", 151 ), 
			new KeyValuePair<string, int>("TLSModuleDownloadAppView", 152 ), 
			new KeyValuePair<string, int>("TLSModuleWelcomeView", 153 ), 
			new KeyValuePair<string, int>("TLSModuleUrlView", 184), 
			new KeyValuePair<string, int>("TLSModuleHtmlView", 185), 
			new KeyValuePair<string, int>("TLSModuleOrderListView", 186),
			new KeyValuePair<string, int>("TLSModuleProductsView", 187),
			new KeyValuePair<string, int>("TLSModuleServicesView", 188)
		};

		static Logging()
		{
			// Backdating by 5 minutes minus 10 seconds lets the timeout expire about 10 seconds
			// after startup. Started at time t, the last submit is t−4:50, so the first action
			// after t+0:10 triggers a zip. The timer first fires after 10 seconds.
			_lastSubmitTime = DateTime.Now.AddMinutes(-_submitTimeoutInMinutes).AddSeconds(10);
			_submitTimer = new Cymetra.Timer(10, TryLocalDbSubmit);
		}


		/// <summary>
		/// Does nothing, not even the submission check, for None or when no data override URL is
		/// configured. Errors are logged and posted rather than thrown, and the connection is
		/// always closed.
		/// </summary>
		public static void LogAction(LoggingActionEnum action, string data = "")
		{
			if (action == LoggingActionEnum.None)
				return;

			if (string.IsNullOrEmpty(Services.Factory.DataOverrideUrl))
				return;

			SQLiteConnection _conn = null;

			try
			{
				EnsureLocalDb();
				_conn = new SQLiteConnection(DatabasePath);

				var userId = UserManager.UserEmail;
				// Looks up the database id cached for this action; an action EnsureLocalDb did not
				// map writes 0.
				var actionId = _actionIDs[(int)action];
				var businessId = Globals.Shell.Options.GetAsInt("dto-business");
				// Location id is 0 when there is no current location or it lacks the option.
				var locationId = Globals.Locations.Current?.Options.GetAsInt("dto-location") ?? 0;
				var appVerId = AppManager.Config.Options.GetAsInt("dto-appverid");
				var platId = _platformID;
				double lat = 0.0;
				double lon = 0.0;
				double acc = 0.0;

				var loc = Globals.GPSLocation.GetLastKnownLocation();
				if (loc != null)
				{
					lat = loc.Latitude; lon = loc.Longitude; acc = loc.Accuracy;
				}

                // LoggingBusinessTrackID
                int nextID = _conn.CreateCommand("SELECT LoggingBusinessTrackID FROM tblLoggingBusinesstrack " +
                    "ORDER BY LoggingBusinessTrackID DESC LIMIT 1").ExecuteScalar<int>() + 1;

                // The new row id is one above the highest existing id, for example 41 becomes 42.
                // DealID and CouponID are written as 0, and the login source and geo source
                // columns get fixed values.
                _conn.CreateCommand("INSERT INTO tblLoggingBusinesstrack (LoggingBusinessTrackID, UserID, LoggingActionID, BusinessID, BusinessLocationID, DealID, CouponID, LoginSourceID, AppVersionID, PlatformID, Latitude, Longitude, Accuracy, GeoSourceTypeID) " +
					"VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                    nextID, userId, actionId, businessId, locationId, 0, 0, 3, appVerId, platId, lat, lon, acc, 2).ExecuteNonQuery();

				//add a notification track here if the type is a notification
				if (action == LoggingActionEnum.NotificationView)
				{
                    // LoggingNotificationTrackID
                    nextID = _conn.CreateCommand("SELECT LoggingNotificationTrackID FROM tblLoggingNotificationTrack " +
                    "ORDER BY LoggingNotificationTrackID DESC LIMIT 1").ExecuteScalar<int>() + 1;

					// A notification view adds a second row whose NotificationId is the caller's
					// data string.
					_conn.CreateCommand("INSERT INTO tblLoggingNotificationTrack (LoggingNotificationTrackID, NotificationId, LoginSourceID, AppVersionID, PlatformID, Latitude, Longitude, Accuracy, GeoSourceTypeID) " +
						"VALUES (?,?,?,?,?,?,?,?,?)",
						nextID, data, 3, appVerId, platId, lat, lon, acc, 2).ExecuteNonQuery();
				}
			}
			catch (Exception x)
			{
				// Normalized only so the message below never shows a null.
				if (data == null)
					data = "";

				Log.Debug("Vanity", "Error saving logging event: " + x.Message + ", action=" + action.ToString() + ", data=" + data);
				Cyvetix.Folio.Logging.NewExceptionEvent(x).Post();
			}
			finally
			{
				// Must close before CheckLocalDbSubmission, which reads and then deletes the
				// database file.
				if (_conn != null)
					_conn.Close();
			}

			CheckLocalDbSubmission(false);
		}

		private static string DatabasePath
		{
			// Both the live database and its zip live in the app's personal folder.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DatabaseName); }
		}

		private static string DatabaseName
		{
			get { return "dtoLogging.db"; } //Android
		}
		private static string DatabasePathForSubmission
		{
			// The zip's existence is what marks a batch as pending upload.
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), DatabaseNameForSubmission); }
		}

		private static string DatabaseNameForSubmission
		{
			get { return "dtoLogging.db.zip"; } //Android
		}


		/// <summary>
		/// Returns at once while a zip is pending, so at most one batch waits at a time. Once the
		/// timeout has passed, or when forced, it compresses the database at maximum level into a
		/// zip holding one entry named after the database. It then deletes the database, so the
		/// next LogAction copies a fresh one.
		/// </summary>
		private static void CheckLocalDbSubmission(bool bIgnoreTimeout)
		{
			if (File.Exists(DatabasePathForSubmission)) //already submitting
				return;

			if (bIgnoreTimeout || (DateTime.Now - _lastSubmitTime).TotalSeconds > (_submitTimeoutInMinutes * 60))
			{
				// Stamped before zipping so the next five-minute window starts now.
				_lastSubmitTime = DateTime.Now;
				byte[] buffer = new byte[4096];

				using (ZipOutputStream zos = new ZipOutputStream(File.Create(DatabasePathForSubmission)))
				{
					zos.SetLevel(9);
					ZipEntry entry = new ZipEntry(DatabaseName);
					zos.PutNextEntry(entry);

					using (FileStream fileStream = File.OpenRead(DatabasePath))
					{
						StreamUtils.Copy(fileStream, zos, buffer);
						zos.Flush();
					}
					zos.Flush();
					zos.Close();
				}
				File.Delete(DatabasePath);

			}
		}

		/// <summary>
		/// The worker delegate uploads a pending zip and stores the result in succeeded, which the
		/// second delegate then reads. With no zip, succeeded stays true.
		/// </summary>
		private static void TryLocalDbSubmit()
		{
			bool succeeded = true;

			Threading.InvokeOnWorkerThread(
				() =>
				{
					if (File.Exists(DatabasePathForSubmission))
					{
						FileInfo info = new FileInfo(DatabasePathForSubmission);
						Log.Debug("Vanity", "Sending logging database " + DatabasePathForSubmission + ", size=" + info.Length);

						var logSvc = Services.Factory.CreateLoggingService();
						succeeded = logSvc.LogActivity(DatabasePathForSubmission);
					}
				},
				() =>
				{
					// Polls every 10 seconds, or every 60 seconds after a failed upload.
					int submitTimerInterval = 10;  //seconds
					if (!succeeded)
						submitTimerInterval *= 6; //1 minute timeout if no connection


					// Only a successful upload removes the zip; a failed batch stays and keeps
					// blocking new zips until it is sent.
					if (succeeded && File.Exists(DatabasePathForSubmission))
						File.Delete(DatabasePathForSubmission);

					if (_submitTimer != null)
						_submitTimer.Dispose();

					// Each run disposes the previous timer and starts a new one, so only one timer
					// is scheduled at a time.
					_submitTimer = new Cymetra.Timer(submitTimerInterval, TryLocalDbSubmit);
				});
		}

		/// <summary>
		/// Copies the bundled database when the file is missing, on first use or after a zip. A
		/// copy failure is only logged. Resetting _platformID forces the id lookups to run against
		/// the new file.
		/// </summary>
		private static void EnsureLocalDb()
		{
			if (!File.Exists(DatabasePath))
			{
				try
				{
					using (var input = App.Current.Assets.Open("dtoLogging.db"))
					{
						using (var output = File.Create(DatabasePath))
						{
							input.CopyTo(output);
						}
					}
				}
				catch (Exception e)
				{
					Log.Debug("Vanity", "EXCEPTION copying dboLogging.db: " + e.Message);

				}
				_platformID = 0;
			}


			if (_platformID == 0)
			{
				//Ensure correct Logging Action IDs

				_actionIDs[(int)LoggingActionEnum.AppOptIn] = EnsureAction("TLSAppOptIn");
				_actionIDs[(int)LoggingActionEnum.AppSessionStart] = EnsureAction("TLSAppSessionStart");
				_actionIDs[(int)LoggingActionEnum.ModuleMenuView] = EnsureAction("TLSModuleMenuView");
				_actionIDs[(int)LoggingActionEnum.ModuleSpecialsView] = EnsureAction("TLSModuleSpecialsView");
				_actionIDs[(int)LoggingActionEnum.ModuleEventsView] = EnsureAction("TLSModuleEventsView");
				_actionIDs[(int)LoggingActionEnum.ModuleLocationsView] = EnsureAction("TLSModuleLocationsView");
				_actionIDs[(int)LoggingActionEnum.ModuleCouponsView] = EnsureAction("TLSModuleCouponsView");
				_actionIDs[(int)LoggingActionEnum.ModulePunchcardView] = EnsureAction("TLSModulePunchcardsView");
				_actionIDs[(int)LoggingActionEnum.ModuleImageView] = EnsureAction("TLSModuleImagesView");
				_actionIDs[(int)LoggingActionEnum.NotificationView] = EnsureAction("TLSAppNotificationView");
				_actionIDs[(int)LoggingActionEnum.AppInstall] = EnsureAction("TLSAppInstall");
				_actionIDs[(int)LoggingActionEnum.ModuleUrlView] = EnsureAction("TLSModuleUrlView");
				_actionIDs[(int)LoggingActionEnum.ModuleHtmlView] = EnsureAction("TLSModuleHtmlView");
				_actionIDs[(int)LoggingActionEnum.ModuleOrderListView] = EnsureAction("TLSModuleOrderListView");
				_actionIDs[(int)LoggingActionEnum.ModuleProductView] = EnsureAction("TLSModuleProductsView");
				_actionIDs[(int)LoggingActionEnum.ModuleServiceView] = EnsureAction("TLSModuleServicesView");

				EnsureDeviceId();
				// Set last, so an exception in an earlier lookup leaves _platformID at 0 and the
				// lookups are retried on the next call.
				_platformID = EnsurePlatform();
			}
		}


		private static int EnsureAction(string action)
		{
			int nId = 0;
			// Each lookup opens and disposes its own connection.
			using (var con = new SQLiteConnection(DatabasePath))
			{
				nId = con.CreateCommand("SELECT LoggingActionID FROM tblLoggingAction WHERE Action = ?", action).ExecuteScalar<int>();
			}
			return nId;
		}

		/// <summary>
		/// Writes each meta value only when its key is absent. Because the database is replaced
		/// after every zip, these rows are written again into each new batch. Errors are logged and
		/// swallowed.
		/// </summary>
		public static void EnsureDeviceId()
		{
			using (var con = new SQLiteConnection(DatabasePath))
			{
				try
				{
					string deviceId = con.CreateCommand("select txtValue from tblDbMeta where txtKey=?", "deviceUUID").ExecuteScalar<string>();

					if (string.IsNullOrEmpty(deviceId))
					{
						con.CreateCommand("insert into tblDbMeta(txtKey,txtValue) values ('deviceUUID',?)", Globals.DeviceID).ExecuteNonQuery();
					}

					//GCM

					if (!string.IsNullOrEmpty(PushNotifications.CurrentDeviceToken))
					{
						deviceId = con.CreateCommand("select txtValue from tblDbMeta where txtKey=?", "DeviceMessagingId").ExecuteScalar<string>();

						if (string.IsNullOrEmpty(deviceId))
						{
							Log.Info("Vanity", "Device messaging token registered");
							deviceId = PushNotifications.CurrentDeviceToken;
							con.CreateCommand("insert into tblDbMeta(txtKey,txtValue) values ('DeviceMessagingId',?)", deviceId).ExecuteNonQuery();

							//Force a DB log submission once when this value was first generated,
							//so a fresh install gets logged without waiting for the next timed submission
							//(LogAction submits it once this connection is closed).
							if (!Settings.GetBool("GCMForcedOnce", false))
							{
								// The flag is set before forcing, so a token registered again in a
								// recreated database does not force another early submission.
								Settings.SetBool("GCMForcedOnce", true);

								_lastSubmitTime = DateTime.MinValue;
							}
						}
					}


					string deviceInfo = con.CreateCommand("select txtValue from tblDeviceMeta where txtKey=?", "DeviceInfo").ExecuteScalar<string>();

					// AppVersion, DeviceInfo and OSVersion are inserted together, guarded only by
					// whether DeviceInfo is present.
					if (string.IsNullOrEmpty(deviceInfo))
					{
						//App version
						deviceInfo = Cymetra.App.Current.ApplicationContext.PackageManager.GetPackageInfo(Cymetra.App.Current.ApplicationContext.PackageName, 0).VersionName;
						con.CreateCommand("insert into tblDeviceMeta(txtKey,txtValue) values ('AppVersion',?)", deviceInfo).ExecuteNonQuery();

						//Device model
						deviceInfo = Android.OS.Build.Manufacturer + " " + Android.OS.Build.Model; //e.g. "Motorola DROID 4"
						con.CreateCommand("insert into tblDeviceMeta(txtKey,txtValue) values ('DeviceInfo',?)", deviceInfo).ExecuteNonQuery();

						//SDK version int.
						deviceInfo = ((int)Android.OS.Build.VERSION.SdkInt).ToString();
						con.CreateCommand("insert into tblDeviceMeta(txtKey,txtValue) values ('OSVersion',?)", deviceInfo).ExecuteNonQuery();
					}
				}
				catch (Exception x)
				{
					Log.Debug("Vanity", "Exception in EnsureDeviceId(): " + x.Message);
				}
			}
		}


		/// <summary>
		/// Returns the id of the "AndroidApp" platform, inserting it with one above the highest
		/// existing id when missing; for example, highest 3 gives 4.
		/// </summary>
		private static int EnsurePlatform()
		{
			string name = "AndroidApp";
			int nId = 0;

			using (var con = new SQLiteConnection(DatabasePath))
			{
				nId = con.CreateCommand("SELECT PlatformID FROM tblPlatform WHERE PlatformName = ?", name).ExecuteScalar<int>();
				if (nId == 0)
				{
					nId = con.CreateCommand("SELECT PlatformID FROM tblPlatform " +
						"ORDER BY PlatformID DESC LIMIT 1").ExecuteScalar<int>() + 1;

					con.CreateCommand("INSERT INTO tblPlatform (PlatformID, PlatformName) VALUES (?, ?)",
						nId, name).ExecuteNonQuery();
				}
			}
			return nId;
		}

	}
}
