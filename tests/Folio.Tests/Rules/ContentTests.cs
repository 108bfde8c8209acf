/*
 * Tests of the content parsing and model rules, each building its own input: inline XML goes
 * through Parserbase.LoadOptions and PackageContext's Find methods, and the typed option values,
 * kept sections, filtered modules and theme colours are checked. A stub repository checks the
 * thumbnail fallback. Tag lookup and user templates are tested on plain objects. A hand-built PDF
 * checks that pages are counted through a compressed object stream. Only the package folder and a
 * temp file touch the disk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Cymetra.UI;
using Cyvetix.ContentParsers;
using Cyvetix.Folio.Api;
using Cyvetix.Folio.Models;
using Xunit;

namespace Folio.Tests.Rules
{
	public class ContentTests
	{
		/// <summary>
		/// Loads no items and has no default item, so only ResolveThumbnail is exercised; Thumbnail
		/// passes it an empty first argument and true.
		/// </summary>
		class Items : ModuleItemRepository
		{
			protected override List<ModuleItem> LoadItems(Module module) { return new List<ModuleItem>(); }
			protected override ModuleItem GetDefaultItem(Module module) { return null; }
			public string Thumbnail(string full) { return ResolveThumbnail("", full, true); }
		}

		[Fact]
		public void Options_are_read_typed_and_fall_back_to_their_defaults()
		{
			var options = new OptionsList();
			// Both calls fill the same list through ref, so keys from the options block and the
			// metadata block end up side by side, as the reward assertion shows.
			new Parserbase().LoadOptions(XElement.Parse("<module><options><option key=\"enabled\">Yes</option><option key=\"order\">x</option>" +
				"<option key=\"c\">#6B3A1E</option><option key=\"ca\">#806B3A1E</option><option key=\"bad\">#GG</option></options></module>"), ref options);
			new Parserbase().LoadOptions(XElement.Parse("<metadata><meta key=\"reward\">Free coffee</meta></metadata>"), ref options);

			Assert.True(options.GetAsBool("enabled", false));
			Assert.True(options.GetAsBool("missing", true));
			// "x" is not an integer, so the default 7 comes back.
			Assert.Equal(7, options.GetAsInt("order", 7));
			Assert.Equal(Color.FromRGB(0x6B, 0x3A, 0x1E), options.GetAsColor("c", Color.Gray));
			// With eight hex digits the first pair is the alpha, so #806B3A1E gives alpha 0x80
			// over 6B 3A 1E.
			Assert.Equal(Color.FromRGBA(0x6B, 0x3A, 0x1E, 0x80), options.GetAsColor("ca", Color.Gray));
			Assert.Equal(Color.Gray, options.GetAsColor("bad", Color.Gray));
			Assert.Equal("Free coffee", options.GetAsString("reward"));
			// The colour handed to ToJSON is written under caption-color: white gives "#FFFFFF".
			Assert.Contains("\"caption-color\":\"#FFFFFF\"", options.ToJSON(Color.FromRGB(255, 255, 255)));
		}

		[Fact]
		public void A_content_xml_gives_the_shell_sections_with_their_images_and_order_modules_themes_and_kiosk_settings()
		{
			// A GUID in the name gives each run its own package folder.
			var package = new PackageContext("cafe" + System.Guid.NewGuid().ToString("N") + "-v2");
			Directory.CreateDirectory(package.Path);
			// Only s.png is written; none.png is left absent so that the missing-file cases can be
			// checked.
			File.WriteAllText(package.Path + "s.png", "png");
			var doc = XDocument.Parse("<content><shell><options><option key=\"title\">Cafe</option></options>" +
				"<kiosk><options><option key=\"logo-image\">/s.png</option><option key=\"overlay-image-landscape\">none.png</option></options></kiosk>" +
				"<releasenotes><dateentered>2026-01-01</dateentered><body>New</body></releasenotes></shell>" +
				"<themes><theme id=\"default\" title=\"Default\"><options><option key=\"caption-color\">#102030</option></options></theme></themes>" +
				"<section id=\"b\" title=\"Second\" order=\"2\" full=\"s.png\" /><section id=\"c\" full=\"none.png\" /><section id=\"a\" title=\"First\" full=\"s.png\"><options><option key=\"order\">1</option></options></section>" +
				"<module id=\"m1\" type=\"va-html\" section=\"b\" order=\"1\" title=\"One\" /><module id=\"m2\" type=\"va-url\" section=\"a\" order=\"1\" title=\"Two\" /></content>");
			var shell = new Shell();

			Assert.True(package.FindShell(doc, ref shell));
			var sections = package.FindSections(doc);
			var themes = package.FindThemes(doc);

			Assert.Equal("Cafe", shell.Options.GetAsString("title"));
			Assert.Equal("New", shell.WelcomeText);
			// Section c, with no title and an image file that is not there, is left out. The rest
			// keep document order rather than being sorted by Order: b (order attribute 2) stays
			// before a (order option 1).
			Assert.Equal(new[] { "b:2", "a:1" }, sections.Select(s => s.Id + ":" + s.Order));
			// The leading slash of "/s.png" is resolved under the package path.
			Assert.Equal(package.Path + "s.png", shell.KioskSettings.Options.GetAsFile("logo-image", ""));
			// A file option whose file is missing reads as the empty default.
			Assert.Equal("", shell.KioskSettings.Options.GetAsFile("overlay-image-landscape", ""));
			// Only modules whose section attribute is "a" are returned.
			Assert.Equal(new[] { "m2" }, package.FindSectionModules(doc, "a").Select(m => m.Id));
			Assert.Equal(Color.FromRGB(0x10, 0x20, 0x30), themes.Single().ColorCaption);
		}

		[Fact]
		public void An_item_without_thumbnail_shows_its_full_image_and_an_unknown_tag_set_has_no_list()
		{
			var items = new Items();
			var tags = new TagsList();
			// Added as "Food"/"Tea" but found under "food" as "tea", so the set name is matched
			// without case and the value comes back lower-cased.
			tags.Add("Food", "Tea");

			Assert.Equal("/none/a.png", items.Thumbnail("/none/a.png"));
			// When falling back to the full image, the repository records a warning in its
			// Diagnostics.
			Assert.Contains("warning: Missing thumbnail for '/none/a.png'", items.Diagnostics.Items);
			Assert.Equal(new[] { "tea" }, tags.FindList("food"));
			Assert.Null(tags.FindList("drinks"));
		}

		[Fact]
		public void A_template_names_the_users_fields_in_any_case()
		{
			var user = new User { FirstName = "Ann", UserName = "ann1" };
			user.SetValue("Company", "Cafe");

			// {FirstName} and {username} come from properties and {company} from SetValue, matched
			// without case; {title} has no value and stays as written.
			Assert.Equal("Ann of Cafe (ann1) {title}", user.FormatString("{FirstName} of {company} ({username}) {title}"));
		}

		[Fact]
		public void A_pdf_counts_its_pages_also_where_they_sit_in_a_compressed_object_stream()
		{
			var objects = new MemoryStream();
			// leaveOpen is true so the MemoryStream stays readable after disposal flushes the
			// compressed bytes.
			using (var zlib = new System.IO.Compression.ZLibStream(objects, System.IO.Compression.CompressionLevel.Optimal, true))
				zlib.Write(System.Text.Encoding.ASCII.GetBytes("2 0 3 40 4 70 <</Type/Pages/Kids[3 0 R 4 0 R]/Count 2>> <</Type/Page/Parent 2 0 R>> <</Type/Page/Parent 2 0 R>>"));
			var path = Path.GetTempFileName();
			// /Length is the compressed size and /First 14 marks where the objects start after the
			// pairs. The catalog points at object 2, which exists only inside the stream.
			File.WriteAllBytes(path, System.Text.Encoding.ASCII.GetBytes("%PDF-1.5\n1 0 obj\n<</Type/ObjStm/N 3/First 14/Filter/FlateDecode/Length " + objects.Length + ">>\nstream\n")
				.Concat(objects.ToArray()).Concat(System.Text.Encoding.ASCII.GetBytes("\nendstream\nendobj\n<</Type/Catalog/Pages 2 0 R>>\n%%EOF\n")).ToArray());

			Assert.Equal(2, Cymetra.Services.Pdf.Document.FromFile(path).PageCount);
		}
	}
}
