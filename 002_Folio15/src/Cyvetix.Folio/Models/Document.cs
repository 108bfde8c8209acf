/*
 * Finds a PDF's ripped page images and counts its pages, using the ripped folder when it has pages
 * and opening the PDF otherwise.
 */
using System.IO;
using System.Linq;
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio.Models
{
    /// <summary>
    /// A PDF of a documents module. Its pages are ripped into the folder "&lt;pdf&gt;r" as "&lt;name&gt;.pdf&lt;n&gt;.jpg"
    /// and "&lt;name&gt;.pdf-thumb&lt;n&gt;.jpg"; FilePath is that folder once ripped, the PDF before.
    /// </summary>
    public class Document : ModuleItem
    {
        public Document()
        {
        }

        public bool IsRipped { get; set; }

        public string FilePath { get; set; }

        public string Group { get; set; }

        public string Url { get; set; }

        private string RipFolder
        {
            get
            {
                // Trimming "/" lets a folder path keep its own name, while a PDF path gets "r"
                // appended; for example "docs/a.pdf" becomes "docs/a.pdfr".
                var path = FilePath.TrimEnd('/');
                return Directory.Exists(path) ? path : path + "r";
            }
        }

        public int PageCount
        {
            get
            {
                var folder = RipFolder;
                if (Directory.Exists(folder))
                {
                    // For the folder "docs/a.pdfr" the name is "a", so "a.pdf*.jpg" matches both
                    // page and thumb files; the thumbs are filtered out of the count.
                    var pages = Directory.GetFiles(folder, Path.GetFileNameWithoutExtension(folder) + ".pdf*.jpg").Count(f => !f.Contains(".pdf-thumb"));
                    if (pages > 0)
                        return pages;
                }

                // When there are no ripped pages, the PDF is opened only to read its page count,
                // and 0 is returned when it cannot be opened.
                var pdf = Cymetra.Services.Pdf.Document.FromFile(FilePath);
                if (pdf == null)
                    return 0;

                var count = pdf.PageCount;
                pdf.Dispose();
                return count;
            }
        }

        public override string GetImagePath(ImagePathType type, string page)
        {
            // Without a page, the item's plain thumbnail is returned.
            if (string.IsNullOrEmpty(page))
                return base.GetImagePath(type, page);

            var folder = RipFolder;
            var name = Path.GetFileNameWithoutExtension(folder);

            // Page "3" gives "a.pdf-thumb3.jpg" for thumbnail and progressive requests, and
            // "a.pdf3.jpg" for any other type.
            if (type == ImagePathType.Thumbnail || type == ImagePathType.Progressive)
                return folder + "/" + name + ".pdf-thumb" + page + ".jpg";

            return folder + "/" + name + ".pdf" + page + ".jpg";
        }
    }
}
