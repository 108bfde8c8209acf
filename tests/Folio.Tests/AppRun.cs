using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Folio.Tests
{
	/// <summary>
	/// One start of the app on a fresh device, against the server stand-in (on the port that Config.xml names,
	/// with HTTP_PROXY pointed at it). Each run loads its own copy of the app, the Android stand-in and the
	/// device, so no static state of an earlier run carries over, and drives the device's Device class.
	/// </summary>
	public sealed class AppRun
	{
		// The server's port is the one the app's Config.xml names for the shell server.
		internal static readonly int Port = new Uri(System.Xml.Linq.XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Assets/Config.xml")).Root.Element("shell").Element("server").Value).Port;
		/// <summary>
		/// One server serves every run in the test process, so it is started once and later runs
		/// only repoint the served link.
		/// </summary>
		static readonly object serverLock = new object();
		static bool serverStarted;
		// the folder the server serves: a link that each run points at its packages (the sample ones unless told)
		static readonly string served = Path.Combine(Path.GetTempPath(), "folio-served-" + Guid.NewGuid().ToString("N"));
		public static readonly string SamplePackages = Path.Combine(AppContext.BaseDirectory, "packages");

		/// <summary>
		/// Held as object and driven through reflection, because the device's type comes from this
		/// run's own load context, not the one the tests are compiled against.
		/// </summary>
		readonly object device;
		readonly MethodInfo run;

		public string Screen { get; private set; }
		public string DataDirectory { get; private set; }

		/// <summary>
		/// Runs when the test assembly loads, before any test, so every HTTP request of every run
		/// goes through the local server.
		/// </summary>
		[ModuleInitializer]
		internal static void UseServerAsProxy()
		{
			Environment.SetEnvironmentVariable("HTTP_PROXY", "http://127.0.0.1:" + Port);
		}

		/// <summary>Starts the app on a fresh device, or again on the device of an earlier run (its data folder).</summary>
		public AppRun(string packages = null, string dataDirectory = null)
		{
			// The link is pointed first, so that even the first start of the server already serves
			// this run's packages.
			Serve(packages ?? SamplePackages);
			StartServer();
			var type = new RunContext().LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "Device.dll")).GetType("AndroidHost.Device");
			device = Activator.CreateInstance(type);
			run = type.GetMethod("Run");
			// Passing an earlier run's folder reuses that device's stored data, which amounts to
			// restarting the app on it.
			DataDirectory = dataDirectory ?? Path.Combine(Path.GetTempPath(), "folio-test-" + Guid.NewGuid().ToString("N"));
			Screen = (string)type.GetMethod("Start").Invoke(device, new object[] { DataDirectory });
		}

		/// <summary>A command of the device (tap, item, type, back, menu, dialog, link, open, fire, push, scan, gps, offline, online, wait); the screen after it.</summary>
		public string Do(string command)
		{
			// Screen always holds the latest screen, which WaitFor's failure message and the tests
			// read.
			return Screen = (string)run.Invoke(device, new object[] { command });
		}

		/// <summary>Lets the app run until the screen shows the text (the server's replies and the UI loop take their time).</summary>
		public string WaitFor(string text, int seconds = 30)
		{
			// Always lets at least 0.2 s pass, even when the screen already shows the text; the
			// deadline is checked only after a miss.
			for (var end = DateTime.Now.AddSeconds(seconds); !Do("wait 0.2").Contains(text); )
				if (DateTime.Now > end)
					throw new Xunit.Sdk.XunitException("the screen never showed \"" + text + "\":\n" + Screen);
			return Screen;
		}

		/// <summary>Points the server at another folder of packages (from now on, for every request).</summary>
		public static void Serve(string packages)
		{
			// The old link is removed so its name is free for the new one; the removal is
			// non-recursive.
			if (Directory.Exists(served))
				Directory.Delete(served);
			Directory.CreateSymbolicLink(served, packages);
		}

		/// <summary>A copy of the sample packages in a new folder, for a test that changes them.</summary>
		public static string CopyOfSamplePackages()
		{
			// A fresh folder per call, so edits never reach the sample packages or another test's
			// copy.
			var packages = Path.Combine(Path.GetTempPath(), "folio-packages-" + Guid.NewGuid().ToString("N"));
			foreach (var f in Directory.GetFiles(SamplePackages, "*", SearchOption.AllDirectories))
			{
				// File.Copy makes no folders, so each file's folder is made first, e.g.
				// packages/folio-v2/content.xml goes to the new folder's folio-v2.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(packages, Path.GetRelativePath(SamplePackages, f))));
				File.Copy(f, Path.Combine(packages, Path.GetRelativePath(SamplePackages, f)));
			}
			return packages;
		}

		/// <summary>What the app has logged so far (the device's logcat.txt).</summary>
		public string Log()
		{
			// FileShare.ReadWrite lets the log be read while the device still has logcat.txt open
			// for writing.
			using (var reader = new StreamReader(new FileStream(Path.Combine(DataDirectory, "logcat.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
				return reader.ReadToEnd();
		}

		/// <summary>Lets the app run until its log has the text.</summary>
		public void WaitForLog(string text, int seconds = 30)
		{
			// Unlike WaitFor, the log is checked before the first wait.
			for (var end = DateTime.Now.AddSeconds(seconds); ; Do("wait 0.2"))
			{
				if (Log().Contains(text))
					return;
				if (DateTime.Now > end)
					throw new Xunit.Sdk.XunitException("the app never logged \"" + text + "\"");
			}
		}

		/// <summary>A started app that has installed the packages (the sample ones unless told) and shows Main with the current location chosen.</summary>
		public static AppRun AtMain(string packages = null)
		{
			var app = new AppRun(packages);
			app.WaitFor("== LocationMapActivity");
			// Row 0 is the first location; Main appears only once a location is used.
			app.Do("item lvLocations 0");
			app.Do("tap tvUseLocation");
			app.WaitFor("== Main");
			return app;
		}

		internal static void StartServer()
		{
			lock (serverLock)
			{
				if (serverStarted)
					return;
				// A background thread, so a server that never returns from Main does not keep the
				// test process alive.
				new Thread(() => Server.Program.Main(new[] { "--port", Port.ToString(), "--packages", served })) { IsBackground = true }.Start();
				// Up to 100 connection tries 50 ms apart (about 5 s); the server counts as started
				// after them either way.
				for (int i = 0; i < 100; i++, Thread.Sleep(50))
					try
					{
						using (new TcpClient("127.0.0.1", Port))
							break;
					}
					catch (SocketException)
					{
					}
				serverStarted = true;
			}
		}

		// The app's own assemblies, the Android stand-in, the device and SQLite-net (its table mappings are cached by type name), loaded anew for each run.
		sealed class RunContext : AssemblyLoadContext
		{
			protected override Assembly Load(AssemblyName name)
			{
				var path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
				// Returning null defers to the default context, so only these four are loaded
				// anew, and only when their dll sits beside the tests.
				return (name.Name == "Device" || name.Name == "folio-android" || name.Name == "Mono.Android" || name.Name == "SQLite-net") && File.Exists(path) ? LoadFromAssemblyPath(path) : null;
			}
		}
	}
}
