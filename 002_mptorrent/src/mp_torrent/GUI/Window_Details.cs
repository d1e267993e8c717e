/*
 * Shows the per-file progress and summary figures for one torrent, chosen by setting TorrentHash
 * before the window opens. On page load the file list is cleared and filled once. The window then
 * subscribes to the adapter manager's update event, and each event refreshes the same list and
 * skin properties under a lock on the list. If the torrent is no longer in the adapter's list, the
 * window returns to the previous one. Leaving the page removes the subscription so later updates
 * stop reaching it.
 */
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using mp_torrent.BackEnd;
using System;
using System.Collections.Generic;
using System.Linq;

namespace mp_torrent.GUI
{
	class Window_Details : GUIWindow
	{
		#region Skin Variables

		/// <summary>
		/// The attribute numbers bind these fields to the controls with matching ids in the skin
		/// XML loaded by Init.
		/// </summary>
		[SkinControlAttribute(4)]
		protected GUIButtonControl button_goBack = null;
		[SkinControlAttribute(5)]
		protected GUIListControl fileList = null;

		#endregion

		private ITorrentAdapter adapter;
		private string _torrentHash;

		public Window_Details()
		{
			// The adapter is fetched once at construction, so a later change of current adapter in
			// the manager is not seen by this window.
			this.adapter = TorrentAdaptersManager.Instance.GetCurrentTorrentAdapter();
		}

		public override int GetID
		{
			// The fixed id that other windows use to open this one; the setter ignores assigned
			// values.
			get { return 5890; }
			set { }
		}

		public string TorrentHash
		{
			set { _torrentHash = value; }
			get { return _torrentHash; }
		}

		public override bool Init()
		{
			return Load(GUIGraphicsContext.Skin + @"\mp-torrents_details.xml");
		}

		/// <summary>
		/// Raised by the manager's timer on a pool thread; the lock works as in the active list.
		/// </summary>
		private void Window_Details_Updated()
		{
			lock (fileList)
				this.UpdateDetails();
		}

		protected override void OnPageDestroy(int new_windowId)
		{
			// Removing a new delegate works because delegates compare equal by target and method,
			// so this detaches the handler added in OnPageLoad.
			TorrentAdaptersManager.Instance.TorrentsUpdated -= new TorrentsUpdated(Window_Details_Updated);
			base.OnPageDestroy(new_windowId);
		}

		protected override void OnPageLoad()
		{
			base.OnPageLoad();

			lock (fileList)
			{
				this.fileList.Clear();

				UpdateDetails();
			}

			// Subscribing only after the first fill keeps timer updates from running before the
			// list holds its initial items.
			TorrentAdaptersManager.Instance.TorrentsUpdated += new TorrentsUpdated(Window_Details_Updated);
		}

		/// <summary>
		/// Reconciles the list with the adapter's current files by matching on file name, then
		/// publishes the torrent's summary as skin properties.
		/// </summary>
		private void UpdateDetails()
		{
			// The match is by exact hash string; a torrent that was removed gives null here.
			Torrent torrent = adapter.GetTorrentList().Where(tor => tor.Hash.Equals(_torrentHash)).FirstOrDefault();
			if (torrent == null)
			{
				OnButtonBack();
				return;
			}
	
			List<TorrentFile> torrentFiles = adapter.GetTorrentFileList(torrent);

			// Iterates over a copy so items can be removed from ListItems inside the loop.
			foreach (GUIListItem listItem in this.fileList.ListItems.ToList())
			{
				TorrentFile torFile = listItem.AlbumInfoTag as TorrentFile;
				IEnumerable<TorrentFile> torrentFilesToUpdate = torrentFiles.Where((torrentFile) => torrentFile.Name == torFile.Name);

				// A file no longer reported by the adapter is dropped from the list.
				if (torrentFilesToUpdate.Count() == 0)
				{
					fileList.ListItems.Remove(listItem);
					continue;
				}

				listItem.Label2 = String.Format("{0} ({1:F2})",
					FileSizeConverter.GetSize(torrentFilesToUpdate.First().Downloaded),
					torrentFilesToUpdate.First().GetProgressText());
			}

			// Files new to the list are added with only a name; their size and progress label is
			// filled on the next update, because the label loop has already run.
			foreach (TorrentFile torFile in torrentFiles)
			{
				IEnumerable<GUIListItem> filesFound = this.fileList.ListItems.Where((file) => ((TorrentFile)file.AlbumInfoTag).Name == torFile.Name);
				if (filesFound.Count() == 0)
				{
					GUIListItem newItem = new GUIListItem(torFile.Name);
					newItem.AlbumInfoTag = torFile;
					this.fileList.Add(newItem);
				}
			}			

			GUIPropertyManager.SetProperty("#MPTorrents.Details.Name", torrent.Name);
			// The fraction is scaled by 100 and shown with two decimals, so 0.5 becomes "50.00".
			GUIPropertyManager.SetProperty("#MPTorrents.Details.Progress", String.Format("{0:F2}", torrent.GetDownloadedPercentage() * 100F));
			GUIPropertyManager.SetProperty("#MPTorrents.Details.Ratio", String.Format("{0:F3}", torrent.GetRatio()));
			// The ETA is given in seconds and shown with a days field once it reaches a day.
			GUIPropertyManager.SetProperty("#MPTorrents.Details.ETA", TimespanConverter.GetTime(torrent.Eta, true));
			GUIPropertyManager.SetProperty("#MPTorrents.Details.UploadSpeed", String.Format("{0:F2}/s", FileSizeConverter.GetSize(torrent.UploadRate)));
			GUIPropertyManager.SetProperty("#MPTorrents.Details.DownloadSpeed", String.Format("{0:F2}/s", FileSizeConverter.GetSize(torrent.DownloadRate)));
			GUIPropertyManager.SetProperty("#MPTorrents.Details.Peers", torrent.PeersConnected.ToString());
			GUIPropertyManager.SetProperty("#MPTorrents.Details.Seeds", torrent.PeersSendingToUs.ToString());
			GUIPropertyManager.SetProperty("#MPTorrents.Details.Size", FileSizeConverter.GetSize(torrent.TotalSize));
		}

		#region Events

		protected override void OnShowContextMenu()
		{
		}

		protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
		{
			if (control == this.button_goBack) 
				{
					OnButtonBack();
				}

			base.OnClicked(controlId, control, actionType);
		}

		#endregion

		private void OnButtonBack()
		{
			GUIWindowManager.ShowPreviousWindow();
		}

	}
}
