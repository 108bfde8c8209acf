/*
 * SQLite row linking a presentation, by PresentationID, to one module item identified by package,
 * module and item ids, plus a position, key, order and slide flag.
 */
using Cymetra.SQLite;

namespace Cyvetix.Folio.Models
{
    public class PresentationItem
    {
        /// <summary>
        /// Defaults are an empty position and an Order of -1 until the caller sets them.
        /// </summary>
        public PresentationItem()
        {
            ModuleItemPosition = "";
            Order = -1;
        }

        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }
        public int PresentationID { get; set; }
        public string ModuleType { get; set; }
        public string ModuleId { get; set; }
        public string PackageId { get; set; }
        public string ModuleItemId { get; set; }
        public string ModuleItemPosition { get; set; }
        public string ModuleItemKey { get; set; }
        public string Description { get; set; }
        public int Order { get; set; }
        public bool IsSlide { get; set; }
    }
}
