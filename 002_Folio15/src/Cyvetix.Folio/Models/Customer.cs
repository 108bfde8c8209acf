/*
 * SQLite row holding only an auto-incremented customer key.
 */
using Cymetra.SQLite;

namespace Cyvetix.Folio.Models
{
    public class Customer
    {
        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }
    }
}
