// The table attributes are sqlite-net's own: it matches them by exact type, so `[PrimaryKey]` etc. in the
// models (which import Cymetra.SQLite) must name sqlite-net's types.
global using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;
global using AutoIncrementAttribute = SQLite.AutoIncrementAttribute;
global using IndexedAttribute = SQLite.IndexedAttribute;
global using IgnoreAttribute = SQLite.IgnoreAttribute;

namespace Cymetra.SQLite
{
	/// <summary>
	/// SQLite connection (sqlite-net); Delete&lt;T&gt; takes the object to delete.
	/// </summary>
	public class SQLiteConnection : global::SQLite.SQLiteConnection
	{
		public SQLiteConnection(string databasePath)
			: base(databasePath)
		{
		}

		public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks)
			: base(databasePath, storeDateTimeAsTicks)
		{
		}

		public new int Delete<T>(object objectToDelete)
		{
			return base.Delete(objectToDelete);
		}
	}
}
