/*
 * Tests LocationsParser in two stages. LoadFromXml reads the shell's locations into a Locations
 * object: coordinates, hide flag, DTO number and files resolved under the package folder.
 * LoadLocationInfoFromFile reads one location's OMF file into address, contacts, weekday-sorted
 * hours and amenities. Location.ToJSON is then checked on a location that points at such a file.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Norralor;
using Norralor.Models;
using Xunit;

namespace Folio.Tests.Rules
{
	public class LocationsTests
	{
		[Fact]
		public void The_shells_locations_are_read_with_their_coordinates_and_per_location_files_under_the_package()
		{
			var root = XElement.Parse("<content><locations>"
				+ "<location id=\"1\"><title>Main Street</title><file>contents/locations/1.xml</file><lat>40.7128</lat><lng>-74.0060</lng>"
				+ "<options><option key=\"dto-location\">101</option><option key=\"events-file\">contents/events/1.xml</option></options></location>"
				+ "<location id=\"2\"><title>Harbor Point</title><lat>40.7003</lat><lng>-74.0120</lng><hide-location>true</hide-location></location>"
				+ "</locations></content>");
			// (Locations' constructor reads the saved index from the device's settings, which are not there in-process.)
			var locations = (Locations)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Locations));
			// An uninitialized object has All still null, and the parser adds to it.
			locations.All = new System.Collections.Generic.List<Location>();

			// The sample package copied next to the test binaries; relative file paths are
			// combined with it.
			var package = Path.Combine(AppContext.BaseDirectory, "packages/folio-v2");

			Assert.True(new LocationsParser().LoadFromXml(root, "folio-v2", package, ref locations));
			Assert.Equal(2, locations.All.Count);
			var main = locations.All[0];
			Assert.Equal("Main Street", main.Title);
			// Compared to three decimals, since the value is parsed from the text "-74.0060".
			Assert.Equal(-74.006, main.Lng, 3);
			// The dto-location option surfaces as the DTOLocation property.
			Assert.Equal("101", main.DTOLocation);
			Assert.Equal(Path.Combine(package, "contents/locations/1.xml"), main.File);
			// File-valued options are resolved under the package like the file element.
			Assert.Equal(Path.Combine(package, "contents/events/1.xml"), main.Options.GetAsFile("events-file", ""));
			Assert.True(locations.All[1].HideLocation);
			// Only location 2 has a hide-location element; without one the flag is false.
			Assert.False(main.HideLocation);
		}

		[Fact]
		public void A_locations_OMF_file_gives_its_address_contact_hours_in_weekday_order_and_amenities()
		{
			// A GUID gives each run its own temp file.
			var file = Path.Combine(Path.GetTempPath(), "folio-loc-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(file, "<omf><restaurant_info><address_1>3 Harbor Point</address_1><city_town>New York</city_town><latitude>40.7003</latitude>"
				+ "<phone>212-555-0102</phone><contacts><contact type=\"manager\"><first_name>Bo</first_name></contact></contacts>"
				+ "<operating_days><operating_day><day_of_week>7</day_of_week><open_time>0800</open_time></operating_day>"
				+ "<operating_day><day_of_week>2</day_of_week><open_time>0700</open_time></operating_day></operating_days>"
				+ "<environment><takeout_available>1</takeout_available><pets_allowed>0</pets_allowed><seating_qty>40</seating_qty></environment>"
				+ "</restaurant_info></omf>");

			var info = new LocationsParser().LoadLocationInfoFromFile(file);

			Assert.Equal("3 Harbor Point", info.Address.Address1);
			// Lat is a float, so the expected value is the float 40.7003f.
			Assert.Equal(40.7003f, info.Address.Lat);
			Assert.Equal("Bo", info.Contact.People[0].FirstName);
			// Days given as 7 then 2 come back sorted as 2, 7.
			Assert.Equal(new[] { 2, 7 }, info.OperatingTimes.ConvertAll(t => t.WeekDay));
			Assert.True(info.Amenitites.TakeoutAvailable);
			Assert.False(info.Amenitites.PetsAllowed);
			Assert.True(info.Amenitites.DisplayAmenities);
			// seating_qty is read as the integer 40, while the 1/0 flags become booleans.
			Assert.Equal(40, info.Amenitites.SeatingQuantity);
			// the location as JSON, with a quote in its title
			var json = Newtonsoft.Json.Linq.JObject.Parse(new Location { Title = "The \"Harbor\" Cafe", File = file }.ToJSON());
			Assert.Equal("The \"Harbor\" Cafe", (string)json["Title"]);
			Assert.Equal("212-555-0102", (string)json["Info"]["Contact"]["Phone"]);
		}
	}
}
