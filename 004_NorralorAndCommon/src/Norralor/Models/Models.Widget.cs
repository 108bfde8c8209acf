/*
 * A dashboard widget's settings: type, title, height, image, HTML, an options list and an untyped
 * Cell slot. Preload starts true unless a caller changes it.
 */
using System;
using Cyvetix.ContentParsers;

namespace Norralor.Models {
    public class Widget {
        public string Id { get; set; }
        public String Type { get; set; }
        public String Title { get; set; }
        public float Height { get; set; }
        public String Image { get; set; }
        public String Html { get; set; }
        public Boolean Preload { get; set; }
        public Object Cell { get; set; }

        public OptionsList Options = new OptionsList();

        public Widget() {
            this.Preload = true;
        }
    }
}
