/*
 * Stores Credential records in FolioSource and keeps at most one credential per UserID and Realm
 * pair. Add deletes any existing match before inserting the new record. All lookups filter the
 * result of GetAll in memory.
 */
using System.Collections.Generic;
using System.Linq;
using Cymetra;
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Stores
{
    public class Credentials : Cymetra.Store<Credential>
    {
        public Credentials() : base(new FolioSource())
		{ }

        public Credential GetById(int id)
        {
            // This returns null when no record has the given ID.
            return GetAll().Where(p => p.ID == id).FirstOrDefault();
        }

        public List<Credential> GetByUserId(int userId)
        {
            return GetAll().Where(c => c.UserID == userId).ToList();
        }

        public Credential GetByUserIdAndRealm(int userId, string realm)
        {
            // Realm is compared with string ==, which is ordinal and case-sensitive.
            return GetByUserId(userId).Where(c => c.Realm == realm).FirstOrDefault();
        }

        public override long Add(Credential item)
        {
            // For example, adding a credential for user 5 in realm "api" while one already exists
            // deletes the old one first, so GetByUserIdAndRealm then finds only the new one.
            var existing = GetByUserIdAndRealm(item.UserID, item.Realm);
            if (existing != null)
            {
                Delete(existing);
            }

            return base.Add(item);
        }
        
        protected override void OnStoreChanged()
        {
            base.OnStoreChanged();
        }
    }
}
