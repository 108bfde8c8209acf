/*
 * Holds the application-wide managers as static fields and runs the startup sequence.
 * ConfigureApplication stores the configuration and then initializes each subsystem in turn.
 * LoadApplication then hands loading to a single startup controller, which is created lazily.
 * Content loading later reads callbacks from Config, so ConfigureApplication has to run before any
 * content is loaded.
 */
using Cymetra;
using Cymetra.UI;
using System;
using Cymetra.Assets;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Controllers;
using Cymetra.And;
using Android.Content;
using Cymetra.And.Assets;
using Cyvetix.Folio.Models;
using System.Runtime.CompilerServices;


namespace Cyvetix.Folio
{
    /// <summary>
    /// Class to handle initialization and other application logic. 
    /// </summary>
    public static class AppManager
    {
        /// <summary>
        /// Null until ConfigureApplication runs; ContentManager dereferences it for its OnLoad
        /// callbacks while loading.
        /// </summary>
        public static Config Config { get; private set; }

        /// <summary>
        /// Static initializers run in textual order, so Events exists before HelpManager and
        /// ContentManager, whose constructors subscribe to it. Help subscribes before Content, so
        /// on PackagesChanged the help cache is cleared before the content reloads.
        /// </summary>
        public static EventManager Events = new EventManager ();
        public static HelpManager Help = new HelpManager ();
        public static PresentationManager Presentations = new PresentationManager ();
        public static PackageManager Packages = new PackageManager ();
        public static ModuleManager Modules = new ModuleManager ();
        public static UserManager Users = new UserManager ();
        public static ContentManager Content = new ContentManager ();
        public static UIManager UI = new UIManager ();
		    static Controllers.StartupController _startupController = null;

        public static void ConfigureApplication(Config config)
        {
            Config = config;

            Tracing.Trace("Initializing resources");
            Resources.Init();

            Tracing.Trace("Initializing tracking");
            TrackingManager.Init();

			Tracing.Trace("Initializing packages");
			Packages.Init();

			Tracing.Trace("Initializing notifications");
            NotificationManager.Init();

			Tracing.Trace("Initializing modules");
            Modules.Init();

			Tracing.Trace("Initializing theme manager");
            ThemeManager.Init();

            FolioUrlHandler.Register();
        }

        public static void LoadApplication(object context, Action<bool> callback, Action<int, int, string> UICallback)
        {
			// Created on the first call and reused by every later call.
			if (_startupController == null)
				_startupController = UI.GetUIController<StartupController>(UIControllerType.StartupController);

			// Wraps UICallback so that a null callback is simply ignored.
			_startupController.Load(context, callback, (int iTotal, int iCurrent, string sFile) => { if (UICallback != null) { UICallback(iTotal, iCurrent, sFile); } });
        }
    }
}
