/*
 * Records text attributes per exact range in the inherited _formatTags dictionary, which maps each
 * NSRange to its own attribute dictionary. Ranges match only by equal location and length, so
 * overlapping ranges stay separate entries.
 */
using System;
using System.Collections.Generic;

namespace GNUstep.Foundation
{
	public class NSMutableAttributedString : NSAttributedString
	{
		public NSMutableAttributedString()
			: base()
		{
		}

        public virtual void SetAttributesRange(IDictionary<string, object> attributes, NSRange range)
        {
            bool canMergeOldAndNew = false;
            foreach(var kvp in _formatTags)
            {
                if (kvp.Key == range)
                {
                    canMergeOldAndNew = true;
                    break;
                }
            }
            if (!canMergeOldAndNew)
            {
                // A new range gets its own copy of the attributes, so later edits to the caller's
                // dictionary do not leak in.
                Dictionary<string, object> newD = new Dictionary<string, object>();
                foreach (var kvp in attributes)
                {
                    newD[kvp.Key] = kvp.Value;
                }
                _formatTags[range] = newD;
            }
            else
            {
                // An existing range keeps its other keys, and the given keys overwrite matching
                // ones.
                var oldD = _formatTags[range];
                foreach (var kvp in attributes)
                {
                    oldD[kvp.Key] = kvp.Value;
                }
            }
        }
		
		public virtual void AddAttributeValueRange(String name, Object value, NSRange aRange)
        {
            // This applies the same merge rule to a single attribute: set it on an existing range
            // or start a new dictionary for it.
            if (_formatTags.ContainsKey(aRange))
            {
                _formatTags[aRange][name] = value;
            }
            else
            {
                var atttributes = new Dictionary<string, object>();
                atttributes[name] = value;
                _formatTags.Add(aRange, atttributes);
            }
		}
		
	}
}
