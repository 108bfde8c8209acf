/*
 * Abstract user UI: toggle the summary tile, and edit a user with a first-time flag and a result
 * callback.
 */
using System;

namespace Cyvetix.Folio.Controllers
{
    public abstract class UserController
    {
        public abstract void EnableSummaryTile(bool enable);
        public abstract void EditUser(Cyvetix.Folio.Models.User user, bool firstTime, Action<bool> callback);
    }
}
