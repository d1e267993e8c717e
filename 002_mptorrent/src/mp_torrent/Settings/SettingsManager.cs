/*
 * Holds the plugin's settings as one process-wide instance, serialized to XML with the root
 * element Settings, whose content is the public settings-group fields. Properties creates a
 * default instance on first use. Load replaces that instance with one read from a file, and if the
 * file is missing it writes the defaults there first. Save writes whatever instance Properties
 * returns, to a given path or to mp_torrent.xml in the MediaPortal config directory.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using MediaPortal.GUI.Library;

namespace mp_torrent.Settings
{

    [XmlRoot("Settings")]
    public class SettingsManager
    {

        #region Private Variables
        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Volatile so the unlocked null check in Properties sees a fully built instance. Load also
        /// assigns this field directly.
        /// </summary>
        private static volatile SettingsManager _Settings = null;
        [XmlIgnore]
        private static object _lock = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Set to true only by a successful Load.
        /// </summary>
        public static bool SettingsLoaded { get; set; }

        // configuration group parameters

        public Data.SettingsGeneral GeneralSettings = new Data.SettingsGeneral();
        public Data.SettingsSites SiteSettings = new Data.SettingsSites();
        public Data.SettingsProtocols ProtocolSettings = new Data.SettingsProtocols();
        public Data.SettingsSiteTypes SiteTypesSettings = new Data.SettingsSiteTypes();
        public Data.SettingsTVSeries TVSeriesSettings = new Data.SettingsTVSeries();
        public Data.SettingsGUI GUISettings = new Data.SettingsGUI();
        #endregion

        #region Constructor

        private SettingsManager() {}

        #endregion

        #region Public Properties

        public static SettingsManager Properties
        {
            get
            {
                if (_Settings == null)
                {
                    // Double-checked lock: the second null test stops two threads that both saw
                    // null from each creating an instance.
                    lock (_lock)
                    {
                        if (_Settings == null)
                        {
                            _Settings = new SettingsManager();
                        }
                    }
                }
                return _Settings;
            }
        }
        #endregion

        #region Public Methods

        public static bool Load(string path)
        {
            try
            {
                if (!File.Exists(path))
                {
                    logger.Info("dlCentral is used the first time. Default settings will be used");
                    // Save goes through Properties, which creates a default instance if none
                    // exists, so the file exists before it is opened below.
                    Save(path);
                }
                using (FileStream reader = new FileStream(path, FileMode.Open))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SettingsManager));
                    // Replaces the instance wholesale; references obtained from Properties before
                    // this call still point to the old object.
                    _Settings = (SettingsManager)serializer.Deserialize(reader);
                    SettingsLoaded = true;
                    return true;
                }
                
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static bool Save()
        {
            return Save(MediaPortal.Configuration.Config.GetFile(MediaPortal.Configuration.Config.Dir.Config, "mp_torrent.xml"));
        }
        
        public static bool Save(string path)
        {
            try
            {
                //Save the settings to a file
                using (FileStream writer = new FileStream(path, FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(SettingsManager));
                    serializer.Serialize(writer, Properties);
                    writer.Close();
                    return true;
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion

    }
}
