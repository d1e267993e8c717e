/*
 * Starts the torrent plug-in. Init loads the settings file from the host's config folder and sets
 * up the client adapter the settings name. It then starts the torrent and search adapters and
 * creates, inits and registers the active torrents and search windows. Last, it loads its own
 * skin. The two skin buttons open those windows by id, 5889 and 5891, and the ISetupForm members
 * give the host the name and the window id, 5888, under which the plug-in is listed and opened.
 */
using System;
using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using mp_torrent.BackEnd;
using mp_torrent.Search;
using mp_torrent.Settings;
using mp_torrent.Settings.Data;

namespace mp_torrent.GUI
{
    /// <summary>
    /// The plug-in's start class: the host creates and Inits it, and its window leads to the
    /// active torrents and the search.
    /// </summary>
    public class Window_Home : GUIWindow, ISetupForm
    {
        [SkinControlAttribute(2)]
        protected GUIButtonControl buttonActive = null;

        [SkinControlAttribute(3)]
        protected GUIButtonControl buttonSearch = null;

        /// <summary>
        /// A fixed id; the empty setter ignores any value given, so the window always registers and
        /// opens as 5888.
        /// </summary>
        public override int GetID
        {
            get { return 5888; }
            set { }
        }

        #region Public Overrides
        public override bool Init()
        {
            SettingsManager.Load(Config.GetFile(Config.Dir.Config, "mp_torrent.xml"));
            SettingsGeneral general = SettingsManager.Properties.GeneralSettings;
            // The port is stored as text and parsed here, so a value that is not a number makes
            // Int32.Parse throw and Init fails before any window is added.
            TorrentAdaptersManager.Instance.SetCurrentTorrentAdapter(general.BackEnd, new TorrentAdapterSettings(general.BackEnd,
                general.Address, Int32.Parse(general.Port), general.Ssl, general.SslTrustAll, general.SslTrustKey, general.Folder,
                general.UseAuth, general.Username, general.Password, general.DonwloadFolder));
            TorrentAdaptersManager.Instance.Start();
            SearchAdapterManager.Instance.Start();

            // The windows read the current adapter in their constructors, so they come after it.
            AddWindow(new Window_ActiveTorrents());
            AddWindow(new Window_Search());

            return Load(GUIGraphicsContext.Skin + @"\mp-torrents_home.xml");
        }

        protected override void OnClicked(int controlId, GUIControl control, MediaPortal.GUI.Library.Action.ActionType actionType)
        {
            // 5889 and 5891 are the ids under which the active torrents and search windows
            // registered in Init.
            if (control == buttonActive)
                GUIWindowManager.ActivateWindow(5889);
            else if (control == buttonSearch)
                GUIWindowManager.ActivateWindow(5891);

            base.OnClicked(controlId, control, actionType);
        }
        #endregion

        /// <summary>
        /// Init runs before the window is handed to the window manager, so the window is registered
        /// only after its own set-up has run.
        /// </summary>
        private static void AddWindow(GUIWindow window)
        {
            window.Init();
            GUIWindowManager.Add(ref window);
        }

        #region ISetupForm
        public string PluginName()
        {
            return "Torrents";
        }

        public int GetWindowId()
        {
            return GetID;
        }
        #endregion
    }
}
