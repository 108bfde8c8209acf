/*
 * Abstract shell UI surface that platform subclasses provide: the command toolbar, a status popup
 * and progress popups.
 */
using Cyvetix.Folio.Models;
using Cymetra;
using Cymetra.Interfaces;
using Cymetra.Viewer;

namespace Cyvetix.Folio.Controllers
{
    public abstract class ShellController
    {
        // References
        public abstract IToolbar CommandBar { get; }
        public abstract IPopupStatus StatusPopup { get; }
        public abstract IPopupProgress GetNewProgressPopup();
        public abstract IPopupProgress GetCurrentProgressPopup();

        /// <summary>
        /// Does nothing by default; override it to react to theme changes.
        /// </summary>
        public virtual void OnThemeChanged(Cyvetix.Folio.Api.Theme theme)
        {

        }
    }
}
