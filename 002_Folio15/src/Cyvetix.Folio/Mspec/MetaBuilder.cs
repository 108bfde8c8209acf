/*
 * Builds a package folder and its Package.mspec manifest. The constructor creates a contents
 * subfolder, writes an XML skeleton, reads it back and fills the metadata element. The Add methods
 * then place files under contents and record file elements, or append caller-built nodes to the
 * content element. All edits go to the in-memory Xml, so the constructor must finish before any
 * Add method runs.
 */
using Cymetra.UI;
using System;
using System.IO;
using System.Xml.Linq;

namespace Cyvetix.Folio.Mspec
{
	public class MetaBuilder
	{
		/// <summary>
		/// The files element of Xml. It is assigned last in the constructor, and WriteFileElement
		/// appends to it.
		/// </summary>
		XElement _filesNode = null;
		const string _mspecFormat = @"<?xml version=""1.0""?>
                                    <package>
                                        <metadata />
                                        <files />
                                        <content />
                                    </package>";

		public string Folder { get; private set; }
		public string ContentsFolder { get; private set; }
		public string MspecFile { get; private set; }
		public Metadata Metadata { get; private set; }
		public XDocument Xml { get; private set; }

		public void AddFileAsPNG(Image image, string filename)
		{
			if (String.IsNullOrEmpty(filename))
			{
				throw new ArgumentNullException("filename");
			}

			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			// Saves straight into ContentsFolder, so the recorded target is just the contents
			// root.
			image.SaveAsPng(Path.Combine(ContentsFolder, filename));

			WriteFileElement(filename);
		}

		public void AddFile(string filename, string destPath)
		{
			if (String.IsNullOrEmpty(filename))
			{
				throw new ArgumentNullException("filename");
			}

			if (!File.Exists(filename))
			{
				throw new ArgumentException("Does not exist", "filename");
			}

			string launchFile = filename;
			string launchFileFilename = new FileInfo(launchFile).Name;
			// destPath is relative to ContentsFolder, and an empty destPath puts the copy at its
			// root.
			string pathToLaunchFile = Path.Combine(ContentsFolder, destPath);

			Directory.CreateDirectory(pathToLaunchFile);

			// File.Copy without overwrite throws if the same file name was already added to this
			// destPath.
			File.Copy(launchFile, Path.Combine(pathToLaunchFile, launchFileFilename));

			// For example, filename C:/in/app.exe with destPath bin copies to contents/bin/app.exe
			// and records src contents\bin\app.exe and target contents\bin.
			WriteFileElement(Path.Combine(destPath, launchFileFilename), destPath: destPath);
		}

		public void AddContent(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			Xml.Element("package").Element("content").Add(node);

			Update();
		}

		public MetaBuilder(Metadata metadata, string folder)
		{
			this.Folder = folder;
			this.Metadata = metadata;

			if (String.IsNullOrEmpty(folder))
			{
				throw new ArgumentNullException("folder");
			}

			if (metadata == null)
			{
				throw new ArgumentNullException("metadata");
			}

			if (!Directory.Exists(Folder))
			{
				throw new Exception(String.Format("Build folder doesn't exist: {0}", folder));
			}

			ContentsFolder = Folder + "/contents";

			Directory.CreateDirectory(ContentsFolder);

			MspecFile = Path.Combine(Folder, "Package.mspec");

			var mspec = String.Format(_mspecFormat, this.Metadata.Id, this.Metadata.Version, this.Metadata.Authors,
				this.Metadata.Description, this.Metadata.Summary, this.Metadata.Tags, this.Metadata.ReleaseNotes);

			// The skeleton is written to disk and read back, so Xml starts from the file's
			// package, metadata, files and content elements.
			File.WriteAllText(MspecFile, mspec);

			Xml = new XDocument();

			using (var package = File.OpenRead(Folder + "/Package.mspec"))
			{
				Xml = XDocument.Load(package);
			}

			XElement node = null;
			var meta = Xml.Element("package").Element("metadata");

			node = new XElement("id");
			node.Value = this.Metadata.Id;
			meta.Add(node);

			node = new XElement("version");
			node.Value = this.Metadata.Version;
			meta.Add(node);

			node = new XElement("authors");
			node.Value = this.Metadata.Authors;
			meta.Add(node);

			node = new XElement("description");
			node.Value = this.Metadata.Description;
			meta.Add(node);

			node = new XElement("summary");
			node.Value = this.Metadata.Summary;
			meta.Add(node);

			node = new XElement("tags");
			node.Value = this.Metadata.Tags;
			meta.Add(node);

			node = new XElement("releaseNotes");
			node.Value = this.Metadata.ReleaseNotes;
			meta.Add(node);

			// Cached here because WriteFileElement finds the files element through this field, not
			// through Xml.
			_filesNode = Xml.Element("package").Element("files");
		}

		void Update()
		{

		}

		void WriteFileElement(string srcPath, string destPath = "", string placeholderPath = "")
		{
			var node = new XElement("file");
			// Both paths are prefixed with contents, and forward slashes become backslashes, so an
			// empty destPath yields target contents.
			node.Add(new XAttribute("src", Path.Combine("contents", srcPath).Replace("/", "\\")));
			node.Add(new XAttribute("target", Path.Combine("contents", destPath).Replace("/", "\\")));

			if (!String.IsNullOrEmpty(placeholderPath))
			{
				node.Add(new XAttribute("placeholder", placeholderPath));
			}

			_filesNode.Add(node);

			Update();
		}
	}
}
