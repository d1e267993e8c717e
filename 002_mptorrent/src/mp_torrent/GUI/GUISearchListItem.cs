using MediaPortal.GUI.Library;
using mp_torrent.Search;

namespace mp_torrent.GUI
{
    /// <summary>
    /// A row of the search results list.
    /// </summary>
    class GUISearchListItem : GUIListItem
    {
        public GUISearchListItem(string label) : base(label)
        {
        }

        public SearchResult SearchResult { get; set; }
    }
}
