/*
 * Keeps basket items and customers in one local SQLite file under the user's documents folder.
 * Each repository call opens its own BasketDatabase, does one operation and disposes the
 * connection, so no connection is held between calls. The database constructor sets up both tables
 * every time it runs. Basket reads are limited to items whose CustomerID is zero or below.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Net.Http;
using System.IO;
using Newtonsoft.Json;

using Cymetra;
using Cymetra.SQLite;
using Cymetra.Assets;


using Cyvetix.Folio.Models;
using Cyvetix.Folio.Stores;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Repositories
{
	public class BasketDatabase : SQLiteConnection
	{
		/// <summary>
		/// Every instance opens the same basket.1.db path, so both repositories and every call see
		/// the same data.
		/// </summary>
		public BasketDatabase ()
			: base(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "basket.1.db"), false)
		{
			CreateTable<BasketItem>();
			CreateTable<Customer>();
		}
	}


	public class BasketRepository
	{
		public List<BasketItem> GetAll ()
		{
			using (var db = new BasketDatabase ()) 
			{
				// Items with a positive CustomerID are left out, so GetAll, GetCount and DeleteAll
				// only touch rows not tied to a customer.
				return db.Table<BasketItem>().Where(i => i.CustomerID <= 0).OrderBy (i => i.ID).ToList ();
			}
		}

		public int GetCount ()
		{
			return GetAll ().Count;
		}

		public long Add (BasketItem item)
		{
			using (var db = new BasketDatabase ()) 
			{
				return db.Insert (item);
			}
		}

		public void Update (BasketItem item)
		{
			using (var db = new BasketDatabase ()) {
				db.Update (item);
			}
		}

		public void Delete (BasketItem item)
		{
			using (var db = new BasketDatabase ()) {
				db.Delete<BasketItem> (item);
			}
		}

		public void DeleteAll ()
		{
			using (var db = new BasketDatabase ()) 
			{
				foreach (var item in GetAll()) {
					db.Delete<BasketItem> (item);
				}			
			}
		}
	}


	public class CustomerRepository
	{
		public List<Customer> GetAll ()
		{
			using (var db = new BasketDatabase ()) 
			{
				// Customers are not filtered: all rows come back, ordered by ID.
				return db.Table<Customer>().OrderBy (i => i.ID).ToList ();
			}
		}

		public int GetCount ()
		{
			return GetAll ().Count;
		}

		public long Add (Customer item)
		{
			using (var db = new BasketDatabase ()) 
			{
				return db.Insert (item);
			}
		}

		public void Update (Customer item)
		{
			using (var db = new BasketDatabase ()) {
				db.Update (item);
			}
		}

		public void Delete (Customer item)
		{
			using (var db = new BasketDatabase ()) {
				db.Delete<Customer> (item);
			}
		}

		public void DeleteAll ()
		{
			using (var db = new BasketDatabase ()) 
			{
				foreach (var item in GetAll()) {
					db.Delete<Customer> (item);
				}			
			}
		}
	}
}
