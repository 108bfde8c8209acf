/*
 * Abstract contract for a platform session host: start or end a session by id, show or hide it,
 * report its state, and build a slide from a custom slide state.
 */
using Cyvetix.Folio.Models;

namespace Cyvetix.Folio.Controllers
{
    public abstract class SessionController
    {
        public abstract int SessionId { get; }
        public abstract bool IsVisible { get; }
        public abstract bool IsActive { get; }
        public abstract bool CanFavorite { get; set; }

        public abstract void Start(int sessionId);
        public abstract void End();
        public abstract void Show();
        public abstract void Hide();

        public abstract bool CreateSlideFromState(CustomSlideState state);
    }
}
