/*
 * Keeps a map's link lines and ties each line to the map as it enters or leaves the collection.
 * The constructor hooks ItemAdded and ItemRemoved, and GetLinesConnectedTo finds the lines
 * touching a graphic.
 */
using System.Collections.Generic;
using MineTro.Data.Collections;
using MineTro.Utils;

namespace MineTro.Data.Graphics
{
    /// <summary>
    /// The link lines of a map. A line added here belongs to the map.
    /// </summary>
    public class LinkLineCollection : CommonDataObjectCollection<NMLinkLine>
    {
        public LinkLineCollection(IUndoSource map) : base(map)
        {
            // Map is set before UpdateBounds, so the line already sees the map; it stays null when
            // the owner is not an NMMap.
            ItemAdded += delegate(object sender, GenericEventArgs<NMLinkLine> e) { e.Value.Map = map as NMMap; e.Value.UpdateBounds(); };
            ItemRemoved += delegate(object sender, GenericEventArgs<NMLinkLine> e) { e.Value.Map = null; };
        }

        /// <summary>
        /// Lazy: ToArray takes its snapshot when enumeration starts, so lines can be removed from
        /// the collection while the results are walked.
        /// </summary>
        public IEnumerable<NMLinkLine> GetLinesConnectedTo(NMGraphic graphic)
        {
            foreach (NMLinkLine line in ToArray())
            {
                if (line.StartGraphic == graphic || line.EndGraphic == graphic) yield return line;
            }
        }
    }
}
