/*
 * An image URL with type and size. IsLocal treats empty URLs, URLs under four characters, or URLs
 * without "://" as local, e.g. "img/a.png".
 */
using System;
using System.Linq;

namespace Norralor.Models {
    public class ImageUrl {
        public string Url { get; set; }
        public ImageUrlType Type { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }

        public bool IsLocal {
            get {
                if (string.IsNullOrEmpty(Url) || Url.Length < 4) return true;
                if (Url.Contains("://")) return false;
                return true;
            }
        }
    }
}
