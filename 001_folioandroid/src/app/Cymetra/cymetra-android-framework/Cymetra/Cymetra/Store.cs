using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;

namespace Cymetra
{
	/// <summary>
	/// A named, versioned SQLite database in the app's data folder; subclasses create their tables in OnTableInit.
	/// </summary>
	public abstract class StoreSource : Cymetra.SQLite.SQLiteConnection
	{
		protected StoreSource(string databaseName, int schemaVersion)
			: base(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), databaseName + ".db"))
		{
			if (ExecuteScalar<int>("PRAGMA user_version") < schemaVersion)
				Execute("PRAGMA user_version = " + schemaVersion);
			OnTableInit();
		}

		protected virtual void OnTableInit()
		{
		}

		/// <summary>
		/// Inserts the item and returns its row id.
		/// </summary>
		public new long Insert(object item)
		{
			base.Insert(item);
			return SQLite3.LastInsertRowid(Handle);
		}
	}

	/// <summary>
	/// The rows of one table of T in a StoreSource.
	/// </summary>
	public class Store<T> : IDisposable where T : new()
	{
		protected Store(StoreSource source)
		{
			Source = source;
			Source.CreateTable<T>();
		}

		protected StoreSource Source { get; private set; }

		protected TableQuery<T> GetAllComposable()
		{
			return Source.Table<T>();
		}

		public virtual List<T> GetAll()
		{
			return GetAllComposable().ToList();
		}

		public virtual long Add(T item)
		{
			long id = Source.Insert(item);
			OnStoreChanged();
			return id;
		}

		public virtual void Update(T item)
		{
			Source.Update(item);
			OnStoreChanged();
		}

		public virtual void Delete(T item)
		{
			Source.Delete(item);
			OnStoreChanged();
		}

		protected virtual void OnStoreChanged()
		{
		}

		public void Dispose()
		{
			Source.Dispose();
		}
	}
}
