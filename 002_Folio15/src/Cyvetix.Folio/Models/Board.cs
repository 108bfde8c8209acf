/*
 * Module item that adds a file path and an HTML flag.
 */
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
    public class Board : ModuleItem
    {
        public Board()
        {
        }

        public string FilePath { get; set; }

        public bool IsHtml { get; set; }
    }
}
