/*
 * Defines the contract that a torrent client backend implements, so the program can add, list,
 * control, label and throttle torrents through one interface. Alongside it sit the status and file
 * priority values and the delegate types for added, removed and updated torrents. Each action
 * method returns a bool, Init takes the backend's settings, and GetName and the two icon getters
 * describe the backend.
 */
using System.Collections.Generic;
using mp_torrent.BackEnd;
using System.Drawing;
using vbAccelerator.Components.Controls;
using mp_torrent;

namespace mp_torrent.BackEnd
{
	/// <summary>
	/// Every value except Unknown is a distinct power of two, so each one sets a single bit.
	/// </summary>
	public enum TorrentStatus {
		Unknown		= 0,
        Waiting     = 1,
		Checking	= 2, 
		Downloading	= 4, 
		Seeding		= 8,
        Paused      = 16,
		Queued		= 32,
		Stopped		= 64,
		Error		= 128
	}

    public enum Priority {
        Off,
        Low,
        Normal,
        High
    }

    public delegate void TorrentAdded(Torrent torrent);
    public delegate void TorrentRemoved(Torrent torrent);
    public delegate void TorrentsUpdated();

	public interface ITorrentAdapter {
        /// <summary>
        /// These three checks report which of the matching AddTorrentBy methods this backend
        /// supports.
        /// </summary>
        bool CanAddTorrentByFile();
        bool CanAddTorrentByMagnetURL();
        bool CanAddTorrentByURL();
        bool AddTorrentByFile(string file);
        bool AddTorrentByMagnetURL(string magnet);
        bool AddTorrentByURL(string url);
		List<Torrent> GetTorrentList();
		List<TorrentFile> GetTorrentFileList(Torrent torrent);
		bool PauseAllTorrents();
		bool PauseTorrent(Torrent torrent);
		bool RemoveTorrent(Torrent torrent, bool removeData);
		bool ResumeAllTorrents();
		bool ResumeTorrent(Torrent torrent);
		bool SetDownloadLocation(Torrent torrent, string newLocation);
		bool SetTorrentFilePriorities(Torrent torrent, List<TorrentFile> forFiles, Priority priority);
		bool SetTorrentLabel(Torrent torrent, string newLabel);
		bool SetTransferRates(int uploadRate, int downloadRate);
		bool StartAllTorrents();
		bool StartTorrent(Torrent torrent, bool forceStart);
		bool StopAllTorrents();
		bool StopTorrent(Torrent torrent);

        string GetName();
        void Init(TorrentAdapterSettings settings);

        Image GetSmallIcon();
        Image GetBigIcon();
	}
}
