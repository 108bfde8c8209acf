using Cymetra.SQLite;

namespace Cyvetix.Folio.Models
{
    public class BasketItem
    {
        /// <summary>
        /// SQLite assigns the ID on insert, starting at 1.
        /// </summary>
        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }

        // the customer the item was submitted for, 0 while the item is in the open basket
        public int CustomerID { get; set; }

        public string ProductId { get; set; }
        public string ProductName { get; set; }
        public string ProductType { get; set; }
    }
}
