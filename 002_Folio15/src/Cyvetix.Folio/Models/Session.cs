/*
 * SQLite row for a session with title, emails, a last update time and a generated key.
 */
using System;
using Cymetra.SQLite;

namespace Cyvetix.Folio.Models
{
    public class Session
    {
        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }

        public string Title { get; set; }

        public string Key { get; set; }

        public DateTime LastUpdated { get; set; }

        public string Emails { get; set; }

        /// <summary>
        /// Each new instance gets a fresh random GUID string as its Key.
        /// </summary>
        public Session()
        {
            // get key
            this.Key = Guid.NewGuid().ToString();
        }
    }
}
