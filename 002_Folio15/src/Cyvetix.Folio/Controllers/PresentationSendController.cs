/*
 * Uploads a single presentation as a package to the configured package server. Subclasses
 * implement Invoke to gather the recipient and subject values and then call Send. Send validates
 * the values, fills a package builder with user, presentation and caller-supplied info, and
 * publishes it while a spinner popup is shown. The result message is handed to the main thread as
 * a status popup or alert, and then passed to the optional callback.
 */
using System;
using System.Collections.Generic;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Mspec;
using Cyvetix.Folio.Presentations;
using Cymetra;
using Cymetra.Interfaces;
using Cymetra.Validation;

namespace Cyvetix.Folio.Controllers
{
    public abstract class PresentationSendController
    {
        public abstract void Invoke(Presentation presentation, Action<bool> callback);

        /// <summary>
        /// Validation runs before any UI or network work. On an error the user sees the message,
        /// the callback gets false and nothing is uploaded.
        /// </summary>
        protected void Send(Presentation presentation, Dictionary<string, string> values, Action<bool> callback)
        {
            // The work lambda below sets this, and both the main-thread report and the callback
            // read it, so it has to be declared outside the lambda.
            bool success = false;

            // validate entries
            string err = Validate(presentation, values);
            if (!string.IsNullOrEmpty(err))
            {
                MessageBox.Alert("Check Your Entries", err);
                if (callback != null)
                    callback(false);
                return;
            }

            // setup
            User user = AppManager.Users.CurrentUser;
            // A missing Username is filled from the current user, which changes the passed-in
            // presentation as well as naming the package.
            if (string.IsNullOrEmpty(presentation.Username))
                presentation.Username = user.UserName;
            // A new GUID on every call makes each send a separate package id: the cleaned
            // username, an underscore, then the GUID string.
            string packageId = string.Format("{0}_{1}", Utility.StripNonAlphaNumericAndSpaces(presentation.Username, "anonymous"), Guid.NewGuid().ToString());

            // start processing
            IPopupProgress prog = AppManager.UI.GetNewProgressPopup();
            prog.Mode = Cymetra.PopupProgressMode.Spinner;
            prog.TitleText = "Sending '" + presentation.Title + "'";
            prog.DetailText = "Preparing...";
            prog.ShowWhileExecuting(() =>
            {
                string message = "";

                try
                {
                    // initialize builder
                    PresentationPackager builder = new PresentationPackager(presentation, packageId, false);
                    // Standard keys go in first and the caller's values last. Any exception from
                    // adding them, packaging or publishing is caught below and reported as a
                    // failed send.
                    builder.Info.Add("user", user.FullName);
                    builder.Info.Add("username", user.UserName);
                    foreach (string field in user.GetAdditionalFields())
                        builder.Info.Add("user-" + field, user.GetValue(field));
                    builder.Info.Add("category", presentation.Category);
                    builder.Info.Add("title", presentation.Title);
                    builder.Info.Add("description", presentation.Description);
                    foreach (KeyValuePair<string, string> val in values)
                        builder.Info.Add(val.Key, val.Value);

                    // build package
                    using (PresentationPackage package = builder.CreatePackage(AppManager.Content.Shell.PresentationSettings.SendPackageServerURL))
                    {
                        AppManager.UI.GetCurrentProgressPopup().DetailText = string.Format("Uploading presentation...", package.Version.ToString());
                        package.Publish(AppManager.Content.Shell.PresentationSettings.SendPackageServerURL, AppManager.Content.Shell.PresentationSettings.SendPackageServerAPI);

                        message = string.Format("Presentation '{0}' was sent successfully", presentation.Title);
                        // Only reached after Publish returns without throwing.
                        success = true;
                    }
                }
                catch (Exception ex)
                {
                    message = "Sending presentation failed: " + ex.Message;
                }

                // The message UI is posted to the main thread, while the callback below is called
                // directly from the work lambda.
                Threading.InvokeOnMainThread(() =>
                {
                    if (success)
                        AppManager.UI.StatusPopup.ShowSuccess(message);
                    else
                        MessageBox.Alert("Send Failed", message);
                });

                if (callback != null)
                    callback(success);
            }, true);
        }

        private string Validate(Presentation presentation, Dictionary<string, string> values)
        {
            // make sure we have an email
            try
            {
                Input.ValidateDictionaryHasKey(values, "email-recipients", "Must include key '{0}'.");
                Input.ValidateStringNullOrNotEmpty(values["email-recipients"], "Recipients is required");
                Input.ValidateDictionaryHasKey(values, "email-subject", "Must include key '{0}'.");
                Input.ValidateStringNullOrNotEmpty(values["email-subject"], "Subject is required");
            }
            catch (ValidationException ex)
            {
                return ex.Message;
            }

            // validate each recipient in the list
            string[] recipients = values["email-recipients"].Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var recipient in recipients)
            {
                if (!EmailAddress.TryValidate(recipient))
                    return "Your recipient list contains an invalid email '" + recipient + "'.";
            }

            // return there are no errors
            return "";
        }
    }
}
