/*
 * Names the store database and its version for the stores built on it, and creates the User and
 * Session tables once per process.
 */
using Cymetra;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Stores
{
	public class FolioSource : StoreSource
    {
		/// <summary>
		/// The flag is static, so after the first OnTableInit, later FolioSource instances skip
		/// CreateTable.
		/// </summary>
		private static bool _initialized = false;
        public FolioSource() : base("cyvetix.ios.folio", 2)
        {
        }		
		
		protected override void OnTableInit()
		{
			if (!_initialized)
			{
				CreateTable<User>();
				CreateTable<Session>();
				_initialized = true;				
			}
		}
	}
	
}
