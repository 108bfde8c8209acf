using System;
using System.Collections.Generic;
using System.Linq;
using Cyvetix.Folio.Api;

namespace Norralor.Models
{
    /// <summary>
    /// Groups, and each ServiceGroup's Items, stay null until assigned.
    /// </summary>
    public class Service : ModuleItem
    {
        public string Name { get; set; }
        public string Uid { get; set; }
        public List<ServiceGroup> Groups { get; set; }

        public Service() : base()
        {
        }
    }

    public class ServiceGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Uid { get; set; }
        public List<ServiceListing> Items { get; set; }

        public ServiceGroup() : base()
        {
        }
    }

    public class ServiceListing
    {
        public string Uid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Price { get; set; }
        public string Group { get; set; }       // B-145, Add Item groups for Components, Specials and Products
        public string GroupUid { get; set; }
        public List<ImageUrl> Images { get; set; }      // B-445: Event Images, Better Image Detection for Products and Items

        /// <summary>
        /// Images is non-null after construction. FindImage relies on that and throws if it is
        /// later set to null.
        /// </summary>
        public ServiceListing()
        {
            if (Images == null) Images = new List<ImageUrl>();
        }

        /// <summary>
        /// Lookup order is the exact type, then ImageUrlType.None, then the first image. It returns
        /// null only when Images is empty.
        /// </summary>
        public ImageUrl FindImage(ImageUrlType type)     // B-445
        {
            var img = Images.Where(iu => iu.Type == type).FirstOrDefault();

            // Try to find an "default" image
            if (img == null)
            {
                img = Images.Where(iu => iu.Type == ImageUrlType.None).FirstOrDefault();

                // Fall back to the first image url if no 'default' was found.
                if (img == null) img = Images.FirstOrDefault();
            }

            return img;
        }

        public string PriceForDisplay { get { return Norralor.Formatting.FormatPriceForDisplay(this.Price); } }
    }
}
