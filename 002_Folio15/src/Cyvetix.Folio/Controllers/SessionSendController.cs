/*
 * Sends a session, together with every presentation stored under it, as a versioned package to the
 * configured package server. Subclasses call Send from Invoke with recipient and subject values.
 * Send validates them, then, under a spinner popup, builds metadata, asks the server for the next
 * version, fills the processing info and issue metadata, adds the session's presentations and
 * publishes. The result is shown on the main thread and then passed to the optional callback.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvetix.Folio.Models;
using Cyvetix.Folio.Mspec;
using Cyvetix.Folio.Stores;
using Cymetra;
using Cymetra.And.Packaging;
using Cymetra.Interfaces;
using Cymetra.Validation;

namespace Cyvetix.Folio.Controllers
{
    public abstract class SessionSendController
    {
        public abstract void Invoke(Session session, Action<bool> callback);

        protected void Send(Session session, Dictionary<string, string> values, Action<bool> callback)
        {
            bool success = false;

            // validate entries
            string err = Validate(session, values);
            // On a validation error nothing is built or sent, and the callback receives false.
            if (!string.IsNullOrEmpty(err))
            {
                MessageBox.Alert("Check Your Entries", err);
                if (callback != null)
                    callback(false);
                return;
            }

            // start processing
            IPopupProgress prog = AppManager.UI.GetNewProgressPopup();
            prog.Mode = Cymetra.PopupProgressMode.Spinner;
            prog.TitleText = "Sending '" + session.Title + "'";
            prog.DetailText = "Preparing...";
            prog.ShowWhileExecuting(() =>
            {
                string message = "";

                try
                {
                    // initialize builder
                    User user = AppManager.Users.CurrentUser;
                    // The session emails become the package authors, and an empty title becomes
                    // "No Title" in the description.
                    Cyvetix.Folio.Mspec.Metadata meta = new Cyvetix.Folio.Mspec.Metadata() { Authors = session.Emails, Description = (string.IsNullOrEmpty(session.Title) ? "No Title" : session.Title), Summary = "", Tags = "Presentation For Me", ReleaseNotes = "" };
                    // The id combines the cleaned username with the session key. Sending the same
                    // session again reuses the id, and only the version changes.
                    meta.Id = string.Format("{0}_{1}", Utility.StripNonAlphaNumericAndSpaces(user.UserName, "anonymous"), session.Key);
                    Task<SemanticVersion> t = PackageBuilder.GetNextVersion(AppManager.Content.Shell.PresentationSettings.SendPackageServerURL, meta.Id);
                    // Blocks the work lambda until the server replies. A failure surfaces from
                    // Wait as an AggregateException, whose message the catch below reports.
                    t.Wait();
                    meta.Version = t.Result.ToString();
                    PackageBuilder builder = new PackageBuilder();
                    builder.ProcessingInfo.Set("user", user.FullName);
                    builder.ProcessingInfo.Set("username", user.UserName);
                    foreach (string field in user.GetAdditionalFields())
                        builder.ProcessingInfo.Set("user-" + field, user.GetValue(field));
                    builder.ProcessingInfo.Set("title", session.Title);
                    builder.ProcessingInfo.Set("description", "");
                    foreach (KeyValuePair<string, string> val in values)
                        builder.ProcessingInfo.Set(val.Key, val.Value);
                    // The issue metadata carries the session id and title, plus a subtitle with
                    // the send time in the "f" format (full date, short time).
                    builder.IssueMeta.Set("folio-session-id", session.ID.ToString());
                    builder.IssueMeta.Set("folio-session-title", session.Title);
                    builder.IssueMeta.Set("folio-session-subtitle", "Updated: " + DateTime.Now.ToString("f"));

                    // add presentations
                    using (Cyvetix.Folio.Stores.Presentations presOps = new Cyvetix.Folio.Stores.Presentations())
                    {
                        // Presentations are read from the store by session id inside a using
                        // block, so the store is disposed before building starts.
                        foreach (Presentation presentation in presOps.GetBySession(session.ID))
                            builder.AddPresentation(presentation);
                    }

                    // build package
                    using (Package package = builder.Build(meta, false))
                    {
                        AppManager.UI.GetCurrentProgressPopup().DetailText = string.Format("Uploading session...", package.Version.ToString());
                        package.Publish(AppManager.Content.Shell.PresentationSettings.SendPackageServerURL, AppManager.Content.Shell.PresentationSettings.SendPackageServerAPI);

                        message = string.Format("Session '{0}' was sent successfully", session.Title);
                        // Only reached when Publish returns without throwing.
                        success = true;
                    }
                }
                catch (Exception ex)
                {
                    message = "Sending presentation failed: " + ex.Message;
                }

                // The outcome UI goes to the main thread, while the callback below is called from
                // the work lambda itself.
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

        /// <summary>
        /// Returns the first problem, or an empty string when the values pass. Both keys are
        /// required and must be non-empty. Contacts are split per line with blank lines removed,
        /// and the message names the first address that fails EmailAddress.TryValidate.
        /// </summary>
        private string Validate(Session session, Dictionary<string, string> values)
        {
            // make sure we have an email
            try
            {
                Input.ValidateDictionaryHasKey(values, "email-recipients", "Must include key '{0}'.");
                Input.ValidateStringNullOrNotEmpty(values["email-recipients"], "Contacts is required");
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
                    return "Your contact list contains an invalid email '" + recipient + "'.";
            }

            // return there are no errors
            return "";
        }
    }
}
