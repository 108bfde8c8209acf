/*
 * Base class for session editors. A subclass shows its UI in Invoke and calls Save, which
 * validates the title and contact emails, stamps the update time, and adds or updates the session
 * in the session store.
 */
using System;
using Cyvetix.Folio.Mspec;
using Cyvetix.Folio.Stores;
using Cyvetix.Folio.Models;
using Cymetra;
using Cymetra.Interfaces;
using Cymetra.Validation;

namespace Cyvetix.Folio.Controllers
{
    public abstract class SessionEditController : Disposable
    {
        public abstract void Invoke(Cyvetix.Folio.Models.Session session, bool isNew, Action<bool> callback);

        protected bool Save(Session session, bool isNew)
        {
            // validate entries
            string err = Validate(session);
            if (!string.IsNullOrEmpty(err))
            {
                MessageBox.Alert("Check Your Entries", err);
                return false;
            }

            // The time is stamped only after validation passes, so a rejected edit leaves
            // LastUpdated unchanged.
            session.LastUpdated = DateTime.Now;

            // save
            using (Cyvetix.Folio.Stores.Sessions stores = new Cyvetix.Folio.Stores.Sessions())
            {
                if (isNew)
                    stores.Add(session);
                else
                    stores.Update(session);
            }

            // return success
            return true;
        }

        private string Validate(Session session)
        {
            try
            {
                Input.ValidateStringNullOrNotEmpty(session.Title, "Title is required");
                Input.ValidateStringNullOrNotEmpty(session.Emails, "One or more contact is required");
                string[] emails = session.Emails.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // Catches input made only of newlines: "\n\n" splits into zero entries once the
                // empty ones are removed.
                if (emails.Length == 0)
                    throw new ValidationException("One or more contact is required");
                foreach (string email in emails)
                    Input.ValidateStringAsEmail(email, string.Format("'{0}' is an invalid email", email));
            }
            catch (ValidationException ex)
            {
                // The message of the first failed check is returned; Save shows it and returns
                // false.
                return ex.Message;
            }

            return "";
        }
    }
}
