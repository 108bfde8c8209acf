/*
 * Talks to a package server over the NuGet v2 HTTP API and builds package files locally.
 * SemanticVersion turns version text into a System.Version so that server versions compare
 * numerically, and PackageRef carries a package's metadata together with its local file. Packager
 * keeps the server URL and one HttpClient for its whole life, so it should be disposed when done.
 * Its three operations are independent and each blocks the calling thread until the request or the
 * zip file is finished. PackPackage returns a PackageRef whose Path can then be handed to
 * PushPackage.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Xml.Linq;
using ICSharpCode.SharpZipLib.Zip;

namespace Cymetra.And.Packaging
{
    /// <summary>
    /// A package version: "major.minor[.build[.revision]][-prerelease]".
    /// </summary>
    public class SemanticVersion
    {
        /// <summary>
        /// The text exactly as given, minus surrounding whitespace, so ToString keeps any
        /// prerelease or build suffix.
        /// </summary>
        private readonly string _text;

        public SemanticVersion(string version)
        {
            _text = version.Trim();
            // Only the part before the first '-' or '+' is compared; "1.2.3-beta+7" gives "1.2.3".
            var numbers = _text.Split('-', '+')[0];
            // System.Version needs at least two parts, so "3" becomes "3.0"; text it still cannot
            // read, such as "1.x", makes the Version constructor throw.
            Version = new Version(numbers.Contains('.') ? numbers : numbers + ".0");
        }

        public Version Version { get; private set; }

        public override string ToString()
        {
            return _text;
        }
    }

    /// <summary>
    /// What is known of a package: its metadata and, when it is on this device, its file.
    /// </summary>
    public class PackageRef
    {
        public string Id { get; set; }
        public SemanticVersion Version { get; set; }
        public string Authors { get; set; }
        public string Description { get; set; }
        public string Summary { get; internal set; }
        public string ReleaseNotes { get; set; }
        public string Tags { get; set; }
        public DateTime? DatePublished { get; set; }
        public long TotalBytes { get; set; }
        public bool IsInstalled { get; set; }
        public string Path { get; set; }
    }

    /// <summary>
    /// Client of a package server (NuGet v2 protocol: {server}/api/v2/...): asks for the latest version of a
    /// package, packs a package from an .mspec manifest and pushes a package file. Installed packages live in
    /// DefaultPackageFolder/{id}/.
    /// </summary>
    public class Packager : IDisposable
    {
        private readonly string _server;
        private readonly HttpClient _http = new HttpClient();

        public Packager(string packageServerUrl)
            : this(packageServerUrl, DefaultPackageFolder)
        {
        }

        public Packager(string packageServerUrl, string packageFolder)
        {
            _server = (packageServerUrl ?? "").TrimEnd('/');
            PackageFolder = packageFolder;
        }

        public static string DefaultPackageFolder
        {
            // Ends in "/" so that callers can append "{id}/" directly.
            get { return System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "packages") + "/"; }
        }

        public string PackageFolder { get; private set; }

        /// <summary>
        /// The highest version of the package on the server; null when the server has none.
        /// </summary>
        public SemanticVersion GetLatestVersion(string packageId)
        {
            // Blocks on .Result; the id is URL-escaped and then placed inside OData single quotes.
            using (var response = _http.GetAsync(_server + "/api/v2/FindPackagesById()?id='" + Uri.EscapeDataString(packageId) + "'").Result)
            {
                // A 404 means no package with that id, which is reported as null rather than as an
                // exception.
                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                    return null;
                response.EnsureSuccessStatusCode();
                var feed = XDocument.Parse(response.Content.ReadAsStringAsync().Result);
                // Matches a leaf element named Version in any XML namespace. Sorting by
                // System.Version is numeric, so "10.0" beats "2.0" where text order would not; an
                // empty feed gives null.
                return feed.Descendants().Where(e => e.Name.LocalName == "Version" && !e.HasElements)
                    .Select(e => new SemanticVersion(e.Value))
                    .OrderByDescending(v => v.Version)
                    .FirstOrDefault();
            }
        }

        /// <summary>
        /// Packs the manifest's metadata, its content.xml and the files it lists into {id}.{version}.mpkg in outputFolder.
        /// </summary>
        public PackageRef PackPackage(string mspecPath, string outputFolder)
        {
            var folder = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(mspecPath));
            var package = XDocument.Load(mspecPath).Root;
            var meta = package.Element("metadata");
            // A missing element reads as "". The manifest must have a metadata element, otherwise
            // this lambda throws on its first call.
            Func<string, string> value = name => (string)meta.Element(name) ?? "";
            var id = value("id");

            Directory.CreateDirectory(outputFolder);
            // For example, id "Menu" and version "1.2" give "Menu.1.2.mpkg"; an existing file of
            // that name is overwritten.
            var packagePath = System.IO.Path.Combine(outputFolder, id + "." + value("version") + ".mpkg");
            using (var zip = new ZipOutputStream(File.Create(packagePath)))
            {
                Action<string, string> add = (source, entryName) =>
                {
                    // Zip entry names always use '/' even when the manifest gives Windows paths.
                    zip.PutNextEntry(new ZipEntry(entryName.Replace('\\', '/')));
                    using (var file = File.OpenRead(source))
                        file.CopyTo(zip);
                    zip.CloseEntry();
                };
                // The manifest is stored under the package id whatever its file name on disk.
                add(mspecPath, id + ".mspec");
                var contentXml = System.IO.Path.Combine(folder, "content.xml");
                if (File.Exists(contentXml))
                    add(contentXml, "content.xml");
                foreach (var file in package.Elements("files").Elements("file"))
                {
                    var src = ((string)file.Attribute("src")).Replace('\\', '/');
                    var target = ((string)file.Attribute("target") ?? "").Replace('\\', '/');
                    // Paths are resolved against the manifest's folder. With src "img\a.png" and
                    // target "media", the entry is "media/a.png"; with no target it is just
                    // "a.png".
                    add(System.IO.Path.Combine(folder, src), System.IO.Path.Combine(target, System.IO.Path.GetFileName(src)));
                }
            }

            // Built only after the zip stream is closed, so TotalBytes is the final file size.
            return new PackageRef
            {
                Id = id,
                Version = new SemanticVersion(value("version")),
                Authors = value("authors"),
                Description = value("description"),
                Summary = value("summary"),
                ReleaseNotes = value("releaseNotes"),
                Tags = value("tags"),
                DatePublished = DateTime.Now,
                TotalBytes = new FileInfo(packagePath).Length,
                IsInstalled = false,
                Path = packagePath
            };
        }

        /// <summary>
        /// Uploads the package file to the server with the API key.
        /// </summary>
        public void PushPackage(string packagePath, string apiKey)
        {
            using (var content = new MultipartFormDataContent())
            using (var request = new HttpRequestMessage(HttpMethod.Put, _server + "/api/v2/package"))
            {
                // The whole file is read into memory and sent as the form field "package".
                content.Add(new ByteArrayContent(File.ReadAllBytes(packagePath)), "package", System.IO.Path.GetFileName(packagePath));
                request.Content = content;
                request.Headers.Add("X-NuGet-ApiKey", apiKey);
                // Any non-success status throws HttpRequestException.
                using (var response = _http.SendAsync(request).Result)
                    response.EnsureSuccessStatusCode();
            }
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }
}
