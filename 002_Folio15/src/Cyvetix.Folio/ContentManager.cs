/*
 * Owns the current Shell and rebuilds it from the shell package's content.xml whenever packages
 * change. LoadShellFromPackages parses the XML and collects buttons, hotspots, sections, modules
 * and themes. It then attaches modules to sections, applies shell options and config callbacks,
 * and reports progress through AppManager.Events. Unless it is only checking, it swaps the new
 * shell in. ParseModules then parses module items and runs the OnLoadModules callback.
 */
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Cymetra;
using Cymetra.And.Packaging;
using Cymetra.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Cyvetix.Folio
{
    /// <summary>
    /// Handles storage of the current application content, colors, both curernt and browsing packages.
    /// Parses values as required. Singleton.
    /// </summary>
    public class ContentManager : Parserbase
    {
        /// <summary>
        /// Never null: the constructor sets an empty Shell and loads only ever replace it.
        /// </summary>
        public Shell Shell { get; private set; }

        public ContentManager()
        {
            // create a new empty Shelll so that there is always a valid object to work with
            Shell = new Shell();

            // Every PackagesChanged triggers a full reload; Dispose removes this handler again.
            AppManager.Events.PackagesChanged += HandlePackagesChanged;
        }

        public override void Dispose()
        {
            AppManager.Events.PackagesChanged -= HandlePackagesChanged;
            base.Dispose(); // be sure to call this at the end!
        }

        void HandlePackagesChanged(object sender, EventArgs e)
        {
            this.Load();
        }

        public void Load()
        {
            LoadShellFromPackages(false); // load prod
			ThemeManager.EnsureCurrentTheme();
        }
			
		/// <summary>
		/// Builds and parses a shell without replacing Shell or running OnLoadSection. Progress
		/// events and the OnLoadShell and OnLoadModules callbacks still run.
		/// </summary>
		public bool Check()
		{
			return LoadShellFromPackages(true); // load to test, don't overwrite Shell
		}

        /// <summary>
        /// Shared by checks and real loads, so a Check made within three seconds also blocks a
        /// Load.
        /// </summary>
        private DateTime? LastShellUpdate = null;

        public bool LoadShellFromPackages(bool checkOnly)
        {
            // stop any hanging reload operations
            if (LastShellUpdate.HasValue)
            {
                var span = DateTime.Now.Subtract(LastShellUpdate.Value);
                // A call within 3 seconds of the previous accepted start returns false without
                // loading. For calls at 0 s, 2 s and 4 s, the first loads, the second returns
                // false, and the third loads again. The stamp is set before any work, so a failed
                // load also starts the window.
                if (span.TotalSeconds < 3)
                {
                    return false; // assume that we are still loading
                }
            }
            LastShellUpdate = DateTime.Now;

            // load from packages
            var sh = new Cyvetix.Folio.Api.Shell();
            // The path to content.xml inside the package named by the app's ShellPackageKey,
            // appended directly to the default package folder.
            var path = Cymetra.And.Packaging.Packager.DefaultPackageFolder + Config.FromApp().ShellPackageKey + @"/content.xml";

            var doc = new XDocument();
            try
            {
                var st = System.IO.File.ReadAllText(path, System.Text.Encoding.UTF8);
                // Every character outside U+0000 to U+007F is removed before parsing, so "café"
                // becomes "caf".
                var stchars = System.Text.RegularExpressions.Regex.Replace(st, "[^\\u0000-\\u007F]", string.Empty);
                doc = XDocument.Parse(stchars);
            }
            catch (Exception)
            {
                // A missing or unparsable file ends the load here, before Diagnostics or Shell are
                // touched.
                return false; // shell is not loaded! 
            }

            bool isError = false;
            var packagePath = "";

            // Progress is measured against 5 steps plus one per package. With 3 packages that is 8
            // steps, so the two updates report floor(100/8)=12 and floor(200/8)=25 percent.
            int packagesStepCount = 5;
            int loadedCount = 0;

            Diagnostics.Items.Clear();
            Diagnostics.WriteInfo("Using path '{0}'", Packager.DefaultPackageFolder);

            try
            {
                AppManager.Events.FireContentLoadingUpdate("Loading", 0);

                var packages = AppManager.Packages.PackageContexts;
                packagesStepCount += (packages.Count());

                Diagnostics.WriteInfo("{0} packages found", packages.Count());

                // With no packages, Reference keeps its previous buttons and hotspots, and the new
                // shell gets only the option processing below.
                if (packages.Count() > 0)
                {
                    //package-level resources
                    Reference.Buttons.Clear();
                    Reference.Hotspots.Clear();

                    // only works with v2 packages
                    var package = packages.Where(o => o.Id.EndsWith("-v2")).FirstOrDefault();

                    // Only the first package whose Id ends in "-v2" supplies content.
                    foreach (var buttonRef in package.FindButtonRefs(doc))
                        Reference.Buttons.Add(buttonRef);
                    foreach (var hotspotRef in package.FindHotspotRefs(doc))
                        Reference.Hotspots.Add(hotspotRef);

                    //find all nav items, shell items, modules, themes
                    foreach (var section in package.FindSections(doc))
                        sh.Sections.Add(section);
                    foreach (var module in package.FindModules(doc))
                        sh.Modules.Add(module);
                    // packagePath stays empty unless FindShell succeeds; icon and help-image paths
                    // are resolved against it.
                    if (package.FindShell(doc, ref sh))
                        packagePath = package.Path;

                    sh.Themes.AddRange(package.FindThemes(doc));

                    Diagnostics.WriteInfo("{0} sections found", sh.Sections.Count);

                    // assign module instances to sections
                    sh.Sections.Sort(delegate(Section x, Section y)
                    {
                        // Sections sort by ascending Order. List.Sort is not stable, so sections
                        // with equal Orders keep no guaranteed sequence.
                        if (x.Order < y.Order) return -1;
                        else if (x.Order > y.Order) return 1;
                        else return 0;
                    });

                    foreach (var n in sh.Sections)
                    {
                        
                        Diagnostics.WriteInfo("Section '{0}', order={1}", n.Title, n.Order);
                        n.Modules.AddRange(FindSectionModules(sh, n.Id));
                    }

                    // trigger a callback that can be used to modify loaded content
                    if (!checkOnly)
                    {
                        // OnLoadSection lets the app adjust each section, but only during real
                        // loads.
                        foreach (var n in sh.Sections)
                        {
                            if (AppManager.Config.OnLoadSection != null)
                                AppManager.Config.OnLoadSection(n);
                        }
                    }

                    //load progress
                    AppManager.Events.FireContentLoadingUpdate("Sections loaded", (int)Math.Floor(((loadedCount += 1) * 100.0 / packagesStepCount)));
                }

                //re-process options now that all options and installed packages are loaded. allows for lazy defauls based on other options
                sh.Title = sh.Options.GetAsString("title", sh.Title);
                // Shell options override the properties read from the XML, falling back to the
                // current value when an option is absent.
                sh.SubTitle = sh.Options.GetAsString("subtitle", sh.SubTitle);
                sh.Name = sh.Options.GetAsString("name", sh.Name);
                sh.Identifier = sh.Options.GetAsString("identifier", sh.Identifier);
                sh.Description = sh.Options.GetAsString("description", sh.Description);
                var iconpath = sh.Options.GetAsString("icon", "");
                if (!string.IsNullOrEmpty(iconpath))
				{
					iconpath = MakeFileValue(packagePath, iconpath, "", false); // block remote file loads!
					if (!string.IsNullOrEmpty(iconpath))
						sh.IconImage = Image.FromFile(iconpath);
				}

                sh.Options.SetAsFile("help-image", MakeFileValue(packagePath, sh.Options.GetAsString("help-image", ""), "", false));

                sh.KioskSettings.PostLoad(sh, Diagnostics);
            }
            catch (Exception e)
            {
                // Errors are recorded rather than rethrown, so OnLoadShell still runs and a real
                // load still replaces Shell with the partly built one.
                Diagnostics.WriteWarning("Unhandled exception: {0}", e.Message);
                isError = true;
            }

            // trigger a callback that can be used to modify loaded content
            try
            {
                if (AppManager.Config.OnLoadShell != null)
                    AppManager.Config.OnLoadShell(sh);
            }
            catch (Exception e)
            {
                Diagnostics.WriteWarning("Unhandled exception in OnLoadShell: {0}", e.Message);
                isError = true;
            }

            // events
            AppManager.Events.FireContentLoadingUpdate("Shell loaded", (int)Math.Floor(((loadedCount += 1) * 100.0 / packagesStepCount)));

			// Disposes the previous shell before replacing it; Check never reaches this, so the
			// live shell is untouched.
			if (!checkOnly)
			{
				if (Shell != null)
					Shell.Dispose();
				Shell = sh;
			}

			ParseModules(sh);

			// Errors are logged only for real loads; both modes return false on error.
			if (!checkOnly && isError)
				Logging.NewEvent().Text("Error loading shell").Tags("error").Post();

            return !isError;
        }

        /// <summary>
        /// Re-parses the current shell's modules in place, then notifies listeners on the main
        /// thread.
        /// </summary>
        public void ReloadModuleItems()
        {
            ParseModules(Shell);
            AppManager.Events.FireModuleItemsChanged();
        }

        /// <summary>
        /// Items are parsed for every module before the sections pass reads them.
        /// </summary>
        internal void ParseModules(Shell shell)
        {
            //load modules
            foreach (var m in shell.Modules) { m.ParseItems(); }

            // load sections
            foreach (var m in shell.Modules.Where(m => m.Type == "sections"))
            {
                foreach (var item in m.Items)
                {
                    // Each item of a "sections" module is treated as a Section and gets the
                    // modules whose Section matches its Id.
                    var sec = item as Section;
                    sec.Modules.AddRange(FindSectionModules(shell, sec.Id));
                }
            }

            // A failing OnLoadModules is logged as a warning and does not mark the load as failed.
            try
            {
                if (AppManager.Config.OnLoadModules != null)
                    AppManager.Config.OnLoadModules(shell);
            }
            catch (Exception e)
            {
                Diagnostics.WriteWarning("Unhandled exception in OnLoadModules: {0}", e.Message);
            }
        }

        /// <summary>
        /// Matches each module's Section against sectionId ignoring case, so "Home" and "home"
        /// select the same modules, and returns them sorted by ascending Order.
        /// </summary>
        internal List<Module> FindSectionModules(Shell shell, string sectionId)
        {
            sectionId = sectionId.ToLower();

            var list = new List<Module>();

            foreach (var m in shell.Modules)
                if (m.Section.ToLower() == sectionId)
                    list.Add(m);

            // sort the modules as requested
            list.Sort(delegate(Module x, Module y)
            {
                if (x.Order < y.Order) return -1;
                else if (x.Order > y.Order) return 1;
                else return 0;
            });

            return list;
        }
    }
}
