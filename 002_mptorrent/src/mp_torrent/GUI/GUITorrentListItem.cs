using MediaPortal.GUI.Library;
using mp_torrent.BackEnd;

namespace mp_torrent.GUI
{
    /// <summary>
    /// A row of the active torrents list; the "No torrents." row has no Torrent.
    /// </summary>
    class GUITorrentListItem : GUIListItem
    {
        public GUITorrentListItem(string label) : base(label)
        {
        }

        public Torrent Torrent { get; set; }
    }
}
