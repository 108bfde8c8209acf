/*
 * Abstract base for presentation editors. Subclasses implement Invoke to show their UI and report
 * through the callback. They can call the shared Save, which validates the title and alerts the
 * user on failure, or else writes the presentation through the Presentations store.
 */
using System;
using Cyvetix.Folio.Stores;
using Cyvetix.Folio.Models;
using Cymetra.Validation;

namespace Cyvetix.Folio.Controllers
{
    public abstract class PresentationEditController
    {
        public PresentationEditController()
        {
        }

        public abstract void Invoke(Models.Presentation presentation, bool isNew, Action<bool> callback);

        /// <summary>
        /// Returns false without touching storage when validation fails; isNew chooses between
        /// adding a new row and updating the existing one.
        /// </summary>
        protected bool Save(Models.Presentation presentation, bool isNew)
        {
            string msg = Validate(presentation);

            if (!string.IsNullOrEmpty(msg))
            {
                Cymetra.MessageBox.Alert("Check Your Entries", msg);
                return false;
            }

            // The store is disposed as soon as the single Add or Update call finishes.
            using (Stores.Presentations store = new Stores.Presentations())
            {
                if (isNew)
                    store.Add(presentation);
                else
                    store.Update(presentation);
            }

            return true;
        }

        private string Validate(Cyvetix.Folio.Models.Presentation presentation)
        {
            // returns "" if valid, or validation error msg
            try
            {
                // Validation reports failure by throwing ValidationException, whose message
                // becomes the alert text shown by Save.
                Input.ValidateStringNullOrNotEmpty(presentation.Title, "Title is required");
            }
            catch (ValidationException ex)
            {
                return ex.Message;
            }

            return "";
        }
    }
}
