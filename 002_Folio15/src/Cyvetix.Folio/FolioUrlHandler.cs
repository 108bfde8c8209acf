using System;

namespace Cyvetix.Folio
{
    /// <summary>
    /// The app's own "folio://" urls (folio://root, folio://presentations/presentation/ID, folio://modules/ID),
    /// which UIManager.Navigate turns into Uris for the app controller
    /// </summary>
    public static class FolioUrlHandler
    {
        public static void Register()
        {
            // Registering a scheme twice throws, so this check keeps repeated calls harmless; -1
            // means no default port.
            if (!UriParser.IsKnownScheme("folio"))
                UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "folio", -1);
        }
    }
}
