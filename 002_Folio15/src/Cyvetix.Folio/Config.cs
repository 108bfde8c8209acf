/*
 * Holds the app-wide settings and fills them from the bundled Config.xml asset. FromApp is the
 * only way to build one: it uses the private constructor, reads Version from the app bundle, and
 * then lets ConfigParser overwrite the defaults from the XML's shell, options and packages
 * sections. If the asset is missing or cannot be parsed, the parser logs a warning and returns
 * early, so every field keeps its default. RegisterController keeps one Type per UIControllerType,
 * and UIManager later instantiates that Type by reflection.
 */
using System;
using System.Collections.Generic;
using Cyvetix.ContentParsers;
using Cymetra;

namespace Cyvetix.Folio
{
    //-----------------------------------------------------------------------------
    //  Config
    //-----------------------------------------------------------------------------
    //
    public class Config
	{
		/// <summary>
		/// These readonly references are never replaced, only their fields are filled.
		/// TrackingManager treats the Loggr side as enabled only when both LogKey and ApiKey are
		/// non-empty.
		/// </summary>
		public readonly LoggrConfig      Loggr           = new LoggrConfig();
        public readonly UrbanAirshipConfig UrbanAirship  = new UrbanAirshipConfig();
        public readonly FlurryConfig     Flurry          = new FlurryConfig();

        /// <summary>
        /// The parser adds one entry for each package element, taking Id and Version from
        /// attributes and Path from the element's text.
        /// </summary>
        public readonly List<PreinstallPackage> PreinstalledPackages = new List<PreinstallPackage>();

		public VersionInfo         Version;
		
		public Action<Api.Shell>   OnLoadShell;
		public Action<Api.Shell>   OnLoadModules;
		public Action<Api.Section> OnLoadSection;
		public Action<Api.ISectionController> OnShowSection;
		
		/// <summary>
		/// This stays empty when there is no shell section. When the section exists, an id without
		/// a hyphen gets "-v2" appended, so "main" becomes "main-v2" and a missing id becomes
		/// "-v2".
		/// </summary>
		public string        ShellPackageKey           = "";
		public string        ShellPackageServer        = "";
		public bool          ShellRequiresWifi         = true;
		public bool          ShellAutoUpdate           = false;
        /// <summary>
        /// The field defaults to false, but the parser passes true as the default for the
        /// checkserver attribute, so it becomes true whenever a shell section exists without that
        /// attribute.
        /// </summary>
        public bool          ShellAutoUpdateCheckServer= false;
		public OptionsList   Options                   = new OptionsList();

        /// <summary>
        /// This is internal so that UIManager.GetUIController can read it directly.
        /// </summary>
        internal Dictionary<UIControllerType, Type> _controllerRegistry = new Dictionary<UIControllerType, Type>();

		/// <summary>
		/// The constructor is private so that instances come only from FromApp, with Version and
		/// the parsed values already applied.
		/// </summary>
		private Config()
		{}

		public static Config FromApp()
		{
			var config = new Config();
            // Version is set before parsing, and the parser does not touch it.
            config.Version = VersionInfo.FromAppBundle();
			new ConfigParser().ParseAppConfig(ref config);

			return config;
		}
        
        /// <summary>
        /// A later registration for the same UIControllerType replaces the earlier one, so the last
        /// call wins. The Type is not checked here; a mismatch only shows up when GetUIController
        /// casts the instance it creates.
        /// </summary>
        public void RegisterController(Type type, UIControllerType uiType)
        {
            if (_controllerRegistry.ContainsKey(uiType))
            {
                _controllerRegistry[uiType] = type;
                return;
            }

            _controllerRegistry.Add(uiType, type);
        }

	}

    //-----------------------------------------------------------------------------
    //  LoggrConfig
    // 
    public class LoggrConfig
	{
		public string LogKey  = "";
		public string ApiKey = "";
	}

    //-----------------------------------------------------------------------------
    //  UrbanAirshipConfig
    // 
    public class UrbanAirshipConfig
    {
        public string AppKey = "";
        public string AppSecret = "";
    }

    //-----------------------------------------------------------------------------
    //  FlurryConfig
    //  
    public class FlurryConfig
	{
		public string AppKey = "";
	}
		
    //-----------------------------------------------------------------------------
    //  Preinstalled package
    //  
    public class PreinstallPackage
    {
        public string Id;
        public string Version;
        public string Path;
    }

    //-----------------------------------------------------------------------------
    //  ConfigParser
    //  Folio Config Parser
    //
    internal class ConfigParser : Parserbase
    {
        
        //-------------------------------------------------------------------------
        //  ParseAppConfig
	    //
        public void ParseAppConfig(ref Config config)
        {
            // GetConfigFile returns null for any load failure. In that case the config is left
            // entirely at its defaults.
            var doc = GetConfigFile();
            if (doc == null)
            {
                Diagnostics.WriteWarning("Could not load ");   
                return;
            }
                        
            // The code expects the document to have a folio root element. It checks the shell
            // section for null but does not check root.
            var root = doc.Element("folio");
            var shellSection = root.Element("shell");
            if (shellSection != null)
            {
                    string id = LoadChildValue(shellSection, "id", false, ""); //for backwards compatibility, add "-v2" to end of shell ID
                    // Only the presence of a hyphen is tested, so an id such as "main-v3" is kept
                    // as it is.
                    if (!id.Contains("-")) { id = id+"-v2"; }
                    config.ShellPackageKey = id;
                    
                    config.ShellPackageServer = LoadChildValue(shellSection, "server", false, "");
                    // The default for requirewifi is true and the default for autoupdate is false,
                    // which match the field defaults in Config.
                    config.ShellRequiresWifi = LoadChildValue(shellSection, "requirewifi", false, true);
                    config.ShellAutoUpdate = LoadChildValue(shellSection, "autoupdate", false, false);

                    //If true, system will check the server as to wether there is a new shell and will only download it if there's an update.
                    //If false, system will always download the shell on app launch. Default behavior is true.
                    config.ShellAutoUpdateCheckServer = LoadChildAttribute(shellSection, "autoupdate", "checkserver", false, true);
                    
            }

            LoadOptions(root, ref config.Options);

			var packagesSection = root.Element("packages");
			var items = TryParseItems(packagesSection, "package", false);
			foreach (var xml in items)
			{
				// Both attributes are passed true, while path is XElement.Value, which is the
				// concatenated text content of the element.
				string id      = LoadAttribute(xml, "id", true);
				string version = LoadAttribute(xml, "version", true);
                string path    = xml.Value;

                config.PreinstalledPackages.Add(new PreinstallPackage() {
                    Id = id,
                    Version = version,
                    Path = path
                });
			}
        }

        /// <summary>
        /// Any exception, whether from a missing asset or malformed XML, is caught and logged with
        /// its message, and the method then returns null. XDocument.Load reads the whole stream
        /// before the using block disposes it.
        /// </summary>
        private System.Xml.Linq.XDocument GetConfigFile()
        {
            try
            {
                using (var stream = Cymetra.App.Current.Assets.Open("Config.xml"))
                {
                    return System.Xml.Linq.XDocument.Load(stream);
                }
            }
            catch (Exception ex)
            {
                Diagnostics.WriteWarning("Could not load  because of XML errors: " + ex.Message);
            }
            return null;
        }
    }
}
