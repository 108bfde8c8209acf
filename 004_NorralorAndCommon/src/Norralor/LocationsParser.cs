/*
 * Loads location data for a content package. LoadFromXml turns each "location" element into a
 * Location, reading its options first because later steps read from them, and rewrites its file
 * references through MakeFileValue with the package path. LoadLocationInfoFromFile reads a
 * separate per-location XML file into a LocationInfo of hours, address, contacts and amenities.
 * Missing elements become empty strings, zero or false. The static Parse helpers turn bad text
 * into defaults instead of throwing.
 */
using Cyvetix.ContentParsers;
using Cymetra;
using Norralor.Models;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Norralor
{
    public class LocationsParser : Parserbase
    {
		/// <summary>
		/// Hands the application's content diagnostics to the base class; LoadFromXml reports its
		/// result through Diagnostics.
		/// </summary>
		public LocationsParser() : base(Cyvetix.Folio.AppManager.Content.Diagnostics)
		{ }

        /// <summary>
        /// Clears the target list first, so a null root gives an empty list and still returns true
        /// with a count of 0. Any exception is logged as a warning and returns false. Locations
        /// added before the failing item stay in the list, and a null locations argument also ends
        /// up on that false path.
        /// </summary>
        public bool LoadFromXml(XElement root, string packageId, string packagePath, ref Locations locations)
        {
            try
            {
                locations.Clear();

                if (root != null)
                {
                    foreach (var li in TryParseItems(root.Element(XName.Get("locations")), "location"))
                    {
                        var L = new Location();

                        // Options must be loaded before DTOLocation and the file checks below,
                        // because both read from L.Options.
                        LoadOptions(li, ref L.Options);

                        L.Id = LoadAttribute(li, "id");
                        L.Title = LoadChildValue(li, "title");

                        L.File = LoadChildValue(li, "file");
                        // The raw child text is overwritten by MakeFileValue's result built from
                        // packagePath, so L.File no longer holds the value exactly as written in
                        // the XML.
                        L.File = MakeFileValue(packagePath, L.File, "");

                        L.Lat = LoadChildValue<double>(li, "lat", true);
                        L.Lng = LoadChildValue<double>(li, "lng", true);
                        L.HideLocation = LoadChildValue<bool>(li, "hide-location", false);
                        // Falls back to an empty string when the location has no "dto-location"
                        // option.
                        L.DTOLocation = L.Options.GetAsString("dto-location", "");

                        // Each of the five optional file options is rewritten in place only when
                        // present; a missing key is not added.
                        if (L.Options.Has("events-file"))
                        {
                            var s = L.Options.GetAsString("events-file");
                            L.Options.SetAsFile("events-file", MakeFileValue(packagePath, s, "", false));
                        }

                        if (L.Options.Has("coupons-file"))
                        {
                            var s = L.Options.GetAsString("coupons-file");
                            L.Options.SetAsFile("coupons-file", MakeFileValue(packagePath, s, "", false));
                        }

                        if (L.Options.Has("specials-file"))
                        {
                            var s = L.Options.GetAsString("specials-file");
                            L.Options.SetAsFile("specials-file", MakeFileValue(packagePath, s, "", false));
                        }

                        if (L.Options.Has("products-file"))
                        {
                            var s = L.Options.GetAsString("products-file");
                            L.Options.SetAsFile("products-file", MakeFileValue(packagePath, s, "", false));
                        }

                        if (L.Options.Has("services-file"))
                        {
                            var s = L.Options.GetAsString("services-file");
                            L.Options.SetAsFile("services-file", MakeFileValue(packagePath, s, "", false));
                        }

                        // A location is added only after all its fields are set, so an exception
                        // partway through an item leaves that item out.
                        locations.All.Add(L);
                    }
                }

                Diagnostics.WriteInfo("{0} Locations were loaded", locations.All.Count);
                return true;
            }
            catch (Exception x)
            {
                Diagnostics.WriteWarning("LocationsParser threw exception '{0}'", x.Message);
            }

            return false;
        }

        /// <summary>
        /// Never returns null. A missing file, a missing root or restaurant_info element, or any
        /// other exception is printed to the console and gives an empty LocationInfo instead.
        /// </summary>
        public LocationInfo LoadLocationInfoFromFile(string filename)
        {
            LocationInfo li = null;

            try
            {
                // doc is the restaurant_info element, not the document; every lookup below is
                // relative to it.
                var doc = XDocument.Load(filename).Element("omf").Element("restaurant_info");

                // A missing environment element is replaced by an empty one, so every amenity
                // lookup falls through to its default instead of dereferencing null.
                var environmentElement = doc.Element("environment") ?? new XElement("environment");

                // Missing elements default to "" for text, 0 for numbers and false for flags.
                // DisplayAmenities is the only flag that defaults to true when absent, yet it is
                // still false when present but unparseable.
                li = new LocationInfo()
                {
                    // Operating times
                    OperatingTimes = doc.Descendants("operating_day")
                    .Select(ot =>
                    {
                        // Operating days are gathered from all depths under restaurant_info. A
                        // missing day_of_week counts as 1 and unparseable text as 0. The stable
                        // OrderBy keeps days with equal numbers in document order, and ToList runs
                        // the query inside the try.
                        return new InfoOperatingTime
                        {
                            OpenTime = ot.Element("open_time")?.Value ?? "",
                            CloseTime = ot.Element("close_time")?.Value ?? "",
                            WeekDay = ((ot.Element("day_of_week") == null) ? 1 : ParseInt(ot.Element("day_of_week").Value))
                        };
                    })
                        .OrderBy(ot => ot.WeekDay).ToList(),

                    // Address
                    Address = new LocationAddress
                    {
                        Address1 = doc.Element("address_1")?.Value ?? "",
                        Address2 = doc.Element("address_2")?.Value ?? "",
                        City = doc.Element("city_town")?.Value ?? "",
                        State = doc.Element("state_province")?.Value ?? "",
                        Zip = doc.Element("postal_code")?.Value ?? "",
                        Lat = (doc.Element("latitude") == null) ? 0.0f : ParseFloat(doc.Element("latitude").Value),
                        Lng = (doc.Element("longitude") == null) ? 0.0f : ParseFloat(doc.Element("longitude").Value)
                    },

                    // Contact
                    Contact = new LocationContact
                    {
                        Phone = doc.Element("phone")?.Value ?? "",
                        Fax = doc.Element("fax")?.Value ?? "",
                        Website = doc.Element("website_url")?.Value ?? "",
                        People = doc.Descendants("contact")
                            .Select(cc =>
                        {
                            // Contacts are gathered from all depths, so a "contact" element nested
                            // anywhere under restaurant_info becomes a person; the type comes from
                            // an attribute, not a child element.
                            return new InfoContactPerson
                            {
                                Type = cc.Attribute("type")?.Value ?? "",
                                FirstName = cc.Element("first_name")?.Value ?? "",
                                LastName = cc.Element("last_name")?.Value ?? "",
                                Email = cc.Element("email")?.Value ?? "",
                                Phone = cc.Element("phone")?.Value ?? ""
                            };
                        })
                                .ToList()
                    },

                    // Amenities
                    Amenitites = new LocationAmenities
                    {
                        CuisineTypePrimary = environmentElement.Element("cuisine_type_primary")?.Value ?? "",
                        CuisineTypeSecondary = environmentElement.Element("cuisine_type_secondary")?.Value ?? "",
                        DressCode = environmentElement.Element("dress_code")?.Value ?? "",
                        Parking = environmentElement.Element("parking")?.Value ?? "",
                        AgeLevelPreference = environmentElement.Element("age_level_preference")?.Value ?? "",
                        SeatingQuantity = environmentElement.Element("seating_qty") == null ? 0 : ParseInt(environmentElement.Element("seating_qty").Value),
                        MaxGroupSize = environmentElement.Element("max_group_size") == null ? 0 : ParseInt(environmentElement.Element("max_group_size").Value),

                        SmokingAllowed = environmentElement.Element("smoking_allowed") != null && ParseBool(environmentElement.Element("smoking_allowed").Value),
                        DeliveryAvailable = environmentElement.Element("delivery_available") != null && ParseBool(environmentElement.Element("delivery_available").Value),
                        TakeoutAvailable = environmentElement.Element("takeout_available") != null && ParseBool(environmentElement.Element("takeout_available").Value),
                        ReservationsAvailable = environmentElement.Element("reservations") != null && ParseBool(environmentElement.Element("reservations").Value),
                        CateringAvailable = environmentElement.Element("catering_available") != null && ParseBool(environmentElement.Element("catering_available").Value),
                        PetsAllowed = environmentElement.Element("pets_allowed") != null && ParseBool(environmentElement.Element("pets_allowed").Value),
                        WheelchairAccessible = environmentElement.Element("wheelchair_accessible") != null && ParseBool(environmentElement.Element("wheelchair_accessible").Value),
                        DisplayAmenities = environmentElement.Element("display_amenities") == null || ParseBool(environmentElement.Element("display_amenities").Value)
                    }
                };
            }
            catch (Exception x)
            {
                Console.WriteLine(x);
                li = new LocationInfo();
            }

            return li;
        }

        /// <summary>
        /// Null, blank or non-integer text gives 0, so "abc" and "0" cannot be told apart;
        /// int.TryParse accepts surrounding whitespace, so " 12 " gives 12.
        /// </summary>
        public static int ParseInt(string value)
        {
            int iResult;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (int.TryParse(value, out iResult))
                    return iResult;
            }

            return 0;
        }

        /// <summary>
        /// Checks the exact strings "1" and "0" before bool.TryParse, which accepts "true"/"False"
        /// in any case. " 1 " misses the exact match and fails TryParse, and "yes" also gives
        /// false.
        /// </summary>
        public static bool ParseBool(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                if (value == "1")
                    return true;

                if (value == "0")
                    return false;

                bool bResult;

                if (bool.TryParse(value, out bResult))
                    return bResult;
            }

            return false;
        }

        /// <summary>
        /// Uses the invariant culture, so "." is always the decimal point whatever the device
        /// locale, and thousands separators are allowed: "1,234.5" gives 1234.5. Failure gives 0.
        /// </summary>
        public static float ParseFloat(string value)
        {
            float iResult;

            if (!string.IsNullOrWhiteSpace(value))
            {
                if (float.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out iResult))
                    return iResult;
            }

            return 0.0f;
        }
    }
}
