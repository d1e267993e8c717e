/*
 * Shows the current torrent adapter's torrents as a list in a MediaPortal window and keeps that
 * list current. The list is filled when the page loads and again on each TorrentsUpdated event
 * from the adapters manager, and both paths go through the same reconcile routine under a lock on
 * the list. That routine matches rows to torrents by hash: rows whose torrent is gone are dropped,
 * the rest are relabelled, and new torrents are appended, with a single placeholder row when
 * nothing is left. The context menu sends start, stop, pause, resume or remove to the adapter.
 * Selecting a row opens a details window and passes it the torrent's hash.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.GUI.Library;
using MediaPortal.Dialogs;
using MediaPortal.Player;
using mp_torrent.BackEnd;



namespace mp_torrent.GUI
{
    class Window_ActiveTorrents : GUIWindow
    {
        
        #region Private Variables
        /// <summary>
        /// Fetched once in the constructor, so every refresh and every command from this window
        /// goes to that same adapter instance.
        /// </summary>
        private ITorrentAdapter adapter;
        /// <summary>
        /// When false, only Downloading and Seeding torrents are listed; when true, every torrent
        /// the adapter returns is listed.
        /// </summary>
        private bool _showAll=false;
        #endregion

        #region Properties
        public bool ShowAll
        {
            get { return this._showAll; }
            set { this._showAll = value; }
        }
        #endregion

        [SkinControlAttribute(4)]
        protected GUIButtonControl buttonBack = null;

        [SkinControlAttribute(5)]
        protected GUIListControl torrentList = null;

        public Window_ActiveTorrents()
        {
            this.adapter = TorrentAdaptersManager.Instance.GetCurrentTorrentAdapter();
        }

        /// <summary>
        /// Raised by the manager's timer on a pool thread: the lock on the list keeps ticks, the
        /// page's own fill and the host's drawing of the list from running into each other.
        /// </summary>
        void Window_ActiveTorrentList_TorrentsUpdated()
        {
            lock (torrentList)
                UpdateTorrentList(true);
        }

        /// <summary>
        /// Callers hold the lock on torrentList. Example: rows for A and B and an adapter list of B
        /// and C gives A removed, B relabelled and C appended. The timed flag does not change what
        /// it does.
        /// </summary>
        private void UpdateTorrentList(bool timed)
        {
            List<Torrent> activeTorrents = this.adapter.GetTorrentList();
            if (!ShowAll)
            {
                // The filter runs before reconciling, so a torrent that leaves Downloading or
                // Seeding loses its row on the next refresh.
                activeTorrents = (from torrent in activeTorrents where (torrent.StatusCode == TorrentStatus.Downloading || torrent.StatusCode == TorrentStatus.Seeding) select torrent).ToList();
            }

            if (activeTorrents.Count == 0)
            {
                // The placeholder is added once, in place of the rows of torrents that are gone.
                // Without this check every empty refresh would append another "No torrents." row.
                if (!(torrentList.Count > 0 && torrentList.ListItems.First().Label.Equals("No torrents.")))
                {
                    torrentList.Clear();
                    GUITorrentListItem freeText = new GUITorrentListItem("No torrents.");
                    freeText.Torrent = null;

                    // add GUITorrentListItem with 'No torrents.' info
                    torrentList.Add(freeText);
                }
            }
            else
            {
                // Iterates over a copy because rows are removed from ListItems inside the loop.
                // The placeholder row has a null Torrent, so it never matches and is removed here
                // once any torrent is listed.
                foreach (GUITorrentListItem torrentGUI in torrentList.ListItems.ToList())
                {
                    var cTorrents = (from torrent in activeTorrents where (torrentGUI.Torrent != null && torrent.Hash == torrentGUI.Torrent.Hash) select torrent);
                    if (cTorrents.Count() == 0)
                    {
                        torrentList.ListItems.Remove(torrentGUI);
                    }
                    else
                    {
                        // update the info 
                        torrentGUI.Label = String.Format("{0} ({1:F2}%)", cTorrents.First().Name, cTorrents.First().GetDownloadedPercentage() * 100);
                        torrentGUI.Torrent = cTorrents.First();
                    }
                }

                foreach (Torrent tor in activeTorrents)
                {
                    // Second pass: only torrents with no row yet get a new row, so rows refreshed
                    // in the first pass are not added twice.
                    var cTorrents = (from torrent in torrentList.ListItems where ((GUITorrentListItem)torrent).Torrent != null && ((GUITorrentListItem)torrent).Torrent.Hash == tor.Hash select torrent);
                    if (cTorrents.Count() == 0)
                    {
                        GUITorrentListItem item = new GUITorrentListItem(String.Format("{0} ({1:F2}%)", tor.Name, tor.GetDownloadedPercentage() * 100));
                        item.Torrent = tor;

                        // add GUITorrentListItem with Torrent info
                        torrentList.Add(item);
                    }
                }
            }
            // Counts rows, not torrents, so an empty list with its placeholder row publishes "1".
            GUIPropertyManager.SetProperty("#MPTorrents.Count", String.Format("{0}", torrentList.ListItems.Count));
        }

        #region Public Overrides
        public override bool Init()
        {
            return Load(GUIGraphicsContext.Skin + @"\mp-torrents_active.xml");
        }

        protected override void OnPageDestroy(int new_windowId)
        {
            // Pairs with the subscription in OnPageLoad, so manager ticks stop touching the list
            // while this page is not shown.
            TorrentAdaptersManager.Instance.TorrentsUpdated -= Window_ActiveTorrentList_TorrentsUpdated;
            base.OnPageDestroy(new_windowId);
        }

        protected override void OnPageLoad()
        {
            base.OnPageLoad();

            // update torrent list
            lock (torrentList)
                UpdateTorrentList(false);

            // Subscribed only after the first fill, so a tick cannot run against the list before
            // that fill.
            TorrentAdaptersManager.Instance.TorrentsUpdated += Window_ActiveTorrentList_TorrentsUpdated;
        }

        protected override void OnShowContextMenu()
        {
            // The placeholder row carries a null Torrent, so no menu opens for it.
            Torrent tor = ((GUITorrentListItem)torrentList.SelectedListItem).Torrent;
            if (tor == null) return;
            
            GUIDialogMenu guiDialogMenu = (GUIDialogMenu)GUIWindowManager.GetWindow(2012);
            if (guiDialogMenu == null) return;

            guiDialogMenu.Reset();
            guiDialogMenu.SetHeading("Torrent details menu");
            
            // Downloading and Seeding offer "Stop"; any other status, Paused among them, "Start".
            if (tor.StatusCode == TorrentStatus.Downloading || tor.StatusCode == TorrentStatus.Seeding)
            {
                guiDialogMenu.Add("Stop");
            }
            else
            {
                guiDialogMenu.Add("Start");
            }

            // Combined with the check above, a Downloading torrent offers Stop and Pause, while a
            // Paused torrent offers Start and Resume.
            if (tor.StatusCode == TorrentStatus.Paused)
            {
                guiDialogMenu.Add("Resume");
            }
            else
            {
                guiDialogMenu.Add("Pause");
            }

            guiDialogMenu.Add("Remove");
            guiDialogMenu.DoModal(GUIWindowManager.ActiveWindow);

            // Dispatch is by label text, so these cases must match the Add strings exactly. A
            // cancelled menu matches no case and does nothing.
            switch (guiDialogMenu.SelectedLabelText)
            {
                case "Start":
                    this.adapter.StartTorrent(tor, false);
                    break;
                case "Stop":
                    this.adapter.StopTorrent(tor);
                    break;
                case "Resume":
                    this.adapter.ResumeTorrent(tor);
                    break;
                case "Pause":
                    this.adapter.PauseTorrent(tor);
                    break;
                case "Remove":
                    // The torrent is removed whichever button is chosen. IsConfirmed only decides
                    // the second argument, and the dialog defaults to No.
                    GUIDialogYesNo dialog = (GUIDialogYesNo)GUIWindowManager.GetWindow((int)Window.WINDOW_DIALOG_YES_NO);
                    dialog.Reset();
                    dialog.SetHeading("Remove also files?");
                    dialog.SetLine(1, "Files are removed permanently.");
                    dialog.SetLine(2, "Cannot be undone.");
                    dialog.SetDefaultToYes(false);
                    dialog.DoModal(GUIWindowManager.ActiveWindow);

                    this.adapter.RemoveTorrent(tor, dialog.IsConfirmed);
                    break;
            }
        }

        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            if (control == buttonBack)
                OnButtonBack();
            else if (control == torrentList)
            {
                if (actionType == MediaPortal.GUI.Library.Action.ActionType.ACTION_SELECT_ITEM)
                {
                    Torrent tor = ((GUITorrentListItem)torrentList.SelectedListItem).Torrent;
                    if (tor != null)
                    {
                        // Reuses window 5890 if it is already registered. Otherwise it creates,
                        // initialises, restores and skins it, then registers it, so it is
                        // registered only once.
                        GUIWindow window_details = GUIWindowManager.GetWindow(5890);
                        if (window_details == null)
                        {
                            window_details = new Window_Details();
                            (window_details as Window_Details).Init();
                            window_details.Restore();
                            window_details.LoadSkin();

                            GUIWindowManager.Add(ref window_details);
                        }

                        (window_details as Window_Details).TorrentHash = tor.Hash;

                        // The hash is set before activation, so the details window already has it
                        // when it opens.
                        GUIWindowManager.ActivateWindow(5890);
                    }
                }
            }

            // Runs for every click, including Back and list selections already handled above.
            base.OnClicked(controlId, control, actionType);
        }

        public override void OnAction(MediaPortal.GUI.Library.Action action)
        {
            base.OnAction(action);
        }

        public override int GetID
        {
            get
            {
                return 5889;
            }
            // The setter ignores the value, so the ID stays 5889.
            set
            {
            }
        }
        #endregion

        #region handle taps & buttons

        private void OnButtonBack()
        {
            GUIWindowManager.ShowPreviousWindow();
        }

        #endregion
    }
}
