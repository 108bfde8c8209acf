/*
 * A location-change event contract and a matching handler delegate type.
 */
using System;

namespace Norralor {
    public interface ILLocation {
        event EventHandler LocationChanged;
    }

    public delegate void LocationChangedHandler(Object sender, LocationChangedArgs args);
}
