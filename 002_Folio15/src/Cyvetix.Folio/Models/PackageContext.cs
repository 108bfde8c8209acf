/*
 * Reads an installed package's content.xml from the package folder and turns its root content
 * element into model objects. ContentXml loads the file fresh on each access, so the Find methods
 * that take an XDocument let a caller parse once and reuse it. Each of them checks for the content
 * element and hands it to a dedicated parser or repository. Modules, Issues, IsInstalled and
 * HasContent instead cache their results in fields on first use. Dispose only disposes the cached
 * Modules list; modules returned by the Find methods are not tracked here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Cymetra.And.Packaging;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Parsers;
using Cyvetix.Folio.Repositories;
using Cyvetix.ContentParsers;
using Cymetra.Assets;

namespace Cyvetix.Folio.Models
{
	public class PackageContext : ParserBase
	{
        /// <summary>
        /// Filled lazily by Modules and disposed with this context; reset to null on Dispose, so a
        /// later access to Modules would build it again.
        /// </summary>
        private List<Module> _modules;
        private List<string> _issues;
        /// <summary>
        /// Holds the last document read by ContentXml; it is replaced on every access rather than
        /// reused as a cache.
        /// </summary>
        private XDocument _content;
        /// <summary>
        /// Null until first computed, so these nullable flags can record that a check has already
        /// run, including a false result.
        /// </summary>
        private bool? _isInstalled;
        private bool? _hasContent;

        public PackageContext(string packageId)
            : base()
        {
            Id = packageId;
        }

        /// <summary>
        /// Disposes each cached module before clearing the list, then calls the base Dispose.
        /// </summary>
        public override void Dispose()
        {
            if (_modules != null)
            {
                foreach (var module in _modules)
                {
                    module.Dispose();
                }

                _modules.Clear();
                _modules = null;
            }

            base.Dispose();
        }

        public string Id { get; private set; }
        
        public string Path
        {
            // Folder path with a trailing slash: package id abc gives DefaultPackageFolder
            // followed by abc/, and content.xml is read relative to it.
            get { return Packager.DefaultPackageFolder + this.Id + "/"; }
        }

        public XDocument ContentXml
        {
            get
            {
                // Starts from an empty document, so an uninstalled package yields a document with
                // no root rather than null.
                _content = new XDocument();

                if (this.IsInstalled)
                {
                    try
                    {
                        // Opened and parsed on every read of this property, so each access
                        // re-reads the file from disk.
                        using (FileStream stream = File.OpenRead(this.Path + "content.xml"))
                        {
                            _content = XDocument.Load(stream);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An empty or rootless file is recognised by its exception message,
                        // treated as an empty package, and returns the empty document. Any other
                        // failure clears the field and throws a new exception carrying the package
                        // id and the original message.
                        if (ex.Message.StartsWith("Document element did not appear.") || ex.Message.StartsWith("Root element is missing."))
                        {
                            // ignore - this is just an empty package.
                        }
                        else
                        {
                            _content = null;
                            throw new Exception(string.Format("Content could not be read for package '{0}': {1}", this.Id, ex.Message));
                        }
                    }
                }

                return _content;
            }
        }

        /// <summary>
        /// Fills the given shell from the content's shell element: options, command buttons,
        /// presentation, user and kiosk settings, and optional release notes. Returns false and
        /// leaves the shell untouched when the content or shell element is missing.
        /// </summary>
        public bool FindShell(XDocument xdoc, ref Shell shell)
        {
            bool shellParsed = false;

            if (this.HasContentElement(xdoc))
            {
                XElement shellElement = xdoc.Element("content").Element("shell");

                if (shellElement != null)
                {
                    shell.ContentXml = shellElement;
                    shell.Path = this.Path;
                    
                    base.LoadOptions(shell.ContentXml, ref shell.Options);

                    CommandButtonParser commandButtonParser = new CommandButtonParser();
                    List<CommandButton> buttons = new List<CommandButton>();
                    commandButtonParser.LoadFromXml(shell.ContentXml, this.Id, this.Path, true, ref buttons);
                    shell.Buttons.AddRange(buttons);

                    PresentationSettingsParser presentationSettingsParser = new PresentationSettingsParser();
                    // Settings are copied into locals because C# cannot pass a property as a ref
                    // argument.
                    var presentationSettings = shell.PresentationSettings;
                    // Element returns null when the presentations child is absent, and the parser
                    // receives that null as is; the users and kiosk calls below behave the same
                    // way.
                    presentationSettingsParser.LoadFromXml(shell.ContentXml.Element("presentations"), this.Id, this.Path, ref presentationSettings);

                    UserSettingsParser userSettingsParser = new UserSettingsParser();
                    var userSettings = shell.UserSettings;
                    userSettingsParser.LoadFromXml(shell.ContentXml.Element("users"), this.Id, this.Path, ref userSettings);

                    KioskSettingsParser kioskSettingsParser = new KioskSettingsParser();
                    var kioskSettings = shell.KioskSettings;
                    kioskSettingsParser.LoadFromXml(shell.ContentXml.Element("kiosk"), this.Id, this.Path, ref kioskSettings);

                    XElement releaseNotesElement = shell.ContentXml.Element("releasenotes");

                    if (releaseNotesElement != null)
                    {
                        shell.WelcomeTextDateEntered = this.LoadChildValue(releaseNotesElement, "dateentered", false, "");
                        shell.WelcomeText = this.LoadChildValue(releaseNotesElement, "body", false, "");
                    }

                    shellParsed = true;
                }
            }

            return shellParsed;
        }

        /// <summary>
        /// Returns an empty list when the document has no content element; otherwise the
        /// repository's list replaces it.
        /// </summary>
        public List<Section> FindSections(XDocument xdoc)
        {
            List<Section> sections = new List<Section>();

            if (this.HasContentElement(xdoc))
            {
                SectionRepository sectionRepository = new SectionRepository();
                sections = sectionRepository.LoadFromXml(xdoc.Element("content"), this.Id, this.Path);
            }

            return sections;
        }

        public List<Module> FindModules(XDocument xdoc)
        {
            List<Module> modules = new List<Module>();

            if (this.HasContentElement(xdoc))
            {
                // One Module per module element, identified by its id attribute; a module element
                // without an id attribute throws NullReferenceException on Value.
                foreach (XElement moduleEl in xdoc.Element("content").Elements("module"))
                {
                    Module module = new Module(xdoc, this, moduleEl.Attribute("id").Value);
                    modules.Add(module);
                }
            }

            return modules;
        }

        /// <summary>
        /// Unlike the Find methods that take a document, this one checks HasContent and reads
        /// ContentXml itself, which loads the file again.
        /// </summary>
        public List<TagSet> FindTagSets()
        {
            List<TagSet> tagSets = new List<TagSet>();

            if (this.HasContent)
            {
                TagSetRepository tagSetRepository = new TagSetRepository();
                tagSets = tagSetRepository.LoadFromXml(ContentXml.Element("content"), this.Id, this.Path);
            }

            return tagSets;
        }

        /// <summary>
        /// Same pattern as FindTagSets: HasContent decides, and ContentXml re-reads the file for
        /// the parser.
        /// </summary>
        public List<Asset> FindAssets()
        {
            List<Asset> assets = new List<Asset>();

            if (this.HasContent)
            {
                AssetsParser assetsParser = new AssetsParser();
                assets.AddRange(assetsParser.ParseAssets(this.Id, this.Path, this.ContentXml.Element("content"), ""));
            }

            return assets;
        }

        public List<CommandButton> FindButtonRefs(XDocument xdoc)
        {
            List<CommandButton> buttons = new List<CommandButton>();

            if (this.HasContentElement(xdoc))
            {
                CommandButtonParser commandButtonParser = new CommandButtonParser();
                commandButtonParser.LoadFromXml(xdoc.Element("content"), this.Id, this.Path, false, ref buttons);
            }

            return buttons;
        }

        public List<CommandHotspot> FindHotspotRefs(XDocument xdoc)
        {
            List<CommandHotspot> hotspots = new List<CommandHotspot>();

            if (this.HasContentElement(xdoc))
            {
                CommandHotspotParser commandHotspotParser = new CommandHotspotParser();
                commandHotspotParser.LoadFromXml(xdoc.Element("content"), this.Id, this.Path, false, ref hotspots);
            }

            return hotspots;
        }

        public List<Theme> FindThemes(XDocument xdoc)
        {
            List<Theme> themes = new List<Theme>();

            if (this.HasContentElement(xdoc))
            {
                ThemeParser themeParser = new ThemeParser();
                themes = themeParser.LoadThemesFromXml(xdoc.Element("content"), this.Id, this.Path);
            }

            return themes;
        }

        public List<Module> FindSectionModules(XDocument xdoc, string sectionId)
        {
            List<Module> modules = new List<Module>();

            if (this.HasContentElement(xdoc))
            {
                // Filters modules by their section attribute; a module element lacking that
                // attribute throws once the query is enumerated.
                var els = xdoc.Element("content").Elements("module").Where(el => el.Attribute("section").Value == sectionId);

                if (els != null)
                {
                    foreach (var moduleEl in els)
                    {
                        Module module = new Module(xdoc, this, moduleEl.Attribute("id").Value);
                        modules.Add(module);
                    }
                }
            }

            return modules;
        }

        /// <summary>
        /// Built once from the installed content and kept until Dispose. ContentXml is read once
        /// for the loop and again for each Module, so with three module elements the file is read
        /// four times, plus once for HasContent on first use.
        /// </summary>
        public List<Module> Modules
        {
            get
            {
                if (_modules == null)
                {
                    _modules = new List<Module>();

                    if (this.HasContent)
                    {
                        foreach (XElement moduleEl in this.ContentXml.Element("content").Elements("module"))
                        {
                            Module module = new Module(this.ContentXml, this, moduleEl.Attribute("id").Value);
                            _modules.Add(module);
                        }
                    }
                }

                return _modules;
            }
        }

        /// <summary>
        /// Cached list of issue id attributes in document order; empty when the package is not
        /// installed or has no content element.
        /// </summary>
        public List<string> Issues
        {
            get
            {
                if (_issues == null)
                {
                    _issues = new List<string>();

                    if (this.HasContent)
                    {
                        foreach (XElement issueEl in this.ContentXml.Element("content").Elements("issue"))
                        {
                            string issueId = issueEl.Attribute("id").Value;
                            _issues.Add(issueId);
                        }
                    }
                }

                return _issues;
            }
        }

        public bool IsInstalled
        {
            get
            {
                // Checked only once, so a content.xml installed after the first check is not seen
                // by this instance.
                if (!_isInstalled.HasValue)
                    _isInstalled = File.Exists(this.Path + "content.xml");

                return _isInstalled.Value;
            }
        }

        /// <summary>
        /// Only checks for a root named content; xdoc must not be null.
        /// </summary>
        public bool HasContentElement(XDocument xdoc)
        {
            return xdoc.Element("content") != null;
        }

        public bool HasContent
        {
            get
            {
                // Uninstalled packages give false without reading the file; otherwise the result
                // of one parse is cached, so later edits to content.xml do not change it.
                if (!_hasContent.HasValue)
                {
                    if (!IsInstalled)
                        _hasContent = false;
                    else
                        _hasContent = this.ContentXml.Element("content") != null;
                }

                return _hasContent.Value;
            }
        }
	}
}
