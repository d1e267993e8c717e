/*
 * Runs a torrent search from a MediaPortal window. On page load it asks for a query on the virtual
 * keyboard, lets the user pick one search adapter or all of them, and merges the
 * SearchAdapterManager results into the list control. The last query, engine, text filter and sort
 * order are kept in fields, so the context menu can rerun the same search with a new order or
 * filter. Selecting a row asks for confirmation, hands the result's torrent URL to the current
 * torrent back-end adapter, and then reports success or failure in a notify dialog.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using MediaPortal.GUI.Library;
using MediaPortal.Dialogs;
using MediaPortal.Util;

using mp_torrent.Search;

namespace mp_torrent.GUI
{
    class Window_Search : GUIWindow
    {
        private string _searchString;

        private GUIDialogProgress _progressDlg;
        private SearchAdapterManager searchAdapter;
        private List<SearchResult> _matches;


        [SkinControlAttribute(4)]
        protected GUIButtonControl button_goBack = null;
        [SkinControlAttribute(5)]
        protected GUIListControl torrentList = null;

        /// <summary>
        /// Fixed window id; the setter discards any assignment, so the id never changes.
        /// </summary>
        public override int GetID
        {
            get
            {
                return 5891;
            }
            set
            {
            }
        }

        /// <summary>
        /// Last confirmed keyboard text. StartSearch prefills the keyboard with it, and every
        /// UpdateTorrentList call searches for it.
        /// </summary>
        public string SearchString
        {
            get
            {
                return _searchString;
            }
            set
            {
                _searchString = value;
            }
        }

        /// <summary>
        /// Case-insensitive substring that titles must contain; it starts empty, so every result
        /// passes until the user sets one.
        /// </summary>
        private string _filter = "";
        /// <summary>
        /// Menu label of the engine last chosen in StartSearch, either an adapter site name or
        /// "All". It stays null until a choice is made, and the context menu checks that before
        /// rerunning a search.
        /// </summary>
        private string _engine;
        /// <summary>
        /// Order passed to every search; it is changed only from the context menu.
        /// </summary>
        private SortOrder _order = SortOrder.BySeeders;

        public Window_Search()
        {
            searchAdapter = SearchAdapterManager.Instance;
        }

        void _torrentEngine_SearchCompleted()
        {
        }

        #region Thread Communication

        private void UpdateTorrentList(bool timed)
        {

        }

        #endregion // Thread Communication

        /// <summary>
        /// Runs the search and reconciles the list control with the results by TorrentUrl instead
        /// of rebuilding it. Rows whose URL is no longer in the results are removed, rows still
        /// present get a fresh label, and new URLs are appended at the end. For example, with rows
        /// for URLs A and B and new results B and C, A is dropped, B is relabeled, and C is added
        /// after B. Because kept rows stay in place, callers clear the list first when the order
        /// must change.
        /// </summary>
        private void UpdateTorrentList(string adapterName)
        {
            var adapterList = searchAdapter.GetAdaptersList();

            // "All" is the extra entry StartSearch adds after the site names; any other label is
            // matched against GetSiteName to pick a single adapter.
            var matches = (adapterName.Equals("All"))
                ? searchAdapter.Search(SearchString, adapterList, _order) // Search all adapters
                : searchAdapter.Search(SearchString, adapterList.Find(adpt => adpt.GetSiteName().Equals(adapterName)), _order); // Search specific adapter
            // Only the titles that contain the filter text are shown; an empty filter shows all.
            matches = matches.FindAll(tor => tor.Title.IndexOf(_filter, StringComparison.OrdinalIgnoreCase) >= 0);

            // Remove stale torrents that aren't in the new matches list
            foreach (var listTorrent in torrentList.ListItems.ToList())
            {
                // The loop walks a copy of ListItems so rows can be removed from the live list
                // during the loop. Rows are added to this list only below, as GUISearchListItem,
                // so the cast holds.
                var torrent = (GUISearchListItem)listTorrent;
                var staleTor = (from tor in matches
                                where tor.TorrentUrl == torrent.SearchResult.TorrentUrl
                                select tor);
                if (staleTor.Count() == 0)
                {
                    torrentList.ListItems.Remove(listTorrent);
                }
                else
                {
                    // Otherwise update the information to that of the new match to keep results up to date
                    listTorrent.Label = String.Format("{0} - ({1}:{2})", staleTor.First().Title, staleTor.First().Seeds, staleTor.First().Leechers);
                }
            }

            // Add the torrents from the new matches list that don't already exist
            foreach (var tor in matches)
            {
                var torrent = (from torrents in torrentList.ListItems
                               where ((GUISearchListItem)torrents).SearchResult.TorrentUrl == tor.TorrentUrl
                               select torrents);
                if (torrent.Count() == 0)
                {
                    // Rows read as the title followed by seeds and leechers; a result with 12
                    // seeds and 3 leechers shows as "Title - (12:3)". The size goes in Label3, and
                    // the full result is kept for the download step.
                    var newTorrent = new GUISearchListItem(String.Format("{0} - ({1}:{2})", tor.Title, tor.Seeds, tor.Leechers));
                    newTorrent.Label3 = tor.Size;
                    newTorrent.SearchResult = tor;
                    torrentList.Add(newTorrent);
                }
            }

            // Publishes the row count, taken after the merge, as a skin property.
            GUIPropertyManager.SetProperty("#MyTorrents.Count", String.Format("{0}", torrentList.ListItems.Count));
        }

        #region Base Class Overrides

        public override bool Init()
        {
            // Loads the window layout from the active skin's folder and returns whether that load
            // succeeded.
            return Load(GUIGraphicsContext.Skin + @"\mp-torrents_search.xml");
        }

        protected override void OnPageDestroy(int new_windowId)
        {
            base.OnPageDestroy(new_windowId);
        }

        protected override void OnPageLoad()
        {
            base.OnPageLoad();

            // Start off by doing an initial search
            StartSearch();
        }

        /// <summary>
        /// Prompts for the query and the engine, then fills the list. Cancelling the keyboard
        /// leaves the window. Cancelling the engine menu keeps the new query but leaves the list
        /// and the previous engine unchanged.
        /// </summary>
        private void StartSearch()
        {
            VirtualKeyboard keyboard = (VirtualKeyboard)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_VIRTUAL_KEYBOARD);
            keyboard.Reset();
            // Prefills the keyboard with the previous query so Search again can edit it; a null
            // query becomes empty text.
            keyboard.Text = (null != SearchString) ? SearchString : "";
            keyboard.DoModal(GUIWindowManager.ActiveWindow);
            if (!keyboard.IsConfirmed)
            {
                OnButtonBack();
                return;
            }
            SearchString = keyboard.Text;

            // Show the adapter select menu
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
            if (null == dlg) return;
            dlg.Reset();
            dlg.SetHeading("Which engine to use?");
            var adaptersList = searchAdapter.GetAdaptersList();
            foreach (var adapter in adaptersList)
            {
                GUIListItem item1 = new GUIListItem();
                item1.Label = adapter.GetSiteName();
                dlg.Add(item1);
            }
            dlg.Add(new GUIListItem("All"));
            dlg.DoModal(GUIWindowManager.ActiveWindow);
            if (dlg.SelectedLabel == -1) return;
            _engine = dlg.SelectedLabelText;

            UpdateTorrentList(_engine);
        }

        protected override void OnShowContextMenu()
        {
            GUIDialogMenu dlg = (GUIDialogMenu)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_MENU);
            if (null == dlg) return;
            dlg.Reset();
            dlg.SetHeading("Torrent menu"); // menu header

            dlg.Add("Search again");
            dlg.Add("Sort by >>");
            dlg.Add("Filter results");

            dlg.DoModal(GUIWindowManager.ActiveWindow);

            // The cases must match the labels added above exactly.
            switch (dlg.SelectedLabelText)
            {
                case "Search again":
                    StartSearch();
                    break;
                case "Sort by >>":
                    dlg.Reset();
                    dlg.SetHeading("Sort by...");
                    dlg.Add(SortOrder.BySeeders.ToString());
                    dlg.Add(SortOrder.Combined.ToString());
                    dlg.DoModal(GUIWindowManager.ActiveWindow);
                    // Dismissing the sort menu keeps the old order. Otherwise the chosen label is
                    // parsed back into SortOrder, which works because the labels are the enum
                    // names from ToString.
                    if (dlg.SelectedLabel == -1)
                        return;

                    // The last query is asked again of the last chosen engine in the chosen
                    // order, and the rows are rebuilt so that they show that order.
                    _order = (SortOrder)Enum.Parse(typeof(SortOrder), dlg.SelectedLabelText);
                    // With no engine chosen yet there is nothing to rerun, but the new order is
                    // kept for the next search.
                    if (_engine == null) return;
                    // Clearing first is needed because the merge in UpdateTorrentList leaves kept
                    // rows where they are.
                    torrentList.Clear();
                    UpdateTorrentList(_engine);

                    break;
                case "Filter results":
                    VirtualKeyboard keyboard = (VirtualKeyboard)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_VIRTUAL_KEYBOARD);
                    keyboard.Reset();
                    keyboard.Text = _filter;
                    keyboard.DoModal(GUIWindowManager.ActiveWindow);
                    if (!keyboard.IsConfirmed) return;
                    // The filter stays for later searches and is shown again in the keyboard.
                    _filter = keyboard.Text;
                    // With no engine chosen yet, the filter is only saved and applies to the next
                    // search.
                    if (_engine == null) return;
                    // Clearing first rebuilds the rows in the search's order, rather than leaving
                    // kept rows where they were.
                    torrentList.Clear();
                    UpdateTorrentList(_engine);
                    break;
            }
        }

        #endregion // Base Class Overrides

        #region Handling GUI Actions

        /// <summary>
        /// The back button returns to the previous window, and selecting a list row runs the
        /// download prompt. base.OnClicked is called afterwards for every control.
        /// </summary>
        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            if (control == button_goBack)
            {
                OnButtonBack();
            }
            else if (control == torrentList)
            {
                if (actionType == MediaPortal.GUI.Library.Action.ActionType.ACTION_SELECT_ITEM)
                {
                    var window = (GUIDialogYesNo)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_YES_NO);
                    window.SetHeading("Download this torrent?");
                    var selected = torrentList.SelectedListItem;
                    window.SetLine(1, selected.Label);
                    window.SetLine(2, selected.Label2);
                    window.SetLine(3, selected.Label3);
                    window.DoModal(GUIWindowManager.ActiveWindow);
                    if (!window.IsConfirmed)
                        return;

                    // The download goes to whichever back-end adapter the torrent adapters manager
                    // reports as current.
                    var adapter = mp_torrent.BackEnd.TorrentAdaptersManager.Instance.GetCurrentTorrentAdapter();
                    var tor = ((GUISearchListItem)selected).SearchResult;
                    // result stays false unless the adapter accepts URLs and AddTorrentByURL
                    // reports success; every other path shows the failure notice.
                    bool result = false;
                    
                    if (adapter.CanAddTorrentByURL())
                    {
                        result = adapter.AddTorrentByURL(tor.TorrentUrl);
                    }
                    else if (adapter.CanAddTorrentByFile())
                    {
                    }

                    var notifyWindow = (GUIDialogNotify)GUIWindowManager.GetWindow((int)GUIWindow.Window.WINDOW_DIALOG_NOTIFY);
                    notifyWindow.Reset();
                    if (result)
                    {
                        notifyWindow.SetHeading("Success!");
                        notifyWindow.SetText("Torrent added to download queue.");
                    }
                    else
                    {
                        notifyWindow.SetHeading("Failed!");
                        notifyWindow.SetText("Unable to start download.");
                    }
                    notifyWindow.DoModal(GUIWindowManager.ActiveWindow);
                }
            }
            base.OnClicked(controlId, control, actionType);
        }

        private void OnButtonBack()
        {
            GUIWindowManager.ShowPreviousWindow();
        }

        #endregion // Handling GUI Actions
    }
}
