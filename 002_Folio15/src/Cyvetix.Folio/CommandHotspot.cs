/*
 * Describes a hotspot whose Title, AssetId and Ref can be inherited through a chain of named base
 * hotspots in Reference.Hotspots. The chain is merged the same way as for command buttons, so the
 * nearest definition wins.
 */
using Cyvetix.Folio.Api;

namespace Cyvetix.Folio
{
    public class CommandHotspot
    {
        public static CommandHotspot FromReference(CommandHotspot hotspot)
        {
            var ch = new CommandHotspot();
            CopyPropertiesFromBase(hotspot, ref ch);
            return ch;
        }

        /// <summary>
        /// Applies the base chain first and then the source's non-blank values. Id and Base are
        /// never copied, so they stay empty on the hotspot that FromReference returns.
        /// </summary>
        private static void CopyPropertiesFromBase(CommandHotspot sourceSpot, ref CommandHotspot destSpot)
        {
            if (!string.IsNullOrWhiteSpace(sourceSpot.Base))
            {
                var baseHotspot = Reference.Hotspots.Find(sourceSpot.Base);
                if (baseHotspot != null)
                    CopyPropertiesFromBase(baseHotspot, ref destSpot);
            }
            if (!string.IsNullOrWhiteSpace(sourceSpot.Title))
                destSpot.Title = sourceSpot.Title;
            if (!string.IsNullOrWhiteSpace(sourceSpot.AssetId))
                destSpot.AssetId = sourceSpot.AssetId;
            if (!string.IsNullOrWhiteSpace(sourceSpot.Ref))
            {
                destSpot.Ref = sourceSpot.Ref;
                // RefPath is copied together with Ref, even when RefPath itself is blank, so the
                // pair always comes from the same hotspot.
                destSpot.RefPath = sourceSpot.RefPath;
            }
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string AssetId { get; set; }
        public string Ref { get; set; }
        public string RefPath { get; set; }
        public string Base { get; set; }

        public CommandHotspot()
        {
            Id = "";
            Title = "";
            AssetId = "";
            Ref = "";
            RefPath = "";
            Base = "";
        }

        public override string ToString()
        {
            return string.Format("[CommandHotpsot: Id={0}, Title={1}, AssetId={2}, Ref={3}, Base={4}]", Id, Title, AssetId, Ref, Base);
        }
    }
}
