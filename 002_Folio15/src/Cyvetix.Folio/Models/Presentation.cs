/*
 * SQLite row for a user's presentation, with indexed pinned, owner and imported columns and an
 * icon stored as bytes.
 */
using System;
using Cymetra.SQLite;
using Cymetra.UI;

namespace Cyvetix.Folio.Models
{
    public class Presentation
    {
        [PrimaryKey,AutoIncrement]
        public int ID { get; set; }

        public string BackgroundColor { get; set; }
        public int Order { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }
        public byte[] Icon { get; set; }
        public string Category { get; set; }
        public PresentationSpecialType Type { get; set; }

        public int SessionID { get; set; }

        [Indexed("IX_Pinned", 1)]
        public bool Pinned { get; set; }

        [Indexed("IX_Username", 1)]
        public string Username { get; set; }

        [Indexed("IX_Imported", 1)]
        public bool Imported { get; set; }
        
        /// <summary>
        /// Not stored as a column. It converts the Icon bytes to an image and back, shows the
        /// bundled default icon while Icon is null, and clears Icon when null is assigned.
        /// </summary>
        [Ignore]
        public Image IconImage 
        {
            get
            {
                if (Icon == null) return Image.FromFile("Images/Presentation/DefaultIconLarge.png");
                return Image.FromByteArray(Icon);
            }
            set
            {
                if (value != null) Icon = value.ToByteArray();
                else Icon = null;
            }

        }

        /// <summary>
        /// New presentations belong to the current user and start unpinned, not imported and with
        /// empty text fields; a current user must exist when one is created.
        /// </summary>
        public Presentation()
        {
            Username = AppManager.Users.CurrentUser.UserName;
            Imported = false;
            Category = "";
            Pinned = false;
            Description = "";
            Title = "";    
        }
    }
}
