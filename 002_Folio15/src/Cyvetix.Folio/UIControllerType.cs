/*
 * Lists eleven controller kinds; AppController is zero, so default(UIControllerType) is
 * AppController, and reordering the members changes each one's numeric value.
 */
namespace Cyvetix.Folio
{
    public enum UIControllerType
    {
        AppController,
        ShellController,
        PresentationEditController,
        PresentationSendController,
        PresentationPickController,
        StartupController,
        UserController,
        TagsSelectorController,
        SessionController,
        SessionSendController,
        SessionEditController
    }
}
