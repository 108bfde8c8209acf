/*
 * SQLite row with an auto-incremented key linking a user id to a realm.
 */
using Cymetra.SQLite;

namespace Cyvetix.Folio.Models
{
    public class Credential
    {
        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }

        public int UserID { get; set; }

        public string Realm { get; set; }
    }
}
