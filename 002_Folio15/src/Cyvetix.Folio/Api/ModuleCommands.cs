using System;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Module commands: the commands a module view puts on the shell's command bar.
    /// </summary>
    public class ModuleCommands : IDisposable
    {
        ModuleContext _context;

        public ModuleCommands (ModuleContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Removes the module's commands from the command bar.
        /// </summary>
        public void Clear ()
        {
            // Every item on the shell controller's command bar is cleared; the held context plays
            // no part in this.
            AppManager.UI.GetUIController<Controllers.ShellController> (UIControllerType.ShellController).CommandBar.ClearItems ();
        }

        public void Dispose ()
        {
            _context = null;
        }
    }
}
