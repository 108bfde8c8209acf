/*
 * Abstract entry point for choosing tags for a module context, then calling back.
 */
using Cyvetix.Folio.Api;
using System;

namespace Cyvetix.Folio.Controllers
{
    public abstract class TagsSelectorController
    {
        public abstract void Invoke(ModuleContext moduleContext, Action callback);
    }
}
