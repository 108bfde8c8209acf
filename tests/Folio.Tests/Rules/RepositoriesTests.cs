/*
 * Thin subclasses expose protected members of MenusRepository and SpecialsRepository. One test
 * reads the menus from the sample package's location OMF file: groups, listings, prices and
 * thumbnail images beside the file. The other checks which file each repository reads for a
 * location.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cyvetix.Folio.Api;
using Norralor.Models;
using Norralor.Repositories;
using Xunit;

namespace Folio.Tests.Rules
{
	public class RepositoriesTests
	{
		class Menus : MenusRepository
		{
			public List<ModuleItem> Load(string file) { return LoadMenus(file); }
			public string FileOf(Location location) { return MenuFile(location); }
		}

		class Specials : SpecialsRepository
		{
			public string FileOf(Location location) { return MenuFile(location); }
		}

		[Fact]
		public void The_menus_of_a_locations_OMF_file_give_groups_listings_prices_and_images_beside_the_file()
		{
			var file = Path.Combine(AppContext.BaseDirectory, "packages/folio-v2/contents/locations/1.xml");

			// Exactly one menu is expected, cast to Menu for its groups.
			var menu = (Menu)Assert.Single(new Menus().Load(file));

			Assert.Equal("Lunch", menu.Name);
			Assert.Equal(new[] { "Sandwiches", "Drinks" }, menu.Groups.ConvertAll(g => g.Name));
			var club = menu.Groups[0].Items[0];
			Assert.Equal("Club", club.Name);
			Assert.Equal("8.50", club.Price);
			// Each listing carries its group's uid, here mg1.
			Assert.Equal("mg1", club.GroupUid);
			Assert.Equal(ImageUrlType.Thumbnail, club.Images[0].Type);
			// Image URLs are resolved to paths that exist next to the OMF file.
			Assert.True(File.Exists(club.Images[0].Url));
			Assert.Single(menu.Groups[1].Items);
		}

		[Fact]
		public void Menus_read_the_locations_own_file_and_specials_its_specials_file()
		{
			var contents = Path.Combine(AppContext.BaseDirectory, "packages/folio-v2/contents/");
			var location = new Location { File = contents + "locations/1.xml" };
			// Specials read the specials-file option, while Menus keep using location.File.
			location.Options.SetAsFile("specials-file", contents + "specials/1.xml");

			Assert.Equal(contents + "locations/1.xml", new Menus().FileOf(location));
			Assert.Equal(contents + "specials/1.xml", new Specials().FileOf(location));
		}
	}
}
