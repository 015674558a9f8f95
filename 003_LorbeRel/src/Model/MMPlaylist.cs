/*
 * Holds a playlist's ordered media entries and caches the subset whose IsFlip is true. Both ways
 * of replacing the entries clear that cache, so it is rebuilt from the new list on the next read
 * of FlippingMedias.
 */
using LorbeRel.Model;
using System.Collections.Generic;
using System.Linq;

namespace LorbeRel.Model
{
    public class MMPlaylist : MMModel
    {
        private List<MMPlaylistMedia> _mediaLists = new List<MMPlaylistMedia>();
        public string Name;
        public float Duration;
        private List<MMPlaylistMedia> _flippingMedias;
        public bool ManualSwitch;

        public List<string> MediaIds
        {
            set
            {
                // MediaIds has no getter and only seeds an empty list: once entries exist, later
                // id lists are ignored, as are null and empty ones.
                if (value != null && value.Count > 0 && _mediaLists.Count == 0)
                {
                    _mediaLists.AddRange(value.Select(id => new MMPlaylistMedia(id)));
                    _flippingMedias = null;
                }
            }
        }

        public List<MMPlaylistMedia> MediaLists
        {
            get { return _mediaLists; }
            // Clearing the cache here keeps FlippingMedias from serving entries of the previous
            // list.
            set { _mediaLists = value; _flippingMedias = null; }
        }

        public List<MMPlaylistMedia> FlippingMedias
        {
            get
            {
                if(_flippingMedias == null)
                {
                    // Built on the first read after a reset and reused until the next reset.
                    _flippingMedias = _mediaLists.Where(m => m.IsFlip).ToList();
                }
                return _flippingMedias;
            }
        }
    }
}
