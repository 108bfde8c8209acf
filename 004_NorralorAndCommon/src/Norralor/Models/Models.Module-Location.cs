/*
 * A location module item with a title, coordinates, a details file name and a caller-set distance.
 * Details load lazily from File on the first read of Info. ToJSON emits a small object containing
 * only the title and the contact phone.
 */
using Cyvetix.Folio.Api;
using Newtonsoft.Json;

namespace Norralor.Models
{
    public class Location : ModuleItem
    {
        /// <summary>
        /// Stays -1 until a caller assigns Distance.
        /// </summary>
        private double dDistance = -1;
        private LocationInfo _info;

        public string Title { get; set; }
        public string File { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public bool HideLocation { get; set; }

        public double Distance {
            get {
                return dDistance;
            }
            set {
                dDistance = value;
            }
        }

        public string DTOLocation { get; set; }

        public LocationInfo Info {
            get {
                // Parsed once and kept; if the parser returns null, the next read tries the file
                // again.
                if (_info == null) {
                    LocationsParser cParser = new LocationsParser();
                    _info = cParser.LoadLocationInfoFromFile(this.File);
                }

                return _info;
            }
        }

        /// <summary>
        /// JsonConvert.ToString quotes and escapes each value, e.g.
        /// {"Title":"Main","Info":{"Contact":{"Phone":"x"}}}; reading Info here can trigger the
        /// file load.
        /// </summary>
        public string ToJSON() {
            string sRetValue = "{" +
                "\"Title\":" + JsonConvert.ToString(this.Title) + "," +
                "\"Info\":{" +
                  "\"Contact\":{" +
                    "\"Phone\":" + JsonConvert.ToString(this.Info.Contact.Phone) +
                   "}" +
                "}" +
            "}";

            return sRetValue;
        }

    }
}
