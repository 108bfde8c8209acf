using System;
using System.Collections.Generic;

using Cymetra.Assets;
using Cymetra.UI;

namespace Cyvetix.Folio.Api
{
    /// <summary>
    /// Tag set.
    /// </summary>
    public class TagSet
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public List<string> Defaults { get; set; }
        public Dictionary<string, string> Options { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cyvetix.Folio.Api.TagSet"/> class.
        /// </summary>
        public TagSet()
        {
            this.Options = new Dictionary<string, string> ();
            this.Defaults = new List<string> ();
        }
    }
		
    /// <summary>
    /// Tag list.
    /// </summary>
    public class TagsList
    {
        /// <summary>
        /// Created on first Add and set back to null by Clear; set ids and tags are stored
        /// lower-cased.
        /// </summary>
        Dictionary<string, List<string>> _tags;

        /// <summary>
        /// Gets the string representation of this list
        /// </summary>
        /// <returns>The string.</returns>
        public override string ToString ()
        {
            if (_tags == null)
            {
                // "empty" only when nothing was added or after Clear; a set whose tags were all
                // removed prints as "{set:}".
                return "empty";
            }
            string values = "";
            foreach(var kvp in _tags)
            {
                // Example: set "color" with "red" and "blue" gives "{color:red blue }".
                values += "{" + kvp.Key + ":";
                foreach (var val in kvp.Value)
                {
                    values += val + " ";
                }
                values += "}";
            }
            return values;
        }
		/// <summary>
		/// Add the specified tagSetId and tag, inserting if needed.
		/// </summary>
		/// <param name="tagSetId">Key to a tagSet.</param>
		/// <param name="tag">The tag to add.</param>
		public void Add(string tagSetId, string tag)
		{
			// Lower-cased so lookups ignore case: Add("Color", "Red") then Exists("color", "red")
			// is true. Null arguments throw here.
			tag 		= tag.ToLower ();
			tagSetId 	= tagSetId.ToLower ();

			if (_tags == null)
			{
				_tags = new Dictionary<string, List<string>> ();
			}

			if (!_tags.ContainsKey (tagSetId))
			{
				_tags.Add (tagSetId, new List<string> ());
			}

			// Duplicates are dropped, so each tag appears once per set.
			if (!_tags [tagSetId].Contains (tag))
			{
				_tags [tagSetId].Add (tag);
			}
		}
			
        /// <summary>
        /// Remove the specified tagSetId and tag.
        /// </summary>
        /// <param name="tagSetId">Tag set identifier.</param>
        /// <param name="tag">Tag.</param>
        public void Remove(string tagSetId, string tag)
		{
			tag 		= tag.ToLower ();
			tagSetId 	= tagSetId.ToLower ();

			if (_tags == null)
			{
				return;
			}

			if (!_tags.ContainsKey (tagSetId))
			{
				return;
			}

			if (_tags [tagSetId].Contains (tag))
			{
				// Removing the last tag leaves an empty list under the set, so ContainsList stays
				// true.
				_tags [tagSetId].Remove (tag);
			}
		}

        /// <summary>
        /// Exists the specified tagSetId and tag.
        /// </summary>
        /// <returns><c>true</c>, if the tag exists. </returns>
        /// <param name="tagSetId">Tag set identifier.</param>
        /// <param name="tag">Tag.</param>
        public bool Exists(string tagSetId, string tag)
		{
			tag 		= tag.ToLower ();
			tagSetId 	= tagSetId.ToLower ();

			if (_tags == null)
			{
				return false;
			}

			if (!_tags.ContainsKey (tagSetId))
			{
				return false;
			}

			if (_tags [tagSetId].Contains (tag))
			{
				return true;
			}

			return false;
		}

        /// <summary>
        /// Determines whether a list exists for the tag set.
        /// </summary>
        /// <returns><c>true</c>, if the list exists, <c>false</c> otherwise.</returns>
        /// <param name="tagSetId">Tag set identifier.</param>
        public bool ContainsList(string tagSetId)
		{
			tagSetId 	= tagSetId.ToLower ();

			if (_tags == null)
			{
				return false;
			}

			return _tags.ContainsKey (tagSetId);
		}

        /// <summary>
        /// Finds the list of all tags by tag set id.
        /// </summary>
        /// <returns>The list.</returns>
        /// <param name="tagSetId">Tag set identifier.</param>
        public List<string> FindList(string tagSetId)
		{
			tagSetId 	= tagSetId.ToLower ();

			if (_tags == null || !_tags.ContainsKey (tagSetId))
			{
				return null;
			}

			// Returns the stored list itself, so changes to it show up in this TagsList.
			return _tags [tagSetId];
		}

        /// <summary>
        /// Clear the instance.
        /// </summary>
        public void Clear()
		{
			_tags = null;
		}

        /// <summary>
        /// Does the a tag list match another list where tags match.
        /// </summary>
        /// <returns><c>true</c>, if the tags match the filter list, <c>false</c> otherwise.</returns>
        /// <param name="filterList">Filter list.</param>
        public bool DoesMatchTagsList(TagsList filterList)
        {
            // An item with no tags at all matches every filter.
            if (_tags == null)
            {
                return true;
            }

            if (filterList._tags != null)
            {
                // Every filter set must match; within one set a single shared tag is enough.
                foreach (var filterTagList in filterList._tags) 
                {
					bool match = false;

                    // An empty filter set matches an item with no tags in that set and rejects one
                    // that has some. Example: filter {size:} passes an item without size tags.
                    if (filterTagList.Value.Count == 0)
                    {
						if (!this._tags.ContainsKey (filterTagList.Key) || this._tags[filterTagList.Key].Count == 0)
                        {
							match = true;
							continue;
                        }
                    }

					if (this._tags.ContainsKey (filterTagList.Key))
					{
						List<string> tagValues = this._tags [filterTagList.Key];

						foreach (var value in filterTagList.Value)
						{
							if (tagValues.Contains (value))
							{
								match = true;
								break;
							}
						}
					}

					if (!match)
					{
						return false;
					}
                }
            }
            return true;
        }
    }
}
