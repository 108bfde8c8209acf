/*
 * Keeps a basket of items in repository storage, creating a fresh repository for each operation.
 * Every change refreshes the cached ItemCount from storage and then raises ItemsChanged on the
 * main thread.
 */
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Repositories;
using Cymetra;
using System.Linq;
using System;

namespace Cyvetix.Folio
{
	public static class BasketManager
	{
		public static event EventHandler ItemsChanged;

		public static bool AddItem(BasketItem item)
		{
			var repository = new BasketRepository();

			// An item counts as a duplicate when ProductId, ProductName and ProductType all match
			// an existing one; a duplicate is refused with false and nothing is stored.
			var counter = (from i in repository.GetAll() where i.ProductId == item.ProductId && i.ProductName == item.ProductName && i.ProductType == item.ProductType select i).Count();

			if (counter > 0)
			{
				return false;
			}

            repository.Add(item);

			UpdateItemCount();

			return true;
		}

		public static int ItemCount { get; private set; }

		private static void UpdateItemCount()
		{
            var repository = new BasketRepository();

			ItemCount = repository.GetCount();

			// Subscribers are notified on the main thread with a null sender and null arguments.
			Threading.InvokeOnMainThread(() =>
			{
				if (ItemsChanged != null) 
				{
					ItemsChanged(null, null); // fire to whom it may concern
				}
			});
		}

		public static void RemoveAllItems()
		{
			var repository = new BasketRepository();

			repository.DeleteAll();

			UpdateItemCount();
		}

		public static void RemoveItem(BasketItem item)
		{
			var repository = new BasketRepository();

			repository.Delete(item);

			UpdateItemCount();
		}

		public static void SubmitCustomer(Customer customer)
		{
			var customersrepository = new CustomerRepository();
			customersrepository.Add(customer);

			var basketrepository = new BasketRepository();

			// Every item in the basket, not only newly added ones, is tagged with the customer's
			// ID and saved.
			foreach (var basketitem in basketrepository.GetAll())
			{
				basketitem.CustomerID = customer.ID;
				basketrepository.Update(basketitem);
			}

			UpdateItemCount();
		}
	}
}
