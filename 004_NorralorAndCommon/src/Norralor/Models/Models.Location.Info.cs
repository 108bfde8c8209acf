/*
 * Plain data for a location's details: address, contact people, amenities and weekly opening
 * times. Constructors start strings and lists empty, so a new LocationInfo has no null section.
 * Derived strings are computed on each read. CityState and CityStateZip join address parts and
 * trim separators left by blank parts. InfoOperatingTime formats its times through
 * Norralor.Formatting before combining them for display.
 */
using Android.Runtime;
using Java.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Norralor.Models  {
    public class LocationInfo {
        public LocationAddress Address { get; set; }
        public LocationContact Contact { get; set; }
        public LocationAmenities Amenitites { get; set; }
        public List<InfoOperatingTime> OperatingTimes { get; set; }

        public LocationInfo() {
            this.Address = new LocationAddress();
            this.Contact = new LocationContact();
            this.Amenitites = new LocationAmenities();
            this.OperatingTimes = new List<InfoOperatingTime>();
        }
    }

    public class LocationAddress {
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        /// <summary>
        /// Trims spaces and commas at both ends, e.g. City "Austin" with State "" gives "Austin, "
        /// then "Austin"; City "" with State "TX" gives "TX".
        /// </summary>
        public string CityState { get { return (this.City + ", " + this.State).Trim(' ', ','); } }
        /// <summary>
        /// Adds Zip after a space and trims spaces, e.g. "Austin, TX" and "78701" give "Austin, TX
        /// 78701"; an empty Zip leaves no trailing space.
        /// </summary>
        public string CityStateZip { get { return (this.CityState + " " + this.Zip).Trim(); } }
        public float Lat { get; set; }
        public float Lng { get; set; }

        public LocationAddress() {
            this.Address1 = "";
            this.Address2 = "";
            this.City = "";
            this.State = "";
            this.Zip = "";
        }
    }

    public class LocationAmenities {
        public string CuisineTypePrimary { get; set; }
        public string CuisineTypeSecondary { get; set; }
        public string DressCode { get; set; }
        public string Parking { get; set; }
        public string AgeLevelPreference { get; set; }
        public int SeatingQuantity { get; set; }
        public int MaxGroupSize { get; set; }
        public bool SmokingAllowed { get; set; }
        public bool DeliveryAvailable { get; set; }
        public bool TakeoutAvailable { get; set; }
        public bool ReservationsAvailable { get; set; }
        public bool CateringAvailable { get; set; }
        public bool PetsAllowed { get; set; }
        public bool WheelchairAccessible { get; set; }
        public bool DisplayAmenities { get; set; }

        public LocationAmenities() {
            this.CuisineTypePrimary = "";
            this.CuisineTypeSecondary = "";
            this.DressCode = "";
            this.Parking = "";
            this.AgeLevelPreference = "";
            this.SeatingQuantity = 0;
            this.MaxGroupSize = 0;
            this.SmokingAllowed = false;
            this.DeliveryAvailable = false;
            this.TakeoutAvailable = false;
            this.ReservationsAvailable = false;
            this.CateringAvailable = false;
            this.PetsAllowed = false;
            this.WheelchairAccessible = false;
            // The only flag that starts true, so amenities are shown unless a caller turns them
            // off.
            this.DisplayAmenities = true;
        }
    }

    public class LocationContact {
        public string Phone { get; set; }
        public string Fax { get; set; }
        public string Website { get; set; }
        public List<InfoContactPerson> People { get; set; }

        public LocationContact() {
            this.Phone = "";
            this.Fax = "";
            this.Website = "";
            this.People = new List<InfoContactPerson>();
        }
    }

    public class InfoContactPerson {
        public string Type { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }

        public InfoContactPerson() {
            this.Type = "";
            this.FirstName = "";
            this.LastName = "";
            this.Email = "";
            this.Phone = "";
        }
    }

    public class InfoOperatingTime {
        /// <summary>
        /// Day number as read by WeekDayName: 1 is Sunday and 7 is Saturday.
        /// </summary>
        public int WeekDay { get; set; }
        public string OpenTime { get; set; }
        public string CloseTime { get; set; }

        /// <summary>
        /// Both formatted times present gives "open-close"; only a close time gives it alone;
        /// neither gives "". A lone open time gets the "Opens " prefix only if it has exactly one
        /// colon and nothing but digits and colons. For example, "17:30" becomes "Opens 17:30",
        /// while "5:30 PM" and "1730" are returned unchanged.
        /// </summary>
        public string TimeForDisplay {
            get {
                string sRetVal = "";
                string sOpenTime = this.OpenTimeForDisplay;
                string sCloseTime = this.CloseTimeForDisplay;

                if (!string.IsNullOrEmpty(sOpenTime) && !string.IsNullOrEmpty(sCloseTime)) {
                    sRetVal = sOpenTime + "-" + sCloseTime;
                } else if (!string.IsNullOrEmpty(sOpenTime)) {
                    // Times with no colon or several colons skip the digit scan and are used as
                    // they are.
                    if (sOpenTime.Split(new Char[] { ':' }).Length == 2) {
                        //Is it 24hr military time with no AM or PM?
                        //Our assumption is that if it like this:  17:30 then this is a 24 hour time
                        char[] chars = sOpenTime.ToCharArray();

                        bool bFoundNonDigit = false;
                        for (int i = 0; i < sOpenTime.Length; i++) {
                            if (chars[i] < '0' || chars[i] > '9') {
                                if (chars[i] != ':') {
                                    bFoundNonDigit = true;
                                    break;
                                }
                            }
                        }

                        if (bFoundNonDigit) {
                            sRetVal = sOpenTime;
                        } else {
                            sRetVal = "Opens " + sOpenTime;
                        }
                    } else {
                        //Assume that it has a space and a valid AM or PM   12:00 PM
                        sRetVal = sOpenTime;
                    }
                } else if (!string.IsNullOrEmpty(sCloseTime)) {
                    sRetVal = sCloseTime;
                }

                return sRetVal;
            }
        }

        /// <summary>
        /// TimeForDisplay tests these formatted values for emptiness, not the raw OpenTime and
        /// CloseTime.
        /// </summary>
        public string OpenTimeForDisplay { get { return Norralor.Formatting.FormatTimeForDisplay(this.OpenTime); } }
        public string CloseTimeForDisplay { get { return Norralor.Formatting.FormatTimeForDisplay(this.CloseTime); } }

        /// <summary>
        /// Maps 1 to Sunday through 7 to Saturday using DayOfWeek names; any other value, such as 0
        /// or 8, reads as "Every Day".
        /// </summary>
        public string WeekDayName {
            get {
                switch (this.WeekDay) {
                    case 2:
                        return DayOfWeek.Monday.ToString();
                    case 3:
                        return DayOfWeek.Tuesday.ToString();
                    case 4:
                        return DayOfWeek.Wednesday.ToString();
                    case 5:
                        return DayOfWeek.Thursday.ToString();
                    case 6:
                        return DayOfWeek.Friday.ToString();
                    case 7:
                        return DayOfWeek.Saturday.ToString();
                    case 1:
                        return DayOfWeek.Sunday.ToString();
                    default:
                        return "Every Day";
                }
            }
        }
    }
}
